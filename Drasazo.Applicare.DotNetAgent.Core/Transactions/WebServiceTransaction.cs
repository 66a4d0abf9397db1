/*
 * A Transaction of type WebService built from a token, method name, start time and a uint time;
 * the other base arguments are null and the parameters start empty.
 */
using System;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    [Serializable]
    public class WebServiceTransaction : Transaction
    {
        public WebServiceTransaction(string token, string methodName, DateTime startTime, UInt32 time) : base(token,
            methodName, null, TransactionType.WebService, null, startTime, time, null, new Dictionary<string, string>())
        {
        }
    }
}
