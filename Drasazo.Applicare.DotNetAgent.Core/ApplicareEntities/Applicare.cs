/*
 * Holds the agent configuration that is read from and written to XML: a global aspect set, a list
 * of servers and per-server aspect overrides. Its main job is to answer whether one profiling
 * aspect is switched on for a given machine. The four GetIs… methods each pass a selector to
 * GetIsAspectEnabled. That method prefers a server-specific entry and falls back to the global
 * aspects only for machines listed in Servers. Deserialize and Serialize convert the whole object
 * through XmlSerializer, using the element names declared on the properties.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.ApplicareEntities
{
    [XmlRoot(ElementName = "applicare")]
    public class Applicare
    {
        
        [XmlArray("aspects")]
        [XmlArrayItem(ElementName = "aspect")]
        public AspectCollection Aspects { get; set; }
        
        [XmlArray("servers")]
        [XmlArrayItem(ElementName = "server")]
        public ServerCollection Servers { get; set; }

        /// <summary>
        /// Items in this array are also named "server"; only the wrapper element name
        /// "server-aspects" tells them apart from the servers list.
        /// </summary>
        [XmlArray("server-aspects")]
        [XmlArrayItem(ElementName = "server")]
        public ServerAspectCollection ServerAspects { get; set; }
        
        /// <summary>
        /// All three collections start empty, not null, so the indexer lookups in
        /// GetIsAspectEnabled can run on a freshly built object.
        /// </summary>
        public Applicare()
        {
            Aspects = new AspectCollection();
            Servers = new ServerCollection();
            ServerAspects = new ServerAspectCollection();
        }

        #region Methods
        
        public bool GetIsSqlProfilingEnabled(string machineName)
        {
            return GetIsAspectEnabled( x => x.IsSqlProfilingEnabled, machineName );
        }

        public bool GetIsHttpProfilingEnabled(string machineName)
        {
            return GetIsAspectEnabled( x => x.IsHttpProfilingEnabled, machineName );
        }

        public bool GetIsEumProfilingEnabled(string machineName)
        {
            return GetIsAspectEnabled( x => x.IsEumProfilingEnabled, machineName );
        }

        public bool GetIsEumJsErrorProfilingEnabled(string machineName)
        {
            return GetIsAspectEnabled(x => x.IsEumJsErrorProfilingEnabled, machineName);
        }

        /// <summary>
        /// A per-server entry wins outright, even when its selected flag is false, so an override
        /// can switch an aspect off that the global set enables. An override whose Aspects is null
        /// yields false. Without an override, the machine must be in Servers to inherit the global
        /// Aspects. Example: machine "A" is only in Servers and global SQL profiling is on, so the
        /// result is true; machine "B" is in neither list, so the result is false.
        /// </summary>
        public bool GetIsAspectEnabled(Func<AspectCollection,bool> getIsEnabled, string machineName)
        {
            if ( ServerAspects[machineName] != null )
            {
                if ( ServerAspects[machineName].Aspects == null )
                    return false;

                return getIsEnabled( ServerAspects[machineName].Aspects );
            }

            if ( Servers[machineName] == null )
                return false;

            return getIsEnabled( Aspects );
        }

        #endregion
    
        #region Serialization and Deserialization

        /// <summary>
        /// Malformed XML surfaces as the InvalidOperationException that XmlSerializer throws.
        /// </summary>
        public static Applicare Deserialize(string value)
        {
            var serializer = new XmlSerializer(typeof(Applicare));
            var stringReader = new StringReader(value);
            return (Applicare)serializer.Deserialize( stringReader );
        } 
        
        public static string Serialize(Applicare applicare)
        {
            var serializer = new XmlSerializer(typeof(Applicare));
            var stringWriter = new StringWriter();
            serializer.Serialize(stringWriter, applicare);
            return stringWriter.ToString();
        }

        #endregion

    }
}
