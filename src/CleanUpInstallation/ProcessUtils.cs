using System.Diagnostics;

namespace CleanUpInstallation
{
	/// <summary>
	/// This module does finish running app processes.
	/// If one process stucks, then uninstallation will abort with error code.
	/// To solve it, just taskmanage the remaining processes.
	/// </summary>
	public static class ProcessUtils
	{
		private static readonly NLog.Logger Logger = SfTechGrp.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass(null);

		/// <summary>
		/// The product flags are not checked; the same fixed process list is handled for every
		/// selection.
		/// </summary>
		public static void StopProcesses(bool executeCleanUp, bool cleanLegacy, bool cleanBlackjack, bool cleanEdocPrintPro, bool cleanGhostScript)
		{
			var processNames = new string[] { "CyterenUcClient", "CYTEREN Neon", "CYTEREN App", "CYTEREN", "CYTEREN-NEON" };
			Logger.Debug("Search for processes " + string.Join(",", processNames) + ".");
			foreach (var processName in processNames)
			{
				var processes = Process.GetProcessesByName(processName);
				if (!processes.Any())
				{
					continue;
				}

				foreach (Process process in processes)
				{
					using var ownedProcess = process;
					try
					{
						// Logged even in simulation mode, so the log shows which processes would
						// be closed.
						Logger.Info("Close process " + process.MainWindowTitle + ".");
						if (!executeCleanUp)
						{
							continue;
						}
						// The process is asked to close gracefully first; it is killed only if it
						// has not exited after 5000 ms.
						process.CloseMainWindow();

						if (!process.WaitForExit(5000))
						{
							Logger.Info("Waited for 5000ms and the process is still active. The process will now be killed.");
							process.Kill();  // If process is not responding / hangs when closing it may stay as zombie process.
						}
					}
					catch (Exception ex)
					{
						// Failures, for example a process that has already exited or access
						// denied, are logged at Info and the loop continues.
						Logger.Info("Error occured: " + ex.Message);
					}
				}
			}
		}
	}
}
