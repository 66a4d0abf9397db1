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
                process.Kill();
            
            // Stops W3SVC before WAS, the reverse of the start order.
            _w3SvcService.StopSafe();
            _wasService.StopSafe();
        }

        /// <summary>
        /// Merges the requested variables into the environment read from the first "services"
        /// process and writes the result to both services. A restart is needed before the new
        /// values reach running workers.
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

            var currentEnvVariables = process.StartInfo.EnvironmentVariables;
            var mergerVariables = EnvironmentVariablesConverter.Merge(currentEnvVariables, variables);
            _wasService.SetEnvironmentVariables(mergerVariables);
            _w3SvcService.SetEnvironmentVariables(mergerVariables);
        }

        /// <summary>
        /// Writes the environment read from the "services" process, minus the given variables, back
        /// to both services.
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

            var currentEnvVariables = process.StartInfo.EnvironmentVariables;
            var excludedVariables = EnvironmentVariablesConverter.Exclude(currentEnvVariables, variables);
            _wasService.SetEnvironmentVariables(excludedVariables);
            _w3SvcService.SetEnvironmentVariables(excludedVariables);
        }
    }
}
