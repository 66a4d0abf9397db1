using System;
using System.Collections.Specialized;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;
using log4net;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
    /// <summary>
    /// Service calls that log a failure instead of throwing, and the service's own environment in
    /// the registry.
    /// </summary>
    public static class ServiceControllerExtensions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ServiceControllerExtensions));
        private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);

        public static void StartSafe(this ServiceController service)
        {
            try
            {
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
            }
            catch (Exception exception)
            {
                log.Error("Cannot start service " + GetServiceName(service), exception);
            }
        }

        public static void StopSafe(this ServiceController service)
        {
            // Waits for the stop so that a following StartSafe does not meet a stopping service.
            try
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
            }
            catch (Exception exception)
            {
                log.Error("Cannot stop service " + GetServiceName(service), exception);
            }
        }

        /// <summary>
        /// Replaces the service's Environment value ("NAME=value" strings); the service reads it
        /// when it next starts.
        /// </summary>
        public static void SetEnvironmentVariables(this ServiceController service, string[] variables)
        {
            using (var serviceKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + GetServiceName(service)))
            {
                serviceKey.SetValue("Environment", variables, RegistryValueKind.MultiString);
            }
        }

        /// <summary>
        /// The service's own Environment value as a dictionary; empty when it has none.
        /// </summary>
        public static StringDictionary GetEnvironmentVariables(this ServiceController service)
        {
            var variables = new StringDictionary();
            using (var serviceKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + GetServiceName(service)))
            {
                var values = serviceKey == null ? null : serviceKey.GetValue("Environment") as string[];
                foreach (var value in values ?? new string[0])
                {
                    var separator = value.IndexOf('=');
                    if (separator > 0)
                        variables[value.Substring(0, separator)] = value.Substring(separator + 1);
                }
            }
            return variables;
        }

        /// <summary>
        /// Mono's ServiceController throws NotImplementedException for ServiceName; the name it
        /// was built with is then read from its field.
        /// </summary>
        private static string GetServiceName(ServiceController service)
        {
            try
            {
                return service.ServiceName;
            }
            catch (NotImplementedException)
            {
                return (string)typeof(ServiceController).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            }
        }
    }
}
