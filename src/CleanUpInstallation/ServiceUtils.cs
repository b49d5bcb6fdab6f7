/*
 * Stops Windows services by name for the selected cleanup groups. StopServices maps each flag to a
 * fixed set of service names and calls StopService for each one with a 30-second wait. StopService
 * reads the current status, requests a stop when the service is running, paused or starting, and
 * then waits for Stopped. With executeCleanUp false, only the intent is logged and nothing is
 * stopped.
 */
using System;
using System.ServiceProcess;
using NLog;
using SfTechGrp.Utils.Utils;

namespace CleanUpInstallation
{
    public static class ServiceUtils
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        internal static void StopServices(bool executeCleanUp, bool cleanLegacy, bool cleanBlackjack, bool cleanEdocPrintPro, bool cleanGhostScript)
        {
            // The non-short-circuit | gives the same result as || on these plain flags; TapiSrv is
            // stopped when either group is selected.
            if (cleanLegacy | cleanBlackjack)
            {
                StopService(executeCleanUp, "TapiSrv", 30000);
            }

            if (cleanLegacy)
            {
                StopService(executeCleanUp, "CyterenUccApiRegistryService", 30000);
                StopService(executeCleanUp, "CyterenTspRegistryService", 30000);
            }

            if (cleanBlackjack)
            {
                StopService(executeCleanUp, "CYTEREN.Updater.Service", 30000);
                StopService(executeCleanUp, "SfTechGrp.TspRegistrySrv", 30000);
            }

            if (cleanEdocPrintPro | cleanGhostScript)
            {
                // Either printer-related flag stops the print spooler.
                StopService(executeCleanUp, "spooler", 30000);
            }
        }

        static bool StopService(bool executeCleanUp, string serviceName, int timeoutMilliseconds)
        {
            try
            {
                using var service = new ServiceController(serviceName);
                var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                var status = service.Status;
                // StopPending and any other unlisted state fall to default and return false
                // without waiting; Stopped returns true with no log line.
                switch (status)
                {
                    // Running
                    case ServiceControllerStatus.Running:
                    case ServiceControllerStatus.Paused:
                    // Pending
                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.ContinuePending:
                        Logger.Info("Stop " + serviceName + " service");
                        if (!executeCleanUp)
                        {
                            return true;
                        }
                        service.Stop();
                        break;
                    // Stopped
                    case ServiceControllerStatus.Stopped:
                        return true;
                    default:
                        return false;
                }
                // WaitForStatus throws once the timeout elapses; the exception is caught below and
                // the method returns false.
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                status = service.Status;
                Logger.Info($@"Status {serviceName}: {status}");
                return status == ServiceControllerStatus.Stopped;
            }
            catch (Exception e)
            {
                // A service that does not exist fails when Status is read and also ends up here,
                // logged only at debug level, and the method returns false.
                Logger.Debug(e.Message);
            }
            return false;
        }
    }
}
