/*
 * Exposes Windows performance counters to the agent as XML strings and as single real-time
 * readings, calling the counters "mbeans". getMbeans lists the categories, sorted and without
 * "Thread", each with the distinct counter names it holds. getMbeanAttributes reads one counter
 * across all instances of a category. getMbeansTypesAndNamesForSnap combines listing and reading
 * into one timestamped snapshot, optionally limited to the categories named in PerfCounter.props.
 * getMbeanValForRealTime returns one timestamped value and caches its counter between calls. The
 * XML is built by string concatenation with names passed through SecurityElement.Escape. The XML
 * methods catch and log exceptions and still append the closing data tag.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Xml;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using System.Diagnostics;


namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class MbeanHelper
    {
        private static Dictionary<string, List<Mbean>> mbeansAndAttributes = new Dictionary<string, List<Mbean>>();
        /// <summary>
        /// Keys join category, counter and instance with newlines. Entries are never removed here,
        /// so each distinct triple keeps its counter open for the life of the process. The only
        /// access is inside a lock on this dictionary, because callers may poll from several
        /// threads.
        /// </summary>
        private static readonly Dictionary<string, PerformanceCounter> realTimeCounters = new Dictionary<string, PerformanceCounter>();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MbeanHelper));

        /// <summary>
        /// Output is a data element holding one node of type "t" per category. Inside it sits one
        /// self-closed node of type "b" per counter name, whose tName repeats the category name. A
        /// category whose counters fail to load still appears, as an empty node.
        /// </summary>
        public static string getMbeans()
        {

            string xmlIntro = "<data>";


            try
            {
                PerformanceCounterCategory[] pccList = PerformanceCounterCategory.GetCategories();





                // Sorting by category name gives the caller an alphabetical list; string.CompareTo
                // uses culture-sensitive comparison.
                Array.Sort(pccList, delegate (PerformanceCounterCategory x, PerformanceCounterCategory y)
                {
                    return x.CategoryName.CompareTo(y.CategoryName);
                });

                foreach (PerformanceCounterCategory pcc in pccList)
                {
                    if (pcc.CategoryName.Equals("Thread"))
                        continue;

                    // The same counter names repeat across instances, so the set keeps one of
                    // each. For example, three instances that each expose "% Processor Time" emit
                    // that name once.
                    HashSet<string> mbeanNames = new HashSet<string>();

                    string[] instances = pcc.GetInstanceNames();

                    // Single-instance categories report no instance names, so their counters must
                    // be fetched without an instance argument.
                    if (instances == null || instances.Length == 0)
                    {
                        try
                        {
                            foreach (PerformanceCounter counter in pcc.GetCounters())
                            {
                                mbeanNames.Add(counter.CounterName);
                                // The counters are needed only for their names, so each one is
                                // disposed right away.
                                counter.Dispose();
                            }

                        }
                        catch (Exception e)
                        {
                            log.Error(DateTime.Now.ToString() + "ARC-ERROR-35004", e);
                        }
                    }
                    else
                        foreach (string s in instances)
                        {
                            // A failure on one instance is logged, and the remaining instances are
                            // still read, so their names can still fill the set.
                            try
                            {
                                PerformanceCounter[] pf = pcc.GetCounters(s);
                                foreach (PerformanceCounter counter in pf)
                                {
                                    mbeanNames.Add(counter.CounterName);
                                    counter.Dispose();
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error(DateTime.Now.ToString() + "ARC-ERROR-35005", e);
                            }
                        }

                    // The category node is written after all its names have been gathered, so a
                    // category that throws before this line adds nothing.
                    xmlIntro = xmlIntro + "<node name=\"" + SecurityElement.Escape(pcc.CategoryName) + "\"" + " type=\"t\"" + ">\n";
                    foreach (string name in mbeanNames)
                    {


                        xmlIntro += "\t" + "<node name=\"" + SecurityElement.Escape(name) + "\" tName=\"" + SecurityElement.Escape(pcc.CategoryName) + "\" type=\"b\"/>\n";

                    }
                    xmlIntro += "</node>\n";



                }
            }
            catch (Exception e)
            {
                log.Error(DateTime.Now.ToString() + " Error while getting Mbean data", e);
            }
            xmlIntro += "</data>";


            return xmlIntro;
        }

        /// <summary>
        /// Emits one node per instance of the matching category, holding the counter's current
        /// value. A category without instances yields a single node named "---", the same marker
        /// getMbeanValForRealTime accepts for instance-less counters. An unknown category gives
        /// just the empty data element.
        /// </summary>
        public static string getMbeanAttributes(string category, string mbeanName)
        {
            string xmlIntro = "<data>";

            try
            {
                PerformanceCounterCategory[] pccList = PerformanceCounterCategory.GetCategories();

                foreach (PerformanceCounterCategory pcc in pccList)
                {

                    if (pcc.CategoryName.Equals(category))
                    {
                        string[] instances = pcc.GetInstanceNames();
                        if (instances != null && instances.Length > 0)
                        {
                            foreach (string s in instances)
                            {
                                // The counter is created fresh and opened read-only for one
                                // reading. For counters that need two samples, the first NextValue
                                // returns 0.
                                using (PerformanceCounter pf = new PerformanceCounter(category, mbeanName, s, true))
                                {
                                    // The float value is concatenated with the current culture's
                                    // formatting, so the decimal separator follows the machine's
                                    // locale.
                                    xmlIntro = xmlIntro +
                                               "<node name=\"" + SecurityElement.Escape(s) + "\""
                                        + " type=\"long\""
                                        + " canMonitor=\"true\"" +
                                               "  value=\"" + pf.NextValue() + "\"/>";
                                }

                            }
                        }
                        else
                        {
                            using (PerformanceCounter pf = new PerformanceCounter(category, mbeanName, true))
                            xmlIntro += "<node name=\"" + "---" + "\""
                                    + " type=\"long\""
                                    + " canMonitor=\"true\"" 
                                    + "  value=\"" + pf.NextValue() + "\"/>";
                        }
                        // Only the first category with a matching name is read; the loop stops
                        // there.
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                // An exception on any instance abandons the rest of the category, but the nodes
                // already appended are kept.
                log.Error(DateTime.Now.ToString() + ". Unable to get instances of the counter - " + category + "::" + mbeanName, e);

            }
            xmlIntro += "</data>";


            return xmlIntro;

        }

        /// <summary>
        /// Result is the id, a line break, then id~epoch milliseconds~value. The property ---
        /// selects a counter without an instance. Any failure yields an empty string. Each counter
        /// is kept for the next poll, since a rate counter needs two samples.
        /// </summary>
        public static string getMbeanValForRealTime(string id, string category, string mbeanName, string property)
        {
            PerformanceCounter pc = null;
            try
            {
                // The parts are trimmed before they are joined, so " Processor" and "Processor"
                // share one cached counter. The newline separator keeps the parts distinct.
                var key = category.Trim() + "\n" + mbeanName.Trim() + "\n" + property.Trim();
                lock (realTimeCounters)
                {
                    if (!realTimeCounters.TryGetValue(key, out pc))
                    {
                        if ("---".Equals(property.Trim()))
                        {
                            pc = new PerformanceCounter(category.Trim(), mbeanName.Trim(), true);
                        }
                        else
                        {
                            pc = new PerformanceCounter(category.Trim(), mbeanName.Trim(), property.Trim(), true);
                        }
                        // The counter is cached only after it has been built, so a failed
                        // construction stores nothing, and the next call for that key tries again.
                        realTimeCounters[key] = pc;
                    }
                }

                return id.Trim() + "\r\n" + id.Trim() + "~" + DateTime.Now.To1970TimeSpan().TotalMilliseconds + "~" + pc.NextValue();
            }
            catch (Exception e)
            {
                log.Error(DateTime.Now.ToString() + ". Unable to get realtime data for the counter - " + category + "::" + mbeanName + "::" + property, e);

            }
            return "";



        }

        /// <summary>
        /// Output is a data element stamped with epoch milliseconds. Each category is a "t" node,
        /// each counter name a "b" node, and each "b" node holds one property element per instance
        /// with that instance's value. An instance-less counter uses the property name "-". Every
        /// reading comes from a newly created counter, so rate counters read from a single sample.
        /// </summary>
        public static string getMbeansTypesAndNamesForSnap()
        {
            string xmlIntro = "<data time=\"" + DateTime.Now.To1970TimeSpan().TotalMilliseconds + "\">";


            try
            {
                string[] mbeans = null;

                // PerfCounter.props in the application base directory may hold a comma-separated
                // list of category names. A missing, empty or unreadable file leaves the filter
                // off, and then every category is read. Only the whole text is trimmed, not each
                // entry, so a space after a comma becomes part of the next name.
                try
                {
                    string tr = System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory , "PerfCounter.props"));
                    if (!string.IsNullOrEmpty(tr))
                    {
                        mbeans = tr.Trim().Split(',');
                    }
                }
                catch (Exception)
                {

                }


                


                PerformanceCounterCategory[] pccList = PerformanceCounterCategory.GetCategories();
                Array.Sort(pccList, delegate (PerformanceCounterCategory x, PerformanceCounterCategory y)
                {
                    return x.CategoryName.CompareTo(y.CategoryName);
                });

                foreach (PerformanceCounterCategory pcc in pccList)
                {


                    // Matching is exact and case-sensitive, through List.Contains on the raw split
                    // entries.
                    if (mbeans != null && !(new List<string>(mbeans)).Contains(pcc.CategoryName))
                        continue;

                    if (pcc.CategoryName.Equals("Thread"))
                        continue;

                    HashSet<string> mbeanNames = new HashSet<string>();


                    // The category node is opened before its counters are enumerated, so a
                    // category whose counters fail still appears in the output, empty.
                    xmlIntro = xmlIntro + "<node name=\"" + SecurityElement.Escape(pcc.CategoryName) + "\"" + " type=\"t\"" + ">\n";

                    try
                    {
                        string[] instances = pcc.GetInstanceNames();

                        if (instances == null || instances.Length == 0)
                        {
                            try
                            {
                                PerformanceCounter[] pf = pcc.GetCounters();
                                foreach (PerformanceCounter counter in pf)
                                {
                                    mbeanNames.Add(counter.CounterName);
                                    counter.Dispose();
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error(DateTime.Now.ToString() + ". ARC-ERROR-35004", e);
                            }
                        }
                        else
                            foreach (string s in instances)
                            {
                                try
                                {
                                    PerformanceCounter[] pf = pcc.GetCounters(s);
                                    foreach (PerformanceCounter counter in pf)
                                    {
                                        mbeanNames.Add(counter.CounterName);
                                        counter.Dispose();
                                    }
                                }
                                catch (Exception e)
                                {
                                    log.Error(DateTime.Now.ToString() + ". ARC-ERROR-35005", e);
                                }
                            }

                        foreach (string name in mbeanNames)
                        {
                            // Each counter's markup is collected in innerLoop and appended only
                            // once its node is closed. A failure partway through drops that
                            // counter instead of leaving an unclosed element behind.
                            string innerLoop = "";
                            try
                            {

                                innerLoop += "\t" + "<node name=\"" + SecurityElement.Escape(name) + "\" tName=\"" + SecurityElement.Escape(pcc.CategoryName) + "\" type=\"b\">\n";

                                if (instances == null || instances.Length == 0)
                                {
                                    try
                                    {
                                        using (PerformanceCounter pf = new PerformanceCounter(pcc.CategoryName, name, true))
                                        innerLoop = innerLoop
                                                                + "<property name=\"" + SecurityElement.Escape("-") + "\""
                                                                + " type=\"long\""
                                                                + " canMonitor=\"true\"" +


                                                                "  value=\"" + pf.NextValue() + "\"/>";
                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                                else
                                    foreach (string instanceName in instances)
                                    {
                                        // An instance that fails to read is skipped silently, and
                                        // the other instances of the same counter are kept.
                                        try
                                        {
                                            using (PerformanceCounter pf = new PerformanceCounter(pcc.CategoryName, name, instanceName, true))
                                            innerLoop = innerLoop
                                                                    + "<property name=\"" + SecurityElement.Escape(instanceName) + "\""
                                                                    + " type=\"long\""
                                                                    + " canMonitor=\"true\""
                                                                    + " value=\"" +  pf.NextValue() + "\"/>";
                                        }
                                        catch (Exception)
                                        {

                                        }

                                    }

                                innerLoop += "</node>\n";
                                xmlIntro += innerLoop;

                            }
                            catch (Exception)
                            {

                            }


                        }
                    }

                    catch (Exception e)
                    {

                        // Category-level failures are logged at Info level with the message only,
                        // and the category node is still closed below.
                        log.Info(DateTime.Now.ToString() + ". ARC-ERROR-35005." + e.Message);
                    }

                    xmlIntro += "</node>\n";


                }

            }
            catch (Exception e)
            {
                log.Info(DateTime.Now.ToString() + ". ARC-ERROR-35006." + e.Message);
            }
            xmlIntro += "</data>";

            return xmlIntro;
        }

        /// <summary>
        /// Builds one property element with name, type "long", canMonitor "true" and value through
        /// XmlDocument. The DOM writer, not SecurityElement.Escape, escapes the attribute values
        /// before the markup text is returned.
        /// </summary>
        public static string XmlEscape(string property, string val)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("property");


            XmlAttribute nameAttr = doc.CreateAttribute("name");
            nameAttr.Value = property;
            element.Attributes.Append(nameAttr);

            XmlAttribute typeAttr = doc.CreateAttribute("type");
            typeAttr.Value = "long";
            element.Attributes.Append(typeAttr);

            XmlAttribute canMonitorAttr = doc.CreateAttribute("canMonitor");
            canMonitorAttr.Value = "true";
            element.Attributes.Append(canMonitorAttr);

            XmlAttribute valAttr = doc.CreateAttribute("value");
            valAttr.Value = val;
            element.Attributes.Append(valAttr);

            doc.AppendChild(element);

            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            doc.WriteTo(xw);
            return sw.ToString();
        }
    }


    /// <summary>
    /// Plain property bag describing one counter entry, with no behaviour of its own.
    /// </summary>
    public class Mbean
    {
        public string name
        {
            get; set;
        }
        public string type
        {
            get; set;
        }
        public bool canMonitor
        {
            get; set;
        }
        public string instanceName
        {
            get; set;
        }

    }
}
