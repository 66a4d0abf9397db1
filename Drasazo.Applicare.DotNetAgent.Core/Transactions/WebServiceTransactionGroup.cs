/*
 * Groups web service transactions under a type that is always WebService.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    [Serializable]
    public class WebServiceTransactionGroup : TransactionGroup<WebServiceTransaction>
    {
        public WebServiceTransactionGroup(string methodName) : base(methodName, TransactionType.WebService)
        {
        }
    }
}
