/*
 * XML shape of one def element: id is an attribute, and the payload, counters and creation value
 * are child elements named after their properties.
 */
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [XmlType("def")]
    public class AlertDefinition
    {
        [XmlAttribute("id")]
        public string id
        {
            get;
            set;
        }
        public AlertDef data
        {
            get;
            set;
        }
        public int successfulChecks
        {
            get;
            set;
        }
        public int autoClearCount
        {
            get;
            set;
        }
        public string alertCreated
        {
            get;
            set;
        }
    }
}
