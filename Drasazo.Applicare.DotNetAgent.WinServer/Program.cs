using System.ServiceProcess;

namespace Drasazo.Applicare.DotNetAgent.WinServer
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            // ServiceBase.Run blocks until the service control manager stops every service in the
            // array.
            var servicesToRun = new ServiceBase[] { new Server() };

            ServiceBase.Run(servicesToRun);
        }
    }
}
