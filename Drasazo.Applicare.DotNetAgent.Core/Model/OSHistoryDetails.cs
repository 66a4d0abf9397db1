/*
 * List of OSHistoryDetail that XmlSerializer reads and writes under root element "data".
 */
namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
	[XmlRoot("data")]
	[XmlType("data")]
    public class OSHistoryDetails : List<OSHistoryDetail>
    {
    }
}
