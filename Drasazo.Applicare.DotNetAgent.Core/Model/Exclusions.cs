/*
 * XML-serializable list of Exclusion items, typed as "exclusions", with an explicit parameterless
 * constructor.
 */
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    [System.Xml.Serialization.XmlType("exclusions")]
    public class Exclusions : List<Drasazo.Applicare.DotNetAgent.Core.Model.Exclusion>
    {
        public Exclusions()
        {
        }
    }
}
