/*
 * XML mapping of a server element whose name comes from its name attribute.
 */
using System;
using System.Xml.Serialization;


namespace Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities
{
	[System.Serializable()]
	[XmlRoot("server")]
	public class Server
	{        
		[XmlAttribute("name")]
		public string Name { get; set; }
	}

}
