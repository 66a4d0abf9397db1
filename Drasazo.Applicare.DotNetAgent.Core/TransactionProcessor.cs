/*
 * Runs the agent's background work on three long-lived background threads started by the
 * constructor. Callers hand UnmanagedArray buffers to Push. One thread drains that lock-guarded
 * queue, feeding each buffer's stream to TransactionStorage.ReadTransaction and disposing the
 * buffer afterwards. A second thread calls BtmHelper.updateBtmConfig every minute. The third waits
 * for PingUpdateThread.serverInfo to be set, then each minute starts two short-lived threads that
 * POST protobuf-encoded OS and memory history to the data collector, and adds application-server
 * data to the storage passed in. Dispose aborts the three long-lived threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;

using Drasazo.Applicare.DotNetAgent.Core.Logging;
using log4net.Core;
using log4net;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using Drasazo.Applicare.DotNetAgent.Core.Serialization;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using Drasazo.Applicare.DotNetAgent.Core.Stats;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class TransactionProcessor : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TransactionProcessor));

        /// <summary>
        /// Shared by Push callers and the processing thread; every access locks on the queue
        /// itself.
        /// </summary>
        private readonly Queue<UnmanagedArray> _arrays;
        private readonly Thread _processingThread, _readBTMConfigThread, _readOSHistThread;
        private readonly TransactionStorage _transactionStorage;
        private readonly OSHistoryStorage _osHistoryStorage;
        private readonly MemHistoryStorage _memHistoryStorage;
        private readonly AppServerHistoryStorage _appServerHistoryStorage;

        public TransactionProcessor(TransactionStorage transactionStorage, OSHistoryStorage oSHistoryStorage, MemHistoryStorage memHistoryStorage, AppServerHistoryStorage appServerHistoryStorage)
        {
            _transactionStorage = transactionStorage;
            _osHistoryStorage = oSHistoryStorage;
            _memHistoryStorage = memHistoryStorage;
            _appServerHistoryStorage = appServerHistoryStorage;
            _arrays = new Queue<UnmanagedArray>();
            // Threads start in the constructor, so processing begins as soon as the object exists.
            // They are background threads, so they do not keep a stopped host alive.
            _processingThread = new Thread(BeginProcess) { IsBackground = true };
            _processingThread.Start();
            _readBTMConfigThread = new Thread(ReadBTMConfig) { IsBackground = true };
            _readBTMConfigThread.Start();
            _readOSHistThread = new Thread(readOSHist) { IsBackground = true };
            _readOSHistThread.Start();
        }

        /// <summary>
        /// Hands ownership of array to this processor, whose processing thread disposes it after
        /// reading. The queue has no bound, so Push never waits beyond the lock.
        /// </summary>
        public void Push(UnmanagedArray array)
        {
            lock (_arrays)
            {
                _arrays.Enqueue(array);
            }
        }

        /// <summary>
        /// Returns null instead of blocking when the queue is empty, which BeginProcess treats as
        /// idle.
        /// </summary>
        private UnmanagedArray Pop()
        {
            lock (_arrays)
            {
                return _arrays.Count > 0 ? _arrays.Dequeue() : null;
            }
        }
        private void BeginProcess()
        {
            while (true)
            {
                try
                {
                    // Polls the queue: when idle it sleeps one second, so a newly pushed array can
                    // wait up to about a second.
                    var array = Pop();
                    if (array == null)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    // The using statements unwind in reverse order, so the stream is disposed
                    // before the array it was opened from.
                    using (array)
                    using (var stream = array.OpenRead())
                    {
                        _transactionStorage.ReadTransaction(stream);
                    }
                }
                catch (Exception e)
                {
                    // The failing array has already been disposed by its using block, so it is
                    // dropped; the loop pauses a second before continuing.
                    log.Error("error processing transaction ", e);
                    Thread.Sleep(1000);
                }
            }
        }


        /// <summary>
        /// Refreshes the BTM configuration right at startup and then once a minute.
        /// </summary>
        private void ReadBTMConfig()
        {
            while (true)
            {
                BtmHelper.updateBtmConfig();
                Thread.Sleep(60000);
            }            
        }


        private void readOSHist()
        {
            while (true)
            {
                try
                {
                    // Nothing is collected or posted until serverInfo is set; the loop keeps
                    // checking once a minute.
                    if (PingUpdateThread.serverInfo != null)
                    {
                        // Each post runs on its own new thread, so a slow collector (up to the 15
                        // second timeout) does not delay this loop. These threads are not tracked,
                        // and Dispose does not stop them.
                        new Thread(postHeapData).Start();
                        new Thread(postOsData).Start();
                        // Unlike the OS and memory data, application-server data is only stored
                        // locally here.
                        _appServerHistoryStorage.add(MemoryStats.getInstance().getCurrentManagementInfoData().calcAppServerData());

                    }
                    Thread.Sleep(60000);
                }
                catch (Exception e)
                {
                    log.Error(e.Message + " : error reading stats from applicare " + e.StackTrace);
                    Thread.Sleep(60000);
                }
            }            
        }

        private void postOsData()
        {
            try
            {
                
                var osHistoryData = Stats.PerformanceStats.getInstance().getCurrentDetails();
                com.drasazo.aop.proto.OSHistoryDataList list = Drasazo.Applicare.DotNetAgent.Core.Serialization.OSHistoryDataAdapter.convertToProto(osHistoryData, ProfilerManager.sessionId);
                Console.WriteLine("url: " + ProfilerManager.dataCollectorUrl + "/data?q=osHistData&serverName=" + ProfilerManager.serverName);
                // POSTs to dataCollectorUrl + /data?q=osHistData&serverName=serverName; the body
                // is the protobuf-encoded list, even though the content type is text/plain.
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)(System.Net.HttpWebRequest.Create(ProfilerManager.dataCollectorUrl + "/data?q=osHistData&serverName=" + ProfilerManager.serverName));
                req.Timeout = 15 * 1000;
                req.Method = "POST";
                req.ContentType = "text/plain";
                using (System.IO.Stream outputStream = req.GetRequestStream())
                {
                    ProtoBuf.Serializer.Serialize<com.drasazo.aop.proto.OSHistoryDataList>(outputStream, list);
                }

                // The response body is read in full and discarded. An HTTP error status surfaces
                // from GetResponse as a WebException, which the catch below logs.
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)req.GetResponse())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to post os data", e);
            }
        }


        private void postHeapData()
        {
            try
            {
                // Wraps the single current memory sample in a one-item list, because the adapter
                // converts lists.
                var memData = MemoryStats.getInstance().getCurrentManagementInfoData().calcMemoryData();
                List<ManagementInfoData> listManagement = new List<ManagementInfoData>();
                listManagement.Add(memData);
                com.drasazo.aop.proto.DotNetMemHistoryDataList list = MemHistoryDataAdapter.convertToProto(listManagement, ProfilerManager.sessionId);
                Console.WriteLine("url: " + ProfilerManager.dataCollectorUrl + "/data?q=heapHistData&serverName=" + ProfilerManager.serverName + "&serverId=" + PingUpdateThread.serverInfo.rl);
                // Same request shape as postOsData, but to heapHistData, with serverId taken from
                // PingUpdateThread.serverInfo.rl.
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)(System.Net.HttpWebRequest.Create(ProfilerManager.dataCollectorUrl + "/data?q=heapHistData&serverName=" + ProfilerManager.serverName + "&serverId=" + PingUpdateThread.serverInfo.rl));
                req.Timeout = 15 * 1000;
                req.Method = "POST";
                req.ContentType = "text/plain";
                using (System.IO.Stream outputStream = req.GetRequestStream())
                {
                    ProtoBuf.Serializer.Serialize<com.drasazo.aop.proto.DotNetMemHistoryDataList>(outputStream, list);
                }

                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)req.GetResponse())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to post os data", e);
            }
        }

        /// <summary>
        /// Abort raises ThreadAbortException inside each thread. BeginProcess's catch sees it, but
        /// the runtime rethrows it at the end of that catch, so the loop still ends.
        /// </summary>
        public void Dispose()
        {
            log.Warn("Transaction processor disposed");
            if (_processingThread.IsAlive)
            {
                _processingThread.Abort();
            }
            if (_readOSHistThread.IsAlive)
            {
                _readOSHistThread.Abort();
            }
            if (_readBTMConfigThread.IsAlive)
            {
                _readBTMConfigThread.Abort();
            }
        }
    }
}
