using System;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities
{
	/// <summary>
	/// Maps a server element of server-aspects: its own aspects, which override the global ones.
	/// </summary>
	[System.Serializable()]
	[XmlRoot("server")]
	public class ServerAspect
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlArray("aspects")]
		[XmlArrayItem(ElementName = "aspect")]
		public AspectCollection Aspects { get; set; }
	}
}
