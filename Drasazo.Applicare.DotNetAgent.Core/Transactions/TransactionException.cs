/*
 * Holds the details of an exception seen in a traced call. All values are set once through the
 * constructor and cannot be changed afterwards.
 */
using System;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    [Serializable]
    public class TransactionException
    {
        public TransactionException(string message, int errorCode, string stack, DateTime date)
        {
            Message = message;
            ErrorCode = errorCode;
            Stack = stack;
            Date = date;
        }

        public string Stack { get; private set; }

        public DateTime Date { get; private set; }

        /// <summary>
        /// Converts Date with To1970TimeSpan and truncates its total milliseconds to long.
        /// </summary>
        public long Time { get { return (long)Date.To1970TimeSpan().TotalMilliseconds; } }

        public string Message { get; private set; }

        public int ErrorCode { get; private set; }
    }
}
