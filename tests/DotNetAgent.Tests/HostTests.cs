using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using com.drasazo.aop.proto;
using Drasazo.Applicare.DotNetAgent.Core;
using ProtoBuf;
using Xunit;

namespace DotNetAgent.Tests
{
	/// <summary>
	/// Runs the hosts as a user does, under mono, copied to the temp folder (they write beside the
	/// exe), with their own TMPDIR (IPC channel, pipes), data folder and registry, against a central
	/// server on 127.0.0.1 played by the test.
	/// </summary>
	public class HostTests : TempDirTest
	{
		static readonly string Base = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
		static readonly string Root = Path.GetFullPath(Path.Combine(Base, "../../../../.."));
		static readonly string OutDir = Base.Substring(Path.Combine(Root, "tests/DotNetAgent.Tests/").Length);
		const string Aop = "<applicare><aspects><aspect name=\"sql\" /></aspects><servers><server name=\"t2-host\" /></servers></applicare>";
		const string Sensors = "<sensors sensorsModifiedTime=\"1\"><sensorsList>"
			+ "<sensor rl=\"1\" dashboard=\"CPU\" mbeanType=\"Processor\" mbeanName=\"% Processor Time\" propertyName=\"_Total\" loadInterval=\"1\" isPaused=\"false\"/>"
			+ "<sensor rl=\"2\" dashboard=\"CPU\" mbeanType=\"Processor\" mbeanName=\"% User Time\" propertyName=\"_Total\" loadInterval=\"1\" isPaused=\"true\"/>"
			+ "</sensorsList></sensors>";
		readonly LocalHttp _server;
		readonly List<string> _calls = new List<string>();
		readonly StringBuilder _output = new StringBuilder();
		SensorsInfoList _sensors;
		string _ping = "{\"ALERTS_DEF\":\"7\",\"ASPECTS\":\"7\"}";

		public HostTests()
		{
			_server = new LocalHttp(Answer);
		}

		string Tmp => Path.Combine(Dir, "tmp");
		string Data => Path.Combine(Dir, "data");
		string Channel => Path.Combine(Tmp, "DrasazoNetProfilerServer"); // the IPC channel's socket
		string Output { get { lock (_output) return _output.ToString(); } }

		// The console host starts and, with the services stand-in running,
		// writes the profiler variables (and not its own settings) to W3SVC's Environment value; its
		// ping's ALERTS_DEF and ASPECTS markers make it fetch the alert definitions and the master
		// configuration (a second time: the start fetches it too; saved as aop.xml); the dashboard
		// client calls it over the IPC channel and its switch is saved; SIGINT (Ctrl+C) runs the stop
		// path, which removes the variables and closes the channel, and the process ends.
		[Fact]
		public void Console_host_pings_serves_remote_calls_and_stops_on_ctrl_c()
		{
			var services = Process.Start(Path.Combine(Root, "stubs/services/bin/services"));
			var agent = Mono(_output, Copy("Drasazo.Applicare.DotNetAgent.Console", "Console.exe"));
			try
			{
				Assert.True(Eventually(() => Output.Contains("[Applicare .NET Agent] started")), Output);
				Assert.Contains("<string>COR_ENABLE_PROFILING=0x1</string>", W3svcEnvironment());
				Assert.DoesNotContain("applicare.address", W3svcEnvironment()); // the agent's own settings stay its own
				Assert.True(Eventually(() => Count("ping") > 0 && Count("alertGetDefinitions") > 0 && Count("profConfGetMasterConf") > 1), Output);
				Assert.Equal(Aop, File.ReadAllText(Path.Combine(Data, "aop.xml")));
				Assert.Equal("off on", States());
				Assert.Equal(".Net", Dashboard("TestPing"));
				Assert.Equal("(done)", Dashboard("set_SqlProfilingState", "Disabled"));
				Assert.Equal("off off", States());
				kill(agent.Id, 2); // SIGINT
				Assert.True(Eventually(() => Output.Contains("Stopping [Applicare .NET Agent]...") && Output.Contains("[Applicare .NET Agent] is stopped")), Output);
				Assert.True(Eventually(() => !File.Exists(Channel)), "channel still open");
				Assert.DoesNotContain("COR_ENABLE_PROFILING", W3svcEnvironment());
				// The agent's loops are background threads; under Mono the last one ends within its minute.
				Assert.True(agent.WaitForExit(90000), "agent still running after Ctrl+C");
			}
			finally
			{
				End(agent);
				End(services);
			}
		}

