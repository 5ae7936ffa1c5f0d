using System;
using System.IO;

namespace Torritix.SupportAssist.Client.Logger
{
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);
    }

    public static class LogManager
    {
        /// <summary>
        /// Holds the log file name used when none is given
        /// </summary>
        private const string DefaultLogName = "SoftwareDiagnostics.log";

        /// <summary>
        /// Gets a logger for the type that writes to the named log, or to the default log when logName is null
        /// </summary>
        public static ILogger GetLogger(Type type, string logName)
        {
            // type.Name drops the namespace, so types with the same short name share one label.
            // The file sits beside the application, not in the working directory.
            return new FileLogger(type.Name, Path.Combine(AppContext.BaseDirectory, logName ?? DefaultLogName));
        }
    }

    internal sealed class FileLogger : ILogger
    {
        /// <summary>
        /// Static, so every FileLogger in the process shares one lock and lines never interleave
        /// within the process. Other processes writing the same file are not covered.
        /// </summary>
        private static readonly object _fileLock = new();

        private readonly string _typeName;

        private readonly string _logPath;

        public FileLogger(string typeName, string logPath)
        {
            _typeName = typeName;
            _logPath = logPath;
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        /// <summary>
        /// Appends a line with the time, level and type name to the log file
        /// </summary>
        private void Write(string level, string message)
        {
            lock (_fileLock)
            {
                // Local time with no offset. The file is opened and closed for each line.
                File.AppendAllText(_logPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_typeName}: {message}{Environment.NewLine}");
            }
        }
    }
}
