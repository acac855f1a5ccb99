/*
 * One XML cell: ColumnRef comes from an attribute and SimpleValue from a child element.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class Value
    {
        [XmlAttribute("ColumnRef")]
        public string ColumnRef { get; set; }

        [XmlElement("SimpleValue")]
        public string SimpleValue { get; set; }
    }
}
