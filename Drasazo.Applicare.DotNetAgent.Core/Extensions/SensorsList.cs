/*
 * Serializes as sensorsList and holds Sensor items.
 */
using System.Collections.Generic;

using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Extensions{
	[XmlType("sensorsList")]
	public class SensorsList : List<Sensor>
	{

	}


}
