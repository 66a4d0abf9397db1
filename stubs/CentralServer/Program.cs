// Stand-in for the central server, its data collector and the local dashboard that the agent
// talks to over HTTP (nothing but loopback).
//
// Start: mono CentralServer.exe [port]   (port: argument, else setting centralserver.port, else 8090)
// It listens on http://127.0.0.1:<port>/ (and localhost:<port>) as the central server and the data
// collector (btxnGetCollectorUrl answers its own URL), and on http://localhost:8500/ as the local
// dashboard (/networkConnections, /procs: this machine's TCP connections and processes;
// /applicare_agent/dashboard/default.ashx q=alertGetValue: subtype CPU = % processor time,
// Memory = free physical MB, DiskStats = free MB of the driver, Processes = process count).
// Agent settings: applicare.address=http://127.0.0.1:<port>.
//
// It serves files from its folder (setting centralserver.folder, else the project folder three
// levels above the exe); {serverName} in them becomes the agent asking, {modifiedTime} the file's
// time. Each ping marker is the modification time (ms since 1970) of one file, so editing or
// touching the file changes the marker (a missing file gives null):
//   PROPS         collector.props      (collector path: btxnGetCollectorUrl)
//   CONFIG        sensors.xml          (sensor list: sensorsGetList; agent posts mbeanSnaps)
//   NET_CONN      serverinfo.props     (getServerInfo: rl, clientId)
//   INT_PKGS      trace-lists.request  (agent posts its trace lists: intellitraceSnap)
//   INT_PKGS_SAVE trace-lists.xml      (agent takes these lists: getIntellitraceConfig)
//   ASPECTS       aop.xml              (master configuration: profConfGetMasterConf)
//   ALERTS_DEF    alerts.xml           (alert definitions: alertGetDefinitions)
//   NETWORK_SNAP  network-snap.request (agent posts networkSnaps)
//   PROCESS_SNAP  process-snap.request (agent posts processesSnaps)
// business definitions: btm.config (btxnGetAllDefinition). Every post is printed (protobuf ones
// decoded with the core's classes) and answered "SUCCESS"; createAlert answers "Alert already
// exists" for an alert still open.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using com.drasazo.aop.proto;
using Microsoft.VisualBasic.Devices;
using ProtoBuf;

namespace CentralServer
{
	public static class Program
	{
		private static readonly string[,] Markers = {
			{ "PROPS", "collector.props" }, { "CONFIG", "sensors.xml" }, { "NET_CONN", "serverinfo.props" },
			{ "INT_PKGS", "trace-lists.request" }, { "INT_PKGS_SAVE", "trace-lists.xml" }, { "ASPECTS", "aop.xml" },
			{ "ALERTS_DEF", "alerts.xml" }, { "NETWORK_SNAP", "network-snap.request" }, { "PROCESS_SNAP", "process-snap.request" } };

		private static readonly HashSet<string> openAlerts = new HashSet<string>();
		private static string folder;
		private static int port;

		public static void Main(string[] args)
		{
			port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("centralserver.port") ?? "8090");
			folder = Environment.GetEnvironmentVariable("centralserver.folder")
				?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Prefixes.Add("http://localhost:8500/");
			listener.Start();
			Console.WriteLine("central server and data collector on http://127.0.0.1:" + port + ", dashboard on http://localhost:8500, files in " + folder);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private static void Answer(HttpListenerContext context)
		{
			string reply;
			try
			{
				reply = context.Request.Url.Port == 8500 ? Dashboard(context.Request) : Server(context.Request);
			}
			catch (Exception e)
			{
				Console.WriteLine("  failed: " + e.Message);
				context.Response.StatusCode = 500;
				reply = e.Message;
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine("  not answered: " + e.Message);
			}
		}

