/*
 * Reads the threshold attribute of a config root element as an int.
 */
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [XmlRoot("config")]
    public class ConfigurationDetails
    {
        [XmlAttribute("threshold")]
        public int threshold  { get; set; }
    }
}
