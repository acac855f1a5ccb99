/*
 * Maps the XML type named Regulatory-type for XML serialization, reading its Module and Type child
 * elements into two public fields.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    [XmlType("Regulatory-type")]
    public class RegulatoryType
    {
        [XmlElement("Module")]
        public string Module;
        [XmlElement("Type")]
        public string RegulatoryTypeName;
    }
}
