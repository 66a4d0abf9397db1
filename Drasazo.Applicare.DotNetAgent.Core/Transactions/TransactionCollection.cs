using System;
using System.Collections.Generic;
using System.IO;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    /// <summary>
    /// One group per key. Keys are compared ignoring case, so a key stored lower-cased is found
    /// by the raw key too.
    /// </summary>
    public abstract class TransactionCollection<TTransaction, TGroup>
        where TTransaction : Transaction
        where TGroup : class
    {
        private readonly Dictionary<string, TGroup> _groups = new Dictionary<string, TGroup>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Null for an unknown key.
        /// </summary>
        public TGroup this[string key]
        {
            get
            {
                TGroup group;
                _groups.TryGetValue(key, out group);
                return group;
            }
        }

        /// <summary>
        /// Throws on a key that is already present.
        /// </summary>
        public void Add(string key, TGroup group)
        {
            _groups.Add(key, group);
        }

        /// <summary>
        /// Reads one record's fields (after its type byte) and files the transaction in its group.
        /// </summary>
        public abstract TTransaction ReadTransaction(Stream stream);
    }
}
