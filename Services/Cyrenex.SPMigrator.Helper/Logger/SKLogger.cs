using System;
using System.Diagnostics;
using System.IO;

namespace Cyrenex.SPMigrator.Helper.Logger
{
    /// <summary>
    /// Logger of one migration or screen: each line goes, time-stamped, to a log file named after
    /// the logger's id in the log folder (the SPMIGRATOR_LOG_DIR setting, else the temp folder).
    /// </summary>
    public class SKLogger : ISKLogger
    {
        private static readonly object FileLock = new object();

        public Guid Id { get; }

        public string LogFilePath { get; }

        public SKLogger(Guid id)
        {
            Id = id;
            LogFilePath = Path.Combine(LogFolder, $"{id:N}.log");
        }

        /// <summary>The folder the log files are written to.</summary>
        public static string LogFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SPMIGRATOR_LOG_DIR");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "SPMigratorLogs") : folder;
            }
        }

        public void LogInfoMessage(string message) => Write(LogFilePath, "INFO", message);

        public void LogError(string message) => Write(LogFilePath, "ERROR", message);

        public void LogException(Exception ex, string message = "") => Write(LogFilePath, "EXCEPTION", $"{message} {ex}");

        /// <summary>Writes to the application log (not tied to a migration).</summary>
        public static void Log(Exception ex = null, string message = null)
        {
            Write(Path.Combine(LogFolder, "application.log"), ex == null ? "INFO" : "EXCEPTION", ex == null ? message : $"{message} {ex}");
        }

        private static void Write(string path, string level, string text)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {text}";
            Trace.WriteLine(line);
            try
            {
                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // A log line that cannot be written must never stop a migration.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
