/*
 * Runs a background thread that ticks about once a second. On each tick it samples the performance
 * counters of the sensors it holds, and on every sixtieth tick it first posts the gathered samples
 * and then fetches the sensor list again. The sensors field is the state the three methods share:
 * loadSensors replaces it, the tick loop writes samples into each sensor's histData, and
 * postSensors empties histData. Posting comes before loading, so samples taken under a list that
 * is about to be replaced go out first. All of this runs on the single thread that Start creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using com.drasazo.aop.proto;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using Drasazo.Applicare.DotNetAgent.Core.Model;
using log4net;
using ProtoBuf;

namespace Drasazo.Applicare.DotNetAgent.Core.Threading
{
	/// <summary>
	/// Samples the performance counter of every unpaused sensor each loadInterval seconds and, every
	/// minute, posts the samples and re-reads the sensor list, taking it when its modified time changed.
	/// </summary>
	public class UpdateSensorsJob
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UpdateSensorsJob));

		private Sensors sensors;

		public void Start()
		{
			Thread sensorsThread = new Thread(new ThreadStart(run)) { IsBackground = true };
			sensorsThread.Start();
		}

		private void run()
		{
			// tick starts at 0, so the first pass posts nothing, because sensors is still null,
			// and loads the list at once. After that a load happens every 60th pass, which is
			// about a minute given the one-second sleep.
			for (long tick = 0; ; tick++)
			{
				try
				{
					if (tick % 60 == 0)
					{
						postSensors();
						loadSensors();
					}
					if (sensors != null && sensors.sensorsList != null)
					{
						foreach (Sensor s in sensors.sensorsList)
						{
							// timeToLoadData counts passes down. With loadInterval 5 a sample is
							// taken every fifth pass, keyed by milliseconds since 1970. Sensors
							// that loadSensors skipped keep a null counter and are never sampled.
							if (s.counter != null && --s.timeToLoadData <= 0)
							{
								s.timeToLoadData = s.loadInterval;
								s.histData[(long)DateTime.Now.To1970TimeSpan().TotalMilliseconds] = s.counter.NextValue();
							}
						}
					}
				}
				catch (Exception e)
				{
					// Any failure is logged and the loop goes on. If postSensors throws,
					// loadSensors is not reached on that tick and waits for the next 60th.
					log.Error(DateTime.Now.ToString() + ". Failed to sample sensors", e);
				}
				Thread.Sleep(1000);
			}
		}

		private void loadSensors()
		{
			Console.WriteLine("url: " + Configuration.ApplicareAddress + "/applicare/dashboard?q=sensorsGetList&serverName=" + ProfilerManager.serverName);
			HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(Configuration.ApplicareAddress + "/applicare/dashboard?q=sensorsGetList&serverName=" + ProfilerManager.serverName);
			wr.Timeout = 15000;
			wr.Method = "GET";
			HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
			StreamReader sr = new StreamReader(resp.GetResponseStream());
			Sensors list = (Sensors) new XmlSerializer(typeof(Sensors)).Deserialize(sr);
			sr.Close();
			resp.Close();

			// When the modified time is unchanged, the current list stays, along with its open
			// counters and histData, and the fresh copy is dropped.
			if (sensors != null && sensors.sensorsModifiedTime == list.sensorsModifiedTime)
				return;

			if (list.sensorsList != null)
			{
				foreach (Sensor s in list.sensorsList)
				{
					if (s.isPaused)
						continue;
					// mbeanType is used as the counter category and mbeanName as the counter name.
					// A propertyName of "---" becomes an empty instance name, and the final true
					// opens the counter read-only.
					s.counter = new PerformanceCounter(s.mbeanType, s.mbeanName, "---".Equals(s.propertyName) ? "" : s.propertyName, true);
					// A rate counter's first value is 0, so the first read is taken now and dropped.
					s.counter.NextValue();
					s.timeToLoadData = s.loadInterval;
				}
			}
			sensors = list;
			log.Info(DateTime.Now.ToString() + ". Sensors list loaded, modified time " + list.sensorsModifiedTime);
		}

		private void postSensors()
		{
			if (sensors == null || sensors.sensorsList == null)
				return;

			SensorsInfoList infoList = new SensorsInfoList();
			foreach (Sensor s in sensors.sensorsList)
			{
				foreach (KeyValuePair<long, float> sample in s.histData)
				{
					SensorsData data = new SensorsData();
					data.sessionId = ProfilerManager.sessionId;
					data.dt = sample.Key;
					data.server = ProfilerManager.serverName;
					data.dashboard = s.dashboard;
					data.mbeanType = s.mbeanType;
					data.mbeanName = s.mbeanName;
					data.propertyName = s.propertyName;
					data.propertyValue = sample.Value.ToString();
					infoList.sensorsData.Add(data);
				}
				s.histData.Clear();
			}
			// Nothing is sent when no sensor holds any samples.
			if (infoList.sensorsData.Count == 0)
				return;

			Console.WriteLine("url: " + ProfilerManager.dataCollectorUrl + "/data?q=sensorsData&serverName=" + ProfilerManager.serverName);
			HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(ProfilerManager.dataCollectorUrl + "/data?q=sensorsData&serverName=" + ProfilerManager.serverName);
			wr.Timeout = 15000;
			wr.Method = "POST";
			wr.ContentType = "text/plain";
			Stream st = wr.GetRequestStream();
			// The body is the protobuf encoding of infoList, even though the content type says
			// text/plain.
			Serializer.Serialize(st, infoList);
			st.Close();
			HttpWebResponse resp = (HttpWebResponse) wr.GetResponse();
			StreamReader sr = new StreamReader(resp.GetResponseStream());
			// The response body is read and then ignored. GetResponse throws on an error status,
			// and the loop's catch logs that.
			sr.ReadToEnd();
			sr.Close();
			resp.Close();
		}
	}
}
