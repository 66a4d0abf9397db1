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
		// Jobs 4, 5 and 6 through the pipes, the test playing the profiled process: the handshake
		// sends threshold, depth, server name and the inclusion list; the controller sends the
		// switches, carries a record into storage, passes on a switch change, and is removed when the
		// process closes its pipe.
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
					using (var main = new NamedPipeServerStream("drasazo\\" + pid + "\\main", PipeDirection.InOut, 1))
					{
						var connected = Task.Run(() => main.WaitForConnection());
						using (var agent = new NamedPipeClientStream(".", "drasazo\\server\\main", PipeDirection.InOut))
						{
							agent.Connect(10000);
							var r = new BinaryReader(agent);
							new BinaryWriter(agent).Write(pid);
							Assert.Equal("250 True True 20 srv True 1 My.App", string.Join(" ", r.ReadInt32(), r.ReadBoolean(), r.ReadBoolean(),
								r.ReadInt16(), Text(r), r.ReadBoolean(), r.ReadInt32(), Text(r)));
						}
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

		static string Text(BinaryReader r)
		{
			return Encoding.Unicode.GetString(r.ReadBytes(r.ReadInt32()));
		}
	}
}
