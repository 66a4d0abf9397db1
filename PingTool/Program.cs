/*
 * Sends one ping request to an agent endpoint and prints the raw reply. The address and the server
 * name each come from a non-empty command-line argument, else from the settings applicare.address
 * and applicare.agent.name. A third argument chooses which HttpClient is built, and the call runs
 * synchronously to completion.
 */
using System;
using System.Net.Http;
using System.Text;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;


class Program 
{ 
    static void Main(string[] args) 
    { 
        var handler = new HttpClientHandler();
        handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
        {
            return true;
        };

        string baseUrl = null;
        string serverName = null;
        bool ignoreSSLError = false;

        if (args.Length > 0)
        {
            baseUrl = args[0];
        }
        if (args.Length > 2)
        {
            // Equals is case-sensitive, so only the exact text "true" sets the flag.
            ignoreSSLError = args[2].Equals("true");
        }
        // An empty first argument counts as absent, so the environment setting still applies.
        if (string.IsNullOrEmpty(baseUrl))
        {
            baseUrl = Environment.GetEnvironmentVariable("applicare.address");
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
        Console.WriteLine("url: " + baseUrl + "/applicare/agent?q=ping");
        if (string.IsNullOrEmpty(baseUrl))
        {
            Console.WriteLine("Error: no address; give it as the first argument or set applicare.address");
            return;
        }

        HttpClient httpClient = null;
        if (ignoreSSLError)
        {
            httpClient = new HttpClient(handler); 
        }
        else
        {
            httpClient = new HttpClient();
        }
        httpClient.DefaultRequestHeaders.Add("token", "YOUR_TOKEN");
        Uri uri = new Uri(baseUrl + "/applicare/agent?q=ping");
        // A null serverName concatenates as an empty string, which gives "serverName": "".
        string inputJson = "{\"serverName\": \"" + serverName + "\", \"reqInitTime\" : \"" + ((long)DateTime.Now.To1970TimeSpan().TotalMilliseconds).ToString() + "\"}";
        HttpContent httpContent = new StringContent(inputJson, Encoding.UTF8, "application/json");

        // Result blocks until the reply arrives. An error status still prints its body, while a
        // failed connection throws AggregateException.
        var res = httpClient.PostAsync(uri,httpContent).Result.Content.ReadAsStringAsync().Result;

        Console.WriteLine(res); 
        Console.WriteLine("====================================");
           
   }  
} 
