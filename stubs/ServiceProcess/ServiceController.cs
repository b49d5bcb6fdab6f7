// Plain stand-in for the Windows service control manager, which this machine lacks: under Mono on
// Linux every member of the framework's ServiceController throws NotImplementedException. The
// program references it in place of System.ServiceProcess when it is not built on Windows. It holds
// only what ServiceUtils uses. A service is registered where Windows registers it, the key
// HKLM\SYSTEM\CurrentControlSet\Services\<name>; its run state is the string value Status of that
// key, a ServiceControllerStatus name (no value: Stopped).
using System.ComponentModel;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : Component
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        /// <summary>
        /// Throws InvalidOperationException for a service that is not registered.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                using var key = OpenServiceKey(false);
                var status = key.GetValue("Status") as string;
                return status == null ? ServiceControllerStatus.Stopped : (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), status);
            }
        }

        public void Stop()
        {
            using var key = OpenServiceKey(true);
            key.SetValue("Status", nameof(ServiceControllerStatus.Stopped));
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        private RegistryKey OpenServiceKey(bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, writable)
                ?? throw new InvalidOperationException($"Service {serviceName} was not found on computer '.'.");
        }
    }
}
