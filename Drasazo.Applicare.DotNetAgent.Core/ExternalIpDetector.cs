using System;
using System.Net;
using System.IO;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public static class ExternalIpDetector
    {
        /// <summary>
        /// Asks a public echo service for this host's address and waits up to 15 seconds; any
        /// failure gives 127.0.0.1.
        /// </summary>
        public static string Detect()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://ifconfig.me");
                request.Timeout = 15000;
                request.UserAgent = "curl";
                request.Method = "GET";
                string ip;
                using (var response = request.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        ip = reader.ReadToEnd();
                    }
                }
                // Only '\n' is removed; other whitespace stays.
                return ip.Replace("\n", "");
            }
            catch (Exception)
            {
                return "127.0.0.1";
            }
        }
    }
}
