using System.IO;
using System.Linq;
using System.Xml.Linq;
using Drasazo.Applicare.DotNetAgent.Core;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using Xunit;

namespace DotNetAgent.Tests
{
	public class TraceListTests : TempDirTest
	{
		// Trace lists: an update replaces both lists and the threshold; the list handed out
		// adds the assemblies the profiled process reported, an assembly in both ends up excluded;
		// malformed XML is answered false.
		[Fact]
		public void Trace_lists_update_merge_and_reject_malformed()
		{
			Assert.True(ExclusionsProvider.UpdateTraceInclusionsExclusionsList("<data><exclusions><exclusion name='Ex.A'/></exclusions>" +
				"<inclusions><inclusion name='In.A'/><inclusion name='Both'/></inclusions><threshHoldLimit value='250'/></data>"));
			var storage = new TransactionStorage(new ProfilerDataLocator());
			storage.ReadTransaction(new MemoryStream(Rec.Assembly(true, "Both")));
			storage.ReadTransaction(new MemoryStream(Rec.Assembly(false, "In.B")));

			var data = XElement.Parse(ExclusionsProvider.GetTraceInclusionsExclusionsList());
			var excluded = data.Element("exclusions").Elements().Select(e => (string)e.Attribute("name")).ToList();
			var included = data.Element("inclusions").Elements().Select(e => (string)e.Attribute("name")).ToList();
			Assert.Subset(excluded.ToHashSet(), new[] { "Ex.A", "Both" }.ToHashSet());
			Assert.Subset(included.ToHashSet(), new[] { "In.A", "In.B" }.ToHashSet());
			Assert.DoesNotContain("Both", included);
			Assert.Equal("250", (string)data.Element("threshHoldLimit").Attribute("value"));
			Assert.Equal(250, ExclusionsProvider.getThreshold());

			Assert.False(ExclusionsProvider.UpdateTraceInclusionsExclusionsList("<data><exclusions>"));
		}

		// The collector URL answered by the server is taken and saved in Applicare.props; a
		// later answer that is not a URL falls back to the saved one.
		[Fact]
		public void Collector_url_is_taken_saved_and_reloaded()
		{
			var answer = "http://127.0.0.1:9/collector\n";
			using (var server = new LocalHttp(r => r.QueryString["q"] == "btxnGetCollectorUrl" ? answer : "?"))
			{
				System.Environment.SetEnvironmentVariable("applicare.address", server.Url);
				ProfilerManager.updateDataCollectorUrl();
				Assert.Equal("http://127.0.0.1:9/collector", ProfilerManager.dataCollectorUrl);
				ProfilerManager.dataCollectorUrl = null;
				answer = "not ready";
				ProfilerManager.updateDataCollectorUrl();
				Assert.Equal("http://127.0.0.1:9/collector", ProfilerManager.dataCollectorUrl);
			}
		}
	}
}