		private static string Server(HttpListenerRequest request)
		{
			MemoryStream bodyStream = new MemoryStream();
			request.InputStream.CopyTo(bodyStream);
			byte[] body = bodyStream.ToArray();
			string text = Encoding.UTF8.GetString(body);
			NameValueCollection query = request.QueryString;
			string q = query["q"];
			string server = query["serverName"] ?? query["servernameval"] ?? query["clientId"] ?? Regex.Match(text, "\"serverName\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value;
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + request.HttpMethod + " q=" + q + " from " + server + " (" + body.Length + " bytes)");
			string info;
			switch (q)
			{
				case "ping":
					return Print("{" + string.Join(",", Enumerable.Range(0, Markers.GetLength(0)).Select(i => "\"" + Markers[i, 0] + "\":" + Marker(Markers[i, 1]))) + "}");
				case "getServerInfo":
					return Print("{\"name\":\"" + server + "\"" + string.Concat(Lines("serverinfo.props").Select(l => l.Split('=')).Select(p => ",\"" + p[0].Trim() + "\":\"" + p[1].Trim() + "\"")) + "}");
				case "btxnGetCollectorUrl":
					return Print("http://127.0.0.1:" + port + Lines("collector.props").First().Trim());
				case "profConfGetMasterConf": return Serve("aop.xml", server);
				case "btxnGetAllDefinition": return Serve("btm.config", server);
				case "alertGetDefinitions": return Serve("alerts.xml", server);
				case "getIntellitraceConfig": return Serve("trace-lists.xml", server);
				case "sensorsGetList": return Serve("sensors.xml", server);
				case "createAlert":
					Console.WriteLine("  alert " + query["alertId"] + ": " + query["subject"]);
					lock (openAlerts)
						return openAlerts.Add(server + "/" + query["alertId"]) ? "SUCCESS" : "Alert already exists";
				case "clearAlert":
					Console.WriteLine("  cleared " + query["alertDefId"] + ": " + query["subject"]);
					lock (openAlerts)
						openAlerts.Remove(server + "/" + query["alertDefId"]);
					return "SUCCESS";
				case "btmData":
					TransactionList txns = Serializer.Deserialize<TransactionList>(new MemoryStream(body));
					info = txns.transactions.Count + " transactions (" + Names(txns.transactions.Select(t => t.name + " " + t.duration + "ms")) + "), "
						+ txns.slowTraces.Count + " slow traces, server " + txns.server;
					break;
				case "intHistData":
					DataPacketList packets = Serializer.Deserialize<DataPacketList>(new MemoryStream(body));
					info = packets.list.Count + " packets, " + packets.list.Sum(p => p.data.Count) + " entries ("
						+ Names(packets.list.SelectMany(p => p.data).Select(e => e.type + " " + e.name + " x" + e.count)) + "), server " + packets.server;
					break;
				case "heapHistData":
					DotNetMemHistoryDataList heap = Serializer.Deserialize<DotNetMemHistoryDataList>(new MemoryStream(body));
					info = heap.DotNetMemHistoryDatas.Count + " heap samples (" + Names(heap.DotNetMemHistoryDatas.Select(h => "heap " + h.heap + " gen0 " + h.gen0 + " gen1 " + h.gen1 + " gen2 " + h.gen2)) + "), server id " + query["serverId"];
					break;
				case "osHistData":
					OSHistoryDataList os = Serializer.Deserialize<OSHistoryDataList>(new MemoryStream(body));
					info = os.oSHistoryDatas.Count + " OS samples (" + Names(os.oSHistoryDatas.Select(o => o.server + ": cpu user " + o.cpuusage.user + " system " + o.cpuusage.system
						+ ", processes " + o.processes + ", free memory " + o.physicalMemoryFree + ", tcp " + o.tcpConnections)) + ")";
					break;
				case "sensorsData":
					SensorsInfoList sensors = Serializer.Deserialize<SensorsInfoList>(new MemoryStream(body));
					info = sensors.sensorsData.Count + " sensor values (" + Names(sensors.sensorsData.Select(s => s.mbeanType + "/" + s.mbeanName + "/" + s.propertyName + "=" + s.propertyValue)) + ")";
					break;
				case "intErrorData":
					MatchCollection errors = Regex.Matches(text, "\"name\":\"([^\"]*)\".*?\"excepCount\":\"([^\"]*)\"");
					info = errors.Count + " intellitrace errors (" + Names(errors.Cast<Match>().Select(m => m.Groups[1].Value + " x" + m.Groups[2].Value)) + ")";
					break;
				case "sysCallStats":
					MatchCollection calls = Regex.Matches(text, "\"fromSys\":\"([^\"]*)\",\"toSys\":\"([^\"]*)\",\"type\":\"([^\"]*)\",\"count\":(\\d+)");
					info = calls.Count + " call counters (" + Names(calls.Cast<Match>().Select(m => m.Groups[3].Value + " " + m.Groups[1].Value + " -> " + m.Groups[2].Value + " x" + m.Groups[4].Value)) + ")";
					break;
				case "monitorData":
					info = "session;heap used;heap free;cpu;queue;throughput;average;errors = " + query["data"];
					break;
				default:
					info = text.TrimStart().StartsWith("<") ? Summary(XElement.Parse(text)) : text.Substring(0, Math.Min(text.Length, 200));
					break;
			}
			Console.WriteLine("  " + q + ": " + info);
			return "SUCCESS";
		}

