/*
 * A transaction of type Page with no database name that carries its own call Trace. The base
 * constructor takes the exception before the parameters, the reverse of this constructor's order,
 * and the trace starts with an entry point that has no children.
 */
using System;
using System.Collections.Generic;
namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    [Serializable]
    public class PageTransaction : Transaction
    {
        public PageTransaction(
            string token, 
            string methodName,
            string ip,
            DateTime startDateTime, 
            uint time,
            IDictionary<string, string> parameters,
            TransactionException exception)
            : base(
                token, 
                methodName,
                ip,
                TransactionType.Page,
                null,
                startDateTime,
                time,
                exception,
                parameters)
        {
            this.Trace = new Trace();
        }

        public Trace Trace { get; private set; }
    }
}
