using NLog;
using NLog.Config;
using SfTechGrp.Utils.Utils;

namespace CleanUpInstallation
{
  /// <summary>
  /// You can configure the logger purely by code or at least partly by NLog.config xml file.
  /// If nlog.config file isn't found next to the running application then the fallback configuration is applied.
  /// </summary>
  public static class MyLoggerConfigurator
  {
    public static void ConfigureLogging(bool logToConsole, bool verboseConsoleLogging)
    {
			//Configuration with default level. Configuration can and will be changed further.
			NLogConfigurator.Configure("CYTEREN GmbH", "CleanUpCyterenApp", writeToLogFile: true, writeToBackupLogFile: 5);

			//Typically done by the application. CYTEREN client does configure it.
			// File logging is fixed at Debug level, independent of -v.
			NLogConfigurator.SetLogLevel(NLogLevel.Debug);

			//We also want to see console output and not only write to log file.
			if (!logToConsole)
			{
				return;
			}
			LoggingConfiguration config = LogManager.Configuration;
			var loggerConsole = new NLog.Targets.ConsoleTarget("logconsole");
			// Console gets Info and above, or Trace and above with -v; the file level is
			// unaffected.
			config.AddRule(verboseConsoleLogging ? LogLevel.Trace : LogLevel.Info, LogLevel.Fatal, loggerConsole, "*");
			// The configuration is reassigned so NLog applies the added rule.
			LogManager.Configuration = config;
		}
  }
}