		private static string Dashboard(HttpListenerRequest request)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " dashboard " + request.HttpMethod + " " + request.Url.AbsolutePath);
			if (request.Url.AbsolutePath == "/networkConnections")
			{
				IPGlobalProperties ip = IPGlobalProperties.GetIPGlobalProperties();
				return new XElement("connections",
					ip.GetActiveTcpListeners().Select(l => new XElement("connection", new XAttribute("local", l), new XAttribute("remote", ""), new XAttribute("state", "Listen"))),
					ip.GetActiveTcpConnections().Select(c => new XElement("connection", new XAttribute("local", c.LocalEndPoint), new XAttribute("remote", c.RemoteEndPoint), new XAttribute("state", c.State)))).ToString();
			}
			if (request.Url.AbsolutePath == "/procs")
			{
				return new XElement("processes", Process.GetProcesses().Select(p => new XElement("process",
					new XAttribute("pid", p.Id), new XAttribute("name", p.ProcessName), new XAttribute("memory", p.WorkingSet64)))).ToString();
			}
			NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
			string value = "";
			switch (form["subtype"])
			{
				case "CPU":
					PerformanceCounter cpu = new PerformanceCounter("Processor", "% Processor Time", "_Total");
					cpu.NextValue();
					Thread.Sleep(1000);
					value = ((int)cpu.NextValue()).ToString();
					break;
				case "Memory": value = (new ComputerInfo().AvailablePhysicalMemory / (1024 * 1024)).ToString(); break;
				case "DiskStats": value = (new DriveInfo(form["driver"]).AvailableFreeSpace / (1024 * 1024)).ToString(); break;
				case "Processes": value = Process.GetProcesses().Length.ToString(); break;
			}
			Console.WriteLine("  " + form["q"] + " " + form["subtype"] + " " + form["driver"] + " " + form["property"] + " = " + value);
			return value;
		}

		private static string Marker(string file)
		{
			string path = Path.Combine(folder, file);
			return File.Exists(path) ? "\"" + (long)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1)).TotalMilliseconds + "\"" : "null";
		}

		private static IEnumerable<string> Lines(string file)
		{
			return File.ReadAllLines(Path.Combine(folder, file)).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"));
		}

		private static string Serve(string file, string server)
		{
			string text = File.ReadAllText(Path.Combine(folder, file)).Replace("{serverName}", server).Replace("{modifiedTime}", Marker(file).Trim('"'));
			Console.WriteLine("  served " + file);
			return text;
		}

		private static string Print(string reply)
		{
			Console.WriteLine("  answered " + reply);
			return reply;
		}

		private static string Summary(XElement root)
		{
			return "<" + root.Name + "> " + root.Elements().Count() + " elements ("
				+ Names(root.Elements().Select(e => e.Name + ((string)e.Attribute("name") != null ? " " + (string)e.Attribute("name") : "")).Distinct()) + ")";
		}

		private static string Names(IEnumerable<string> names)
		{
			List<string> list = names.ToList();
			return string.Join(", ", list.Take(8)) + (list.Count > 8 ? ", ..." : "");
		}
	}
}
