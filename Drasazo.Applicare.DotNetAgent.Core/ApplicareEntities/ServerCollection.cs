using System;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities
{
	/// <summary>
	/// The servers that the global aspects apply to; the indexer gives null for an unknown name.
	/// </summary>
	[System.Serializable()]
	public class ServerCollection : List<Server>
	{
		public Server this[string name]
		{
			get { return Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}
	}
}
