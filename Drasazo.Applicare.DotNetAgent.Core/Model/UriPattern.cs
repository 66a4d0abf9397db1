using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    /// <summary>
    /// One pattern of a business definition: the uri attribute, and every other attribute of the
    /// element as a request parameter that must match, for example
    /// &lt;uri uri="/order.aspx" action="buy" /&gt;.
    /// </summary>
    [XmlType("uri")]
    public class UriPattern
    {
        [XmlAttribute("uri")]
        public string uri { get; set; }

        [XmlAnyAttribute]
        public XmlAttribute[] parameters { get; set; }

        [XmlIgnore]
        public IEnumerable<KeyValuePair<string, string>> reqParams
        {
            get
            {
                return (parameters ?? new XmlAttribute[0])
                    .Select(a => new KeyValuePair<string, string>(a.Name, a.Value));
            }
        }
    }
}
