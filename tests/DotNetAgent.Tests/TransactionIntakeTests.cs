using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Drasazo.Applicare.DotNetAgent.Core;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using Xunit;

namespace DotNetAgent.Tests
{
	public class TransactionIntakeTests : TempDirTest
	{
		readonly TransactionStorage _storage;

		public TransactionIntakeTests()
		{
			_storage = new TransactionStorage(new ProfilerDataLocator());
			_storage.GetDataPackets(); // drains packets left by earlier tests (the list is static)
		}

		void Feed(params byte[][] records)
		{
			foreach (var r in records)
				_storage.ReadTransaction(new MemoryStream(r));
		}

		// Every record kind reaches its group; errored ones become intellitrace errors
		// (taken once); all become data packets; assemblies fill their lists; http/ and sql/ logs.
		[Fact]
		public void Records_reach_groups_errors_packets_lists_and_logs()
		{
			Feed(Rec.Page(100, "/orders.aspx?customer=7"), Rec.Page(300, "/orders.aspx", errorName: "NullReference", code: 500),
				Rec.Sql(40, "select * from t", "db1", "timeout"), Rec.Named(3, 20, "getorder"), Rec.Named(4, 5, "conn1"),
				Rec.Assembly(true, "Ex.Asm"), Rec.Assembly(false, "In.Asm"));

			Assert.True(_storage.PageTransactions["/orders.aspx"].HasError);
			Assert.Equal(new[] { 2, 1, 1, 1 }, new[] { _storage.PageTransactions["/orders.aspx"].Hits, _storage.SqlTransactions["select * from t"].Hits,
				_storage.webServiceTransactions["getorder"].Hits, _storage.sqlconnectionTransactions["conn1"].Hits });
			Assert.Contains("Ex.Asm", TransactionStorage.GetExcludedAssemblies());
			Assert.Contains("In.Asm", TransactionStorage.GetIncludedAssemblies());
			Assert.DoesNotContain("In.Asm", TransactionStorage.GetExcludedAssemblies());

			Assert.Equal(new[] { "H /orders.aspx 500 NullReference stack", "S select * from t 0 timeout at a\nat b\n" },
				_storage.getIntellitraceErrors().Select(e => e.errorType + " " + e.name + " " + e.code + " " + e.excepReason + " " + e.excepStack));
			Assert.Empty(_storage.getIntellitraceErrors());

			Assert.Equal(new[] { "/orders.aspx H 2 400 100-300", "getorder W 1 20 20-20", "select * from t S 1 40 40-40" },
				_storage.GetDataPackets().list.SelectMany(p => p.data).OrderBy(e => e.name, System.StringComparer.Ordinal)
					.Select(e => e.name + " " + e.type + " " + e.count + " " + e.time + " " + e.min_time + "-" + e.max_time));
			Assert.Empty(_storage.GetDataPackets().list);

			Assert.Contains(" 300 /orders.aspx\n", string.Concat(Directory.GetFiles("http").Select(File.ReadAllText)));
			Assert.Contains(" 40 select * from t where 1 ~~select * from t\n", string.Concat(Directory.GetFiles("sql").Select(File.ReadAllText)));
		}

		// A mixed-case query or web-service code is stored lower-cased and found again by its own
		// spelling: every repeat joins the first record's group and the sql log.
		[Fact]
		public void Mixed_case_sql_and_web_service_records_share_one_group()
		{
			Feed(Rec.Sql(30, "SELECT * FROM Orders WHERE Id = ?", "ShopDb"), Rec.Sql(40, "SELECT * FROM Orders WHERE Id = ?", "ShopDb"),
				Rec.Sql(50, "SELECT * FROM Orders WHERE Id = ?", "ShopDb"), Rec.Named(3, 140, "http://localhost/Weather/Forecast.asmx"),
				Rec.Named(3, 150, "http://localhost/Weather/Forecast.asmx"));

			Assert.Equal(new[] { 3, 2 }, new[] { _storage.SqlTransactions["SELECT * FROM Orders WHERE Id = ?"].Hits,
				_storage.webServiceTransactions["http://localhost/Weather/Forecast.asmx"].Hits });
			Assert.Equal(3, Directory.GetFiles("sql").SelectMany(File.ReadAllLines).Count(l => l.EndsWith("~~SELECT * FROM Orders WHERE Id = ?")));
		}

