/*
 * Sends one ping POST to the agent endpoint and prints the reply. The url and server name come
 * from the first two arguments, or from the applicare.address and applicare.agent.name environment
 * variables when an argument is missing or empty. The body is a small JSON object holding the
 * server name and the send time.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;

namespace HttpTest
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 2)
            {
                if (args[2].Equals("true"))
                {
                    ServicePointManager.ServerCertificateValidationCallback = delegate(object senderX, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    {
                        return true;
                    };
                }
            }

            string url = null;
            string serverName = null;

            if (args.Length > 0)
            {
                url = args[0];
            }

            // An empty first argument counts as missing. If neither source is set, url stays null
            // and the request address is only the path.
            if (string.IsNullOrEmpty(url))
            {
                url = Environment.GetEnvironmentVariable("applicare.address");
            }

            if (args.Length > 1)
            {
                serverName = args[1];
            }

            if (string.IsNullOrEmpty(serverName))
            {
                serverName = Environment.GetEnvironmentVariable("applicare.agent.name");
            }

            Console.WriteLine("serverName: " + serverName);

            Console.WriteLine("url: " + url + "/applicare/agent?q=ping");

            HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(url + "/applicare/agent?q=ping");

            httpReq.Method = "POST";
            httpReq.ContentType = "text/plain";

            httpReq.Headers.Add("token", "AGENT_TOKEN_PLACEHOLDER");

            Stream httpStream = httpReq.GetRequestStream();

            // Milliseconds since 1970 on the local clock, with no UTC conversion. On a UTC+2
            // machine the value is 7,200,000 ahead of UTC.
            long nowTimestamp = (long)DateTime.Now.To1970TimeSpan().TotalMilliseconds;
            // reqInitTime is sent as a JSON string, not a number. A null serverName is written as
            // empty text.
            string postContent = "{\"serverName\": \"" + serverName + "\", \"reqInitTime\" : \""
                + nowTimestamp + "\"}";

            byte[] bytes = Encoding.UTF8.GetBytes(postContent);
            httpStream.Write(bytes, 0, bytes.Length);
            httpStream.Close();

            // GetResponse throws a WebException on an error status, so nothing is printed after
            // it.
            HttpWebResponse httpRes = (HttpWebResponse)httpReq.GetResponse();

            Stream httpResStream = httpRes.GetResponseStream();

            StreamReader reader = new StreamReader(httpResStream);

            string resContent = reader.ReadToEnd();

            Console.WriteLine(resContent);
            Console.WriteLine("====================================");

            reader.Close();
            reader.Dispose();
            httpRes.Close();
        }
    }
}
