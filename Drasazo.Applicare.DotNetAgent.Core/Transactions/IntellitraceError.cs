/*
 * Data record for one captured error, able to render itself as a flat JSON object through getJson;
 * its properties are plain get/set storage.
 */
using System;
using System.Web;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    [Serializable]
    public class IntellitraceError
    {
        public string name { get; set; }
        public string serverName{ get; set; }
        public long excepAt { get; set; }
        public string excepReason { get; set; }
        public int code { get; set; }
        public string ip { get; set; }
        public string errorType { get; set; }
        public string excepSqlState { get; set; }
        public string excepStack { get; set; }
        public int excepCount { get; set; }

        /// <summary>
        /// Keys come out in a fixed order starting with serverName. The three numeric fields are
        /// inserted by plain concatenation and, being digits with an optional minus sign, need no
        /// escaping.
        /// </summary>
        public string getJson()
        {
            // Every value is a JSON string; text fields are escaped (quotes, backslashes, line
            // breaks), and a missing one is written empty.
            return "{\"serverName\":\"" + Escape(serverName) + "\",\"name\":\"" + Escape(name) + "\",\"errorType\":\"" + Escape(errorType) + "\",\"code\":\"" + code + "\",\"ip\":\"" + Escape(ip) + "\",\"excepAt\":\"" + excepAt + "\",\"excepStack\":\"" + Escape(excepStack) + "\",\"excepCount\":\"" + excepCount + "\",\"excepReason\":\"" + Escape(excepReason) + "\",\"excepSqlState\":\"" + Escape(excepSqlState) + "\"}";
        }

        /// <summary>
        /// JavaScriptStringEncode returns the text without surrounding quotes, which getJson adds
        /// itself, and turns null into an empty string; for example, the text a"b comes out as
        /// a\"b.
        /// </summary>
        private static string Escape(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value);
        }
    }
}
