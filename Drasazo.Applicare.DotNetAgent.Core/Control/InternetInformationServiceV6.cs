using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Drasazo.Applicare.DotNetAgent.Core.Logging;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
    public class InternetInformationServiceV6 : InternetInformationService
    {
        public const string W3SVCServiceName = "W3SVC";
        public const string WASServiceName = "WAS";
        public const string ServicesProcessName = "services";

        private readonly ServiceController _w3SvcService;
        private readonly ServiceController _wasService;

        public InternetInformationServiceV6()
        {
            _w3SvcService = new ServiceController(W3SVCServiceName);
            _wasService = new ServiceController(WASServiceName);
        }

        /// <summary>
        /// Starts WAS before W3SVC, the reverse of the stop order.
        /// </summary>
        public override void Start()
        {
            _wasService.StartSafe();
            _w3SvcService.StartSafe();
        }

        public override void Stop()
        {
            // Kills every running w3wp worker process before the services are stopped, so none of
            // them keeps running the old environment.
            var w3wpProcess = Process.GetProcessesByName("w3wp");
            foreach (var process in w3wpProcess)
                using (process)
                    process.Kill();
            
            // Stops W3SVC before WAS, the reverse of the start order.
            _w3SvcService.StopSafe();
            _wasService.StopSafe();
        }

        /// <summary>
        /// Merges the requested variables into each service's own Environment value (the service
        /// manager adds them to its own environment) and writes the result back, once a "services"
        /// process is found. A restart is needed before the new values reach running workers.
        /// </summary>
        public override void AppendEnvironmentVariables(StringDictionary variables)
        {
            var processes = Process.GetProcessesByName(ServicesProcessName);
            var process = processes.FirstOrDefault();
            // Without a services process nothing is changed; the error is only logged.
            if (process == null)
            {
                LoggerWrapper.Instance.LogError("Cannot find services.exe", EventLogEntryType.Error);
                return;
            }

            _wasService.SetEnvironmentVariables(EnvironmentVariablesConverter.Merge(_wasService.GetEnvironmentVariables(), variables));
            _w3SvcService.SetEnvironmentVariables(EnvironmentVariablesConverter.Merge(_w3SvcService.GetEnvironmentVariables(), variables));
        }

        /// <summary>
        /// Writes each service's own Environment value, minus the given variables, back to it.
        /// </summary>
        public override void RemoveEnvironmentVariables(StringDictionary variables)
        {
            var processes = Process.GetProcessesByName(ServicesProcessName);
            var process = processes.FirstOrDefault();
            if (process == null)
            {
                LoggerWrapper.Instance.LogError("Cannot find services.exe", EventLogEntryType.Error);
                return;
            }

            _wasService.SetEnvironmentVariables(EnvironmentVariablesConverter.Exclude(_wasService.GetEnvironmentVariables(), variables));
            _w3SvcService.SetEnvironmentVariables(EnvironmentVariablesConverter.Exclude(_w3SvcService.GetEnvironmentVariables(), variables));
        }
    }
}
