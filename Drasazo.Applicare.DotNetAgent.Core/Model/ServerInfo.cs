/*
 * Plain data holder for a server's name, client id and rl value.
 */
namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    public class ServerInfo
    {
        public int rl { get; set; }

        public string name { get; set; }

        public long clientId { get; set; }
    }
}
