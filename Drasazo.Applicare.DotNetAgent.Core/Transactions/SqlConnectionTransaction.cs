/*
 * A transaction whose type is fixed to SqlConnection, with null for three other base arguments and
 * its own empty dictionary.
 */
using System;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
	[Serializable]
	public class SqlConnectionTransaction : Transaction
	{
		public SqlConnectionTransaction(string token, string methodName, DateTime startTime, uint time)
			: base(token, methodName, null, TransactionType.SqlConnection, null, startTime, time, null, new Dictionary<String, String>())
		{
		}
	}
}
