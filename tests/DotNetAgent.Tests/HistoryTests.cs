using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drasazo.Applicare.DotNetAgent.Core;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using Drasazo.Applicare.DotNetAgent.Core.Serialization;
using Drasazo.Applicare.DotNetAgent.Core.Stats;
using com.drasazo.aop.proto;
using ProtoBuf;
using Xunit;

namespace DotNetAgent.Tests
{
	public class HistoryTests : TempDirTest
	{
		// The current OS and heap samples become the osHistData and heapHistData posts (as
		// the processor builds them), stamped with the session and the agent name.
		[Fact]
		public void Os_and_heap_samples_become_posts()
		{
			System.Environment.SetEnvironmentVariable("applicare.agent.name", "web-7");
			var os = RoundTrip(OSHistoryDataAdapter.convertToProto(PerformanceStats.getInstance().getCurrentDetails(), 77));
			Assert.Equal("web-7 77", string.Join(",", os.oSHistoryDatas.Select(d => d.server + " " + d.sessionId)));
			var heap = RoundTrip(MemHistoryDataAdapter.convertToProto(new List<ManagementInfoData> { MemoryStats.getInstance().getCurrentManagementInfoData().calcMemoryData() }, 77));
			Assert.Equal(77, heap.DotNetMemHistoryDatas.Single().sessionId);
		}

		// The kept history is handed out as a copy, so a later clear does not empty what a reader holds.
		[Fact]
		public void History_lists_are_handed_out_as_copies()
		{
			var appServer = new AppServerHistoryStorage();
			var mem = new MemHistoryStorage();
			appServer.add(new ManagementInfoData());
			mem.add(new ManagementInfoData());
			var held = new[] { appServer.getAll(), mem.getAll() };
			appServer.clear();
			mem.clear();
			Assert.All(held, list => Assert.Single(list));
		}

		// Mbeans: a real-time rate counter polled twice reports the rate between the polls.
		[Fact]
		public void Realtime_counter_reports_a_rate_between_polls()
		{
			MbeanHelper.getMbeanValForRealTime("7", "Processor", "% Processor Time", "_Total");
			for (var end = System.DateTime.Now.AddMilliseconds(300); System.DateTime.Now < end; )
			{
			}
			var value = MbeanHelper.getMbeanValForRealTime("7", "Processor", "% Processor Time", "_Total");
			Assert.True(float.Parse(value.Split('~')[2]) > 0, value);
		}

		static T RoundTrip<T>(T value)
		{
			var m = new MemoryStream();
			Serializer.Serialize(m, value);
			m.Position = 0;
			return Serializer.Deserialize<T>(m);
		}
	}
}
