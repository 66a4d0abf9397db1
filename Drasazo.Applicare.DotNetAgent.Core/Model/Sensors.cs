/*
 * XML root "sensors" with a public sensorsList field and a sensorsModifiedTime value that is
 * serialized as an attribute.
 */
using System;
using System.Xml.Serialization;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
   
    [XmlRoot("sensors")]
    public class Sensors
    {
        public SensorsList sensorsList;
        [XmlAttribute(AttributeName = "sensorsModifiedTime")]
        public Int64 sensorsModifiedTime { get; set; }
    }
}
