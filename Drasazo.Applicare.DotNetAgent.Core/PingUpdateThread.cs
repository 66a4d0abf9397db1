/*
 * Runs a background poll that posts a ping with this server's name to the central address every 15
 * seconds and reads back a flat JSON object of change markers. Each marker is compared with the
 * copy kept in a static field from the previous ping. A difference starts the matching task,
 * mostly on its own thread: re-reading the data collector URL, posting an mbean snapshot, posting
 * or fetching trace package lists, reloading profiling config, refreshing alerts, and posting
 * network and process snapshots. Server info is fetched while no NET_CONN marker has been seen,
 * and again whenever it changes. The markers are static, so every instance and every loop shares
 * them.
 */
using System;
using System.Text;
using System.Threading;
using log4net;
using System.Net;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using System.IO;
using System.Xml;
using System.Data;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using System.Data.Common;
using System.Net.NetworkInformation;
using System.Timers;
using Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class PingUpdateThread
    {
        /// <summary>
        /// Host name read once when the type loads. updateProfilingConfig matches it against the
        /// "txn-" element name in aop.xml, while the ping and snapshot URLs use
        /// ProfilerManager.serverName instead.
        /// </summary>
        public static String serverName = MachineNameProvider.MachineName;        
        private static readonly ILog log = LogManager.GetLogger(typeof(PingUpdateThread));
        /// <summary>
        /// Last NET_CONN marker seen. It stays null until a reply carries a non-null value, and
        /// while it is null every ping also starts a server info fetch.
        /// </summary>
        public static String NET_CONN = null;
        private static String PROPS = null;
        /// <summary>
        /// Starts as "init" rather than null, so the first reply triggers an mbean snapshot even
        /// when that reply carries no CONFIG value.
        /// </summary>
        private static String CONFIG = "init";
        private static String INT_PKGS = null;
        private static String aspects = null;
        private static String INT_PKGS_SAVE = null;
        /// <summary>
        /// Last parsed server info. It is replaced only after a non-empty getServerInfo reply
        /// parses without error, so readers may see null until then.
        /// </summary>
        public static ServerInfo serverInfo = null;
        public static String ALERTS_DEF = null;
        private static String NETWORK_SNAP = null;
        private static String PROCESS_SNAP = null;
        /// <summary>
        /// Copy of serverInfo.clientId, set in the same step that writes the machine environment
        /// variable "DotnetAgent.clientId". It stays zero until the first successful fetch.
        /// </summary>
        public static long clientId = 0;
        /// <summary>
        /// Server info fetch delegate, built the first time it is needed and reused afterwards.
        /// Each use still starts a new thread.
        /// </summary>
        private static ThreadStart serverInfoUpdate;
        /// <summary>
        /// Starts one background thread that never ends; the host keeps the process alive, so it
        /// can exit once stopped. Calling this twice starts two independent ping loops that share
        /// the same static markers.
        /// </summary>
        public void initialize()
        {
            new Thread(() =>
            {
                // Each pass does one ping. Any exception from the ping or from the synchronous
                // steps is logged by the outer catch, and the loop carries on after the sleep.
                while (true)
                {
                    try
                    {
                        //PING
                        Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/agent?q=ping");
                        // The 15 second Timeout bounds how long GetRequestStream and GetResponse
                        // wait before throwing.
                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Configuration.ApplicareAddress + "/applicare/agent?q=ping");
                        webRequest.Timeout = 15000;
                        webRequest.Method = "POST";
                        webRequest.ContentType = "text/plain";
                        webRequest.Headers.Add("token", "<AGENT_TOKEN>");
                        // The body must be written and the stream closed before GetResponse, which
                        // completes the request and waits for the reply.
                        Stream dataStream = webRequest.GetRequestStream();
                        // The body is JSON built by concatenation, e.g. {"serverName": "web1",
                        // "reqInitTime" : "<ms>"}. reqInitTime is the local time through the
                        // To1970TimeSpan extension, cut to whole milliseconds and sent as a
                        // string.
                        String body = "{\"serverName\": \"" + ProfilerManager.serverName + "\", \"reqInitTime\" : \""+ (long)System.DateTime.Now.To1970TimeSpan().TotalMilliseconds+"\"}";
                        byte[] sendData = Encoding.UTF8.GetBytes(body);
                        dataStream.Write(sendData, 0, sendData.Length);
                        dataStream.Close();

                        //Execute
                        string res;
                        // The using blocks dispose the response and the reader. The whole body is
                        // read before any marker is examined.
                        using (HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse())
                        using (StreamReader sr = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            res = sr.ReadToEnd();
                        }
                        bool netConUpdated = false;

                        //Set config
                        if (res != null)
                        {
                            // parseJson sets only the keys that are present with a non-null value.
                            // Every other field keeps whatever a new ConfigModifiedInfo holds, and
                            // that value is what gets compared with the stored marker below.
                            ConfigModifiedInfo modifiedInfo = parseJson(res);

                            //Update config values
                            if (modifiedInfo.PROPS != null && PROPS != modifiedInfo.PROPS)
                            {
                                //Update   
                                 new Thread(()=>{ProfilerManager.updateDataCollectorUrl(); }).Start(); ;
                            }

                            // Unlike PROPS and NET_CONN, there is no null guard here. Any
                            // difference, including one caused by the key being absent, posts a
                            // fresh mbean snapshot.
                            if (CONFIG != modifiedInfo.CONFIG)
                            {
                                // The snapshot is posted on its own thread and the marker is
                                // stored straight away, so a failed post is not repeated until
                                // CONFIG changes again.
                                new Thread(updateMbeanSnaps).Start();
                                CONFIG = modifiedInfo.CONFIG;
                            }

                            // PROPS is stored whatever the reply held, absent values included. For
                            // example, "a", then a reply without PROPS, then "a" again starts the
                            // URL update twice.
                            PROPS = modifiedInfo.PROPS;

                            // NET_CONN only ever moves to non-null values, so a reply without it
                            // never clears it. netConUpdated flags this pass so the server info
                            // fetch below runs for the change.
                            if (modifiedInfo.NET_CONN != null && NET_CONN != modifiedInfo.NET_CONN)
                            {
                                netConUpdated = true;
                                NET_CONN = modifiedInfo.NET_CONN;
                            }

                            // The local trace inclusion list is posted on a separate thread, and
                            // the marker advances immediately.
                            if (INT_PKGS != modifiedInfo.INT_PKGS)
                            {
                                new Thread(updateIntellitracePackagesConfig).Start();
                                INT_PKGS = modifiedInfo.INT_PKGS;
                            }

                            // updateProfilingConfig runs on the ping thread itself, so the next
                            // ping waits for it. It catches its own exceptions, so the aspects
                            // marker is stored even when the reload failed.
                            if (aspects != modifiedInfo.ASPECTS)
                            {
                                updateProfilingConfig();                                
                                aspects = modifiedInfo.ASPECTS;
                            }

                            // This marker works in the other direction from INT_PKGS: it pulls the
                            // trace package config from the central address and applies it
                            // locally.
                            if (INT_PKGS_SAVE != modifiedInfo.INT_PKGS_SAVE)
                            {
                                new Thread(getIntellitracePackagesConfig).Start();
                                INT_PKGS_SAVE = modifiedInfo.INT_PKGS_SAVE;
                            }

                            if (ALERTS_DEF != modifiedInfo.ALERTS_DEF)
                            {
                                // The field is stored before the job's thread starts, so the
                                // public ALERTS_DEF already holds the new value when updateAlerts
                                // begins.
                                ALERTS_DEF = modifiedInfo.ALERTS_DEF;
                                new Thread(new AlertsMonitorJob().updateAlerts).Start();
                            }

                            // The snapshot runs synchronously and only when the marker differs,
                            // because && short-circuits. The marker is stored only when the call
                            // returns true, so a snapshot that could not be downloaded is tried
                            // again on the next ping.
                            if (NETWORK_SNAP != modifiedInfo.NETWORK_SNAP && takeNetworkSnapsAndPost())
                            {
                                NETWORK_SNAP = modifiedInfo.NETWORK_SNAP;
                            }

                            // The processes snapshot follows the same rule: it is attempted on a
                            // change, and the marker is stored only on a true result.
                            if (PROCESS_SNAP != modifiedInfo.PROCESS_SNAP && takeProcessesSnapAndPost())
                            {
                                PROCESS_SNAP = modifiedInfo.PROCESS_SNAP;
                            }
                        }

                        // This is true on every pass until a NET_CONN value arrives, and on the
                        // pass where it changes. So while NET_CONN is still null, a new fetch
                        // thread starts every 15 seconds.
                        if (NET_CONN == null || netConUpdated)
                        {
                            if(serverInfoUpdate == null)
                            {
                                // The lambda reads and writes only static members, so one cached
                                // delegate serves all later runs.
                                serverInfoUpdate = () =>
                                {
                                    try
                                    {
                                        Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/agent?q=getServerInfo&serverName=" + ProfilerManager.serverName);
                                        HttpWebRequest webRequest1 = (HttpWebRequest)WebRequest.Create(Configuration.ApplicareAddress + "/applicare/agent?q=getServerInfo&serverName=" + ProfilerManager.serverName);
                                        webRequest1.Timeout = 15000;
                                        webRequest1.Headers.Add("token", "<AGENT_TOKEN>");
                                        webRequest1.Method = "POST";
                                        // Declares an empty body, since nothing is written to the
                                        // request stream of this POST.
                                        webRequest1.ContentLength = 0;
                                        string jsonString;
                                        using (HttpWebResponse httpResponse1 = (HttpWebResponse)webRequest1.GetResponse())
                                        using (StreamReader sr1 = new StreamReader(httpResponse1.GetResponseStream()))
                                        {
                                            jsonString = sr1.ReadToEnd();
                                        }
                                        // An empty reply leaves serverInfo, clientId and the
                                        // environment variable as they were.
                                        if (!String.IsNullOrEmpty(jsonString))
                                        {
                                            // parseServerInfoJson throws if rl or clientId is not
                                            // a number. The catch below logs it and the previous
                                            // serverInfo stays.
                                            serverInfo = parseServerInfoJson(jsonString);
                                            clientId = serverInfo.clientId;
                                            // The Machine target stores the variable for the whole
                                            // machine, not just this process, which on Windows
                                            // normally needs administrative rights. A failure here
                                            // lands in the catch after serverInfo and clientId
                                            // have already been updated.
                                            Environment.SetEnvironmentVariable("DotnetAgent.clientId",serverInfo.clientId.ToString(), EnvironmentVariableTarget.Machine);
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        log.Error(DateTime.Now.ToString() + "Failed to get server info", e);
                                    }
                                };
                            }
                            new Thread(serverInfoUpdate).Start();                            
                        }                        
                    }
                    catch (Exception e)
                    {
                        // Logs any failure of this pass, such as a failed ping. Markers not yet
                        // reached in this pass keep their old values and are compared again on the
                        // next ping.
                        log.Error(DateTime.Now.ToString() + " Failed to Update Sensors info", e);
                    }
                    finally
                    {
                        // Sleeping in finally makes every pass wait 15 seconds, whether it
                        // succeeded or failed, so an unreachable server is retried at that pace
                        // rather than in a tight loop.
                        Thread.Sleep(15000);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Downloads the network connection list from the local endpoint on port 8500 and forwards
        /// it to the data collector. It returns true once a non-empty list has been downloaded,
        /// which the ping loop uses to decide whether to store NETWORK_SNAP.
        /// </summary>
        private bool takeNetworkSnapsAndPost()
        {
            bool sent = false;
            try
            {
                string data;
                using (WebClient client = new WebClient()) // WebClient class inherits IDisposable
                {
                    client.Credentials = new NetworkCredential("<USERNAME>", "<PASSWORD>");                    
                    // DownloadString throws WebException when the local endpoint does not answer.
                    // That case is swallowed below and returns false.
                    data = client.DownloadString("http://localhost:8500/networkConnections");
                }

                // An empty download returns false, so the caller tries again on the next ping.
                if (!String.IsNullOrEmpty(data))
                {
                    // sent is set before the post. A failure while posting, such as a swallowed
                    // WebException, therefore still returns true and the marker advances.
                    sent = true;
                    Console.WriteLine("url: " + ProfilerManager.dataCollectorUrl + "/data?q=networkSnaps&serverName=" + ProfilerManager.serverName);
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(ProfilerManager.dataCollectorUrl + "/data?q=networkSnaps&serverName=" + ProfilerManager.serverName);
                    webRequest.Timeout = 15000;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "text/xml; charset=UTF-8";
                    Stream dataStream = webRequest.GetRequestStream();
                    byte[] sendData = Encoding.UTF8.GetBytes(data);
                    dataStream.Write(sendData, 0, sendData.Length);
                    dataStream.Close();
                    // The collector's reply is read and discarded; only the absence of an
                    // exception matters.
                    HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                    StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                    var resXml = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    httpResponse.Close();
                }
            }
            catch (WebException)
            {

                //pass. Do nothing
            }
            catch (Exception e)
            {
                // Other errors are logged at Info level. Like web errors, they return whatever
                // sent held when the exception was thrown.
                log.Info(DateTime.Now.ToString() + ". Failed to take network snap."+e.Message);
            }

            return sent;
        }

        /// <summary>
        /// Same steps as takeNetworkSnapsAndPost for the local /procs list, posted as
        /// processesSnaps. A true result means a non-empty list was downloaded, not that the post
        /// succeeded.
        /// </summary>
        private bool takeProcessesSnapAndPost()
        {
            bool sent = false;
            try
            {
                string data;
                using (WebClient client = new WebClient()) // WebClient class inherits IDisposable
                {
                    client.Credentials = new NetworkCredential("<USERNAME>", "<PASSWORD>");
                    data = client.DownloadString("http://localhost:8500/procs");
                }

                if (!String.IsNullOrEmpty(data))
                {
                    sent = true;
                    Console.WriteLine("url: " + ProfilerManager.dataCollectorUrl + "/data?q=processesSnaps&serverName=" + ProfilerManager.serverName);
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(ProfilerManager.dataCollectorUrl + "/data?q=processesSnaps&serverName=" + ProfilerManager.serverName);
                    webRequest.Timeout = 15000;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "text/xml; charset=UTF-8";
                    Stream dataStream = webRequest.GetRequestStream();
                    byte[] sendData = Encoding.UTF8.GetBytes(data);
                    dataStream.Write(sendData, 0, sendData.Length);
                    dataStream.Close();
                    HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                    StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                    var resXml = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    httpResponse.Close();
                }
            }
            catch (WebException)
            {

                //pass. Do nothing
            }
            catch (Exception e)
            {
                log.Info(DateTime.Now.ToString() + ". Failed to take processes snap." + e.Message);
            }
            return sent;
        }

        /// <summary>
        /// Posts the list from ExclusionsProvider.GetTraceInclusionsExclusionsList to the data
        /// collector as intellitraceSnap. An empty list sends nothing, and errors are logged
        /// without a retry.
        /// </summary>
        private void updateIntellitracePackagesConfig()
        {
            try
            {
                string data;
                data = ExclusionsProvider.GetTraceInclusionsExclusionsList();

                if (!String.IsNullOrEmpty(data))
                {
                    Console.WriteLine("url: " + ProfilerManager.dataCollectorUrl + "/data?q=intellitraceSnap&serverName=" + ProfilerManager.serverName);
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(ProfilerManager.dataCollectorUrl + "/data?q=intellitraceSnap&serverName=" + ProfilerManager.serverName);
                    webRequest.Timeout = 15000;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "text/xml; charset=UTF-8";
                    Stream dataStream = webRequest.GetRequestStream();
                    byte[] sendData = Encoding.UTF8.GetBytes(data);
                    dataStream.Write(sendData, 0, sendData.Length);
                    dataStream.Close();
                    HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                    StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                    var resXml = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    httpResponse.Close();
                }
            }
            catch (Exception e)
            {
                log.Error(DateTime.Now.ToString() + ". Failed to update intellitrace config.", e);
            }
        }

        /// <summary>
        /// Pulls the config with a GET from the central address, not the data collector. A
        /// non-empty body goes to ExclusionsProvider.UpdateTraceInclusionsExclusionsList; an empty
        /// one leaves the local list untouched.
        /// </summary>
        private void getIntellitracePackagesConfig()
        {
            try
            {
                Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/data?q=getIntellitraceConfig&serverName=" + ProfilerManager.serverName);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Configuration.ApplicareAddress + "/applicare/data?q=getIntellitraceConfig&serverName=" + ProfilerManager.serverName);
                webRequest.Timeout = 15000;
                webRequest.Method = "GET";
                webRequest.ContentType = "text/xml; charset=UTF-8";
                HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                var data = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                httpResponse.Close();
                if (!String.IsNullOrEmpty(data))
                {
                    ExclusionsProvider.UpdateTraceInclusionsExclusionsList(data);
                }
                
            }
            catch (Exception e)
            {
                log.Error(DateTime.Now.ToString() + ". Failed to getIntellitraceConfig.", e);
            }
        }

        /// <summary>
        /// Posts the mbean types and names from MbeanHelper to the data collector as mbeanSnaps.
        /// Unlike the other posts there is no empty check, so an empty result is still sent.
        /// </summary>
        private void updateMbeanSnaps()
        {
            try
            {
                var data = MbeanHelper.getMbeansTypesAndNamesForSnap();

                Console.WriteLine("url: " + ProfilerManager.dataCollectorUrl + "/data?q=mbeanSnaps&serverName=" + ProfilerManager.serverName);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(ProfilerManager.dataCollectorUrl + "/data?q=mbeanSnaps&serverName=" + ProfilerManager.serverName);
                webRequest.Timeout = 15000;
                webRequest.Method = "POST";
                webRequest.ContentType = "text/xml; charset=UTF-8";
                Stream dataStream = webRequest.GetRequestStream();
                byte[] sendData = Encoding.UTF8.GetBytes(data);
                dataStream.Write(sendData, 0, sendData.Length);
                dataStream.Close();                
                HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                var resXml = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                httpResponse.Close();
            }
            catch (Exception e)
            {
                log.Error(DateTime.Now.ToString() + ". Failed to update mbeansnaps.", e);
            }
        }

        /// <summary>
        /// Reloads profiling settings from Configuration.MasterConfUrl and applies them in four
        /// places: machine environment variables, running profilee controllers, aop.xml under
        /// AgentDataPath, and the static TxnTracingConfig. If the fetch or deserialization fails,
        /// none of them change.
        /// </summary>
        public void updateProfilingConfig()
        {
            try
            {                
                //Get master conf
                Console.WriteLine("url: " + Configuration.MasterConfUrl);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Configuration.MasterConfUrl);
                webRequest.Timeout = 15000;
                webRequest.Method = "GET";
                HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                // The raw XML is kept exactly as fetched, because it is both deserialized and
                // written unchanged to aop.xml.
                string resXml = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                httpResponse.Close();

                //Update new profiling state and save aop.xml
                Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities.Applicare appConfig = Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities.Applicare.Deserialize(resXml);

                // Each flag is looked up for this host; true maps to START and false to STOP.
                var hostName = MachineNameProvider.MachineName;

                ProfilerState newSqlProfilingState = appConfig.GetIsSqlProfilingEnabled(hostName) ? ProfilerState.START : ProfilerState.STOP;
                ProfilerState newHttpProfilingState = appConfig.GetIsHttpProfilingEnabled(hostName) ? ProfilerState.START : ProfilerState.STOP;
                ProfilerState newEumProfilingState = appConfig.GetIsEumProfilingEnabled(hostName) ? ProfilerState.START : ProfilerState.STOP;
                ProfilerState newEumJsErrorProfilingState = appConfig.GetIsEumJsErrorProfilingEnabled(hostName) ? ProfilerState.START : ProfilerState.STOP;


                // The states are stored as enum names, e.g. "START", in machine-level variables,
                // so they outlive this process.
                Environment.SetEnvironmentVariable("DotnetAgent.sqlProfilingState", newSqlProfilingState.ToString(), EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable("DotnetAgent.httpProfilingState", newHttpProfilingState.ToString(), EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable("DotnetAgent.eumProfilingState", newEumProfilingState.ToString(), EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable("DotnetAgent.eumJsErrorProfilingEnabled", newEumJsErrorProfilingState.ToString(), EnvironmentVariableTarget.Machine);


                // Only HTTP and SQL states reach running controllers. The EUM states are delivered
                // only through the environment variables. The table is locked as the server locks
                // it while processes come and go.
                lock (ProfilerServer._controllers)
                {
                    foreach (ProfileeController controller in ProfilerServer._controllers.Values)
                    {
                        controller.HttpProfilingState = newHttpProfilingState;
                        controller.SqlProfilingState = newSqlProfilingState;
                    }
                }


                // The file must be written before the reader below opens it, because the tracing
                // values are read back from the file rather than from resXml.
                File.WriteAllText(Path.Combine(Configuration.AgentDataPath, "aop.xml"), resXml);

                //Txn tracing values
                var txnReader = new XmlTextReader(Path.Combine(Configuration.AgentDataPath, "aop.xml"));
                // With no resolver, the reader does not fetch DTDs or external entities referenced
                // by the document.
                txnReader.XmlResolver = null;
                // tracingValuesSet becomes true once this host's own element has been applied. The
                // _m locals hold the txn-monitoring values as a fallback.
                bool tracingValuesSet = false;
                bool onlySlowTxn_m = false, tracing_m = false, onlyFailedTxn_m = false, onlySlaAvg_m = false, onlySlaMax_m = false, ignoreSuccessful_m = false;
                uint slowTime_m = 0;
                try
                {
                    // Read() runs before the flag is tested. After the host element is applied,
                    // one more node is read and then the loop ends, so later elements are never
                    // examined.
                    while (txnReader.Read() && !tracingValuesSet)
                    {
                        switch (txnReader.NodeType)
                        {
                            case XmlNodeType.Element: // The node is an element.

                                // A host-specific element, e.g. <txn-web1 ...> for server name
                                // "web1", wins over txn-monitoring and is written straight into
                                // TxnTracingConfig.
                                if (txnReader.Name.Equals("txn-" + serverName))
                                {
                                    TxnTracingConfig.onlySlowTxn = Boolean.Parse(txnReader.GetAttribute("only_slow"));
                                    TxnTracingConfig.tracing = Boolean.Parse(txnReader.GetAttribute("tracing"));
                                    TxnTracingConfig.onlyFailedTxn = Boolean.Parse(txnReader.GetAttribute("only_failed"));
                                    TxnTracingConfig.onlySlaAvg = Boolean.Parse(txnReader.GetAttribute("only_sla_avg"));
                                    TxnTracingConfig.onlySlaMax = Boolean.Parse(txnReader.GetAttribute("only_sla_max"));
                                    TxnTracingConfig.ignoreSuccessful = Boolean.Parse(txnReader.GetAttribute("ignore_successful"));
                                    // slow_time may be fractional. Convert.ToInt32 rounds to the
                                    // nearest integer with ties going to even before the cast to
                                    // uint, e.g. "250.6" gives 251 and "2.5" gives 2.
                                    TxnTracingConfig.slowTime = (uint)Convert.ToInt32(Convert.ToDouble(txnReader.GetAttribute("slow_time")));
                                    tracingValuesSet = true;
                                    break;
                                }
                                else if (txnReader.Name.Equals("txn-monitoring"))
                                {
                                    // Each txn-monitoring element read before the host element
                                    // overwrites these locals, so the last one read becomes the
                                    // fallback.
                                    onlySlowTxn_m = Boolean.Parse(txnReader.GetAttribute("only_slow"));
                                    tracing_m = Boolean.Parse(txnReader.GetAttribute("tracing"));
                                    onlyFailedTxn_m = Boolean.Parse(txnReader.GetAttribute("only_failed"));
                                    onlySlaAvg_m = Boolean.Parse(txnReader.GetAttribute("only_sla_avg"));
                                    onlySlaMax_m = Boolean.Parse(txnReader.GetAttribute("only_sla_max"));
                                    ignoreSuccessful_m = Boolean.Parse(txnReader.GetAttribute("ignore_successful"));
                                    slowTime_m = (uint)Convert.ToInt32(Convert.ToDouble(txnReader.GetAttribute("slow_time")));
                                }
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A missing attribute makes Boolean.Parse throw. The defaults collected so far
                    // are still applied below.
                    log.Error(e);
                }
                finally
                {
                    //close the reader
                    txnReader.Close();
                }
                // Reached when no host element was fully applied. The fallback then overwrites all
                // seven settings, using false and 0 where no txn-monitoring element was read.
                if (!tracingValuesSet)
                {
                    TxnTracingConfig.onlySlowTxn = onlySlowTxn_m;
                    TxnTracingConfig.tracing = tracing_m;
                    TxnTracingConfig.onlyFailedTxn = onlyFailedTxn_m;
                    TxnTracingConfig.onlySlaAvg = onlySlaAvg_m;
                    TxnTracingConfig.onlySlaMax = onlySlaMax_m;
                    TxnTracingConfig.ignoreSuccessful = ignoreSuccessful_m;
                    TxnTracingConfig.slowTime = slowTime_m;
                }
            }
            catch (Exception e)
            {                
                // This catch covers the fetch, deserialization, environment writes and file write.
                // Any step that completed before the failure stays applied.
                log.Error("Failed to update profiling aspects in aop.xml", e);
            }
        }        

        /// <summary>
        /// Minimal parser for a flat JSON object of scalar values. Splitting on `,"` and `":`
        /// breaks when a value contains either sequence; a piece without `":` is skipped.
        /// </summary>
        private ConfigModifiedInfo parseJson(String jsonString)
        {
            // Fields are set only for recognised names that carry non-null values.
            ConfigModifiedInfo conInfo = new ConfigModifiedInfo();            

            if (!String.IsNullOrEmpty(jsonString))
            {
                jsonString = jsonString.Trim();
                // Text that does not start with "{" yields an empty result, so every marker
                // compares as if absent.
                if (jsonString.StartsWith("{"))
                {
                    jsonString = jsonString.Substring(1);
                    if (jsonString.EndsWith("}"))
                    {
                        jsonString = jsonString.Substring(0, jsonString.Length - 1);
                    }
                    jsonString = jsonString.Trim();
                    if (jsonString.StartsWith("\""))
                    {
                        jsonString = jsonString.Substring(1);
                    }

                    // Trace: {"CONFIG":"5","PROPS":null} loses its braces and first quote to
                    // become CONFIG":"5","PROPS":null. Splitting on ," gives CONFIG":"5" and
                    // PROPS":null, and splitting on ": then gives name CONFIG and value "5", which
                    // becomes 5 once its quotes are removed.
                    var nameVals = jsonString.Split(new String[] { ",\"" }, StringSplitOptions.None);
                    foreach (var nameVal in nameVals)
                    {
                        var newNamesVals = nameVal.Split(new String[] { "\":" }, StringSplitOptions.None);
                        // A piece with no value, as in an empty object, is skipped.
                        if (newNamesVals.Length < 2)
                            continue;
                        String name = newNamesVals[0].Trim();
                        String val = newNamesVals[1].Trim();
                        // Quotes are removed independently at each end, so unquoted numbers and
                        // booleans pass through as text.
                        if (val.StartsWith("\""))
                        {
                            val = val.Substring(1);
                        }
                        if (val.EndsWith("\""))
                        {
                            val = val.Substring(0, val.Length - 1);
                        }
                        val = val.Trim();

                        // The "null" test ignores case, while name matching is case-sensitive. A
                        // null value leaves the field as constructed, and unknown names are
                        // ignored.
                        if (!val.ToLower().Equals("null"))
                        {
                            if (name.Equals("NETWORK_SNAP"))
                            {
                                conInfo.NETWORK_SNAP = val;
                            }
                            else if (name.Equals("PROCESS_SNAP"))
                            {
                                conInfo.PROCESS_SNAP = val;
                            }
                            else if (name.Equals("NET_CONN"))
                            {
                                conInfo.NET_CONN = val;
                            }
                            else if (name.Equals("INT_PKGS"))
                            {
                                conInfo.INT_PKGS = val;
                            }
                            else if (name.Equals("INT_PKGS_SAVE"))
                            {
                                conInfo.INT_PKGS_SAVE = val;
                            }
                            else if (name.Equals("ALERTS_DEF"))
                            {
                                conInfo.ALERTS_DEF = val;
                            }
                            else if (name.Equals("PROPS"))
                            {
                                conInfo.PROPS = val;
                            }
                            else if (name.Equals("CONFIG"))
                            {
                                conInfo.CONFIG = val;
                            }
                            else if (name.Equals("ASPECTS"))
                            {
                                conInfo.ASPECTS = val;
                            }
                        }
                    }
                }
            }            
            return conInfo;
        }

        /// <summary>
        /// Uses the same splitting as parseJson and reads name, rl and clientId into a new
        /// ServerInfo. For example, {"name":"web1","rl":3,"clientId":42} gives name web1, rl 3 and
        /// clientId 42.
        /// </summary>
        private ServerInfo parseServerInfoJson(String jsonString)
        {
            ServerInfo serInfo = new ServerInfo();
            if (!String.IsNullOrEmpty(jsonString))
            {
                jsonString = jsonString.Trim();
                if (jsonString.StartsWith("{"))
                {
                    jsonString = jsonString.Substring(1);
                    if (jsonString.EndsWith("}"))
                    {
                        jsonString = jsonString.Substring(0, jsonString.Length - 1);
                    }

                    jsonString = jsonString.Trim();
                    if (jsonString.StartsWith("\""))
                    {
                        jsonString = jsonString.Substring(1);
                    }

                    var nameVals = jsonString.Split(new String[] { ",\"" }, StringSplitOptions.None);
                    foreach (var nameVal in nameVals)
                    {
                        var newNamesVals = nameVal.Split(new String[] { "\":" }, StringSplitOptions.None);
                        // A piece with no value, as in an empty object, is skipped.
                        if (newNamesVals.Length < 2)
                            continue;
                        String name = newNamesVals[0].Trim();
                        String val = newNamesVals[1].Trim();
                        if (val.StartsWith("\""))
                        {
                            val = val.Substring(1);
                        }
                        if (val.EndsWith("\""))
                        {
                            val = val.Substring(0, val.Length - 1);
                        }
                        val = val.Trim();

                        if (!val.ToLower().Equals("null"))
                        {
                            if (name.Equals("name"))
                            {
                                serInfo.name = val;
                            }
                            else if (name.Equals("rl"))
                            {
                                // Int32.Parse and long.Parse throw on non-numeric text such as
                                // "abc", and the exception leaves this method; the server info
                                // fetch catches it.
                                serInfo.rl = Int32.Parse(val);
                            }
                            else if (name.Equals("clientId"))
                            {
                                serInfo.clientId = long.Parse(val);
                            }
                        }
                    }
                }
            }

            // Fields for missing keys keep the new object's defaults, and the caller copies
            // clientId from the result either way.
            return serInfo;
        }
    }        
}