		// mono-service starts the service host (ping sent, remote calls served); TERM runs OnStop,
		// which clears the traces and closes the channel, and mono-service removes its lock file.
		[Fact]
		public void Service_host_starts_and_stops_under_mono_service()
		{
			var lockFile = Path.Combine(Dir, "lock");
			var traces = Path.Combine(Data, "traces");
			Directory.CreateDirectory(traces);
			var agent = Mono(_output, "/usr/lib/mono/4.5/mono-service.exe", "-l:" + lockFile,
				Copy("Drasazo.Applicare.DotNetAgent.WinServer", "WinServer.exe"));
			try
			{
				// updateAgentSession is OnStart's last call; mono-service takes TERM only once OnStart
				// has returned.
				Assert.True(Eventually(() => File.Exists(lockFile) && Count("ping") > 0 && Count("updateAgentSession") > 0), Output);
				Assert.True(Eventually(() => Dashboard("TestPing") == ".Net"), Output);
				kill(agent.Id, 15); // SIGTERM
				Assert.True(Eventually(() => !File.Exists(lockFile) && !File.Exists(Channel) && !Directory.Exists(traces)), Output);
			}
			finally
			{
				End(agent);
			}
		}

		// The sensor job samples the unpaused counter of the list it fetched each second and
		// posts the values after a minute; the paused counter is never sampled. A ping answered
		// with an empty object still asks for the server info.
		[Fact]
		public void Sensors_post_only_the_unpaused_counter()
		{
			_ping = "{}";
			var agent = Mono(_output, Copy("Drasazo.Applicare.DotNetAgent.Console", "Console.exe"));
			try
			{
				for (var end = DateTime.Now.AddSeconds(80); Volatile.Read(ref _sensors) == null && DateTime.Now < end; )
					Thread.Sleep(100);
				Assert.True(_sensors != null, Output);
				Assert.NotEmpty(_sensors.sensorsData);
				Assert.All(_sensors.sensorsData, d => Assert.Equal("t2-host Processor/% Processor Time/_Total",
					d.server + " " + d.mbeanType + "/" + d.mbeanName + "/" + d.propertyName));
				Assert.True(Count("getServerInfo") > 0, Output);
			}
			finally
			{
				End(agent);
			}
		}

		public override void Dispose()
		{
			_server.Dispose();
			base.Dispose();
		}

		string Answer(HttpListenerRequest request)
		{
			var q = request.QueryString["q"];
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			lock (_calls)
				_calls.Add(q);
			switch (q)
			{
				case "ping": return _ping;
				case "btxnGetCollectorUrl": return _server.Url + "/applicare";
				case "profConfGetMasterConf": return Aop;
				case "sensorsGetList": return Sensors;
				case "sensorsData":
					body.Position = 0;
					Volatile.Write(ref _sensors, Serializer.Deserialize<SensorsInfoList>(body));
					break;
			}
			return "";
		}

		int Count(string q)
		{
			lock (_calls)
				return _calls.Count(c => c == q);
		}

		string States()
		{
			return string.Join(" ", File.ReadAllLines(Path.Combine(Data, "state")).Select(s => (ProfilerState)Enum.Parse(typeof(ProfilerState), s) == ProfilerState.Enabled ? "on" : "off"));
		}

		// The service's Environment value in the agent's file-backed registry.
		string W3svcEnvironment()
		{
			var values = Path.Combine(Dir, "registry/LocalMachine/system/currentcontrolset/services/w3svc/values.xml");
			return File.Exists(values) ? File.ReadAllText(values) : "";
		}

		string Copy(string project, string exe)
		{
			var app = Directory.CreateDirectory(Path.Combine(Dir, "app")).FullName;
			foreach (var f in Directory.GetFiles(Path.Combine(Root, project, OutDir)))
				File.Copy(f, Path.Combine(app, Path.GetFileName(f)), true);
			return Path.Combine(app, "Drasazo.Applicare.DotNetAgent." + exe);
		}

		Process Mono(StringBuilder sink, params string[] args)
		{
			var info = new ProcessStartInfo("mono", string.Join(" ", args.Select(a => "\"" + a + "\"")))
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir };
			info.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Tmp).FullName;
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
			info.EnvironmentVariables["applicare.address"] = _server.Url;
			info.EnvironmentVariables["applicare.agent.name"] = "t2-host";
			info.EnvironmentVariables["dotnetagent.datapath"] = Data;
			var p = new Process { StartInfo = info };
			DataReceivedEventHandler add = (s, e) => { lock (sink) sink.AppendLine(e.Data); };
			p.OutputDataReceived += add;
			p.ErrorDataReceived += add;
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		// The IPC client must share the agent's TMPDIR, which Mono reads once per process: a child.
		string Dashboard(params string[] args)
		{
			var sink = new StringBuilder();
			var p = Mono(sink, new[] { Path.Combine(Root, "stubs/DashboardClient", OutDir, "DashboardClient.exe") }.Concat(args).ToArray());
			try
			{
				Assert.True(p.WaitForExit(30000), "dashboard client hangs");
				p.WaitForExit();
				lock (sink)
					return sink.ToString().Trim();
			}
			finally
			{
				End(p);
			}
		}

		[DllImport("libc")]
		static extern int kill(int pid, int signal);

		static void End(Process p)
		{
			try
			{
				if (!p.HasExited)
					p.Kill();
				p.WaitForExit(10000);
			}
			catch (InvalidOperationException)
			{
			}
			p.Dispose();
		}
	}
}
