/*
 * Reads agent settings from environment variables, each with a fallback, and writes them back at
 * machine level. The three address settings first look at
 * ProfilingEnvironment.applicareControllerUrl, which stays null until a ProfilingEnvironment has
 * been constructed, and only then fall back to their own variables. The derived URLs build on
 * ApplicareAddress, and Validate checks that the three address settings are non-empty.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public static class Configuration
    {
        public static string AgentBeaconScript
        {
            get
            {
                // The controller URL is joined to the path as it stands, with no check for a
                // trailing slash; the fallback variable is returned unchanged.
                if (Control.ProfilingEnvironment.applicareControllerUrl != null)
                {
                    return Control.ProfilingEnvironment.applicareControllerUrl + "/applicare/eum/beacon/arc-eum.js";
                }

                return Environment.GetEnvironmentVariable("arceum.js");
            }
            set
            {
                // Machine-target setters store the value for the machine, but the getter reads the
                // current process's environment, which this call does not change, so this process
                // does not see the new value through the getter.
                Environment.SetEnvironmentVariable("arceum.js", value, EnvironmentVariableTarget.Machine);
            }
        }

        public static string AgentBeaconPage
        {
            get
            {
                if (Control.ProfilingEnvironment.applicareControllerUrl != null)
                {
                    return Control.ProfilingEnvironment.applicareControllerUrl + "/applicare/eum/beacon";
                }
                    
                return Environment.GetEnvironmentVariable("eum.beacon");
            }
            set
            {
                Environment.SetEnvironmentVariable("eum.beacon", value, EnvironmentVariableTarget.Machine);
            }
        }

        public static string ApplicareAddress
        {
            get
            {
                if(Control.ProfilingEnvironment.applicareControllerUrl != null)
                {
                    return Control.ProfilingEnvironment.applicareControllerUrl;
                }

                return Environment.GetEnvironmentVariable("applicare.address");
            }
            set
            {
                Environment.SetEnvironmentVariable("applicare.address", value, EnvironmentVariableTarget.Machine);
            }
        }

        public static short TraceMaxDeep
        {
            get
            {
                // Falls back to 20 when the variable is missing, empty, not a whole number,
                // outside the short range or negative: "35" gives 35, "0" gives 0, and both "-3"
                // and "abc" give 20.
                var deep = Environment.GetEnvironmentVariable("trace.maxdeep");
                if (string.IsNullOrEmpty(deep))
                {
                    return 20;
                }
                else
                {
                    short res;
                    if(short.TryParse(deep, out res) && res >= 0)
                        return res;
                    else
                        return 20;
                }
            }
            set
            {
                Environment.SetEnvironmentVariable("trace.maxdeep", value.ToString(), EnvironmentVariableTarget.Machine);
            }
        }

        public static string AgentDataPath
        {
            get
            {
                // This default is used whenever the variable is unset or empty.
                var def = @"C:\Drasazo\DotNetAgent";
                var val = Environment.GetEnvironmentVariable("dotnetagent.datapath");
                if (string.IsNullOrEmpty(val))
                {
                    return def;
                }
                return val;
            }
            set
            {
                Environment.SetEnvironmentVariable("dotnetagent.datapath", value, EnvironmentVariableTarget.Machine);
            }
        }

        public static string ApplicareBeaconPage
        {
            get
            {
                var uri = ApplicareAddress;
                if (string.IsNullOrEmpty(uri))
                {
                    return string.Empty;
                }

                if (!uri.EndsWith(@"/"))
                {
                    uri += @"/";
                }

                return uri + @"applicare/eum/beacon";
            }
        }

        /// <summary>
        /// This property and the three after it return the raw variable, null when unset, with no
        /// default or parsing.
        /// </summary>
        public static string eumIncludeUrls
        {
            get { return Environment.GetEnvironmentVariable("Drasazo.eum.incusions"); }
            set { Environment.SetEnvironmentVariable("Drasazo.eum.incusions", value, EnvironmentVariableTarget.Machine); }
        }

        public static string disableEumUrlList
        {
            get { return Environment.GetEnvironmentVariable("Drasazo.eum.excusions"); }
            set { Environment.SetEnvironmentVariable("Drasazo.eum.excusions", value, EnvironmentVariableTarget.Machine); }
        }

        public static string disableProfilingSiteList
        {
            get { return Environment.GetEnvironmentVariable("dotnetagent.disable.profiling.sites"); }
            set { Environment.SetEnvironmentVariable("dotnetagent.disable.profiling.sites", value, EnvironmentVariableTarget.Machine); }
        }

        public static string disableProfilingUrlList
        {
            get { return Environment.GetEnvironmentVariable("dotnetagent.disable.profiling.urls"); }
            set { Environment.SetEnvironmentVariable("dotnetagent.disable.profiling.urls", value, EnvironmentVariableTarget.Machine); }
        }

        public static string MasterConfUrl
        {
            get
            {
                var uri = ApplicareAddress;
                if (string.IsNullOrEmpty(uri))
                {
                    return string.Empty;
                }

                if (!uri.EndsWith(@"/"))
                {
                    uri += @"/";
                }

                // The machine name is appended as it is, with no URL encoding.
                return uri + @"applicare/dashboard?q=profConfGetMasterConf&serverName=" + MachineNameProvider.MachineName;
            }
        }

        public static ProfilerState DefaultHttpProfilerState
        {
            // Constant: both default profiler states are Enabled, whatever the environment holds.
            get { return ProfilerState.Enabled; }
        }


        public static ProfilerState DefaultSqlProfilerState
        {
            get { return ProfilerState.Enabled; }
        }

        public static string StateFileName
        {
            get { return "state"; }
        }

        public static bool Validate()
        {
            // Returns false at the first empty setting, so true means all three resolve to
            // non-empty strings, whether from the controller URL or from the variables.
            if (string.IsNullOrEmpty(Configuration.AgentBeaconScript))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Configuration.AgentBeaconPage))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Configuration.ApplicareAddress))
            {
                return false;
            }
            return true;
        }
    }
}
