// Stand-in for the Alvotor.Logging library: the ordered importance of a log message, lowest first.
namespace Alvotor.Logging
{
    /// <summary>
    /// Compared with &lt; and &gt;=; several names share a level.
    /// </summary>
    public enum LogLevel
    {
        Invisible = 0,
        All = 0,
        unknown = 0,
        Informational = 1,
        NORMAL = 1,
        MEDIUM = 2,
        Warning = 3,
        Error = 4,
    }
}
