/*
 * XML root element "data" holding exclusion, inclusion and threshold settings, with property names
 * used as element names.
 */
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [XmlRoot("data")]
    public class InstrumentationDetails
    {
        public Exclusions exclusions { get; set; }
        public Inclusions inclusions { get; set; }
        
    public Threshold threshHoldLimit { get; set; }
    }
}
