using System;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities
{
	/// <summary>
	/// Maps the XML aspect element; a listed aspect is switched on. Name is one of http, sql, eum
	/// and eum-js-error.
	/// </summary>
	[System.Serializable()]
	[XmlRoot("aspect")]
	public class Aspect
	{
		[XmlAttribute("name")]
		public string Name { get; set; }
	}
}
