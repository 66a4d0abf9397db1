/*
 * Mutable pair of a count and a total time, both starting at zero.
 */
namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    internal class Stat
    {
        public Stat()
        {
            count = 0;
            time = 0;
        }

        public int count { get; set; }

        public long time { get; set; }
    }
}
