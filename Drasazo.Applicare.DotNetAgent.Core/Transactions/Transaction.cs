/*
 * Base for recorded transactions whose properties are set only by the constructor, which turns the
 * start time into whole milliseconds through To1970TimeSpan and may shorten the method name to a
 * URL path.
 */
using System;
using System.Collections.Generic;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
	[Serializable]
	public abstract class Transaction
	{
		protected Transaction(string token, string methodName, string ip, TransactionType type, string dbName, DateTime startTime, uint duration, TransactionException exception, IDictionary<string, string> parameters)
		{
            Token = token;
			Ip = ip;
			Type = type;
			DbName = dbName;
            // Type must be set before this call because convert reads it; swapping the two lines
            // would test the type's default value.
            MethodName = convert(methodName);
			StartTime = (long)startTime.To1970TimeSpan().TotalMilliseconds;
			Duration = duration;
            Exception = exception;
		    Parameters = parameters;
		}

        private string convert(string methodName)
        {
            if (methodName.StartsWith("http://") && !TransactionType.WebService.Equals(Type))
            {
                var uri = new Uri(methodName);
                return uri.AbsolutePath;
            }
            return methodName;
        }

        public bool HasError { get { return Exception != null; } }

        public TransactionException Exception { get; private set; }

		public string MethodName { get; private set; }

		public string Ip { get; private set; }

		public string DbName { get; private set; }

		public TransactionType Type { get; private set; }

		public string Token { get; private set; }

		public uint Duration { get; private set; }

		public long StartTime { get; private set; }

	    public IDictionary<string, string> Parameters { get; private set; }
	}
}
