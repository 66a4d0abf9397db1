/*
 * Maps a sensor XML element whose attributes describe what to read and how often. It also has
 * three runtime-only fields that XML serialization skips.
 */
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Diagnostics;
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Extensions{
	[XmlType("sensor")]
	public class Sensor{
		
		/// <summary>
		/// Runtime data is kept out of the XML, so saving and loading sensor definitions does not
		/// carry counters, timings or history.
		/// </summary>
		[NonSerializedAttribute]
		[XmlIgnore]
		public PerformanceCounter counter;

		[NonSerializedAttribute]
		[XmlIgnore]
		public int timeToLoadData;

		[NonSerializedAttribute]
		[XmlIgnore]
		public Dictionary<long, float> histData = new Dictionary<long, float>();
		
		[XmlAttribute("rl")]
		public int rl{
			get; set;
		}
		
		[XmlAttribute("mbeanType")]
		public string mbeanType{
			get; set;
		}
		
		[XmlAttribute("mbeanName")]
		public string mbeanName{
			get; set;
		}
		
		[XmlAttribute("propertyName")]
		public string propertyName{
			get; set;
		}
				
        [XmlAttribute("dashboard")]
        public string dashboard{ 
            get; set; 
        }
        
		[XmlAttribute("loadInterval")]
        public int loadInterval{ 
            get; set; 
        }

        [XmlAttribute("isPaused")]
        public Boolean isPaused{ 
            get; set; 
        }
        
	}




}
