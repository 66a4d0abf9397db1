using System;
using System.IO;
using Xunit;

namespace DotNetAgent.Tests
{
	public class PingToolTests : TempDirTest
	{
		// Each ping tool posts the server name to the ping URL (from its arguments, or from
		// the applicare.address and applicare.agent.name settings) and prints the server's reply.
		[Theory]
		[InlineData("HttpTest.exe", true)]
		[InlineData("HttpTest.exe", false)]
		[InlineData("PingTool.exe", true)]
		[InlineData("PingTool.exe", false)]
		public void Ping_tool_prints_reply(string tool, bool withArguments)
		{
			string posted = null;
			var output = new StringWriter();
			var console = Console.Out;
			using (var server = new LocalHttp(r => { posted = r.Url.PathAndQuery + " " + new StreamReader(r.InputStream).ReadToEnd(); return "{\"PROPS\":\"42\"}"; }))
			{
				Environment.SetEnvironmentVariable("applicare.address", server.Url);
				Environment.SetEnvironmentVariable("applicare.agent.name", "web-7");
				Console.SetOut(output);
				try
				{
					AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool),
						withArguments ? new[] { server.Url, "web-7", "false" } : new string[0]);
				}
				finally
				{
					Console.SetOut(console);
				}
			}
			Assert.StartsWith("/applicare/agent?q=ping {\"serverName\": \"web-7\",", posted);
			Assert.Contains("{\"PROPS\":\"42\"}", output.ToString());
		}
	}
}
