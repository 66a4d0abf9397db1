/*
 * Holds process-wide transaction tracing switches and a slow-time threshold that
 * ProfilerManager.updateProfilingConfig overwrites from aop.xml.
 */
namespace Drasazo.Applicare.DotNetAgent.Core
{
	public class TxnTracingConfig
	{
		public static bool tracing { get; set; }
		public static bool onlySlowTxn { get; set; }
		public static bool onlyFailedTxn { get; set; }
		public static bool onlySlaMax { get; set; }
		public static bool onlySlaAvg { get; set; }
		public static bool ignoreSuccessful { get; set; }
		public static uint slowTime { get; set; }
	}
}
