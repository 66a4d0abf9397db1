/*
 * Collects transactions read from a stream, keeps per-minute call counters and hands the buffered
 * data to remoting callers. ReadTransaction decodes one record per call, feeds page and SQL
 * results into addCounter, queues each accepted transaction in _prebranch and records failures as
 * IntellitraceError entries. GetDataPackets, GetSysCallStatus and getIntellitraceErrors each
 * return what has built up and clear it, so a second call returns only what arrived since.
 * ReadTransaction and GetDataPackets both take _lock before lockOnUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using log4net;
using Drasazo.Applicare.DotNetAgent.Core.Logging;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using Drasazo.Applicare.DotNetAgent.Core.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    public class TransactionStorage : MarshalByRefObject
    {
        private readonly object _lock;
        private readonly object _syncCounter;
        private readonly List<Transaction> _prebranch;
        private readonly List<IntellitraceError> _intellitraceErrors;
        private PageTransactionCollection _pageTransactions;
        private SqlTransactionCollection _sqlTransactions;
        private ProfilerDataLocator locator;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TransactionStorage));
        /// <summary>
        /// The field is static, yet every constructor call replaces it with an empty dictionary,
        /// which drops counters gathered through any earlier instance.
        /// </summary>
        private static Dictionary<string, List<Counter>> _counterData;
        /// <summary>
        /// Static sets filled by Assembly records; the constructor never clears or resets them.
        /// </summary>
        private static HashSet<string> _excludedAssemblies = new HashSet<string>();
        private static HashSet<string> _includedAssemblies = new HashSet<string>();
        private string _serverName;
        private readonly Object lockOnUpdate = new Object();
        public TransactionStorage(IProfilerDataLocator dataLocator)
        {
            _lock = new object();
            _syncCounter = new object();
            _pageTransactions = new PageTransactionCollection(dataLocator);
            // The cast requires dataLocator to be a ProfilerDataLocator and throws otherwise.
            locator = (ProfilerDataLocator)dataLocator;
            _sqlTransactions = new SqlTransactionCollection();
            webServiceTransactions = new WebServiceTransactionCollection();
            sqlconnectionTransactions = new SqlConnectionTransactionCollection();
            // Both folders are created relative to the current working directory; a folder that
            // already exists is left as it is.
            Directory.CreateDirectory("http");
            Directory.CreateDirectory("sql");
            _prebranch = new List<Transaction>();
            _intellitraceErrors = new List<IntellitraceError>();
            _counterData = new Dictionary<string, List<Counter>>();
            _serverName = MachineNameProvider.MachineName;
        }
        public override object InitializeLifetimeService()
        {
            // A null lease keeps this remoted object alive for the life of the application domain
            // instead of letting it expire after idle time.
            return null;
        }
        public PageTransactionCollection PageTransactions
        {
            get
            {
                // The lock guards only the read of the field; callers then use the returned
                // collection without holding it.
                lock (_lock)
                {
                    return _pageTransactions;
                }
            }
        }

        public SqlTransactionCollection SqlTransactions
        {
            get
            {
                lock (_lock)
                {
                    return _sqlTransactions;
                }
            }
        }
        public WebServiceTransactionCollection webServiceTransactions { get; private set; }
        public SqlConnectionTransactionCollection sqlconnectionTransactions { get; private set; }
        public void ReadTransaction(Stream transactionStream)
        {
            lock (_lock)
            {
                Transaction newTransaction = null;
                // The first byte selects the record kind, and the branch it chooses reads the rest
                // of the record from the same stream.
                TransactionType type = (TransactionType)(byte)transactionStream.ReadByte();
                switch (type)
                {
                    case TransactionType.Sql:
                        newTransaction = SqlTransactions.ReadTransaction(transactionStream);
                        var sqltran = (SqlTransaction)newTransaction;
                        // SQL calls are counted from this server to the transaction's data source,
                        // under type S.
                        addCounter(_serverName, sqltran.DataSource, "S", newTransaction.Duration, !newTransaction.HasError);
                        break;
                    case TransactionType.Page:
                        newTransaction = PageTransactions.ReadTransaction(transactionStream);
                        // Page requests are counted from Users to this server, under type H.
                        addCounter("Users", _serverName, "H", newTransaction.Duration, !newTransaction.HasError);
                        break;
                    case TransactionType.WebService:
                        newTransaction = this.webServiceTransactions.ReadTransaction(transactionStream);
                        break;
                    case TransactionType.SqlConnection:
                        // Connection records go into their own collection and return here, so they
                        // never reach the buffer, the counters or the error list.
                        this.sqlconnectionTransactions.ReadTransaction(transactionStream);
                        return;
                    case TransactionType.Assembly:
                        // An Assembly record is a bool followed by a name. It adds the name to one
                        // of the static sets and leaves newTransaction null, so nothing else
                        // happens.
                        bool isExcluded = transactionStream.ReadBool();
                        if (isExcluded)
                        {
                            var excludedAssembly = transactionStream.ReadString();
                            _excludedAssemblies.Add(excludedAssembly);
                        }
                        else
                        {
                            var includedAssembly = transactionStream.ReadString();
                            _includedAssemblies.Add(includedAssembly);
                        }
                        break;
                }
                // Transactions whose method name contains applicare_agent are dropped from both
                // the buffer and the error list.
                if ((newTransaction != null) && (!newTransaction.MethodName.Contains("applicare_agent")))
                {
                    // Past 100000 entries, a copy is handed on and the buffer is cleared before
                    // the new entry is added. With 100001 entries buffered, the next record
                    // flushes all of them and leaves the buffer at 1.
                    if (_prebranch.Count > 100000)
                    {
                        lock (lockOnUpdate)
                        {
                            ApplicareDataAdapter.updateDataPackets(new List<Transaction>(_prebranch));
                            _prebranch.Clear();
                        }
                    }
                    _prebranch.Add(newTransaction);
                    try
                    {
                        if (newTransaction.HasError)
                        {

                            var intellitraceError = new IntellitraceError();
                            intellitraceError.serverName = _serverName;
                            intellitraceError.name = newTransaction.MethodName;
                            intellitraceError.ip = newTransaction.Ip;
                            intellitraceError.excepAt = newTransaction.Exception.Time;
                            intellitraceError.errorType = ConvertHistoryTypeToString(newTransaction.Type);
                            intellitraceError.excepReason = newTransaction.Exception.Message;
                            intellitraceError.code = newTransaction.Exception.ErrorCode;
                            intellitraceError.excepCount = 1;
                            intellitraceError.excepStack = newTransaction.Exception.Stack;
                            _intellitraceErrors.Add(intellitraceError);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while reading the error fields skips only the error entry; the
                        // transaction is already buffered.
                        log.Info(DateTime.Now.ToString()+" Error while creating intellitarce errors "+ex);
                    }
                }
            }
        }

        /// <summary>
        /// The key is fromSys, toSys and type joined with no separator. Each key's list holds the
        /// newest bucket first, and a bucket covers 60000 ms from its creation. For example, a
        /// bucket created at 1,000,000 ms still takes a call at 1,060,000, but a call at 1,060,001
        /// starts a new bucket inserted at index 0.
        /// </summary>
        private void addCounter(string fromSys, string toSys, string type, long time, bool success)
        {
            lock (_syncCounter)
            {
                var record = fromSys + toSys + type;
                List<Counter> counterValues = null;
                if (_counterData.ContainsKey(record))
                {
                    counterValues = _counterData[record];
                }
                else
                {
                    _counterData.Add(record, new List<Counter>());
                    counterValues = _counterData[record];
                }
                Counter counter;
                if (counterValues.Count > 0 && (counterValues[0].sysTime + 60000 >= CurrentTimeInMs()))
                {
                    counter = counterValues[0];
                }
                else
                {
                    counter = new Counter();
                    counter.fromSys = fromSys;
                    counter.toSys = toSys;
                    counter.type = type;
                    // min starts at the first time, so the later Math.Min compares against a real
                    // value rather than 0.
                    counter.min = time;
                    counter.sysTime = CurrentTimeInMs();
                    counterValues.Insert(0, counter);
                }
                counter.count++;
                // errors grows only for failed calls, while count, total, max and min take in
                // every call.
                counter.errors = success ? counter.errors : counter.errors + 1;
                counter.total += time;
                counter.max = Math.Max(counter.max, time);
                counter.min = Math.Min(counter.min, time);
            }
        }

        private long CurrentTimeInMs()
        {
            // Milliseconds since the Unix epoch in UTC; the one-minute buckets are measured on
            // this clock.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        /// <summary>
        /// Returns each finished bucket once. Under _syncCounter it moves every entry after index 0
        /// out of each list and keeps the newest bucket, which may still be filling; a list of 3
        /// buckets gives up 2 and keeps 1. The moved counters are joined by their ToString with
        /// commas inside brackets, or the result is null when none were ready.
        /// </summary>
        public string GetSysCallStatus()
        {
            List<Counter> curMinutesLastValuesCopy = new List<Counter>();
            lock (_syncCounter)
            {
                foreach (var srcLists in _counterData) 
                {
                    var count = srcLists.Value.Count;
                    if (count > 1)
                    {
                        for (int i = 1; i < srcLists.Value.Count; i++)
                        {
                            curMinutesLastValuesCopy.Add(srcLists.Value[i]);
                        }
                        srcLists.Value.RemoveRange(1, count - 1);
                    }
                }
            }
            string retVal = "[";
            foreach (var curVal in curMinutesLastValuesCopy)
            {
                retVal += curVal.ToString() + ",";
            }
            if (curMinutesLastValuesCopy.Count > 0)
                retVal = retVal.Substring(0, retVal.Length - 1);
            else
                return null;
            retVal += "]";
            return retVal;
        }

        public com.drasazo.aop.proto.DataPacketList GetDataPackets()
        {
            try
            {
                // _lock is the one ReadTransaction holds while it adds to the list.
                lock (_lock)
                lock (lockOnUpdate)
                {
                    // If this flush throws, Clear is skipped and the buffer is kept for the next
                    // call; the adapter's list is still returned below.
                    ApplicareDataAdapter.updateDataPackets(new List<Transaction>(_prebranch));
                    _prebranch.Clear();
                }
            }
            catch (Exception ex)
            {
                log.Error(DateTime.Now.ToString()+" Error in collecting Datapackets", ex);
            }
            return ApplicareDataAdapter.GetAndClearDataPacketList();
        }

        public List<IntellitraceError> getIntellitraceErrors()
        {
            lock (_lock)
            {
                // Copying and clearing under one lock means each error is returned exactly once.
                List<IntellitraceError> retval = new List<IntellitraceError>(_intellitraceErrors);
                _intellitraceErrors.Clear();
                return retval;
            }
        }
        
        private static string ConvertHistoryTypeToString(TransactionType transactionType)
        {
            // Page and Http both map to H; kinds without a letter fall back to the enum name.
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

        public static HashSet<string> GetExcludedAssemblies()
        {
            // Returns the live shared set rather than a copy, and ReadTransaction keeps adding to
            // it.
            return _excludedAssemblies;
        }

        public static HashSet<string> GetIncludedAssemblies()
        {
            return _includedAssemblies;
        }
    }
}
