using System;
using System.IO;
using log4net;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// Keeps the switch states in Configuration.StateFileName and the traces, one file per
    /// transaction token, in the traces folder, both under Configuration.AgentDataPath.
    /// </summary>
    public class ProfilerDataLocator : IProfilerDataLocator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProfilerDataLocator));

        public ProfilerDataLocator()
        {
            // aop.xml and btm.config are written here too, so the folder must exist.
            Directory.CreateDirectory(Configuration.AgentDataPath);
        }

        private static string StateFile
        {
            get { return Path.Combine(Configuration.AgentDataPath, Configuration.StateFileName); }
        }

        private static string TracesPath
        {
            get { return Path.Combine(Configuration.AgentDataPath, "traces"); }
        }

        /// <summary>
        /// A missing or unreadable state file gives the configured defaults.
        /// </summary>
        public void LoadProfilerState(out ProfilerState httpProfilingState, out ProfilerState sqlProfilingState)
        {
            httpProfilingState = Configuration.DefaultHttpProfilerState;
            sqlProfilingState = Configuration.DefaultSqlProfilerState;
            try
            {
                if (!File.Exists(StateFile))
                    return;
                var lines = File.ReadAllLines(StateFile);
                var http = (ProfilerState)Enum.Parse(typeof(ProfilerState), lines[0]);
                var sql = (ProfilerState)Enum.Parse(typeof(ProfilerState), lines[1]);
                httpProfilingState = http;
                sqlProfilingState = sql;
            }
            catch (Exception e)
            {
                log.Error("Error reading the profiler state, the defaults are used", e);
            }
        }

        public void SaveProfilerState(ProfilerState httpProfilingState, ProfilerState sqlProfilingState)
        {
            File.WriteAllLines(StateFile, new[] { httpProfilingState.ToString(), sqlProfilingState.ToString() });
        }

        /// <summary>
        /// A token with no stored trace gives an empty trace.
        /// </summary>
        public Trace LoadTrace(string token)
        {
            var file = Path.Combine(TracesPath, token);
            if (!File.Exists(file))
                return new Trace();
            using (var stream = File.OpenRead(file))
            {
                return new TraceBuilder().Read(stream);
            }
        }

        public void DeleteTrace(string token)
        {
            File.Delete(Path.Combine(TracesPath, token));
        }

        public void Clear()
        {
            if (Directory.Exists(TracesPath))
                Directory.Delete(TracesPath, true);
        }
    }
}
