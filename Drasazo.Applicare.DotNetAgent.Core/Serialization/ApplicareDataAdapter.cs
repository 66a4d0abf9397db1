/*
 * Turns collected transactions into protobuf messages along two paths. updateDataPackets
 * aggregates transactions per case-insensitive method name into summary DataPackets, held in a
 * static list until GetAndClearDataPacketList drains them into one DataPacketList.
 * ConvertTransactions matches each transaction to a business transaction definition by URI
 * substring and flags it slow against a running per-method average. It attaches call trees from
 * the data locator when the tracing settings ask for them, and deletes traces it will not send.
 * The two static collections are shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using log4net;

namespace Drasazo.Applicare.DotNetAgent.Core.Serialization
{
    public class ApplicareDataAdapter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (ApplicareDataAdapter));
        private readonly IProfilerDataLocator _dataLocator;
        private readonly TraceBuilder _traceBuilder;
        /// <summary>
        /// Running count and total duration per exact, case-sensitive method name; entries are only
        /// added, so each average covers every transaction seen since the type was loaded.
        /// </summary>
        private static Dictionary<string, Stat> btxmap = new Dictionary<string, Stat>();
        /// <summary>
        /// Summary packets waiting to be drained by GetAndClearDataPacketList.
        /// </summary>
        private static List<com.drasazo.aop.proto.DataPacket> dataPacketList = new List<com.drasazo.aop.proto.DataPacket>();

        public ApplicareDataAdapter(IProfilerDataLocator dataLocator, TraceBuilder traceBuilder)
        {
            _dataLocator = dataLocator;
            _traceBuilder = traceBuilder;
        }

        /// <summary>
        /// The limit is checked before adding, so the list can overshoot by one batch: at 99,999
        /// packets, a batch that forms 500 groups brings it to 100,499.
        /// </summary>
        public static void updateDataPackets(List<Transaction> transactions)
        {
            if (dataPacketList.Count < 100000)
            {
                dataPacketList.AddRange(ConvertDataPackets(transactions));
            }
            else
            {
                log.Warn("Transaction count reaches the threshold. Further data will be ignored");
            }
        }

        /// <summary>
        /// Copies the buffered packets into the result, then clears the buffer. If anything throws
        /// first, the buffer keeps its packets and an empty list is returned.
        /// </summary>
        public static com.drasazo.aop.proto.DataPacketList GetAndClearDataPacketList()
        {
            try
            {
                var packetList = new com.drasazo.aop.proto.DataPacketList();
                packetList.server = MachineNameProvider.MachineName;

                packetList.list.AddRange(
                    new List<com.drasazo.aop.proto.DataPacket>(dataPacketList)
                    );

                // String concatenation turns the id into text, and a null id becomes "".
                packetList.clientId = "" + PingUpdateThread.clientId;

                dataPacketList.Clear();

                return packetList;
            }
            catch (Exception e)
            {
                log.Error("Error in getting transactions", e);
                return new com.drasazo.aop.proto.DataPacketList();
            }
        }
        /// <summary>
        /// Builds one packet per lower-cased method name, with from and to set to the earliest and
        /// latest start times in the group. Any exception, such as a null MethodName, loses the
        /// whole batch and returns an empty list.
        /// </summary>
        private static List<com.drasazo.aop.proto.DataPacket> ConvertDataPackets(List<Transaction> transactions)
        {
            try
            {
                var packetList = new List<com.drasazo.aop.proto.DataPacket>();

                var grouping = transactions.GroupBy(x => x.MethodName.ToLowerInvariant());
                foreach (var packet in grouping)
                {
                    var dataPacket = new com.drasazo.aop.proto.DataPacket();
                    var minStartTime = packet.Min(x => x.StartTime);
                    var maxStartTime = packet.Max(x => x.StartTime);
                    dataPacket.from = minStartTime;
                    dataPacket.to = maxStartTime;

                    var entry = new com.drasazo.aop.proto.Entry();
                    entry.count = packet.Count();
                    // The name keeps the case of the group's first transaction: "/Home", "/home"
                    // and "/HOME" form one entry with count 3 named "/Home" when that came first.
                    // Names are cut to 2000 characters.
                    entry.name = packet.First().MethodName;
                    if (entry.name.Length > 2000)
                        entry.name = entry.name.Substring(0, 2000);
                    entry.time = packet.Sum(x => x.Duration);

                    entry.min_time = packet.Min(x => x.Duration);
                    entry.max_time = packet.Max(x => x.Duration);

                    entry.type = ConvertHistoryTypeToString(packet.First().Type);
                    // "_" stands in when the first transaction of the group has no database name.
                    entry.database_name = packet.First().DbName != null ? packet.First().DbName : "_";

                    dataPacket.data.Add(entry);
                    packetList.Add(dataPacket);
                }

                return packetList;

            }
            catch (Exception e)
            {
                log.Error("Error converting transactions", e);
                return new List<com.drasazo.aop.proto.DataPacket>();
            }

        }

        public com.drasazo.aop.proto.TransactionList ConvertTransactions(List<Transaction> transactions)
        {
            try
            {
                // With no definitions, the empty list is returned and none of these transactions'
                // traces are deleted.
                var result = BtmHelper.getBtxDefinitions();
                if (result == null)
                {
                    log.Info("Btm definitions not available");
                    return new com.drasazo.aop.proto.TransactionList();
                }

                var packetList = new com.drasazo.aop.proto.TransactionList();
                packetList.server = MachineNameProvider.MachineName;
                var slow = false;

                foreach (var transaction in transactions)
                {
                    var btx = getBtx(result, transaction.MethodName);

                    // Transactions with no matching named definition, and successful ones while
                    // ignoreSuccessful is set, lose their stored trace and are left out.
                    if (btx == null || String.IsNullOrEmpty(btx.name) ||
                        (TxnTracingConfig.ignoreSuccessful && !transaction.HasError))
                    {
                        _dataLocator.DeleteTrace(transaction.Token);
                        continue;
                    }

                    // The current duration is added before the average is taken, so it counts
                    // toward its own threshold.
                    Stat stat = null;
                    if (btxmap.ContainsKey(transaction.MethodName))
                    {
                        stat = btxmap[transaction.MethodName];
                    }
                    if (stat == null)
                    {
                        btxmap.Add(transaction.MethodName, new Stat());
                        stat = btxmap[transaction.MethodName];
                    }
                    stat.count += 1;
                    stat.time += transaction.Duration;

                    // Example: three earlier calls totalling 300 plus this one at 500 give count
                    // 4, time 800 and an integer average of 200. With slowTime 2, 500 > 400, so
                    // the transaction is slow.
                    var avg = stat.time/stat.count;
                    slow = transaction.Duration > avg*TxnTracingConfig.slowTime;

                    var packet = new com.drasazo.aop.proto.TransactionProto();
                    packet.duration = transaction.Duration;
                    // Failed transactions carry the message and stack, each followed by a newline;
                    // a failure with no Exception object sends an empty string.
                    if (!transaction.HasError)
                    {
                        packet.exception = string.Empty;
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        if (transaction.Exception != null)
                        {
                            sb.AppendLine(transaction.Exception.Message);
                            sb.AppendLine(transaction.Exception.Stack);
                        }
                        packet.exception = sb.ToString();
                    }
                    packet.name = btx.name;
                    packet.methodName = transaction.MethodName;
                    packet.slow = slow;
                    packet.slowDesc = "-";
                    packet.ip = transaction.Ip;
                    packet.startTime = transaction.StartTime;
                    packet.type = ConvertTransactionTypeToString(transaction.Type);
                    packetList.transactions.Add(packet);

                    if (packet.slow)
                    {
                        packetList.slowTraces.Add(packet);
                    }

                    // Only Page transactions with tracing on get a call tree. The trace is loaded
                    // when any enabled filter matches, or when no filter flag is set at all;
                    // otherwise it is deleted. Traces of other types are left untouched here.
                    if (transaction.Type == TransactionType.Page && TxnTracingConfig.tracing)
                    {
                        if ((TxnTracingConfig.onlySlowTxn && slow != false) ||
                            (TxnTracingConfig.onlyFailedTxn && transaction.HasError) ||
                            (TxnTracingConfig.onlySlaAvg && btx.slaAvg > 0 && transaction.Duration > btx.slaAvg) ||
                            (TxnTracingConfig.onlySlaMax && btx.slaMax > 0 && transaction.Duration > btx.slaMax) ||
                            (!TxnTracingConfig.onlySlowTxn && !TxnTracingConfig.onlyFailedTxn && !TxnTracingConfig.onlySlaAvg && !TxnTracingConfig.onlySlaMax))
                        {
                            var trace = _dataLocator.LoadTrace(transaction.Token);
                            var traceContextProtos = ConvertTrace(trace);
                            packet.contexts.AddRange(traceContextProtos);
                        }
                        else
                        {
                            _dataLocator.DeleteTrace(transaction.Token);
                        }

                    }
                    // Parameters are added in a fixed order: the transaction's own, then those
                    // from the query string, then the trace token last.
                    foreach (var keyValuePair in transaction.Parameters)
                    {
                        packet.@params.Add(new com.drasazo.aop.proto.Parameter { type = keyValuePair.Key, value = keyValuePair.Value });
                    }

                    if (transaction.Type == TransactionType.Page || transaction.Type == TransactionType.Resource)
                    {
                        // The query string after the first '?' becomes parameters. A piece without
                        // '=' is skipped.
                        var pieces = transaction.MethodName.Split('?');
                        if (pieces.Length > 1)
                        {
                            // Text after a second '?' is dropped, and only the part between the
                            // first and second '=' is kept: "/a?x=1&y&z=2=3" gives x=1 and z=2.
                            var parameterPieces = pieces[1].Split('&');
                            try
                            {
                                foreach (var parameterPiece in parameterPieces)
                                {
                                    var keyValue = parameterPiece.Split('=');
                                    if (keyValue.Length < 2)
                                        continue;
                                    packet.@params.Add(new com.drasazo.aop.proto.Parameter { type = keyValue[0], value = keyValue[1] });
                                }

                            }
                            catch (Exception)
                            {

                            }

                        }
                    }
                    packet.@params.Add(new com.drasazo.aop.proto.Parameter { type = "_ap_trace_id", value = transaction.Token });

                }

                return packetList;
            }
            catch (Exception e)
            {
                log.Error("Error converting data packet", e);
                return new com.drasazo.aop.proto.TransactionList();
            }
        }

        /// <summary>
        /// Returns the first definition that is not paused and has any URI contained in "/" plus
        /// the method name, so the order of definitions decides overlaps. For example, "shop/cart"
        /// matches a URI "/shop". Definitions with null uris are skipped.
        /// </summary>
        private BTDefinition getBtx(BTDefinitions result, String methodName)
        {

            foreach (var btx in result)
            {
                var urinotcase = btx.isURINotCaseSensitive;
                if (!btx.isPaused)
                {
                    if (btx.uris != null)
                    {
                        foreach (var uri in btx.uris)
                        {
                            if (urinotcase)
                            {
                                if (("/" + methodName).ToLower().Contains(uri.uri.ToLower()))
                                {
                                    return btx;
                                }
                            }
                            else
                            {
                                if (("/" + methodName).Contains(uri.uri))
                                {
                                    return btx;
                                }

                            }
                        }
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Summary codes: Page and Http both become "H", and unmapped types fall back to their enum
        /// name.
        /// </summary>
        private static string ConvertHistoryTypeToString(TransactionType transactionType)
        {
            switch (transactionType)
            {
                case TransactionType.Page:
                case TransactionType.Http:
                    return "H";
                case TransactionType.Sql:
                    return "S";
                case TransactionType.WebService:
                    return "W";
                case TransactionType.Errors:
                    return "E";
                default:
                    return transactionType.ToString();
            }
        }

        /// <summary>
        /// Transaction codes differ from the summary ones: Page and Http become "B", and Errors has
        /// no code here, so it is sent as "Errors".
        /// </summary>
        private static string ConvertTransactionTypeToString(TransactionType transactionType)
        {
            switch (transactionType)
            {
                case TransactionType.Page:
                case TransactionType.Http:
                    return "B";
                case TransactionType.Sql:
                    return "S";
                case TransactionType.WebService:
                    return "W";
                default:
                    return transactionType.ToString();
            }
        }

        /// <summary>
        /// The entry point itself is not emitted; the result holds its children, each with its own
        /// subtree nested under it.
        /// </summary>
        private IEnumerable<com.drasazo.aop.proto.TraceContextProto> ConvertTrace(Trace trace)
        {
            return ConvertChildrenRecursive(trace.EntryPoint);
        }

        /// <summary>
        /// Recurses once per level of the call tree, so the recursion depth equals the depth of the
        /// trace.
        /// </summary>
        private IEnumerable<com.drasazo.aop.proto.TraceContextProto> ConvertChildrenRecursive(Call call)
        {
            var contexts = new List<com.drasazo.aop.proto.TraceContextProto>();
            foreach (var callChild in call.Children)
            {
                var context = ConvertCall(callChild);
                context.children.AddRange(ConvertChildrenRecursive(callChild));
                contexts.Add(context);
            }
            return contexts;
        }

        /// <summary>
        /// Hits above int.MaxValue become negative under the default unchecked conversion.
        /// </summary>
        private com.drasazo.aop.proto.TraceContextProto ConvertCall(Call call)
        {
            return new com.drasazo.aop.proto.TraceContextProto
            {
                count = (int) call.Hits,
                name = call.FunctionName,
                time = call.Duration
            };
        }
    }

    /// <summary>
    /// Mutable running totals for one method name, kept in btxmap.
    /// </summary>
    class Stat
    {
        public int count { get; set; }
        public long time { get; set; }

        public Stat()
        {
            count = 0;
            time = 0;
        }
    }
}
