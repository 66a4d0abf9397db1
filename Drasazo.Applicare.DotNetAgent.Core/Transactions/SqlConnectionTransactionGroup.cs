/*
 * A transaction group for SqlConnectionTransaction items that passes the method name and
 * TransactionType.SqlConnection to its base.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    [Serializable]
    public class SqlConnectionTransactionGroup : TransactionGroup<SqlConnectionTransaction>
    {
        public SqlConnectionTransactionGroup(string methodName) : base(methodName, TransactionType.SqlConnection)
        {
        }
    }
}
