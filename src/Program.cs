/*
 * Parses the options, sets up logging, then runs the cleanup steps in a fixed order, each given
 * the execute flag and the product flags. Without -x every step only logs what it finds. If
 * parsing fails or help is requested, the parser prints its own text and the callback never runs.
 */
using Buildcnt;
using CleanUpInstallation;
using CommandLine;

class Program
{
	private static void Main(string[] args)
	{
		var logger = SfTechGrp.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass(null);

		Parser.Default.ParseArguments<MyOptions>(args)
			.WithParsed(options =>
			{
				//We also want to see console output and not only write to log file.
				MyLoggerConfigurator.ConfigureLogging(!options.Quiet, options.Verbose);
				logger.Info("CleanUp CYTEREN v" + SBuildCnt.ASSEMBLY_VERSION);

				// Quiet mode skips the banner and the Enter prompt, so it runs unattended;
				// otherwise Ctrl-C at the prompt ends the program before any step.
				if (!options.Quiet)
				{
					if (options.Execute)
					{
						WriteCleanModeInfoToConsole();
					}
					else
					{
						WriteSimulateCompletedInfoToConsole();
					}
					WaitForUserInput();
				}

				var (cleanLegacy, cleanBlackjack, cleanEdocPrintPro, cleanGhostScript) = ProductOptionsParser.ParseProductsToClean(options.Clean ?? string.Empty);
				
				// Services and processes are stopped before registry and file removal, since files
				// held open by running processes may fail to delete.
				ServiceUtils.StopServices(options.Execute, cleanLegacy, cleanBlackjack, cleanEdocPrintPro, cleanGhostScript);
				ProcessUtils.StopProcesses(options.Execute, cleanLegacy, cleanBlackjack, cleanEdocPrintPro, cleanGhostScript);
				MsiCleaner.RemoveMsiRegistryKeys(options.Execute, cleanLegacy, cleanBlackjack, cleanEdocPrintPro, cleanGhostScript);
				RegistryCleaner.RemoveGlobalRegistryKeys(options.Execute, cleanLegacy, cleanBlackjack, cleanEdocPrintPro, cleanGhostScript);
				// cleanGhostScript is not passed to this step.
				RegistryCleaner.RemoveUserRegistryKeys(options.Execute, cleanLegacy, cleanBlackjack, cleanEdocPrintPro);
				FilesCleaner.RemoveApplicationFiles(options.Execute, cleanLegacy, cleanBlackjack, cleanEdocPrintPro, cleanGhostScript);

				if (options.Quiet)
				{
					return;
				}
				if (options.Execute)
				{
					return;
				}
				// In a dry run the hint is shown again, so it is the last text on screen.
				WriteSimulateCompletedInfoToConsole();
			});
	}

	internal static void WriteSimulateCompletedInfoToConsole()
	{
		Console.WriteLine("\r\n---------------------------------------------------------------" +
						"\r\nJust collecting installation relicts." +
						"\r\nAdd option -x for really removing relicts." +
						"\r\nAdd --help for more options." +
						"\r\n---------------------------------------------------------------\r\n");
	}
	internal static void WriteCleanModeInfoToConsole()
	{
		Console.WriteLine("\r\nPerform cleanup! Operation cannot be undone!\r\n");
	}
	internal static void WaitForUserInput()
	{
		Console.WriteLine("Press return to continue or Ctrl-C to cancel.");
		Console.ReadLine();
	}
}
