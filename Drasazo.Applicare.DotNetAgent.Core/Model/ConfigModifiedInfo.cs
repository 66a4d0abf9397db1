/*
 * Plain holder of nine public string properties with get and set and no logic of its own.
 */
namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    public class ConfigModifiedInfo
    {
        public string NETWORK_SNAP { get; set; }

        public string PROCESS_SNAP { get; set; }

        public string NET_CONN { get; set; }

        public string INT_PKGS { get; set; }

        public string INT_PKGS_SAVE { get; set; }

        public string ALERTS_DEF { get; set; }

        public string PROPS { get; set; }

        public string CONFIG { get; set; }

        public string ASPECTS { get; set; }
    }
}
