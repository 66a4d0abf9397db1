namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    /// <summary>
    /// Calls from one system to another within one minute; ToString gives the JSON object that
    /// the sysCallStats post joins into a list.
    /// </summary>
    public class Counter
    {
        public string fromSys { get; set; }
        public string toSys { get; set; }
        /// <summary>
        /// "H" for page requests, "S" for sql calls.
        /// </summary>
        public string type { get; set; }
        public long count { get; set; }
        public long errors { get; set; }
        public long total { get; set; }
        public long min { get; set; }
        public long max { get; set; }
        /// <summary>
        /// Start of the minute, in milliseconds since 1970 (UTC).
        /// </summary>
        public long sysTime { get; set; }

        public override string ToString()
        {
            return "{\"fromSys\":\"" + Escape(fromSys) + "\",\"toSys\":\"" + Escape(toSys) + "\",\"type\":\"" + type
                + "\",\"count\":" + count + ",\"errors\":" + errors + ",\"total\":" + total
                + ",\"min\":" + min + ",\"max\":" + max + ",\"sysTime\":" + sysTime + "}";
        }

        private static string Escape(string value)
        {
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
