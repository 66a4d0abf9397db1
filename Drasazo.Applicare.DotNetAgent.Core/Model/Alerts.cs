/*
 * XML-serializable list of alert definitions whose root element is "alerts".
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
	[XmlRoot("alerts")]
	public class Alerts : List<AlertDefinition>
	{
	}
}
