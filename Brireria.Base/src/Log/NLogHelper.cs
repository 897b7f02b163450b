/*
 * Offers static logging calls by level, with or without a module tag, and every one ends in Write.
 * The NLog setup is built on first use as a file target under the log folder whose name follows
 * the date. It takes every level from Debug through Fatal.
 */
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Brireria.Base.Log
{
    /// <summary>
    /// Writes log lines through NLog to a daily file under the log folder. Never throws.
    /// </summary>
    public static class NLogHelper
    {
        /// <summary>
        /// Lazy runs CreateLogger once, on the first log call, even across threads. An exception
        /// there is cached and rethrown on each later access, and Write swallows it.
        /// </summary>
        private static readonly Lazy<Logger> _logger = new(CreateLogger);

        private static Logger CreateLogger()
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(global::Config.CommonFolderHelper.LogFolder, "${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message} ${exception:format=tostring}"
            };
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, file);
            // Assigning LogManager.Configuration replaces any NLog configuration set elsewhere in
            // the process.
            LogManager.Configuration = config;
            return LogManager.GetLogger("Brireria");
        }

        public static void LogDebug(string message) => Write(LogLevel.Debug, null, message, null);

        public static void LogDebug(LogModuleType module, string message) => Write(LogLevel.Debug, module, message, null);

        public static void LogInfo(string message) => Write(LogLevel.Info, null, message, null);

        public static void LogInfo(LogModuleType module, string message) => Write(LogLevel.Info, module, message, null);

        /// <summary>
        /// The member name goes before the message; e.g. module Login, member "Load" and message
        /// "done" give "[Login] Load: done".
        /// </summary>
        public static void LogInfo(LogModuleType module, string message, string member) => Write(LogLevel.Info, module, $"{member}: {message}", null);

        public static void LogWarn(string message) => Write(LogLevel.Warn, null, message, null);

        public static void LogWarn(LogModuleType module, string message) => Write(LogLevel.Warn, module, message, null);

        public static void LogError(string message) => Write(LogLevel.Error, null, message, null);

        public static void LogError(string message, Exception? ex) => Write(LogLevel.Error, null, message, ex);

        public static void LogError(LogModuleType module, string message, Exception? ex = null) => Write(LogLevel.Error, module, message, ex);

        private static void Write(LogLevel level, LogModuleType? module, string message, Exception? ex)
        {
            try
            {
                // The module enum prints as its member name in brackets; with no module the
                // message is written as given.
                _logger.Value.Log(level, ex, module == null ? message : $"[{module}] {message}");
            }
            catch
            {
                // Logging must never reach the caller.
            }
        }
    }
}
