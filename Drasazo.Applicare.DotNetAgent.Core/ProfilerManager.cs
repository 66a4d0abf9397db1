/*
 * Runs the profiling agent for this process. The constructor wires the storages, a
 * TransactionProcessor and a ProfilerServer together, then resolves the collector address. It then
 * starts endless background loops that take collected transactions, data packets, trace errors,
 * system-call status and monitor figures and post them over HTTP to the static dataCollectorUrl.
 * The public methods can be called remotely, since the class is a MarshalByRefObject. They hand
 * out the same data on demand and change profiling states, and each state change is saved through
 * the data locator. updateProfilingConfig refreshes those states and the static TxnTracingConfig
 * flags from the master configuration whenever it is called.
 */
using Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities;
using Drasazo.Applicare.DotNetAgent.Core.Control;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using Drasazo.Applicare.DotNetAgent.Core.Serialization;
using Drasazo.Applicare.DotNetAgent.Core.Stats;
using Drasazo.Applicare.DotNetAgent.Core.Threading;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using com.drasazo.aop.proto;
using log4net;
using log4net.Config;
using Microsoft.VisualBasic.Devices;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Drasazo.Applicare.DotNetAgent.Core
{
	/// <summary>
	/// Creating an instance has process-wide effects: it replaces the certificate callback,
	/// overwrites the static sessionId and starts sender loops that Stop and Dispose do not end, so
	/// every instance adds its own set of loops.
	/// </summary>
	public class ProfilerManager : MarshalByRefObject, IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ProfilerManager));

		/// <summary>
		/// Holds the live HTTP and SQL profiling states; both state properties read and write
		/// through it.
		/// </summary>
		private readonly ProfilerServer _profilerServer;

		/// <summary>
		/// Persists the profiler states, backs TransactionStorage and is cleared by Stop.
		/// </summary>
		private readonly IProfilerDataLocator _dataLocator;

		private readonly ApplicareDataAdapter _dataAdapter;

		private readonly InternetInformationServiceActivator _activator;

		/// <summary>
		/// Static, so every instance shares one value and the latest construction replaces it;
		/// updateSessionId and updateMonitorData send whatever it holds at the time.
		/// </summary>
		public static long sessionId;

		/// <summary>
		/// Identifies this agent in every query string sent to the collector and in the name of the
		/// agent-specific txn- element scanned in aop.xml.
		/// </summary>
		public static String serverName = MachineNameProvider.MachineName;
		/// <summary>
		/// Default collector base used until updateDataCollectorUrl replaces it; the sender loops
		/// read it on every pass, so a change takes effect on their next request.
		/// </summary>
		public static String dataCollectorUrl = Configuration.ApplicareAddress + "/applicare";

		public ProfilerManager()
		{
			// Set before any HTTPS request below, and it applies to every request in the process:
			// a server certificate is accepted only when the handshake reports no SSL policy
			// errors at all.
			System.Net.ServicePointManager.ServerCertificateValidationCallback =
				 (senderX, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
			var internetInformationService = InternetInformationServiceFactory.CreateCurrent();

			_activator = new InternetInformationServiceActivator(internetInformationService, new ProfilingEnvironment()); //ensure environment is set

			// Reads the log4net settings from the application configuration before the storages
			// and the threads that log are created.
			XmlConfigurator.Configure();

			_dataLocator = new ProfilerDataLocator();

			// TransactionStorage and the three history storages all go to one TransactionProcessor
			// that the ProfilerServer feeds; the public Take methods and the sender loops read
			// these same objects.
			TransactionStorage = new TransactionStorage(_dataLocator);
			oSHistoryStorage = new OSHistoryStorage();
			memHistoryStorage = new MemHistoryStorage();
			appServerHistoryStorage = new AppServerHistoryStorage();

			var dataProcessor = new TransactionProcessor(TransactionStorage, oSHistoryStorage, memHistoryStorage,
				appServerHistoryStorage);

			// Start up profiler server
			ProfilerState httpProfilingState;
			ProfilerState sqlProfilingState;
			// Restores the HTTP and SQL states last saved by the property setters, so the server
			// starts in the persisted state.
			_dataLocator.LoadProfilerState(out httpProfilingState, out sqlProfilingState);

			_profilerServer = new ProfilerServer(Environment.MachineName, httpProfilingState,
				sqlProfilingState, dataProcessor);

			_dataAdapter = new ApplicareDataAdapter(_dataLocator, new TraceBuilder());

			// Set before any thread starts, so updateMonitorData always sends this run's id; the
			// long cast drops fractional milliseconds.
			sessionId = (long)DateTime.Now.To1970TimeSpan().TotalMilliseconds;

			// Runs updateDataCollectorUrl synchronously, so construction can wait up to that
			// request's 15-second timeout before the transfer loops start.
			startbtmTxnThread();

			new UpdateSensorsJob().Start();

			new PingUpdateThread().initialize();

			// The endless loops run on background threads, so a stopped host can exit.
			Thread intellitraceErrorsThread = new Thread(new ThreadStart(updateIntellitraceErrorsThread)) { IsBackground = true };
			intellitraceErrorsThread.Start();

			Thread monitorThread = new Thread(new ThreadStart(updateMonitorData)) { IsBackground = true };
			monitorThread.Start();

			Thread syscallThread = new Thread(new ThreadStart(updateSysCallStats)) { IsBackground = true };
			syscallThread.Start();

			
		}

		public void BeginProcessingCommand(string commandName)
		{
			log.Info("Begin processing command " + commandName);
		}

		public void EndProcessingCommand(string commandName, Exception exception, TimeSpan time)
		{
			// Success is logged at Info; a failure is logged at Error with the name, the elapsed
			// time and the full exception on a new line.
			if (exception == null)
				log.Info("End processing command" + commandName + " in " + time);
			else
				log.Error(String.Format("Error processing command: {0} ({1})" +
					Environment.NewLine + "{2}", commandName, time, exception));
		}

		/// <summary>
		/// The setter applies the value and then saves both states together, so the unchanged SQL
		/// state is rewritten as well.
		/// </summary>
		public ProfilerState HttpProfilingState
		{
			get { return _profilerServer.HttpProfilingState; }
			set
			{
				_profilerServer.HttpProfilingState = value;
				_dataLocator.SaveProfilerState(HttpProfilingState, SqlProfilingState);
			}
		}

		/// <summary>
		/// Mirrors HttpProfilingState: a new SQL state is saved paired with the current HTTP state.
		/// </summary>
		public ProfilerState SqlProfilingState
		{
			get { return _profilerServer.SqlProfilingState; }
			set
			{
				_profilerServer.SqlProfilingState = value;
				_dataLocator.SaveProfilerState(HttpProfilingState, SqlProfilingState);
			}
		}

		/// <summary>
		/// Set once in the constructor and shared with the TransactionProcessor, so callers see the
		/// data the server has processed.
		/// </summary>
		public TransactionStorage TransactionStorage { get; private set; }

		public OSHistoryStorage oSHistoryStorage { get; private set; }

		public MemHistoryStorage memHistoryStorage { get; private set; }

		public AppServerHistoryStorage appServerHistoryStorage { get; private set; }

        public override object InitializeLifetimeService()
		{
			//Ensure this object doesn't time out in AppDomain
			return null;
		}

		/// <summary>
		/// Never throws. A failed Configuration.Validate raises an exception only to reach the
		/// catch, which logs it at Info. The activator then stays inactive, and Stop later skips
		/// Deactivate.
		/// </summary>
		public void Start()
		{
			try
			{
				if (!Configuration.Validate())
				{
					log.Error("Variables 'arceum.js' (agent beacon script path)," +
						" 'eum.beacon' (agent beacon url) or" +
						" 'applicare.address' (applicare url) are not defined");
					throw new InvalidOperationException("Variables 'arceum.js' " +
						"(agent beacon script path)," +
						" 'eum.beacon' (agent beacon url) or" +
						" 'applicare.address' (applicare url) are not defined");
				}
				_activator.Activate();
			}
			catch (Exception e)
			{
                log.Info(" Error while activating the activator " + e);
			}
		}

		public void Stop()
		{
			// Dispose calls Stop again; an inactive activator (MinValue) is left alone.
			try
			{
				if (_activator.ActivateTime != DateTime.MinValue)
					_activator.Deactivate();
			}
			catch (Exception e)
			{
				log.Info(" Error while deactivating the activator " + e);
			}
			// The data locator is cleared even when deactivation failed, and its own errors are
			// ignored.
			try
			{
				_dataLocator.Clear();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Only calls Stop; the background threads started by the constructor keep running.
		/// </summary>
		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// updateSysCallStats posts this text only when it is not null.
		/// </summary>
		public string TakeSysCallStatus()
		{
			return TransactionStorage.GetSysCallStatus();
		}

		public string TestPing()
		{
			return ".Net";
		}

		/// <summary>
		/// Comes from BtmHelper rather than TransactionStorage; checkBtxTransactions makes the same
		/// call every 30 seconds.
		/// </summary>
		public TransactionList TakeTransactions()
		{
			return BtmHelper.GetBtmTransactionsProto();
		}

		public DataPacketList TakeDataPackets()
		{
			return TransactionStorage.GetDataPackets();
		}

		/// <summary>
		/// Joins each error's getJson text with commas inside brackets, inserted as is: errors A
		/// and B give [A,B], and an empty list gives [].
		/// </summary>
		public String TakeIntellitraceErrors(){
				List<IntellitraceError> intellitraceErrors = TransactionStorage.getIntellitraceErrors();
				string jsonstring = "[";
				for(int i=0; i<intellitraceErrors.Count; i++)
				{
					if(i!=0)
					jsonstring += ",";
					jsonstring += intellitraceErrors[i].getJson();
				}
				jsonstring = jsonstring + ']';
				return jsonstring;
		}

		public ManagementInfoData getManagementInfoData(){
				return MemoryStats.getManagementInfoData();
		}
		
		public OSHistoryDetails getCurrentPerformanceStatsDetails(){
			return PerformanceStats.getInstance().getCurrentDetails();
		}

		public int getCpuUsageDetails(){
			return PerformanceStats.getInstance().getCpuUsageDetails();
		}
		public int getProcessQueueLength() {
			return PerformanceStats.getInstance().getProcessQueueLength();
		}

		public ManagementInfoData getCurrentAppserverData(){
				// Takes a fresh MemoryStats snapshot first and derives the app-server figures from
				// that snapshot.
				MemoryStats obj = MemoryStats.getInstance().getCurrentManagementInfoData();
				return obj.calcAppServerData();
		}

		public ManagementInfoData getThreadsData(){
				return MemoryStats.getInstance().calcThreadsData();
		}

		/// <summary>
		/// Plain file-system pass-throughs: I/O errors reach the caller unchanged.
		/// </summary>
		public byte[] readFile(String file){
				return System.IO.File.ReadAllBytes(file);
		}
		public void deleteFile(String file){
				System.IO.File.Delete(file);	
		}

		public long getSessionId(){
				return sessionId;
		}

		public String getMbeans(){
				return MbeanHelper.getMbeans();
		}

		public String getMbeanAttributes(String category, String mbeanName){
				return MbeanHelper.getMbeanAttributes(category,mbeanName);
		}

		public String getRealtimeMbeanValues(string id, String category, String mbeanName, String property){
				return MbeanHelper.getMbeanValForRealTime(id, category,mbeanName,property);
		}

		public void updateBtmConfig(){
				BtmHelper.updateBtmConfig();
		}

		public String GetTraceInclusionExclusionList() {
			return ExclusionsProvider.GetTraceInclusionsExclusionsList();
		}

		public bool UpdateTraceInclusionExclusionList(String xml, int threshold) {
			return ExclusionsProvider.UpdateTraceInclusionsExclusionsList(xml, threshold);
		}

		public String GetUemUrlInclusionExclusionList() {
			return ExclusionsProvider.GetUemUrlInclusionsExclusionsList();
		}

		public bool UpdateUemUrlInclusionExclusionList(String xml) {
			return ExclusionsProvider.UpdateUemUrlTraceInclusionsExclusionsList(xml);
		}

		/// <summary>
		/// Downloads the master configuration, saves it as aop.xml in the agent data path and
		/// derives the four profiling states for this machine. It writes those states as
		/// machine-scope environment variables, applies the HTTP and SQL states, then scans the
		/// saved file for tracing flags. A failure before the scan ends the method in the outer
		/// catch; steps already done stay in effect.
		/// </summary>
		public void updateProfilingConfig() {
			try {
				Console.WriteLine("url: " + Configuration.MasterConfUrl);
				HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(Configuration.MasterConfUrl);
				wr.Timeout = 15000;
				wr.Method = "GET";
				HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
				StreamReader sr = new StreamReader(resp.GetResponseStream());

				String response = sr.ReadToEnd();

				// Written first because the XML scan below reads this file, not the response text.
				File.WriteAllText(Path.Combine(Configuration.AgentDataPath, "aop.xml"), response);

				ApplicareEntities.Applicare applicareObj = ApplicareEntities.Applicare.Deserialize(response);
				String agentIdentifier = MachineNameProvider.MachineName;

				// Each lookup uses the machine name as agent identifier and maps true to Enabled
				// and false to Disabled.
				ProfilerState sqlProfilingState =
					applicareObj.GetIsSqlProfilingEnabled(agentIdentifier) ? ProfilerState.Enabled : ProfilerState.Disabled;
				ProfilerState httpProfilingState =
					applicareObj.GetIsHttpProfilingEnabled(agentIdentifier) ? ProfilerState.Enabled : ProfilerState.Disabled;
				ProfilerState eumProfilingState =
					applicareObj.GetIsEumProfilingEnabled(agentIdentifier) ? ProfilerState.Enabled : ProfilerState.Disabled;
				ProfilerState eumJsErrorProfilingState =
					applicareObj.GetIsEumJsErrorProfilingEnabled(agentIdentifier) ? ProfilerState.Enabled : ProfilerState.Disabled;

				// If a machine-scope write throws, the outer catch ends the method before the HTTP
				// and SQL states below are applied.
				Environment.SetEnvironmentVariable("DotnetAgent.sqlProfilingState", sqlProfilingState.ToString(),
					EnvironmentVariableTarget.Machine);
				Environment.SetEnvironmentVariable("DotnetAgent.httpProfilingState", httpProfilingState.ToString(),
					EnvironmentVariableTarget.Machine);
				Environment.SetEnvironmentVariable("DotnetAgent.eumProfilingState", eumProfilingState.ToString(),
					EnvironmentVariableTarget.Machine);
				Environment.SetEnvironmentVariable("DotnetAgent.eumJsErrorProfilingEnabled",
					eumJsErrorProfilingState.ToString(), EnvironmentVariableTarget.Machine);

				// Each setter saves both states, so the first save pairs the new HTTP state with
				// the old SQL state and the second writes the final pair.
				HttpProfilingState = httpProfilingState;
				SqlProfilingState = sqlProfilingState;

				//Parsing agent specific aop.xml values
				XmlTextReader reader = new XmlTextReader(Path.Combine(Configuration.AgentDataPath, "aop.xml"));
				// With no resolver, DTDs or entities that the downloaded file references
				// externally are not fetched.
				reader.XmlResolver = null;

				// hasAgentXml records whether this server's element was read completely; the six
				// flags and the delay below hold txn-monitoring values for the fallback.
				bool hasAgentXml = false;

				bool bMonitoringConfig = false;
				bool tMonitoringConfig = false;
				bool fMonitoringConfig = false;
				bool saMonitoringConfig = false;
				bool smMonitoringConfig = false;
				bool iMonitoringConfig = false;

				uint delayMonitoringConfig = 0;

				bool breakLoop = false;

				try {
					// The scan stops right after this server's element, so a txn-monitoring
					// element after it is never read; its values would go unused in that case
					// anyway.
					while (reader.Read() && breakLoop == false) {
						XmlNodeType nType = reader.NodeType;

						if (nType == XmlNodeType.Element) {

							// Names compare exactly and case-sensitively: serverName WEB01 matches
							// only an element named txn-WEB01.
							if (reader.Name.Equals("txn-" + serverName)) {
								// A missing attribute passes null to Boolean.Parse, which throws.
								// The catch below logs it and hasAgentXml stays false, so the
								// fallback block overwrites any flags already set here.
								TxnTracingConfig.onlySlowTxn = Boolean.Parse(reader.GetAttribute("only_slow"));
								TxnTracingConfig.tracing = Boolean.Parse(reader.GetAttribute("tracing"));
								TxnTracingConfig.onlyFailedTxn = Boolean.Parse(reader.GetAttribute("only_failed"));
								TxnTracingConfig.onlySlaAvg = Boolean.Parse(reader.GetAttribute("only_sla_avg"));
								TxnTracingConfig.onlySlaMax = Boolean.Parse(reader.GetAttribute("only_sla_max"));
								TxnTracingConfig.ignoreSuccessful = Boolean.Parse(reader.GetAttribute("ignore_successful"));
								// slow_time may be fractional. It is parsed as a double with the
								// current culture, rounded by Convert.ToInt32 to the nearest
								// integer with ties to even (2.5 gives 2, 1500.6 gives 1501), then
								// cast to uint.
								TxnTracingConfig.slowTime = (uint)Convert.ToInt32(Convert.ToDouble(reader.GetAttribute("slow_time")));
								hasAgentXml = true;
								breakLoop = true;

							}

							// A later txn-monitoring element overwrites an earlier one; its values
							// apply only when no complete agent element was read.
							if (reader.Name.Equals("txn-monitoring")) {
								bMonitoringConfig = Boolean.Parse(reader.GetAttribute("only_slow"));
								tMonitoringConfig = Boolean.Parse(reader.GetAttribute("tracing"));
								fMonitoringConfig = Boolean.Parse(reader.GetAttribute("only_failed"));
								saMonitoringConfig = Boolean.Parse(reader.GetAttribute("only_sla_avg"));
								smMonitoringConfig = Boolean.Parse(reader.GetAttribute("only_sla_max"));
								iMonitoringConfig = Boolean.Parse(reader.GetAttribute("ignore_successful"));
								delayMonitoringConfig = (uint)Convert.ToInt32(Convert.ToDouble(reader.GetAttribute("slow_time")));
							}

						}

					}

				}
				catch (Exception e) {
					log.Error(e);
				}
				finally {
					// Closed also after a failed parse, so aop.xml is not left locked.
					sr.Close();
					sr.Dispose();
					reader.Close();
					resp.Close();
				}


				// The fallback values are false and 0 when no txn-monitoring element was read, so
				// a file with neither element turns every tracing flag off.
				if (!hasAgentXml) {
					TxnTracingConfig.onlySlowTxn = bMonitoringConfig;
					TxnTracingConfig.tracing = tMonitoringConfig;
					TxnTracingConfig.onlyFailedTxn = fMonitoringConfig;
					TxnTracingConfig.onlySlaAvg = saMonitoringConfig;
					TxnTracingConfig.onlySlaMax = smMonitoringConfig;
					TxnTracingConfig.ignoreSuccessful = iMonitoringConfig;
					TxnTracingConfig.slowTime = delayMonitoringConfig;
				}

			} catch (Exception e) {
				log.Error("Failed to update profiling aspects in aop.xml", e);
			}
		}

		/// <summary>
		/// Runs during construction through startbtmTxnThread. A reply that starts with http after
		/// trimming and lowercasing becomes the collector URL and is saved untrimmed to
		/// Applicare.props in the application base directory. Any other reply falls back to that
		/// saved copy. A failed request skips the copy and leaves dataCollectorUrl unchanged.
		/// </summary>
		public static void updateDataCollectorUrl() {
			try {
				Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/dashboard?q=btxnGetCollectorUrl&serverName=" + serverName);
				HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(Configuration.ApplicareAddress + "/applicare/dashboard?q=btxnGetCollectorUrl&serverName=" + serverName);
				wr.Timeout = 15000;
				wr.Method = "GET";
				HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
				StreamReader sr = new StreamReader(resp.GetResponseStream());

				String response = sr.ReadToEnd();
				// Closed before the saved copy is read, which may fail.
				sr.Close();
				sr.Dispose();
				resp.Close();

				if (!String.IsNullOrEmpty(response) && response.Trim().ToLower().StartsWith("http")) {
					dataCollectorUrl = response.Trim();
					File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Applicare.props"), response);
				} else {
					// If Applicare.props does not exist, ReadAllText throws, and the outer catch
					// keeps the current URL and skips the variable setup below.
					String dumpUrl = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Applicare.props"));
					if (!String.IsNullOrEmpty(dumpUrl) && dumpUrl.Trim().ToLower().StartsWith("http")) {
						dataCollectorUrl = dumpUrl.Trim();
					}
				}

				// Always true, because the initializer and both assignments above leave a
				// non-empty string.
				if (!String.IsNullOrEmpty(dataCollectorUrl)) {
					// These reads use this process's environment, while the writes below go only
					// to the machine scope, so within one run a missing variable is written again
					// on every call.
					String eumBeaconUrl = System.Environment.GetEnvironmentVariable("eum.beacon");
					String arcEumJs = System.Environment.GetEnvironmentVariable("arceum.js");

					if (String.IsNullOrEmpty(eumBeaconUrl)) {
						// A collector URL C yields C/eum/beacon here and C/eum/arc-eum.js below.
						System.Environment.SetEnvironmentVariable("eum.beacon",
							dataCollectorUrl + "/eum/beacon", EnvironmentVariableTarget.Machine);
					}

					if (String.IsNullOrEmpty(arcEumJs)) {
						System.Environment.SetEnvironmentVariable("arceum.js",
							dataCollectorUrl + "/eum/arc-eum.js", EnvironmentVariableTarget.Machine);
					}
				}

			} catch (Exception e) {
				log.Error("Failed to update profiling aspects in aop.xml", e);
			}
		}

		/// <summary>
		/// Resolves the collector URL first, so both transfer loops start with it; the loops run as
		/// background threads and never return.
		/// </summary>
		private void startbtmTxnThread() {

			updateDataCollectorUrl();
			//Start thread which takes BTM transactions and sends them to Applicare  Server
			Thread transferThread = new Thread(new ThreadStart(checkBtxTransactions)) { IsBackground = true };
			transferThread.Start();

			Thread dataPacketsThread = new Thread(new ThreadStart(dataPacketsUpdateThread)) { IsBackground = true };
			dataPacketsThread.Start();
		}

		/// <summary>
		/// Registers the static sessionId for this server with a body-less POST; the reply is not
		/// read, and failures are only logged.
		/// </summary>
		public void updateSessionId() {
			try {
				Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/dashboard?q=updateAgentSession&serverName=" + serverName + "&sessionId=" + sessionId);
				HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(Configuration.ApplicareAddress + "/applicare/dashboard?q=updateAgentSession&serverName=" + serverName + "&sessionId=" + sessionId);
				wr.Timeout = 15000;
				wr.Method = "POST";
				wr.ContentType = "text/plain";
				wr.ContentLength = 0;
				HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
				resp.Close();

			} catch (Exception e) {
				log.Error("Failed to update session id", e);
			}
		}

		/// <summary>
		/// Every 30 seconds posts the BTM transactions as a protobuf message, skipping null or
		/// empty lists. A reply other than exactly SUCCESS, compared case-sensitively and
		/// untrimmed, adds a one-minute pause. Errors are logged and the loop goes on.
		/// </summary>
		private void checkBtxTransactions() {

			while (true) {
				try {
					Thread.Sleep(30000);
					TransactionList tList = TakeTransactions();

					if (tList != null && tList.transactions.Count > 0) {
						Console.WriteLine("url: " + dataCollectorUrl + "/txn?q=btmData&serverName=" + serverName);
						HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(dataCollectorUrl + "/txn?q=btmData&serverName=" + serverName);
						wr.Timeout = 15000;
						wr.Method = "POST";
						wr.ContentType = "text/plain";
						String response;
						// Closed on every path, so a failed transfer does not hold a connection.
						using (Stream s = wr.GetRequestStream()) {
							Serializer.Serialize(s, tList);
						}
						using (HttpWebResponse resp = (HttpWebResponse) wr.GetResponse())
						using (StreamReader sr = new StreamReader(resp.GetResponseStream())) {
							response = sr.ReadToEnd();
						}

						if (!"SUCCESS".Equals(response)) {
							Thread.Sleep(1000 * 60);
						}

					}
				} catch (Exception e) {
					log.Error("Failed to transfer btm transactions", e);
				}
			}

		}

		/// <summary>
		/// Each minute starts a separate thread for the post, so a slow request does not delay the
		/// next tick.
		/// </summary>
		private void updateSysCallStats() {
			while (true) {
				new Thread(() => {
					try {
						String res = TakeSysCallStatus();
						if (res != null) {
							Console.WriteLine("url: " + dataCollectorUrl + "/data?q=sysCallStats&serverName=" + serverName);
							HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(dataCollectorUrl + "/data?q=sysCallStats&serverName=" + serverName);
							wr.Timeout = 15000;
							wr.Method = "POST";
							// The status text is sent as UTF-8 bytes to match the declared
							// charset, and the reply is read and discarded.
							wr.ContentType = "text/xml; charset=UTF-8";
							Stream s = wr.GetRequestStream();
							byte[] byteArray = Encoding.UTF8.GetBytes(res);
							s.Write(byteArray, 0, byteArray.Length);
							s.Close();
							HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
							StreamReader sr = new StreamReader(resp.GetResponseStream());

							String response = sr.ReadToEnd();
							sr.Close();
							sr.Dispose();
							resp.Close();
						}
					} catch (Exception e) {
						log.Error("Failed to transfer btm transactions", e);
					}

				}).Start();
				Thread.Sleep(60000);
			}

		}

		/// <summary>
		/// Every minute posts the trace errors as the same JSON array that TakeIntellitraceErrors
		/// builds; no request is made when the list is empty, and the reply is read and discarded.
		/// </summary>
		private void updateIntellitraceErrorsThread() {
			while (true) {
				try {
					Thread.Sleep(60000);
					List<IntellitraceError> intellitraceErrors = TransactionStorage.getIntellitraceErrors();

					if (intellitraceErrors.Count > 0) {
						string jsonstring = "[";
						for (int i = 0; i < intellitraceErrors.Count; i++) {
							if (i != 0)
								jsonstring += ",";
							jsonstring += intellitraceErrors[i].getJson();
						}
						jsonstring = jsonstring + ']';
						Console.WriteLine("url: " + dataCollectorUrl + "/data?q=intErrorData&serverName=" + serverName);
						HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(dataCollectorUrl + "/data?q=intErrorData&serverName=" + serverName);
						wr.Timeout = 15000;
						wr.Method = "POST";
						wr.ContentType = "application/json; charset=UTF-8";
						Stream s = wr.GetRequestStream();
						byte[] byteArray = Encoding.UTF8.GetBytes(jsonstring);
						s.Write(byteArray, 0, byteArray.Length);
						s.Close();
						HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
						StreamReader sr = new StreamReader(resp.GetResponseStream());

						String response = sr.ReadToEnd();
						sr.Close();
						sr.Dispose();
						resp.Close();
					}
				} catch (Exception e) {
					log.Error(DateTime.Now.ToString() + ". Failed to transfer intellitrace errors", e);
				}
			}
		}


		/// <summary>
		/// Every 55 seconds posts the data packets as a protobuf message; null or empty lists are
		/// not sent, and errors are only logged.
		/// </summary>
		private void dataPacketsUpdateThread() {
			while (true) {
				try {
					Thread.Sleep(55000);
					DataPacketList packetList = TakeDataPackets();

					if (packetList != null && packetList.list.Count > 0) {
						Console.WriteLine("url: " + dataCollectorUrl + "/txn?q=intHistData&disableInternalSql=false&servernameval=" + serverName);
						HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(dataCollectorUrl + "/txn?q=intHistData&disableInternalSql=false&servernameval=" + serverName);
						wr.Timeout = 15000;
						wr.Method = "POST";
						wr.ContentType = "text/plain";
						Stream s = wr.GetRequestStream();
						Serializer.Serialize(s, packetList);
						s.Close();
						HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
						StreamReader sr = new StreamReader(resp.GetResponseStream());

						String response = sr.ReadToEnd();
						sr.Close();
						sr.Dispose();
						resp.Close();
					}
				} catch (Exception e) {
					log.Error("Failed to transfer btm transactions", e);
				}
			}

		}

		private void autoAddAgent() {
			while (true) {
				try {
					String version = "";
					try {
						String[] lines =
							File.ReadAllLines(
								Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\ProfilerService\\applicare-info.properties"));
						foreach (var entry in lines) {
							String[] tmpEntry = entry.Split('=');
							if (tmpEntry.Length == 2 && tmpEntry[0].ToLower().Equals("version")) {
								version = tmpEntry[1];
								break;
							}

						}
					} catch (Exception e) { }

					ulong pMem = 0;
					try {
						ComputerInfo computerInfo = new ComputerInfo();
						pMem = computerInfo.TotalPhysicalMemory / (1024 * 1024);
					} catch (Exception e) { }

					string autoAddUrl = Configuration.ApplicareAddress + "/applicare/agent";
					autoAddUrl += "?q=autoAddAgent";
					autoAddUrl += "&serverName=" + serverName;
					autoAddUrl += "&agentType=.Net";
					autoAddUrl += "&serverVersion=Drasazo Applicare 9.2.7.2 - Build Date: 19-January-2024 12:00 AM";
					autoAddUrl += "&aspectVersion=Drasazo Applicare 9.2.7.2 - Build Date: 19-January-2024 12:00 AM";
					autoAddUrl += "&serverOS=Windows";
					autoAddUrl += "&orgKey=<org-key>";
					autoAddUrl += "&physicalMem=" + pMem;
					autoAddUrl += "&customType=.Net";
					try {
						autoAddUrl += "&host_name=" + Dns.GetHostName();
					} catch (Exception e) { }
					autoAddUrl += "&protocol=HTTP";
					autoAddUrl += "&isAutoAddAgent=true";
					Console.WriteLine("url: " + autoAddUrl);
					HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(autoAddUrl);
					wr.Timeout = 15000;
					wr.Method = "POST";
					wr.ContentType = "text/plain";
					wr.Headers.Add("token","<token>");
					HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
					StreamReader sr = new StreamReader(resp.GetResponseStream());

					String response = sr.ReadToEnd();
					sr.Close();
					sr.Dispose();

					if (response != null && response.Trim().StartsWith("SUCCESS")) {
						startbtmTxnThread();
						new UpdateSensorsJob().Start();

						new PingUpdateThread().initialize();

						Thread intellitraceErrorsThread = new Thread(new ThreadStart(updateIntellitraceErrorsThread)) { IsBackground = true };
						intellitraceErrorsThread.Start();

						Thread monitorThread = new Thread(new ThreadStart(updateMonitorData)) { IsBackground = true };
						monitorThread.Start();

						Thread syscallThread = new Thread(new ThreadStart(updateSysCallStats)) { IsBackground = true };
						syscallThread.Start();

						break;
					} else {
						resp.Close();
						log.Error(DateTime.Now + " : " + "Unable to add agent. " +"Message : "+ response);
						Thread.Sleep(1000 * 60 * 5);
					}
				} catch (Exception e) {
					log.Error(DateTime.Now.ToString() + ". Auto add agent error.", e);
				}
			}
		}

		private void updatePlatformAlertsMap() {
			try {
				using (var client = new WebClient()) {
					client.Credentials = new NetworkCredential("applicare", "<password>");
					client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
					var pars = new NameValueCollection();

					pars.Add("type", "alertPlatformMap");

					byte[] res = client.UploadValues("http://localhost:8500/applicare_agent/dashboard/default.ashx",
						pars);

					string rest = Encoding.ASCII.GetString(res);
					rest = rest.Replace("label=\"Metrics\"",
						"label=\"Metrics\" time=\"" +
						((long) DateTime.Now.To1970TimeSpan().TotalMilliseconds).ToString() + "\"");

					Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/data?q=platformAlertMap&serverName=" + serverName);
					HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(Configuration.ApplicareAddress + "/applicare/data?q=platformAlertMap&serverName=" + serverName);
					wr.Timeout = 15000;
					wr.Method = "POST";
					wr.ContentType = "text/xml; charset=UTF-8";
					Stream s = wr.GetRequestStream();
					byte[] byteArray = Encoding.UTF8.GetBytes(rest);
					s.Write(byteArray, 0, byteArray.Length);
					s.Close();
					HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
					StreamReader sr = new StreamReader(resp.GetResponseStream());

					String response = sr.ReadToEnd();
					sr.Close();
					sr.Dispose();
					resp.Close();
				}
			} catch (Exception e) {
				log.Error(DateTime.Now.ToString() + ". Platform map error.", e);
			}
		}

		private void updateIntellitracePackagesConfig() {
			try {
				string response = ExclusionsProvider.GetTraceInclusionsExclusionsList();
				if (!String.IsNullOrEmpty(response)) {
					Console.WriteLine("url: " + dataCollectorUrl + "/data?q=intellitraceSnap&serverName=" + serverName);
					HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(dataCollectorUrl + "/data?q=intellitraceSnap&serverName=" + serverName);
				}

			} catch (Exception e) {
				log.Error(DateTime.Now.ToString() + ". Failed to update intellitrace config.", e);
			}
		}


		/// <summary>
		/// Once a minute starts a thread that sends one semicolon-separated record in the query
		/// string with an empty POST body.
		/// </summary>
		private void updateMonitorData() {
			while (true) {
				new Thread(() => {
					try {

						ManagementInfoData memoryManagementInfo = getManagementInfoData();
						ManagementInfoData appserverManagementInfo = getCurrentAppserverData();

						// Field order: session id, heap used, committed minus used, CPU usage,
						// queue length, page throughput, page average, thread-runtime errors, then
						// a trailing semicolon. For example, session 17, used 100 and committed
						// 150 begin the record with 17;100;50;.
						String dataString = getSessionId() + ";"
						                                                 + memoryManagementInfo.managementInfo.memory.heapUsage.used + ";"
						                                                 + (memoryManagementInfo.managementInfo.memory.heapUsage.committed -
						                                                    memoryManagementInfo.managementInfo.memory.heapUsage.used) + ";"
						                                                 + getCpuUsageDetails() + ";"
						                                                 + getProcessQueueLength() + ";"
						                                                 + PageTransactionCollection.getThroughput() + ";"
						                                                 + PageTransactionCollection.getAverage() + ";"
						                                                 +  appserverManagementInfo.threadRuntimeInfo.errors + ";";

						Console.WriteLine(dataCollectorUrl +
						                  "/data?q=monitorData&serverName=" + serverName + "&data=" + dataString);

						HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(dataCollectorUrl +
						                                                       "/data?q=monitorData&serverName=" + serverName + "&data=" + dataString);
						wr.Timeout = 15000;
						wr.Method = "POST";
						wr.ContentType = "text/plain";
						wr.ContentLength = 0;
						// Any failure, including a missing part in either snapshot, is logged with
						// its stack trace, and the next tick tries again.
						HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
						StreamReader sr = new StreamReader(resp.GetResponseStream());

						sr.ReadToEnd();

						sr.Close();
						sr.Dispose();
						resp.Close();
					} catch (Exception e) {
						log.Error(e.Message + " : error reading stats from applicare " + e.StackTrace);
					}

				}).Start();

				// Only this loop thread sleeps; the post itself runs on the thread just started.
				Thread.Sleep(1000 * 60);
			}

		}
	}
}
