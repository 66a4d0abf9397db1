/*
 * XML-serializable list of URI patterns, typed as "uris" in XML.
 */
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
	[System.Xml.Serialization.XmlType("uris")]
	public class BTUris : List<UriPattern> 
	{
	}
}
