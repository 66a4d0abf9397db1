using System;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    /// <summary>
    /// A database call named by its prepared query; the scope is the data source it went to.
    /// </summary>
    [Serializable]
    public class SqlTransaction : Transaction
    {
        public SqlTransaction(string token, string preparedQuery, string sql, DateTime startTime, uint time, TransactionException exception, string scope)
            : base(token, preparedQuery, null, TransactionType.Sql, scope, startTime, time, exception, new Dictionary<string, string>())
        {
        }

        public string DataSource { get { return DbName; } }
    }
}
