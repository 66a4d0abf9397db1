using System;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities
{
	/// <summary>
	/// Per-server aspect overrides; the indexer gives null for an unknown name.
	/// </summary>
	[System.Serializable()]
	public class ServerAspectCollection : List<ServerAspect>
	{
		public ServerAspect this[string name]
		{
			get { return Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}
	}
}
