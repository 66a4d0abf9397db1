/*
 * Reports which profiling features are on by checking whether the list holds an aspect with a
 * matching name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities
{
	/// <summary>
	/// The aspects switched on, each by its name.
	/// </summary>
	[System.Serializable()]
	public class AspectCollection : List<Aspect>
	{
		public bool IsHttpProfilingEnabled { get { return Contains("http"); } }

		public bool IsSqlProfilingEnabled { get { return Contains("sql"); } }

		public bool IsEumProfilingEnabled { get { return Contains("eum"); } }

		public bool IsEumJsErrorProfilingEnabled { get { return Contains("eum-js-error"); } }

		private bool Contains(string name)
		{
			// Exists scans the whole list, so duplicate names do no harm, and an empty list turns
			// every feature off.
			return Exists(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
