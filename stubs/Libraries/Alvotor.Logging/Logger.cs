// Stand-in for the Alvotor.Logging library: the shared logger, writing to a log file in the temp folder and to the debug output.
using System;
using System.Diagnostics;
using System.IO;

namespace Alvotor.Logging
{
    public class Logger
    {
        private static readonly Logger _instance = new Logger();
        private static readonly string[] LevelNames = { "All", "Informational", "Medium", "Warning", "Error" };
        private readonly object _locker = new object();
        private readonly string _file = Path.Combine(Path.GetTempPath(), "VideoImportUtility2.log");

        private Logger()
        {
        }

        public static Logger GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Appends "time source level message"; a log file that cannot be written is skipped.
        /// </summary>
        public void Log(LogMessage message)
        {
            if (message == null)
            {
                return;
            }
            string source = message.Source == null ? "" : message.Source.Application + "/" + message.Source.Module;
            int level = Math.Clamp((int)message.Level, 0, LevelNames.Length - 1);
            string line = message.Time.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + source + " " + LevelNames[level] + " " + message.Message;
            lock (_locker)
            {
                Debug.WriteLine(line);
                try
                {
                    File.AppendAllText(_file, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
