/*
 * XML root type whose repeated Schema elements deserialize into an array of region schema
 * configurations.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    [XmlTypeAttribute("Schemas")]
    public class Schemas
    {
        [XmlElementAttribute("Schema")]
        public Configuration.Schema[] SchemaCollection { get; set; }
    }
}
