using System;
using System.IO;
using Drasazo.Applicare.DotNetAgent.Core;
using Xunit;
using Entities = Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities.Applicare;

namespace DotNetAgent.Tests
{
	public class SettingsTests : TempDirTest
	{
		// The switches saved by one data locator are loaded by the next (the agent's next
		// run); Clear removes the traces but keeps the switches.
		[Fact]
		public void Switch_states_survive_restart_and_clear()
		{
			new ProfilerDataLocator().SaveProfilerState(ProfilerState.Disabled, ProfilerState.Enabled);
			Directory.CreateDirectory(Path.Combine(Dir, "traces"));
			File.WriteAllText(Path.Combine(Dir, "traces", "tok"), "");
			var locator = new ProfilerDataLocator();
			locator.Clear();
			ProfilerState http, sql;
			locator.LoadProfilerState(out http, out sql);
			Assert.Equal(new[] { ProfilerState.Disabled, ProfilerState.Enabled }, new[] { http, sql });
			Assert.False(Directory.Exists(Path.Combine(Dir, "traces")));
		}

		// A missing or unreadable state file gives the defaults (both enabled).
		[Theory]
		[InlineData(null)]
		[InlineData("Disabled")]
		[InlineData("garbage\nDisabled")]
		public void Unreadable_state_gives_defaults(string content)
		{
			if (content != null)
				File.WriteAllText(Path.Combine(Dir, Configuration.StateFileName), content);
			ProfilerState http, sql;
			new ProfilerDataLocator().LoadProfilerState(out http, out sql);
			Assert.Equal(new[] { ProfilerState.Enabled, ProfilerState.Enabled }, new[] { http, sql });
		}

		// Master configuration (aop.xml): a server's own aspects win over the global ones, an
		// override with no aspects turns everything off, and a server in neither list is off.
		[Theory]
		[InlineData("web1", "http sql eum")]
		[InlineData("WEB2", "sql eum-js-error")]
		[InlineData("web3", "")]
		[InlineData("other", "")]
		public void Master_configuration_aspects(string server, string expected)
		{
			var conf = Entities.Deserialize("<applicare>" +
				"<aspects><aspect name='http'/><aspect name='sql'/><aspect name='eum'/></aspects>" +
				"<servers><server name='web1'/><server name='web2'/><server name='web3'/></servers>" +
				"<server-aspects><server name='web2'><aspects><aspect name='sql'/><aspect name='eum-js-error'/></aspects></server>" +
				"<server name='web3'/></server-aspects></applicare>");
			var on = (conf.GetIsHttpProfilingEnabled(server) ? " http" : "") + (conf.GetIsSqlProfilingEnabled(server) ? " sql" : "")
				+ (conf.GetIsEumProfilingEnabled(server) ? " eum" : "") + (conf.GetIsEumJsErrorProfilingEnabled(server) ? " eum-js-error" : "");
			Assert.Equal(expected, on.Trim());
		}

		// The alert rule; numbers compare as numbers, otherwise as text.
		[Theory]
		[InlineData("greater than", "91", "90", true)]
		[InlineData("greater than", "9", "10", false)]
		[InlineData("less than", "9", "10", true)]
		[InlineData("equal to", "1e1", "10", true)]
		[InlineData("not equal to", "10", "10", false)]
		[InlineData("equal to", "Stopped", "Stopped", true)]
		[InlineData("not equal to", "Running", "Stopped", true)]
		[InlineData("greater than", "abc", "1", false)]
		[InlineData("contains", "disk C: full", "C:", true)]
		[InlineData("does not contain", "disk C: full", "C:", false)]
		[InlineData("between", "5", "1", false)]
		public void Alert_condition(string condition, string value, string check, bool expected)
		{
			Assert.Equal(expected, AlertsMonitorJob.checkCondition(condition, value, check));
		}
	}
}
