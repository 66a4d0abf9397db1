/*
 * Decodes one sql connection transaction from a stream and files it under a group keyed by its
 * name, creating the group the first time a name appears.
 */
using System;
using System.IO;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    /// <summary>
    /// Reads sql connection transactions and groups them by name.
    /// </summary>
    public class SqlConnectionTransactionCollection : TransactionCollection<SqlConnectionTransaction, SqlConnectionTransactionGroup>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SqlConnectionTransactionCollection));

        /// <summary>
        /// Field order: guid, time, duration, then name. Any failure is logged and yields null.
        /// </summary>
        public override SqlConnectionTransaction ReadTransaction(Stream stream)
        {
            try
            {
                // The reads must follow the writer's field order. A short or malformed stream
                // throws, and control goes to the catch.
                string guid = stream.ReadGuidString();
                DateTime time = stream.ReadDateTime();
                uint duration = stream.ReadUInt();
                string name = stream.ReadString();

                var item = new SqlConnectionTransaction(guid, name, time, duration);
                // A null from the indexer means no group yet exists for this name.
                var group = this[name];
                if (group == null)
                {
                    group = new SqlConnectionTransactionGroup(name);
                    Add(name, group);
                }
                group.Add(item);
                return item;
            }
            catch (Exception e)
            {
                // Failures are logged at Info level, and the fields read so far are dropped.
                log.Info("error while reading sql connection txn " + e);
            }

            return null;
        }
    }
}
