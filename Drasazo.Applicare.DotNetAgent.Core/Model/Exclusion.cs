/*
 * XML shape of an "exclusion" element that carries name and url as attributes.
 */
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [XmlType("exclusion")]
    public class Exclusion
    {
        [XmlAttribute("name")]
        public string name { get; set; }
        [XmlAttribute("url")]
        public string url { get; set; }
    }
}
