using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using Xunit;

// Settings are process environment variables and the core keeps static state: no parallel tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotNetAgent.Tests
{
	/// <summary>
	/// Runs each test in its own temp folder (current directory and dotnetagent.datapath), with the
	/// three settings cleared, and removes the folder and the files the core writes beside the
	/// test assembly.
	/// </summary>
	public abstract class TempDirTest : IDisposable
	{
		static readonly string[] Settings = { "applicare.address", "dotnetagent.datapath", "applicare.agent.name" };
		static readonly string[] BaseFiles = { "trace-inclusions.txt", "trace-exclusions.txt", "configuration.config", "Applicare.props" };
		readonly string _oldDir = Environment.CurrentDirectory;
		protected readonly string Dir = Path.Combine(Path.GetTempPath(), "agenttest-" + Guid.NewGuid().ToString("N"));

		protected TempDirTest()
		{
			foreach (var s in Settings)
				Environment.SetEnvironmentVariable(s, null);
			Directory.CreateDirectory(Dir);
			Environment.CurrentDirectory = Dir;
			Environment.SetEnvironmentVariable("dotnetagent.datapath", Dir);
		}

		public virtual void Dispose()
		{
			foreach (var s in Settings)
				Environment.SetEnvironmentVariable(s, null);
			Environment.CurrentDirectory = _oldDir;
			Directory.Delete(Dir, true);
			foreach (var f in BaseFiles)
				File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f));
		}

		/// <summary>
		/// Polls until the condition holds, for at most 10 s.
		/// </summary>
		protected static bool Eventually(Func<bool> condition)
		{
			for (var end = DateTime.Now.AddSeconds(10); DateTime.Now < end; Thread.Sleep(50))
				if (condition())
					return true;
			return condition();
		}
	}

	/// <summary>
	/// Records laid out as the profiled process sends them, in the field order the ReadTransaction methods read.
	/// </summary>
	static class Rec
	{
		public static byte[] Page(uint ms, string url, string body = "", string errorName = null, int code = 0)
		{
			return Build(0, s =>
			{
				Head(s, ms);
				s.WriteString(url); s.WriteString("10.0.0.1"); s.WriteString(body);
				s.WriteBool(errorName != null);
				if (errorName == null) return;
				Date(s); s.WriteString("stack"); s.WriteInt(code); s.WriteString(errorName);
			});
		}

		public static byte[] Sql(uint ms, string query, string scope, string error = null)
		{
			return Build(2, s =>
			{
				Head(s, ms);
				s.WriteString(query); s.WriteString(query + " where 1"); s.WriteString(scope); s.WriteString("/p");
				s.Write(Guid.NewGuid().ToByteArray(), 0, 16);
				s.WriteBool(error != null);
				if (error == null) return;
				s.WriteString("SqlException"); s.WriteString(error); Date(s);
				s.WriteInt(2); s.WriteString("at a"); s.WriteString("at b");
			});
		}

		/// <summary>Web service (type 3) or sql connection (type 4).</summary>
		public static byte[] Named(byte type, uint ms, string name)
		{
			return Build(type, s => { Head(s, ms); s.WriteString(name); });
		}

		public static byte[] Assembly(bool excluded, string name)
		{
			return Build(7, s => { s.WriteBool(excluded); s.WriteString(name); });
		}

		static void Head(Stream s, uint ms)
		{
			s.Write(Guid.NewGuid().ToByteArray(), 0, 16);
			Date(s);
			s.Write(BitConverter.GetBytes(ms), 0, 4);
		}

		static void Date(Stream s)
		{
			foreach (var v in new[] { 2024, 5, 6, 13, 14, 15, 16 })
				s.WriteShort((short)v);
		}

		static byte[] Build(byte type, Action<Stream> fields)
		{
			var m = new MemoryStream();
			m.WriteByte(type);
			fields(m);
			return m.ToArray();
		}
	}

	/// <summary>
	/// An HTTP server on 127.0.0.1 that answers every request with answer(request).
	/// </summary>
	sealed class LocalHttp : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		public readonly string Url;

		public LocalHttp(Func<HttpListenerRequest, string> answer)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			_listener.Prefixes.Add(Url + "/");
			_listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext c;
					try { c = _listener.GetContext(); }
					catch (Exception) { return; }
					// One failed answer must not stop the server.
					try
					{
						var b = Encoding.UTF8.GetBytes(answer(c.Request));
						c.Response.OutputStream.Write(b, 0, b.Length);
						c.Response.Close();
					}
					catch (Exception) { }
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
