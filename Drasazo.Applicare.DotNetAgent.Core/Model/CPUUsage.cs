/*
 * Holds an int array, four zeros by default, which XmlSerializer writes as repeated int elements.
 */
using System;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [Serializable]
    public class CPUUsage
    {
        public CPUUsage()
        {
            values = new int[4];
        }

        [XmlElement("int")]
        public int[] values { get; set; }
    }
}
