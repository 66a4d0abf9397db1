/*
 * XML root "items" deserializing into a list of BTDefinition entries.
 */
namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("items")]
    public class BTDefinitions : List<BTDefinition>
    {
    }
}
