// Stand-in for the Alvotor.Logging library: a log message and the application and module it comes from.
using System;

namespace Alvotor.Logging
{
    public class LogMessageSource
    {
        internal string Application { get; }
        internal string Module { get; }

        public LogMessageSource(string application, string module)
        {
            Application = application;
            Module = module;
        }
    }

    public class LogMessage
    {
        internal DateTime Time { get; } = DateTime.Now;
        internal LogMessageSource Source { get; }
        internal string Message { get; }
        internal LogLevel Level { get; }

        public LogMessage(LogMessageSource source, string message, LogLevel level)
        {
            Source = source;
            Message = message;
            Level = level;
        }
    }
}
