/*
 * Keeps business-transaction definitions, per-method timing averages and buffered transaction
 * records for the agent. updateBtmConfig downloads the definitions, saves them to btm.config,
 * deserializes them into result and rebuilds the exact-URL prefilter. AddBtmTransaction updates
 * the running average for a method name and decides whether the call is slow. It then matches the
 * call against the definitions, may parse its trace stream into context protos, and appends
 * records to the business or slow list. GetBtmTransactionsProto drains both lists and resets the
 * trace budget. The map, both lists, the warning flag and the byte counter are shared and guarded
 * by _lock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Drasazo.Applicare.DotNetAgent.Core.Logging;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using System.Xml.Serialization;
using com.drasazo.aop.proto;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class BtmHelper
    {

        /// <summary>
        /// Definitions from the last successful download; null before one succeeds, and getBtx
        /// matches nothing while it is null.
        /// </summary>
        public static  BTDefinitions result = null;
        /// <summary>
        /// Only ever replaced as a whole by UpdateBtxDefinitionUrls, never edited in place.
        /// </summary>
        static private List<string> btxDefinitionUrls = new List<string>();

        private static  readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BtmHelper));
        /// <summary>
        /// Running call count and total duration keyed by MethodName, used to derive the average;
        /// nothing here removes entries, so it grows with each distinct name.
        /// </summary>
        private  static Dictionary<String, Stat> btxmap = new Dictionary<String, Stat>();
        static readonly TraceBuilder _traceBuilder = new TraceBuilder();
		static List<TransactionProto> _transactions = new List<TransactionProto>();
        static List<TransactionProto> _slowTraces = new List<TransactionProto>();
        
		/// <summary>
		/// Guards btxmap, both record lists, msgFlag and contentSize.
		/// </summary>
		static readonly object _lock = new object();

        /// <summary>
        /// Lets the over-budget warning be logged once per drain; GetBtmTransactionsProto sets it
        /// back to true.
        /// </summary>
        static bool msgFlag = true;
        /// <summary>
        /// Bytes of trace streams parsed since the last drain, counted as whole stream lengths.
        /// </summary>
        static long contentSize = 0;
        /// <summary>
        /// Trace byte budget: once contentSize reaches it, calls that pass the URL prefilter are
        /// dropped and no new trace is parsed until the next drain.
        /// </summary>
        static long threshold = 5000000;


        /// <summary>
        /// A missing variable makes long.Parse throw on null, and a non-numeric one throws a format
        /// error; both are caught and the default budget stays.
        /// </summary>
        static BtmHelper()
        {
            try
            {
                threshold = long.Parse(Environment.GetEnvironmentVariable("drasazo.btmTrace.Threshold"));
            } catch (Exception ex) {
                  log.Warn("Btm Trace Threshold limit is not set. Default value will be applied");
            }
            log.Info("Btm Threshold : " + threshold);

            log.Info("Drasazo Applicare 9.2.7.2 - Build Date: 29-January-2024 12:15 PM EST");
		}


        public static  BTDefinitions getBtxDefinitions()
        {
            return result;
        }

        /// <summary>
        /// The response is written to the file first and then deserialized back from that same
        /// file, so btm.config always holds whatever the last download returned.
        /// </summary>
        public static  void updateBtmConfig()
        {
            try
            {
		        string btmConfig = Path.Combine(Configuration.AgentDataPath, "btm.config");

	            XmlSerializer s = new XmlSerializer(typeof(BTDefinitions));
		        using (var wc = new WebClient())
		        {
                        Console.WriteLine("url: "+Configuration.ApplicareAddress + "/applicare/dashboard?q=btxnGetAllDefinition&clientId=" + PingUpdateThread.clientId);
                        using (Stream reader = wc.OpenRead(Configuration.ApplicareAddress + "/applicare/dashboard?q=btxnGetAllDefinition&clientId=" + PingUpdateThread.clientId))
                        {
                            using (FileStream writer = new FileStream(btmConfig, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                            {
                                // OpenOrCreate keeps the old bytes, so the file is truncated
                                // first; otherwise a shorter download would leave the tail of the
                                // previous file after the new XML.
                                writer.SetLength(0);
                                writer.Flush();
                                StreamUtils.Copy(reader, writer);
                                // Rewinds to the start so the deserializer reads the content just
                                // copied in rather than hitting end of stream.
                                writer.Position = 0;
                                // DTDs are ignored and no external resources are resolved while
                                // the downloaded XML is read.
                                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                                using (XmlReader xmlReader = XmlReader.Create(writer, settings))
                                {
                                    result = (BTDefinitions)s.Deserialize(xmlReader);
                                }
                                // The prefilter is rebuilt from the new result, so the URL list
                                // and the definitions come from the same download.
                                UpdateBtxDefinitionUrls();
                            }
                        }
		        }
            }
            catch (Exception ex)
            {
                // On any failure the previous result and URL list are kept, though btm.config may
                // already have been rewritten.
                log.Error("Error updating btm.config", ex);
            }
        }

     
        /// <summary>
        /// Builds the lower-cased exact-URL list used as a cheap prefilter before pattern matching;
        /// paused definitions are left out. The list is filled before it replaces the old one, so
        /// readers never see it half built.
        /// </summary>
        private static void UpdateBtxDefinitionUrls()
        {
            var urls = new List<string>();
            foreach (var def in result)
            {
                if (def.isPaused)
                    continue;

                if (def.uris != null)
                {
                    foreach (var uriPattern in def.uris)
                    {
                        urls.Add(uriPattern.uri.ToLower());
                    }
                }
            }
            btxDefinitionUrls = urls;
        }

        /// <summary>
        /// Walks the definitions in list order, skipping paused ones, and returns the first one
        /// with a matching pattern, or null. A pattern matches when its uri is a substring of
        /// MethodName and all its request parameters are present with equal values. For example,
        /// "/cart" matches "/shop/cart/add".
        /// </summary>
        public static BTDefinition getBtx(Transaction transaction)
        {
            var url = transaction.MethodName; 
            BTDefinition found = null;
            if (result != null && url != null)
            {
                foreach (BTDefinition btDef in result)
                {
                   Boolean isCaseInsensitive = btDef.isURINotCaseSensitive;
                    if (btDef.isPaused)
                        continue;
                    if (btDef.uris != null)
                    {
                        Boolean isMatched = false;
                        foreach (UriPattern uri in btDef.uris)
                        {
                            Boolean isUriMatched = false;
                            if (isCaseInsensitive)
                            {
                                // Both sides are lowered, so "/Cart" and "/cart" match only when
                                // the definition is flagged not case-sensitive.
                                if (url.ToLower().Contains(uri.uri.ToLower()))
                                     {
                                        isUriMatched = true;
                                    }
                            }
                            else
                            {
                                if (url.Contains(uri.uri))
                                {
                                    isUriMatched = true;
                                }
                            }
                            // Each pattern's request parameters are ANDed onto that pattern's own
                            // match; any one matching pattern matches the definition.
                            foreach (KeyValuePair<string, string> para in uri.reqParams)
                            {

                                // For example, reqParams {op: buy} keeps the match only if
                                // Parameters has key op with value exactly "buy"; a missing key
                                // fails it.
                                isUriMatched = isUriMatched && ((transaction.Parameters.ContainsKey(para.Key)) && para.Value.Equals(transaction.Parameters[para.Key]));
                            }
                            isMatched = isMatched || isUriMatched;
                        }
                        if (isMatched)
                        {

                            // The first matching definition wins, so definition order decides
                            // between overlapping patterns.
                            found = btDef;
                            break;
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Passes no stream, so calls recorded this way never carry trace contexts.
        /// </summary>
        public static void  AddBtmTransaction(Transaction transaction,String slowDescription)
        {
              BtmHelper.AddBtmTransaction(transaction, null,slowDescription);
        }

        /// <summary>
        /// Decision order: update the average, check the URL prefilter and trace budget, match a
        /// definition and its capture rules, parse the trace if wanted, then append to the business
        /// list, the slow list or both.
        /// </summary>
        public static void AddBtmTransaction(Transaction transaction, Stream stream,String slowDescription)
        {
            try
            {
                Stat stat = null;
                long avg;
                // Request threads share the map, so lookup, add and update run under the lock.
                lock (_lock)
                {
                    if (btxmap.ContainsKey(transaction.MethodName))
                    {
                        stat = btxmap[transaction.MethodName];
                    }
                    if (stat == null)
                    {
                        btxmap.Add(transaction.MethodName, new Stat());
                        stat = btxmap[transaction.MethodName];
                    }
                    // avg uses integer division; for example, durations 100 and 251 give count 2,
                    // time 351 and avg 175.
                    stat.count += 1;
                    stat.time += transaction.Duration;
                    avg = stat.time / stat.count;
                }

                bool isContextAdded = false;
                bool boolTransactionAdded = false;
                String btxName = null;
                /*Triple Avg*/
                bool isSlowTxn = transaction.Duration > (avg * 3);
                // isSlowTxn uses a fixed 3x multiplier, while this flag uses
                // TxnTracingConfig.slowTime. With avg 175, a 600 ms call is slow by 3x because 600
                // > 525. The first call for a name has avg equal to its own duration, so it is
                // never slow by 3x.
                bool isSlowerThanSlowTime = transaction.Duration > (avg * TxnTracingConfig.slowTime);
                // slowDesc is "-" unless the call beats the slowTime multiple; any caller text is
                // appended to the timing sentence.
                string slowDesc =  isSlowerThanSlowTime?("Call time of "+ transaction.Duration + " ms > 3x average duration " +avg+ " ms. "+(slowDescription!=null?slowDescription:"")):"-";
                   
                // Caps the text at 150 characters, cutting any caller text first since it comes
                // last.
                if(slowDesc.Length > 150){
                     slowDesc = slowDesc.Substring(0,150);
                }
                
                // Only names equal, after lowering, to some pattern's uri reach definition
                // matching. Other names skip it but can still become slow traces below.
                if(btxDefinitionUrls.Contains(transaction.MethodName.ToLower())){
                    // At or above the budget, the else branch drops this call entirely.
                    if(contentSize < threshold)
                {
                    BTDefinition BtmObj = BtmHelper.getBtx(transaction);
                    if (BtmObj != null && !String.IsNullOrEmpty(BtmObj.name))
                    {
                        // An SLA value of zero or less disables that check.
                        var boolSlaAvgCondition = (BtmObj.slaAvg > 0 && transaction.Duration > BtmObj.slaAvg);
                        var boolSlaMaxCondition = (BtmObj.slaMax > 0 && transaction.Duration > BtmObj.slaMax);
                        var boolErroredTransaction = transaction.HasError;

                        var isCaptureTransaction = isSlowerThanSlowTime || boolErroredTransaction || boolSlaMaxCondition || boolSlaAvgCondition;
                        // With ignoreSuccessful off, every matched definition is recorded; with it
                        // on, only slow, failed or SLA-breaching calls are.
                        if(!TxnTracingConfig.ignoreSuccessful || isCaptureTransaction){
                        boolTransactionAdded = true;
                        btxName = BtmObj.name;
                        if (stream != null && TxnTracingConfig.tracing)
                        {
                            var onlySlowTxn = TxnTracingConfig.onlySlowTxn;
                            var onlyFailedTxn = TxnTracingConfig.onlyFailedTxn;
                            var onlyAvgTxn = TxnTracingConfig.onlySlaAvg;
                            var onlyMaxTxn = TxnTracingConfig.onlySlaMax;
                            // If any only* flag is set, the trace is kept only when a set flag's
                            // own condition holds; with none set, every recorded call keeps its
                            // trace.
                            if (onlySlowTxn || onlyFailedTxn || onlyAvgTxn || onlyMaxTxn)
                            {
                                isContextAdded = ((onlySlowTxn && isSlowerThanSlowTime) ||
                                    (onlyFailedTxn && boolErroredTransaction) ||
                                    (onlyAvgTxn && boolSlaAvgCondition) ||
                                    (onlyMaxTxn && boolSlaMaxCondition));
                            }
                            else
                            {
                                isContextAdded = true;
                            }
                        }
                    }
                    }
                }else{
                    // Warns once per drain, then returns, so nothing is recorded for this call,
                    // not even on the slow list.
                    lock (_lock)
                    {
                        if(msgFlag){
                            log.Warn(DateTime.Now.ToString()+" Transactions trace exceeds limit. New transactions will be ignored");
                            msgFlag = false;
                        }
                    }
                    return;
                }
                }
                

                IEnumerable<TraceContextProto> tcProtos = null;
                if (stream != null)
                {
                    // Slow calls outside the definitions keep to the same trace budget.
                    if (isContextAdded || (isSlowTxn && contentSize < threshold))
                    { // add trace contexts
                        tcProtos = new List<TraceContextProto>();
                        lock (_lock)
                            contentSize += stream.Length;
                        Trace trace = new Trace();
                        // Parsing starts at the stream's current position.
                        _traceBuilder.MergeTrace(trace, stream, stream.Position);
                        tcProtos = ConvertTrace(trace);

                    }
                }
                if (boolTransactionAdded)
                {
                    // The business record gets contexts only when isContextAdded; a trace parsed
                    // just for slowness is not attached here.
                    AddToList(_transactions, transaction, isContextAdded?tcProtos:null, btxName, isSlowerThanSlowTime,slowDesc);
                }

                if (isSlowTxn)
                { // add to list
                    // The slow record is named by MethodName and carries whatever was parsed,
                    // sharing the same context objects when both lists get this call. Its slowDesc
                    // is "-" when the call is slow by 3x but not by slowTime.
                    AddToList(_slowTraces, transaction, 
                        tcProtos, 
                        transaction.MethodName, 
                        true,slowDesc);
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged; the average update made earlier in the call stays in
                // effect.
                log.Error(DateTime.Now.ToString()+" Unable to save btm",ex);
            }
        }

        /// <summary>
        /// The proto is built outside the lock, and only the append to the shared list is locked.
        /// </summary>
        private static void AddToList(List<TransactionProto> list, Transaction transaction, IEnumerable<TraceContextProto> traceContextProtos, String name, Boolean isSlowTxn,String slowDesc)
        {

            TransactionProto txn = new TransactionProto();
            if (traceContextProtos != null) txn.contexts.AddRange(traceContextProtos);
            txn.duration = transaction.Duration;
            if (!transaction.HasError)
            {
                txn.exception = string.Empty;
            }else{
                var sb = new StringBuilder();
                if (transaction.Exception != null)
                {
                    sb.AppendLine(transaction.Exception.Message);
                    sb.AppendLine(transaction.Exception.Stack);
                }
                txn.exception = sb.ToString();
            }
            txn.name = name;
            txn.methodName = transaction.MethodName;
            txn.slow = isSlowTxn;
            txn.slowDesc = slowDesc;
            txn.ip = transaction.Ip;
            txn.startTime = transaction.StartTime;
            txn.type = "B";
            // The trace token always goes first as _ap_trace_id, followed by every transaction
            // parameter in enumeration order.
            txn.@params.Add(new Parameter
            {
                type = "_ap_trace_id",
                value = transaction.Token
            });
            foreach (var param in transaction.Parameters)
            {
                txn.@params.Add(new Parameter
                {
                    type = param.Key,
                    value = param.Value
                });
            }
            lock (_lock)
            {
                list.Add(txn);
            }
        }

		/// <summary>
		/// Copies both lists into one TransactionList, then clears them and resets msgFlag and
		/// contentSize in the same locked block. Each drain therefore starts a fresh trace budget,
		/// and no record is sent twice.
		/// </summary>
		public static TransactionList GetBtmTransactionsProto()
        {
            TransactionList txnList = new TransactionList();
            txnList.clientId = "" + PingUpdateThread.clientId;
            txnList.server = MachineNameProvider.MachineName;
            lock (_lock){
                if(_transactions.Count > 0){
                    foreach (var txnPr in new List<TransactionProto>(_transactions))
                    {
                        txnList.transactions.Add(txnPr);
                    }
                    log.Info(DateTime.Now.ToString() + " Data logged  " + _transactions.Count);
                }
                foreach (var txnPr in new List<TransactionProto>(_slowTraces))
                {
                    txnList.slowTraces.Add(txnPr);
                }

                _transactions.Clear();
                _slowTraces.Clear();
                msgFlag = true;
                contentSize = 0;
                
            }
            return txnList;
        }

        public Trace GetTrace(PageTransactionGroup group)
        {
            Trace trace = new Trace();
            return trace;
        }

        private static IEnumerable<TraceContextProto> ConvertTrace(Trace trace)
        {
            return ConvertChildrenRecursive(trace.EntryPoint);
        }

        /// <summary>
        /// Depth-first: each child is converted and given its own converted children. The entry
        /// point itself is never emitted, only what lies beneath it.
        /// </summary>
        private static IEnumerable<TraceContextProto> ConvertChildrenRecursive(Call call)
        {
            var items = new List<TraceContextProto>();
            foreach (Call child in call.Children)
            {
                var protoItem = ConvertCall(child);
                protoItem.children.AddRange(ConvertChildrenRecursive(child));
                items.Add(protoItem);
            }
            return items;
        }

        private static TraceContextProto ConvertCall(Call call)
        {
            return new TraceContextProto
            {
                count = (int)call.Hits,
                name = call.FunctionName,
                time = call.Duration,
                startTime = (int)call.StartTime
            };
        }
    }




}
