/*
 * Keeps every transaction of one method in the order it was added and updates running totals on
 * each Add. Percentiles are not stored; they are worked out on request from all stored durations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    /// <summary>
    /// The transactions of one method, with their timing totals.
    /// </summary>
    [Serializable]
    public class TransactionGroup<T> : ITransactionGroup where T : Transaction
    {
        private readonly List<T> _transactions = new List<T>();

        public TransactionGroup(string methodName, TransactionType type)
        {
            MethodName = methodName;
            Type = type;
        }

        public virtual void Add(T transaction)
        {
            var time = transaction.Duration;
            // The first add sets MinTime, because its default of 0 would otherwise stay the
            // minimum forever. MaxTime can start at 0 because durations are unsigned.
            if (_transactions.Count == 0)
            {
                FirstTime = time;
                MinTime = time;
            }
            _transactions.Add(transaction);
            // unchecked lets the uint total wrap around instead of throwing. For example,
            // 4294967295 plus 2 gives 1.
            TotalTime = unchecked(TotalTime + time);
            MaxTime = Math.Max(MaxTime, time);
            MinTime = Math.Min(MinTime, time);
            LastTime = time;
        }

        /// <summary>
        /// Enumerates the stored transactions in the order they were added.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _transactions.GetEnumerator();
        }

        public TransactionType Type { get; private set; }

        public string MethodName { get; private set; }

        public int Hits { get { return _transactions.Count; } }

        public uint TotalTime { get; private set; }

        public uint MaxTime { get; private set; }

        public uint MinTime { get; private set; }

        /// <summary>
        /// Duration of the first transaction added.
        /// </summary>
        public uint FirstTime { get; private set; }

        /// <summary>
        /// Duration of the latest transaction added.
        /// </summary>
        public uint LastTime { get; private set; }

        public uint Per95 { get { return Percentile(95); } }

        public uint Per75 { get { return Percentile(75); } }

        public uint Per50 { get { return Percentile(50); } }

        public uint Per25 { get { return Percentile(25); } }

        public uint Per5 { get { return Percentile(5); } }

        /// <summary>
        /// 0 for an empty group.
        /// </summary>
        private uint Percentile(int p)
        {
            if (_transactions.Count == 0)
                return 0;
            // Each call copies every duration into a new list, so its cost grows with Hits. The
            // double result is truncated toward zero when cast to uint.
            return (uint)new PercentileHelper().evaluate(_transactions.Select(x => (double)x.Duration).ToList(), p);
        }
    }
}
