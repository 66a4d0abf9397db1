namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// START and STOP are the ping loop's names for Enabled and Disabled.
    /// </summary>
    public enum ProfilerState
    {
        Disabled = 0,
        Enabled = 1,
        STOP = Disabled,
        START = Enabled
    }
}
