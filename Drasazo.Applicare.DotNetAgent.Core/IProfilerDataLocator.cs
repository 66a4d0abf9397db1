namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// Where the agent keeps its data between runs: the profiling switches and the traces.
    /// </summary>
    public interface IProfilerDataLocator
    {
        void LoadProfilerState(out ProfilerState httpProfilingState, out ProfilerState sqlProfilingState);

        void SaveProfilerState(ProfilerState httpProfilingState, ProfilerState sqlProfilingState);

        Trace LoadTrace(string token);

        void DeleteTrace(string token);

        void Clear();
    }
}
