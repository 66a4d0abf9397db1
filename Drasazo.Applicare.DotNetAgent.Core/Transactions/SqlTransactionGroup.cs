/*
 * Group of SQL transactions under one method name that also records whether any added transaction
 * failed.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    [Serializable]
    public class SqlTransactionGroup : TransactionGroup<SqlTransaction>
    {
        public SqlTransactionGroup(string methodName)
            : base(methodName, TransactionType.Sql)
        {

        }
        private bool hasError;
        private TransactionException exception;
        /// <summary>
        /// The flag is sticky: once an erroring transaction is added it stays true. LastException
        /// holds the exception of the most recent erroring transaction, and later clean ones leave
        /// it unchanged.
        /// </summary>
        public override void Add(SqlTransaction transaction)
        {
            base.Add(transaction);
            if (transaction.HasError)
            {
                this.hasError = true;
                this.exception = transaction.Exception;
            }
        }

        public bool HasError
        {
            get { return this.hasError; }
        }

        public TransactionException LastException
        {
            get { return this.exception; }
        }
    }
}
