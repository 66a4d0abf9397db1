using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    /// <summary>
    /// Error record sent as a JSON-like string by getJson.
    /// </summary>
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

        public string getJson()
        {
            // Uses '=' instead of ':' between keys and values, escapes quotes only in excepStack
            // and excepReason, and throws when either of those is null.
            return "{\"serverName\"=\"" + serverName + "\",\"name\"=\"" + name + "\",\"errorType\"=\"" + errorType + "\",\"code\"=\"" + code + "\",\"ip\"=\"" + ip + "\",\"excepAt\"=\"" + excepAt + "\",\"excepStack\"=\"" + excepStack.Replace("\"", "\\\"") + "\",\"excepCount\"=\"" + excepCount + "\",\"excepReason\"=\"" + excepReason.Replace("\"", "\\\"") + "\",\"excepSqlState\"=\"" + excepSqlState + "\"}";
        }
    }
}
