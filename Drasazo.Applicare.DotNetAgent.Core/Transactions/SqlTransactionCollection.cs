/*
 * Reads one SQL call record from the agent stream field by field and groups it by prepared query.
 * It appends a line to a per-minute text log and hands the call to BtmHelper for business and
 * slow-call accounting. Fields must be read in exactly the writer's order, and an error block
 * follows only when the error flag is set.
 */
using System;
using System.IO;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using Drasazo.Applicare.DotNetAgent.Core;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    public class SqlTransactionCollection : TransactionCollection<SqlTransaction, SqlTransactionGroup>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SqlTransactionCollection));

        public override SqlTransaction ReadTransaction(Stream stream)
        {
            try
            {
                // The leading GUID is read only to advance the stream.
                stream.ReadGuidString();
                var date = stream.ReadDateTime();
                var jdbcTime = stream.ReadUInt();
                var preparedQuery = stream.ReadString();
                var sql = stream.ReadString();
                var scope = stream.ReadString();
                var url = stream.ReadString();
                var txnId = stream.ReadGuidString();
                var hasError = stream.ReadBool();
                TransactionException exception = null;
                if (hasError)
                {
                    // The class name is read only to keep the stream aligned.
                    stream.ReadString(); // ex class
                    var message = stream.ReadString();
                    var exceptionDate = stream.ReadDateTime();
                    var stackCount = stream.ReadInt();
                    String stackStr = "";
                    for (var i = 0; i < stackCount; i++)
                    {
                        stackStr += stream.ReadString() + "\n";
                    }
                    exception = new TransactionException(message, 0, stackStr,exceptionDate);
                }

                var group = this[preparedQuery];
                if (group == null)
                {
                    group = new SqlTransactionGroup(preparedQuery);
                    Add(preparedQuery.ToLowerInvariant(), group);
                }

                // The id gets a #sql suffix appended to the transaction GUID.
                var tx = new SqlTransaction(txnId+"#sql", preparedQuery, sql, date, jdbcTime, exception, scope);
                group.Add(tx);

                // One file per minute-of-hour, so the same file is appended to again every hour;
                // the sql folder is made again if it has gone.
                string fileName = "sql/SQL"+DateTime.Now.Minute+".txt";
                Directory.CreateDirectory("sql");
                // Line format: timestamp, time, executed SQL, then the prepared query after "~~";
                // the path is relative to the current directory.
                System.IO.File.AppendAllText(fileName,date.ToString("MM/dd/yyyy:HH:mm:ss")+" "+jdbcTime + " "+ sql + " ~~"+preparedQuery+"\n");
                // No stream is passed, so SQL records never carry trace contexts; the caller text
                // names the transaction id and URL for slowDesc.
                BtmHelper.AddBtmTransaction(tx, "TxnID: "+txnId+". Url: "+url);

                return tx;
            }catch(Exception ex){
                 // Any failure is logged and null is returned, leaving the stream wherever reading
                 // stopped.
                 log.Error("error while reading sql txn "+ex);
            }
            return null;
        }

    }
}
