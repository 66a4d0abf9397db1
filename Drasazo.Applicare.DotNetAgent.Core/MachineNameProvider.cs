using System;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// The name the agent reports under: the applicare.agent.name setting, else the machine name.
    /// </summary>
    public static class MachineNameProvider
    {
        public static string MachineName
        {
            get
            {
                var name = Environment.GetEnvironmentVariable("applicare.agent.name");
                return string.IsNullOrEmpty(name) ? Environment.MachineName : name;
            }
        }
    }
}
