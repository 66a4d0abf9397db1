namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// The kind of a profiled function; FunctionInfo carries it and nothing reads it yet.
    /// </summary>
    public enum FunctionType
    {
        Method
    }
}
