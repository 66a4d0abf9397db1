/*
 * Holds one inclusion element's name and url attributes, as XmlSerializer maps them.
 */
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [XmlType("inclusion")]
    public class Inclusion
    {
        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlAttribute("url")]
        public string url { get; set; }
    }
}
