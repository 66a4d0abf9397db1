/*
 * XML shape of one definition, read as an "item" element. Every scalar property maps to an
 * attribute, while uris has no attribute mapping and so is serialized as a child element named
 * uris.
 */
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [XmlType("item")]
    public class BTDefinition
    {
        public BTUris uris { get; set; }
        [XmlAttribute("rl")]
        public int rl { get; set; }
        [XmlAttribute("clientId")]
        public int clientID { get; set; }
        [XmlAttribute("name")]
        public string name { get; set; }
        [XmlAttribute("type")]
        public string type { get; set; }
        [XmlAttribute("slaAvg")]
        public int slaAvg { get; set; }
        [XmlAttribute("slaMax")]
        public int slaMax { get; set; }
        [XmlAttribute("isPaused")]
        public bool isPaused { get; set; }
        [XmlAttribute("isURINotCaseSensitive")]
        public bool isURINotCaseSensitive { get; set; }
    }
}
