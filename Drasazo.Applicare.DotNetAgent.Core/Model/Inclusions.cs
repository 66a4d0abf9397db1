/*
 * An XML-serializable list of Inclusion items whose XML type name is "inclusions".
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [XmlType("inclusions")]
    public class Inclusions : List<Inclusion>
    {
    }
}
