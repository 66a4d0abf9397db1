/*
 * Keeps trace inclusion and exclusion lists as one-entry-per-line text files, and a threshold in
 * an XML configuration file, all in the application base directory. It exchanges them with callers
 * as XML strings. GetTraceInclusionsExclusionsList merges the files with the assemblies
 * TransactionStorage reports, writes the merged sets back and returns them with the threshold.
 * UpdateTraceInclusionsExclusionsList goes the other way, from incoming XML to the files. A
 * separate Get/Update pair keeps URL lists in two machine-level environment variables, and
 * instances only snapshot the two list files when constructed.
 */
using Drasazo.Applicare.DotNetAgent.Core.Model;
using Drasazo.Applicare.DotNetAgent.Core.Transactions;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class ExclusionsProvider
    {
        
		private const String ConfigurationFileName = "configuration.config";
		private const string TraceInclusionsFileName = "trace-inclusions.txt";
		private const string TraceExclusionsFileName = "trace-exclusions.txt";
		/// <summary>
		/// The constructor fills these sets once; the static methods below rewrite the files but
		/// never refresh them.
		/// </summary>
		private readonly HashSet<string> _traceInclusions;
		private readonly HashSet<string> _traceExclusions;

		private static readonly ILog log = LogManager.GetLogger(typeof(ExclusionsProvider));

		public ExclusionsProvider()
		{
			_traceInclusions = LoadTraceInclusions();
			_traceExclusions = LoadTraceExclusions();
		}

		/// <summary>
		/// Returns the field itself, not a copy, so changes a caller makes to the set show up in
		/// this provider.
		/// </summary>
		public HashSet<string> GetInclusions()
		{
			return _traceInclusions;
		}

		public HashSet<string> GetExclusions()
		{
			return _traceExclusions;
		}

		private static HashSet<string> LoadTraceInclusions()
		{
			return GetListFromFile(TraceInclusionsFileName);
		}

		private static HashSet<string> LoadTraceExclusions()
		{
			return GetListFromFile(TraceExclusionsFileName);
		}
        
		/// <summary>
		/// Deserializes the threshold from configuration.config in the base directory; if any
		/// exception occurs (missing, unreadable or malformed file), it returns 1000 instead.
		/// </summary>
		public static int getThreshold()
		{
			try
			{

				String filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName);

				XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationDetails));
				using (StreamReader reader = new StreamReader(filePath))
				{

					ConfigurationDetails obj = (ConfigurationDetails)serializer.Deserialize(reader);

					return obj.threshold;
				}

			}

			catch (Exception)
			{
			}
			return 1000;
		}

		/// <summary>
		/// Each line becomes one entry exactly as written, untrimmed, and repeated lines collapse
		/// into one entry. A missing file gives an empty set rather than an error, and entries come
		/// back in set order, not file order.
		/// </summary>
		private static HashSet<string> GetListFromFile(string fileName)
		{
			var ret = new HashSet<string>();
			var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
			if (File.Exists(filePath))
			{
				using (var reader = new StreamReader(File.OpenRead(filePath)))
				{
					while (!reader.EndOfStream)
					{
						var line = reader.ReadLine();
						ret.Add(line);
					}
				}
			}
			return ret;
		}

		public static string GetTraceInclusionsExclusionsList()
		{
			try
			{
				int threshold = getThreshold();
				// Mind the local names: traceInclusions is filled from the exclusions file and
				// emitted as exclusion elements, while traceExclusions is filled from the
				// inclusions file and emitted as inclusion elements.
				var traceInclusions = LoadTraceExclusions();
				var traceExclusions = LoadTraceInclusions();
				// Assemblies TransactionStorage reports as excluded or included join the matching
				// set before any overlap is resolved.
				traceInclusions.UnionWith(TransactionStorage.GetExcludedAssemblies());
				traceExclusions.UnionWith(TransactionStorage.GetIncludedAssemblies());
				// Exclusion wins on overlap. With exclusions {A,B} and inclusions {B,C}, B is
				// removed from the inclusions, leaving inclusions {C} and exclusions {A,B}.
				traceExclusions.ExceptWith(traceInclusions);
				traceInclusions.ExceptWith(traceExclusions);
				// time is DateTime.Now converted by To1970TimeSpan and truncated to whole
				// milliseconds.
				var result = "<data time=\"" + (long)(DateTime.Now.To1970TimeSpan().TotalMilliseconds) + "\">";
				result += "<exclusions>";
				foreach (var exclusion in traceInclusions)
				{
					result += "<exclusion name=\"" + exclusion + "\" />";
				}
				result += "</exclusions>";
				result += "<inclusions>";
				foreach (var inclusion in traceExclusions)
				{
					result += "<inclusion name=\"" + inclusion + "\" />";
				}
				result += "</inclusions>";



				// Only the two package counts vary, each equal to its own set's size; the class
				// counts, the diagnostic count and transformationStatus are fixed.
				result += "<transformedClasses count=\"0\" />";
				result += "<transformedPackages count=\"" + traceExclusions.Count + "\" />";
				result += "<unTransformedClasses count=\"0\" />";
				result += "<unTransformedPackages count=\"" + traceInclusions.Count + "\" />";
				result += "<diagnosticMode count=\"0\" />";
				result += "<threshHoldLimit value=\"" + threshold + "\" />";
				result += "<transformationStatus value=\"true\" />";

				result += "</data>";
				// Writes the merged sets back, so assemblies taken from TransactionStorage become
				// stored entries. A failed write is logged inside UpdatePackageList and does not
				// change the returned XML.
				UpdatePackageList(TraceInclusionsFileName, traceExclusions);
				UpdatePackageList(TraceExclusionsFileName, traceInclusions);
				return result;
			}
			catch (Exception e)
			{
				// Any failure returns an empty data element rather than a partial document.
				log.Error("Failed to get trace inclusion/exlusion list");
				return "<data></data>";
			}
		}

		/// <summary>
		/// Each list present in the XML replaces its file outright; a list absent from the XML
		/// leaves its file untouched. A given threshold wins over the XML's threshHoldLimit.
		/// </summary>
		public static bool UpdateTraceInclusionsExclusionsList(String xml, int? threshold = null)
		{
			try
			{
				// The reader prohibits DTDs and has no resolver, so the input cannot pull in
				// external entities.
				XmlSerializer serializer = new XmlSerializer(typeof(InstrumentationDetails));
				using (var stringReader = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
				using (var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					var data = (InstrumentationDetails)serializer.Deserialize(xmlReader);
					if (data != null)
					{
						if (data.exclusions != null)
						{
							string exclusionsFileFullName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TraceExclusionsFileName);
							// The list file is truncated, then rewritten one name per
							// CRLF-terminated line, the form GetListFromFile reads back. An empty
							// list leaves an empty file.
							File.WriteAllText(exclusionsFileFullName, string.Empty);
							data.exclusions.ForEach(s => File.AppendAllText(exclusionsFileFullName, s.name + "\r\n"));
						}
						if (data.inclusions != null)
						{
							string inclusionsFileFullName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TraceInclusionsFileName);
							File.WriteAllText(inclusionsFileFullName, string.Empty);
							data.inclusions.ForEach(s => File.AppendAllText(inclusionsFileFullName, s.name + "\r\n"));
						}
						// Failures while writing the configuration, including the
						// missing-threshold case, are swallowed here, so the method still returns
						// true once the list files are written.
						try
						{

							ConfigurationDetails configObj = new ConfigurationDetails();
							// Throws into the inner catch when neither a threshold nor the XML's
							// threshHoldLimit element is given.
							configObj.threshold = threshold ?? data.threshHoldLimit.value;
							string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName);
							// A namespace table holding only the empty name stops XmlSerializer
							// from adding the default xsi and xsd declarations to the root
							// element.
							XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
							XmlSerializer configSerializer = new XmlSerializer(typeof(ConfigurationDetails));
							FileStream fs = File.Create(filePath);
							fs.SetLength(0);
							configSerializer.Serialize(fs, configObj, ns);
							fs.Close();
						}
						catch (Exception e)
						{
						}
					}
				}
			}
			catch (Exception e)
			{
				// A parse failure lands here before any file is touched. A failure while writing
				// the inclusions file leaves the exclusions file already rewritten.
				log.Error("Failed to update trace inclusion/exclusion file " + e);
				return false;
			}
			return true;
		}


		public static string GetUemUrlInclusionsExclusionsList()
		{
			try
			{
				List<string> exclusions = new List<string>();
				List<string> inclusions = new List<string>();

				// The variable names, spelled exactly as here, must stay identical in
				// UpdateUemUrlTraceInclusionsExclusionsList for the lists to round-trip.
				string exclusionStr = Environment.GetEnvironmentVariable("Drasazo.eum.excusions", EnvironmentVariableTarget.Machine);
				if (!string.IsNullOrEmpty(exclusionStr))
                {
					// Empty pieces are dropped, so the trailing separator that the update writes
					// adds no entry: "a;b;" gives [a, b].
					exclusions = exclusionStr.Split(';').Where(x => !string.IsNullOrEmpty(x)).ToList();
				}

				string inclusionStr = Environment.GetEnvironmentVariable("Drasazo.eum.incusions", EnvironmentVariableTarget.Machine);
				if (!string.IsNullOrEmpty(inclusionStr))
				{
					inclusions = inclusionStr.Split(';').Where(x => !string.IsNullOrEmpty(x)).ToList();
				}

				var result = "<data>";

				result += "<exclusions>";
				foreach (var exclusion in exclusions)
				{
					result += "<exclusion url=\"" + exclusion + "\" />";
				}
				result += "</exclusions>";

				result += "<inclusions>";
				foreach (var inclusion in inclusions)
				{
					result += "<inclusion url=\"" + inclusion + "\" />";
				}
				result += "</inclusions>";

				result += "</data>";

				return result;
			}
			catch (Exception e)
			{
				log.Error("Failed to get uem url inclusion/exlusion list");
				return "<data></data>";
			}
		}

		public static bool UpdateUemUrlTraceInclusionsExclusionsList(String xml)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(InstrumentationDetails));
				using (var stringReader = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
				using (var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					var data = (InstrumentationDetails)serializer.Deserialize(xmlReader);
					if (data != null)
					{
						if (data.exclusions != null)
						{
							var exclusionList = "";
							// Each URL is followed by a semicolon, so a and b become "a;b;". An
							// empty list produces an empty string, which deletes the variable, and
							// reading back then yields no entries.
							data.exclusions.ForEach(s => exclusionList += s.url + ";");
							// Setting a machine-level variable needs administrative rights;
							// without them the call throws and the method returns false.
							Environment.SetEnvironmentVariable("Drasazo.eum.excusions", exclusionList, EnvironmentVariableTarget.Machine);
						}
						if (data.inclusions != null)
						{
							var inclusionList = "";
							data.inclusions.ForEach(s => inclusionList += s.url + ";"); 
							Environment.SetEnvironmentVariable("Drasazo.eum.incusions", inclusionList, EnvironmentVariableTarget.Machine);
						}
					}
				}
			}
			catch (Exception e)
			{
				log.Error("Failed to update uem url inclusion/exclusion file " + e);
				return false;
			}



			return true;
		}

		private static bool UpdatePackageList(String fileName, HashSet<string> packageList)
		{
			try
			{
				String filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);

				// Truncates first, then appends each entry followed by CRLF, reopening the file
				// for every entry. On success the file holds exactly packageList; a failure
				// partway leaves only the entries written so far.
				File.WriteAllText(filePath, string.Empty);

				foreach (string package in packageList)
				{
					File.AppendAllText(filePath, package + "\r\n");
				}
			}
			catch (Exception e)
			{
				log.Error("Failed to update file " + fileName + "\n" + e);
				return false;
			}

			return true;
		}

        
    }
}
