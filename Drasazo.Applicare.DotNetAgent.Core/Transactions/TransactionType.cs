namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    /// <summary>
    /// The first byte of every record from a profiled process is cast to this type, so the
    /// values are the ones the profiler writes.
    /// </summary>
    public enum TransactionType : byte
    {
        Page = 0,
        Http = 1,
        Sql = 2,
        WebService = 3,
        SqlConnection = 4,
        Resource = 5,
        Errors = 6,
        Assembly = 7
    }
}
