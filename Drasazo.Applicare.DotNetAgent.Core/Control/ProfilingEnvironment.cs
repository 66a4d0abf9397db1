/*
 * Builds the environment variables that switch on the CLR profiler for both .NET Framework and
 * CoreCLR processes, reading overrides from an Environment.props file in the application base
 * directory. Construction also sets two static fields that other code reads:
 * profileAllPackagesByDefault, and applicareControllerUrl, which Configuration's address getters
 * prefer over their own variables.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Drasazo.Applicare.DotNetAgent.Core.Logging;
using log4net;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
    public class ProfilingEnvironment
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProfilingEnvironment));
        private readonly StringDictionary _variables;

        /// <summary>
        /// The constructor only ever sets this to true, never back to false, so once any instance
        /// has read PROFILE_ALL_PACKAGES=true it stays true for the process.
        /// </summary>
        public static bool profileAllPackagesByDefault = false;
        public static string applicareControllerUrl = null;

        public ProfilingEnvironment()
        {
            _variables = new StringDictionary();

            var enableCorProfiling = true;
            var enableCoreClrProfiling = true;

            try
            {
                // On first run the file is created with both profilers enabled and
                // PROFILE_ALL_PACKAGES=true. Any error reading or creating the file is swallowed
                // and leaves both profilers enabled.
                if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment.props")))
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment.props"), "COR_ENABLE_PROFILING=true\n");
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment.props"), "CORECLR_ENABLE_PROFILING=true\n");
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment.props"), "PROFILE_ALL_PACKAGES=true\n");
                }

                // COR_ENABLE_PROFILING=false
                // CORECLR_ENABLE_PROFILING=false
                // PROFILE_ALL_PACKAGES=true
                var environmentProperties = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment.props"));
                if (!string.IsNullOrEmpty(environmentProperties))
                {    
                    // Each line is trimmed and must match one of three exact strings; any other
                    // line, including spaces around "=", changes nothing.
                    var properties = environmentProperties.Trim().Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    foreach (string property in properties)
                    {
                        if ("COR_ENABLE_PROFILING=false".Equals(property.Trim()))
                        {
                            enableCorProfiling = false;
                        }
                        else if ("CORECLR_ENABLE_PROFILING=false".Equals(property.Trim()))
                        {
                            enableCoreClrProfiling = false;
                        }
                        else if ("PROFILE_ALL_PACKAGES=true".Equals(property.Trim()))
                        {
                            profileAllPackagesByDefault = true;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            
            // COR_ENABLE_PROFILING
            if (enableCorProfiling)
            {
                _variables.Add("COR_ENABLE_PROFILING", "0x1");
            }
            else
            {
                _variables.Add("COR_ENABLE_PROFILING", "0x0");
            }

            _variables.Add("COMPLUS_ProfAPI_ProfilerCompatibilitySetting", "EnableV2Profiler");

            // Both runtimes are pointed at the same profiler CLSID.
            _variables.Add("COR_PROFILER", "{AD0AB006-9F79-43F1-B5CF-26768A70E789}");

            // CORECLR_ENABLE_PROFILING
            if (enableCoreClrProfiling)
            {
                _variables.Add("CORECLR_ENABLE_PROFILING", "0x1");
            }
            else
            {
                _variables.Add("CORECLR_ENABLE_PROFILING", "0x0");
            }
            
            _variables.Add("CORECLR_PROFILER", "{AD0AB006-9F79-43F1-B5CF-26768A70E789}");

            // Refreshed on every construction, so the latest instance's read of applicare.address
            // wins; it is null when the variable is unset.
            applicareControllerUrl = Environment.GetEnvironmentVariable("applicare.address");
        }

        public StringDictionary ToDictionary()
        {
            // Returns the live dictionary, not a copy, so callers that change it change this
            // instance.
            return _variables;
        }
    }
}
