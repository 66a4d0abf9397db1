/*
 * Fetches this server's alert definitions from the Applicare server and starts one background
 * polling thread per definition. Each thread reads a value from the local agent endpoint and tests
 * it with checkCondition. It counts consecutive met and unmet checks, and once a threshold is
 * reached it calls generateAlert or clearAlert. Those two report to the server and flip the
 * definition's alertCreated flag only when the server accepts. A thread keeps polling only while
 * PingUpdateThread.ALERTS_DEF equals the value it captured at start, so threads from an earlier
 * updateAlerts call run beside new ones until that value changes.
 */
namespace Drasazo.Applicare.DotNetAgent.Core
{
	using Drasazo.Applicare.DotNetAgent.Core.Model;
    using System;
    using System.Net;
    using System.Threading;
    using System.IO;
    using System.Xml.Serialization;

    public class AlertsMonitorJob
    {
        static private log4net.ILog log = log4net.LogManager.GetLogger(typeof(AlertsMonitorJob));

        /// <summary>
        /// Fetches the definitions with a GET that times out after 15 seconds, deserializes the XML
        /// body as Alerts and starts a thread for each entry. A network, timeout or XML failure is
        /// logged and starts no thread for this call, and threads from earlier calls keep running.
        /// </summary>
        public void updateAlerts()
        {
            try
            {
                Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/dashboard?q=alertGetDefinitions&serverName=" + ProfilerManager.serverName);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Configuration.ApplicareAddress + "/applicare/dashboard?q=alertGetDefinitions&serverName=" + ProfilerManager.serverName);
                webRequest.Timeout = 15000;
                webRequest.Method = "GET";
                webRequest.ContentType = "text/plain";
                // Closed on every path, a failed parse included.
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
                {
                    XmlSerializer responseSerializer = new XmlSerializer(typeof(Alerts));
                    Alerts alerts = (Alerts)responseSerializer.Deserialize(responseReader);

                    foreach (AlertDefinition alert in alerts)
                    {
                        startAlertDefinitionThread(alert);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("" + DateTime.Now.ToString() + " Error in updating alerts", e);
            }
        }

        private void startAlertDefinitionThread(AlertDefinition alertDef)
        {
            AlertDef def = alertDef.data;
            // Read here, outside the lambda, so the loop compares against the value at start time.
            // String == compares content, so the thread stops once ALERTS_DEF holds different
            // text.
            String alertsModifiedTime = PingUpdateThread.ALERTS_DEF;
            Thread alertThread = new Thread(() =>
            {
                String description = null;
                // Lowercased once, so checkCondition only ever sees lowercase condition text. A
                // definition without a condition is never met, and its checks fail in the loop's
                // catch.
                def.condition = def.condition?.ToLower();
                try
                {
                    // The severity prefix comes from the name. "Warning->" gives "Warning - " and
                    // "Critical->" gives "Critical - ". Otherwise description stays null, and
                    // generateAlert and clearAlert turn that into an empty string.
                    if (def.name != null)
                    {
                        if (def.name.Contains("Warning->"))
                        {
                            description = "Warning - ";
                        }
                        else if (def.name.Contains("Critical->"))
                        {
                            description = "Critical - ";
                        }
                    }
                }
                catch (Exception)
                {
                }

                // ALERTS_DEF is re-read only at the top of each pass, so a superseded thread
                // notices the change when it wakes from its sleep and exits without another check.
                while (alertsModifiedTime == PingUpdateThread.ALERTS_DEF)
                {
                    try
                    {
                        // Only PLATFORM_ALERT definitions are evaluated; a definition with any
                        // other subsystem sleeps and loops without ever checking or raising an
                        // alert.
                        if ("PLATFORM_ALERT".Equals(def.subSystem))
                        {
                            using (WebClient wc = new WebClient())
                            {
                                // def.property must hold text on both sides of "->". Without "->"
                                // the index 1 access throws, so such a definition logs an error in
                                // the catch below on every pass.
                                String[] propArr = def.property.Split(new string[] { "->" }, StringSplitOptions.None);
                                String prop = propArr[0].Trim();
                                String json = propArr[1].Trim();
                                wc.Credentials = new NetworkCredential("<username>", "<password>");
                                wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                                System.Collections.Specialized.NameValueCollection nvc =
                                    new System.Collections.Specialized.NameValueCollection();

                                nvc.Add("q", "alertGetValue");
                                nvc.Add("type", "PLATFORM_ALERT");
                                // Example: "Disk C -> used" sends subtype DiskStats, driver "C"
                                // and property "used", while "Memory -> free" sends subtype
                                // "Memory" and property "free".
                                if (prop.StartsWith("Disk"))
                                {
                                    nvc.Add("subtype", "DiskStats");
                                    nvc.Add("driver", prop.Substring("Disk".Length).Trim());
                                }
                                else
                                {
                                    nvc.Add("subtype", prop);
                                }
                                nvc.Add("property", json);

                                byte[] responsebytes = wc.UploadValues("http://localhost:8500/applicare_agent/dashboard/default.ashx", nvc);
                                // The reply is decoded as ASCII and compared as-is, so the
                                // endpoint must return a bare number or string that checkCondition
                                // can handle.
                                string dataCur = System.Text.Encoding.ASCII.GetString(responsebytes);
                                bool status = checkCondition(def.condition, dataCur, def.checkVal);
                                // The counts are consecutive streaks, because each outcome resets
                                // the other counter. With successfulChecksThreshold 3, the
                                // sequence met, met, unmet, met, met, met raises the alert only on
                                // the sixth pass.
                                if (status)
                                {
                                    alertDef.successfulChecks++;
                                    alertDef.autoClearCount = 0;
                                }
                                else
                                {
                                    alertDef.successfulChecks = 0;
                                    alertDef.autoClearCount++;
                                }

                                // Raising wins over clearing, since clearing is considered only
                                // while the met streak is below its threshold. A null alertCreated
                                // passes both tests, so the first qualifying pass sends either
                                // request. A failed request leaves the flag unchanged, and the
                                // next qualifying pass sends it again.
                                if (alertDef.successfulChecks >= def.successfulChecksThreshold)
                                {
                                    if (alertDef.alertCreated == null || alertDef.alertCreated.Equals("FALSE"))
                                    {
                                        generateAlert(alertDef, def.condition, def.checkVal, dataCur, description);
                                    }
                                }
                                else if (alertDef.autoClearCount >= def.autoClearThreshold)
                                {
                                    if (alertDef.alertCreated == null || alertDef.alertCreated.Equals("TRUE"))
                                    {
                                        clearAlert(alertDef, def.condition, def.checkVal, dataCur, description);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(DateTime.Now.ToString() + " Error in checking alert " + alertDef.id, e);
                    }
                    // monitorCheckInterval is in minutes: 5 gives 300000 ms. The sleep also
                    // follows an exception, so a failing check is retried at the same pace.
                    Thread.Sleep(def.monitorCheckInterval * 60000);
                }
            }) { IsBackground = true };
            alertThread.Start();
        }

        /// <summary>
        /// Expects lowercase condition text, as the polling thread supplies. Without "contain",
        /// both strings are parsed as doubles in the current culture and compared by the
        /// condition's prefix: "greater than", "85.5", "80" gives true. If either string fails to
        /// parse, only "equal" and "not equal" still work, as exact string comparison: "equal",
        /// "UP", "UP" gives true. "less than" and "greater than" then give false. A condition
        /// containing "contain" but starting with neither prefix gives false. A null val throws to
        /// the caller.
        /// </summary>
        public static bool checkCondition(string condition, string val, string chkVal)
        {
            bool rtn = false;
            if (condition.IndexOf("contain") == -1)
            {
                try
                {
                    double valDbl = Double.Parse(val);
                    double chkDbl = Double.Parse(chkVal);
                    if (condition.StartsWith("less than") && valDbl < chkDbl)
                    {
                        rtn = true;
                    }
                    else if (condition.StartsWith("greater than") && valDbl > chkDbl)
                    {
                        rtn = true;
                    }
                    else if (condition.StartsWith("equal") && valDbl == chkDbl)
                    {
                        rtn = true;
                    }
                    else if (condition.StartsWith("not equal") && valDbl != chkDbl)
                    {
                        rtn = true;
                    }
                }
                catch (FormatException) { //Not a number
                    if (condition.StartsWith("equal") && val.Equals(chkVal))
                    {
                        rtn = true;
                    }
                    else if (condition.StartsWith("not equal") && !val.Equals(chkVal))
                    {
                        rtn = true;
                    }
                }
            }
            else if (condition.StartsWith("contains") && val.IndexOf(chkVal) > -1)
            {
                rtn = true;
            }
            else if (condition.StartsWith("does not contain") && val.IndexOf(chkVal) == -1)
            {
                rtn = true;
            }
            return rtn;
        }

        /// <summary>
        /// Builds the message and subject from the definition and the measured value. Stripping
        /// &lt;, &gt; and = from the condition turns "less than &lt;" into "less than". Both texts
        /// are URL-escaped into a createAlert GET. The flag becomes "TRUE" only when the trimmed
        /// reply is "SUCCESS" or "Alert already exists". Any other reply, or an exception, leaves
        /// it as it was, so the polling thread asks again on its next qualifying pass.
        /// </summary>
        private void generateAlert(AlertDefinition alertDef, string condition, string chkVal, string val, string criticalOrWarning)
        {
            try
            {
                AlertDef def = alertDef.data;
                if (criticalOrWarning == null)
                {
                    criticalOrWarning = "";
                }
                string convertedCondition = condition.Replace("<", "").Replace(">", "").Replace("=", "").Trim();
                string messageBody = "\r\n" + def.property + " value: " + val + " " + convertedCondition + " alert threshold of " + chkVal + "\r\n" + def.desc;
                string subject = "Applicare Alert - " + criticalOrWarning + " Agent: " + def.server + " " + def.property + ": " + val + " " + convertedCondition + " alert threshold of " + chkVal;
                Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/data?q=createAlert&serverName=" + ProfilerManager.serverName + "&alertId=" + alertDef.id + "&message=" + messageBody + "&subject=" + subject); 
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Configuration.ApplicareAddress + "/applicare/data?q=createAlert&serverName=" + ProfilerManager.serverName + "&alertId=" + alertDef.id + "&message=" + Uri.EscapeDataString(messageBody) + "&subject=" + Uri.EscapeDataString(subject)); 
                webRequest.Timeout = 15000;
                webRequest.Method = "GET";
                webRequest.ContentType = "text/plain";
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                StreamReader responseReader = new StreamReader(response.GetResponseStream());
                string msg = responseReader.ReadToEnd().Trim();
                responseReader.Close();
                responseReader.Dispose();
                response.Close();
                if (msg != null && (msg.Equals("SUCCESS") || msg.Equals("Alert already exists")))
                {
                    alertDef.alertCreated = "TRUE";
                }
            }
            catch (Exception e)
            {
                log.Error("" + DateTime.Now.ToString() + " Error in generating alert", e);
            }
        }

        /// <summary>
        /// Mirrors generateAlert against the clearAlert endpoint, passing alertDefId. It sets the
        /// flag to "FALSE" only when the reply is exactly "SUCCESS".
        /// </summary>
        private void clearAlert(AlertDefinition alertDef, string condition, string chkVal, string val, string criticalOrWarning)
        {
            try
            {
                AlertDef def = alertDef.data;
                if (criticalOrWarning == null)
                {
                    criticalOrWarning = "";
                }
                string convertedCondition = condition.Replace("<", "").Replace(">", "").Replace("=", "").Trim();
                string messageBody = "\r\n" + def.property + " is now: " + val + "\r\nAlert Condition: " + def.property + " " + convertedCondition + " " + chkVal;
                string subject = "Applicare Alert Cleared - " + criticalOrWarning + " Agent: " + def.server + " " + def.property + " is now: " + val;
                Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/data?q=clearAlert&serverName=" + ProfilerManager.serverName + "&alertDefId=" + alertDef.id + "&message=" + messageBody + "&subject=" + subject);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Configuration.ApplicareAddress + "/applicare/data?q=clearAlert&serverName=" + ProfilerManager.serverName + "&alertDefId=" + alertDef.id + "&message=" + Uri.EscapeDataString(messageBody) + "&subject=" + Uri.EscapeDataString(subject));
                webRequest.Timeout = 15000;
                webRequest.Method = "GET";
                webRequest.ContentType = "text/plain";
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                StreamReader responseReader = new StreamReader(response.GetResponseStream());
                string msg = responseReader.ReadToEnd().Trim();
                responseReader.Close();
                responseReader.Dispose();
                response.Close();
                if (msg != null && (msg.Equals("SUCCESS")))
                {
                    alertDef.alertCreated = "FALSE";
                }
            }
            catch (Exception e)
            {
                log.Error("" + DateTime.Now.ToString() + " Error in creating alert", e);
            }
        }
    }
}
