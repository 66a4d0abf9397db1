/*
 * A transaction whose type is fixed to Resource, with null for three other base arguments and a
 * fresh empty dictionary for each instance.
 */
using System;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
	[Serializable]
	public class ResourceTransaction : Transaction
	{
		public ResourceTransaction(string token, string methodName, DateTime startDateTime, uint time)
			: base(token, methodName, null, TransactionType.Resource, null, startDateTime, time, null, new Dictionary<String, String>())
		{
		}
	}
}
