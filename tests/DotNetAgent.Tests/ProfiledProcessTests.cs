using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Drasazo.Applicare.DotNetAgent.Core;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using Xunit;

namespace DotNetAgent.Tests
{
	public class ProfiledProcessTests : TempDirTest
	{
		// Through the pipes, the test playing the profiled process: the handshake
		// sends threshold, depth, server name and the inclusion list; the controller sends the
		// switches, carries a record into storage, passes on a switch change, is replaced when its
		// process id greets again, and is removed when the process closes its pipe.
		[Fact]
		public void Handshake_record_switch_and_close()
		{
			ExclusionsProvider.UpdateTraceInclusionsExclusionsList("<data><inclusions><inclusion name='My.App'/></inclusions><threshHoldLimit value='250'/></data>");
			var pid = new Random().Next(1000000, 2000000);
			var storage = new TransactionStorage(new ProfilerDataLocator());
			var server = new ProfilerServer("srv", ProfilerState.Enabled, ProfilerState.Disabled, new TransactionProcessor(storage, null, null, null));
			try
			{
				var run = Task.Run(() =>
				{
					using (var main = new NamedPipeServerStream("drasazo\\" + pid + "\\main", PipeDirection.InOut, 2))
					{
						var connected = Task.Run(() => main.WaitForConnection());
						Assert.Equal("250 True True 20 srv True 1 My.App", Greet(pid));
						connected.Wait();
						var switches = new BinaryReader(main);
						Assert.Equal("1 0", switches.ReadInt32() + " " + switches.ReadInt32());
						using (var calls = new NamedPipeClientStream(".", "drasazo\\" + pid + "\\callstack", PipeDirection.InOut))
						{
							calls.Connect(10000);
							var record = Rec.Page(42, "/pipe.aspx");
							calls.Write(BitConverter.GetBytes(record.Length), 0, 4);
							calls.Write(record, 0, record.Length);
							Assert.True(Eventually(() => storage.PageTransactions["/pipe.aspx"] != null));
						}
						server.HttpProfilingState = ProfilerState.Disabled;
						Assert.Equal("0 0", switches.ReadInt32() + " " + switches.ReadInt32());
						Assert.True(ProfilerServer._controllers.ContainsKey(pid));

						// The same process id greets again (a new process): its controller replaces the old one.
						var first = ProfilerServer._controllers[pid];
						using (var again = new NamedPipeServerStream("drasazo\\" + pid + "\\main", PipeDirection.InOut, 2))
						{
							var reconnected = Task.Run(() => again.WaitForConnection());
							Greet(pid);
							reconnected.Wait();
							var newSwitches = new BinaryReader(again);
							Assert.Equal("0 0", newSwitches.ReadInt32() + " " + newSwitches.ReadInt32());
							Assert.True(Eventually(() => ProfilerServer._controllers[pid] != first));
						}
					}
					Assert.True(Eventually(() => !ProfilerServer._controllers.ContainsKey(pid)));
				});
				Assert.True(run.Wait(TimeSpan.FromSeconds(40)), "pipe exchange timed out");
			}
			finally
			{
				server.Dispose();
				// The server pipe is never closed; under Mono it is a socket file left in the temp folder.
				if (Environment.OSVersion.Platform == PlatformID.Unix)
					File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_drasazo\\server\\main"));
			}
		}

		// Every thread stream of a process is its own instance of the one callstack pipe name.
		[Fact]
		public void Thread_streams_of_one_process_open_together()
		{
			var pid = new Random().Next(1000000, 2000000);
			using (PipeProvider.GetHostServerThreadStream(pid, 0))
			using (PipeProvider.GetHostServerThreadStream(pid, 1))
			{
			}
		}

		/// <summary>
		/// Plays the profiled process's greeting on the server pipe and returns the settings it gets.
		/// </summary>
		static string Greet(int pid)
		{
			using (var agent = new NamedPipeClientStream(".", "drasazo\\server\\main", PipeDirection.InOut))
			{
				agent.Connect(10000);
				var r = new BinaryReader(agent);
				new BinaryWriter(agent).Write(pid);
				return string.Join(" ", r.ReadInt32(), r.ReadBoolean(), r.ReadBoolean(), r.ReadInt16(), Text(r), r.ReadBoolean(), r.ReadInt32(), Text(r));
			}
		}

		static string Text(BinaryReader r)
		{
			return Encoding.Unicode.GetString(r.ReadBytes(r.ReadInt32()));
		}
	}
}