		// Page URL and body rules: the query becomes parameters (collection stops at a pair with no
		// '='), the body's first balanced object becomes "payload", absolute URLs keep their path,
		// and agent requests group as "applicare_agent" and send no data packet.
		[Theory]
		[InlineData("/a?x=1&y=2", "", "/a", "/a", "x=1;y=2")]
		[InlineData("/a?x=1&bad&y=2", "", "/a", "/a", "x=1")]
		[InlineData("/a", "{\"k\":{\"v\":1}}tail", "/a", "/a", "payload={\"k\":{\"v\":1}}")]
		[InlineData("http://host/c?z=1", "", "http://host/c", "/c", "z=1")]
		[InlineData("/b/applicare_agent/x?y=1", "{}", "applicare_agent", "applicare_agent", "")]
		public void Page_url_and_body_rules(string url, string body, string group, string method, string parameters)
		{
			Feed(Rec.Page(10, url, body));
			var t = _storage.PageTransactions[group].Cast<PageTransaction>().Single();
			Assert.Equal(method, t.MethodName);
			Assert.Equal(parameters, string.Join(";", t.Parameters.Select(p => p.Key + "=" + p.Value)));
			Assert.Equal(method == "applicare_agent" ? 0 : 1, _storage.GetDataPackets().list.Count);
		}

		// Records that arrive a byte at a time (as from a pipe) are read whole, the log folder is made
		// again when it has gone, an intellitrace error is sent as JSON (text escaped, a missing field
		// empty), and a failed write reaches the writer.
		[Fact]
		public void Pieces_missing_folder_error_json_and_failed_write()
		{
			Directory.Delete("http", true);
			Directory.Delete("sql", true);
			foreach (var r in new[] { Rec.Page(12, "/piece.aspx?a=1"), Rec.Sql(8, "select \"x\"", "db", "bad") })
				_storage.ReadTransaction(new Trickle(r));
			Assert.Equal("/piece.aspx a=1", _storage.PageTransactions["/piece.aspx"].Cast<PageTransaction>().Select(t => t.MethodName + " " + string.Join(";", t.Parameters.Select(p => p.Key + "=" + p.Value))).Single());
			Assert.Equal(2, Directory.GetFiles("http").Length + Directory.GetFiles("sql").Length);

			var json = _storage.getIntellitraceErrors().Single().getJson();
			var fields = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max));
			Assert.Equal(new[] { "select \"x\"", "at a\nat b\n", "bad", "" }, new[] { "name", "excepStack", "excepReason", "excepSqlState" }.Select(n => fields.Element(n).Value));

			var closed = new MemoryStream();
			closed.Dispose();
			Assert.Throws<ObjectDisposedException>(() => closed.WriteInt(1));
		}

		/// <summary>A stream that gives at most one byte a read.</summary>
		sealed class Trickle : MemoryStream
		{
			public Trickle(byte[] data) : base(data) { }
			public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 1)); }
		}

		// TransactionGroup timing: first/last/min/max/total and the interpolated percentiles.
		[Fact]
		public void Group_keeps_timings_and_percentiles()
		{
			Feed(Rec.Page(40, "/s"), Rec.Page(10, "/s"), Rec.Page(30, "/s"), Rec.Page(20, "/s"));
			var g = _storage.PageTransactions["/s"];
			Assert.Equal(new uint[] { 100, 10, 40, 40, 20, 10, 12, 25, 37, 40 },
				new[] { g.TotalTime, g.MinTime, g.MaxTime, g.FirstTime, g.LastTime, g.Per5, g.Per25, g.Per50, g.Per75, g.Per95 });
		}
	}
}
