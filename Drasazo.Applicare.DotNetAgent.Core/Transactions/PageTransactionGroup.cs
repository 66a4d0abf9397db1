/*
 * Groups page transactions under one method name and tracks failures. HasError becomes true at the
 * first failing add and never resets. LastException keeps the exception of the latest failing
 * transaction, and later successes leave it unchanged.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
	[Serializable]
	public class PageTransactionGroup : TransactionGroup<PageTransaction>
	{
		private bool hasError;
		private TransactionException exception;

		public PageTransactionGroup(string methodName)
			: base(methodName, TransactionType.Page)
		{
		}

		public bool HasError
		{
			get { return hasError; }
		}

		public override void Add(PageTransaction transaction)
		{
			base.Add(transaction);
			if (transaction.HasError)
			{
				hasError = true;
				exception = transaction.Exception;
			}
		}

		public TransactionException LastException
		{
			get { return exception; }
		}
	}
}
