/*
 * Reads one page request record from a binary stream, splits its URL into a path and query
 * parameters, keeps a trimmed request body as a "payload" parameter, and files the transaction in
 * a group keyed by path. Static counters shared by all instances feed getAverage and
 * getThroughput, and each request is also appended to a per-minute text file and passed to
 * BtmHelper together with the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using log4net;
using Drasazo.Applicare.DotNetAgent.Core.Logging;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    public class PageTransactionCollection : TransactionCollection<PageTransaction, PageTransactionGroup>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PageTransactionCollection));
        private readonly IProfilerDataLocator _dataLocator;
        /// <summary>
        /// txnCount and responseTime only grow and feed getAverage, while transactionsCount is
        /// zeroed by each getThroughput call.
        /// </summary>
        private static double txnCount = 0;
        private static double transactionsCount = 0;
        private static double responseTime = 0;
        private static double last_updated_time = DateTime.Now.To1970TimeSpan().TotalMilliseconds;

        public PageTransactionCollection(IProfilerDataLocator dataLocator)
        {
            this._dataLocator = dataLocator;
        }

        public override PageTransaction ReadTransaction(Stream stream)
        {

            // Fields must be read in exactly this order, and the four error fields follow only
            // when hasError is true; any difference from the writer shifts every later read.
            var token = stream.ReadGuidString();
            var date = stream.ReadDateTime();
            var time = stream.ReadUInt();
            var method = stream.ReadString();
            var ip = stream.ReadString();
            var requestBody = stream.ReadString();
            var hasError = stream.ReadBool();
            TransactionException exception = null;
            if (hasError)
            {
                var errorDate = stream.ReadDateTime();
                var errorText = stream.ReadString();
                var errorCode = stream.ReadInt();
                var errorName = stream.ReadString();
                exception = new TransactionException(errorName, errorCode, errorText, errorDate);
            }

            IDictionary<string, string> parameters = new Dictionary<string, string>();

            // Agent requests skip query and body parsing and are all grouped as applicare_agent
            // further down.
            if (!method.Contains("/applicare_agent/"))
            {
                var queryParts = method.Split('?');
                if (queryParts.Length >= 2)
                {
                    try
                    {
                        // The path is kept before parsing, so it loses its query even if parsing
                        // throws, and anything after a second '?' is dropped.
                        method = queryParts[0];

                        // "/shop/item.aspx?id=5&q=a%20b" gives method "/shop/item.aspx" with
                        // parameters id=5 and q=a b. An item without '=' or a repeated name
                        // throws, and the empty catch keeps the pairs already added and drops the
                        // rest.
                        var query = HttpUtility.UrlDecode(queryParts[1])
                            .Split('&');
                        foreach (var item in query)
                        {
                            var pair = item.Split('=');
                            if (!String.IsNullOrEmpty(pair[0]))
                            {
                                parameters.Add(HttpUtility.UrlDecode(pair[0]), HttpUtility.UrlDecode(pair[1]));
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                if (!String.IsNullOrEmpty(requestBody))
                {
                    try
                    {
                        requestBody = requestBody.Trim().Trim('"');
                        string payload = requestBody;
                        try
                        {
                            // Cuts the body at the first '}' where the number of '{' up to and
                            // including it equals the number of '}' seen so far, so
                            // {"a":{"b":1}}xyz gives {"a":{"b":1}}. With no balanced point, or a
                            // '}' at index 0, the whole body is kept.
                            var closeCount = 0;
                            var shift = 0;
                            do
                            {
                                shift = payload.IndexOf("}", shift);
                                if(shift > 0)
                                {
                                    shift++;
                                    closeCount++;
                                    var openCount = requestBody.Substring(0, shift).Count(x => x == '{');
                                    if (openCount == closeCount)
                                        break;
                                }
                            } while (shift > 0);
                            if (shift > 0)
                                payload = requestBody.Substring(0, shift);
                        }
                        catch(Exception)
                        {
                        }

                        // If the query already had a "payload" parameter, this Add throws and the
                        // outer catch logs the body.
                        if (!String.IsNullOrEmpty(payload))
                            parameters.Add("payload", payload);
                    }
                    catch (Exception parseException)
                    {
                        log.Error(DateTime.Now.ToString() + ": Error while parsing requestBody: " + requestBody + "\r\n" + parseException);
                    }
                }
            }



            if (method.Contains("/applicare_agent/"))
            {
                method = "applicare_agent";
            }

            // The indexer returns null for an unknown path, so the first request for a path
            // creates its group.
            var group = this[method];
            if (group == null)
            {
                group = new PageTransactionGroup(method);
                this.Add(method, group);
            }


            // The counters change before the file write and the group add, so they include this
            // request even if a later step throws.
            txnCount++;
            transactionsCount++;
            responseTime += time;
            var transaction = new PageTransaction(
                token,
                method,
                ip,
                date,
                time,
                parameters,
                exception);

            // Appends one line per request to http/HttpNN.txt under the current directory, where
            // NN is the minute 0–59, so each file is appended to again every hour. The folder is
            // made again if it has gone, so the write cannot lose the transaction.
            var fileName = "http/Http";
            Directory.CreateDirectory("http");
            File.AppendAllText(fileName + DateTime.Now.Minute + ".txt",
                date.ToString("MM/dd/yyyy:HH:mm:ss") + " " +
                time + " " + method + "\n");

            group.Add(transaction);
            BtmHelper.AddBtmTransaction(transaction, stream, null);

            return transaction;
        }

        public static double getAverage()
        {
            if (txnCount > 0)
            {
                // Mean response time since start: times of 100 and 300 give 200; with no
                // transactions the result is 0.
                return ((responseTime)/(txnCount));
            }
            if (txnCount > 1000000)
            {
                txnCount = 0;
                responseTime = 0;
            }
            return 0;
        }

        public static double getThroughput()
        {
            var current_time = DateTime.Now.To1970TimeSpan().TotalMilliseconds;
            // Transactions per second since the previous call, after which the count and the
            // timestamp both reset: 50 requests over 10 s give 5. Two calls within the same
            // millisecond divide by zero, which for doubles gives NaN or infinity rather than an
            // exception.
            var elapsed_time = (current_time - last_updated_time)/1000;
            var throughput = (transactionsCount/elapsed_time);
            transactionsCount = 0;
            last_updated_time = current_time;
            return throughput;
        }
    }
}
