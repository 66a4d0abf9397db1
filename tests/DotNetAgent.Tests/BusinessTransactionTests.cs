using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Drasazo.Applicare.DotNetAgent.Core;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using Xunit;

namespace DotNetAgent.Tests
{
	public class BusinessTransactionTests : TempDirTest
	{
		const string Definitions = "<items>" +
			"<item name='paused' isPaused='true'><uris><uri uri='/Shop' /></uris></item>" +
			"<item name='exact'><uris><uri uri='/Shop' /></uris></item>" +
			"<item name='anycase' isURINotCaseSensitive='true'><uris><uri uri='/cart' /></uris></item>" +
			"<item name='buy'><uris><uri uri='/order' action='buy' /></uris></item>" +
			"<item name='two'><uris><uri uri='/two' /><uri uri='/two' mode='x' /></uris></item>" +
			"</items>";

		// BtmHelper.getBtx: paused definitions are skipped, case matters unless the definition says
		// otherwise, every extra attribute of a uri pattern must match a request parameter, and any
		// one matching pattern of a definition is enough.
		[Theory]
		[InlineData("/Shop/a.aspx", "", "exact")]
		[InlineData("/shop/a.aspx", "", null)]
		[InlineData("/CART", "", "anycase")]
		[InlineData("/order", "action=buy", "buy")]
		[InlineData("/order", "action=sell", null)]
		[InlineData("/order", "", null)]
		[InlineData("/two", "", "two")]
		public void Definition_matching(string url, string parameter, string expected)
		{
			BtmHelper.result = (BTDefinitions)new XmlSerializer(typeof(BTDefinitions)).Deserialize(new StringReader(Definitions));
			var p = new Dictionary<string, string>();
			if (parameter != "")
				p.Add(parameter.Split('=')[0], parameter.Split('=')[1]);
			var found = BtmHelper.getBtx(new PageTransaction("t", url, "ip", System.DateTime.Now, 5, p, null));
			Assert.Equal(expected, found == null ? null : found.name);
		}

		// Definitions are fetched into btm.config, and a page request that matches one is kept
		// (with its parameters) for the next btmData post; the batch is taken once.
		[Fact]
		public void Fetched_definitions_keep_matching_pages()
		{
			using (var server = new LocalHttp(r => r.QueryString["q"] == "btxnGetAllDefinition" ? Definitions : ""))
			{
				System.Environment.SetEnvironmentVariable("applicare.address", server.Url);
				BtmHelper.updateBtmConfig();
			}
			Assert.Contains("anycase", File.ReadAllText(Path.Combine(Dir, "btm.config")));
			BtmHelper.GetBtmTransactionsProto();
			var storage = new TransactionStorage(new ProfilerDataLocator());
			storage.ReadTransaction(new MemoryStream(Rec.Page(7, "/order?action=buy")));
			storage.ReadTransaction(new MemoryStream(Rec.Page(7, "/order?action=sell")));
			var kept = BtmHelper.GetBtmTransactionsProto().transactions.Single();
			Assert.Equal("buy /order 7 action=buy", kept.name + " " + kept.methodName + " " + kept.duration + " " + kept.@params.Last().type + "=" + kept.@params.Last().value);
			Assert.Empty(BtmHelper.GetBtmTransactionsProto().transactions);
		}
	}
}
