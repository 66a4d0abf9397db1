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
		// Job 12: the current OS and heap samples become the osHistData and heapHistData posts (as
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

		static T RoundTrip<T>(T value)
		{
			var m = new MemoryStream();
			Serializer.Serialize(m, value);
			m.Position = 0;
			return Serializer.Deserialize<T>(m);
		}
	}
}
