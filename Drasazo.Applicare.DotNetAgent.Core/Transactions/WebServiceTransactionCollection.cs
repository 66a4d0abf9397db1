/*
 * Reads one web-service transaction record from the profiler stream, files it in a group per code
 * and registers it with BtmHelper. The fields are read in this order: guid, time, duration, code.
 * A read error is logged, the method returns null, and callers must check for it.
 */
using System;
using System.IO;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    public class WebServiceTransactionCollection : TransactionCollection<WebServiceTransaction, WebServiceTransactionGroup>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(WebServiceTransactionCollection));

        public override WebServiceTransaction ReadTransaction(Stream stream)
        {
            try
            {
                string guid = stream.ReadGuidString();
                DateTime time = stream.ReadDateTime();
                uint duration = stream.ReadUInt();
                string code = stream.ReadString();

                var item = new WebServiceTransaction(guid, code, time, duration);

                var group = this[code];
                if (group == null)
                {
                    group = new WebServiceTransactionGroup(code);
                    // A new group is stored under the lower-cased code, while the lookup above
                    // passes the code as it was received.
                    string key = code.ToLowerInvariant();
                    Add(key, group);
                }

                BtmHelper.AddBtmTransaction(item, null);
                group.Add(item);

                return item;
            }
            catch (Exception e)
            {
                log.Info("error while reading webservice txn " + e);
            }

            return null;
        }
    }
}
