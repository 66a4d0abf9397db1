/*
 * Carries one integer, serialized as the value attribute of a threshHoldLimit element.
 */
using System;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [XmlType("threshHoldLimit")]
    public class Threshold
    {
        [XmlAttribute("value")]
        public Int32 value { get; set; }
    }
}
