/*
 * Turns profiling on or off by writing or removing the ProfilingEnvironment variables on the
 * service and then restarting it; the variables always change before the restart.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
    public class InternetInformationServiceActivator
    {
        private readonly InternetInformationService _internetInformationService;
        private readonly ProfilingEnvironment _profilingEnvironment;

        public InternetInformationServiceActivator(InternetInformationService internetInformationService, ProfilingEnvironment profilingEnvironment)
        {
            _internetInformationService = internetInformationService;
            _profilingEnvironment = profilingEnvironment;
        }

        public DateTime ActivateTime { get; private set; }

        public void Activate()
        {
            // Local time of the last activation; Deactivate sets it to DateTime.MinValue.
            ActivateTime = DateTime.Now;
            _internetInformationService.AppendEnvironmentVariables(_profilingEnvironment.ToDictionary());
            _internetInformationService.Restart();
        }

        public void Deactivate()
        {
            ActivateTime = DateTime.MinValue;
            // Uses the same dictionary as Activate, so exactly the names Activate added are
            // removed.
            _internetInformationService.RemoveEnvironmentVariables(_profilingEnvironment.ToDictionary());
            _internetInformationService.Restart();
        }
    }
}
