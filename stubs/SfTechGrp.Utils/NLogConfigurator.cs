// Stand-in for NLogConfigurator and NLogLevel of the maker's SfTechGrp.Utils library, which is not
// in this repository and which no registry serves. It holds only what the program calls, written
// from its callers, and hands the logging itself on to NLog.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace SfTechGrp.Utils.Utils
{
    /// <summary>
    /// NLog's levels, from the most to the least detailed.
    /// </summary>
    public enum NLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }

    public static class NLogConfigurator
    {
        /// <summary>
        /// Returns the logger named loggerName, or without one the logger named after the full
        /// name of the calling class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetLogger4CurrentClass(string? loggerName = null)
        {
            return LogManager.GetLogger(loggerName ?? new StackFrame(1, false).GetMethod()?.DeclaringType?.FullName ?? string.Empty);
        }

        /// <summary>
        /// Uses the nlog.config next to the program when there is one. Otherwise, with
        /// writeToLogFile, it logs at Info and above to
        /// LocalApplicationData\companyName\applicationName\applicationName.log and keeps the
        /// writeToBackupLogFile earlier log files as backups.
        /// </summary>
        public static void Configure(string companyName, string applicationName, bool writeToLogFile, int writeToBackupLogFile)
        {
            var configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nlog.config");
            if (File.Exists(configFile))
            {
                LogManager.Configuration = new XmlLoggingConfiguration(configFile);
                return;
            }

            var config = new LoggingConfiguration();
            if (writeToLogFile)
            {
                var logFile = new FileTarget("logfile")
                {
                    FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName, applicationName, applicationName + ".log"),
                    ArchiveOldFileOnStartup = writeToBackupLogFile > 0,
                    MaxArchiveFiles = writeToBackupLogFile
                };
                config.AddRule(LogLevel.Info, LogLevel.Fatal, logFile, "*");
            }
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Sets the lowest level that each rule of the current configuration writes.
        /// </summary>
        public static void SetLogLevel(NLogLevel logLevel)
        {
            foreach (var rule in LogManager.Configuration.LoggingRules)
            {
                rule.SetLoggingLevels(LogLevel.FromOrdinal((int)logLevel), LogLevel.Fatal);
            }
            LogManager.ReconfigExistingLoggers();
        }
    }
}
