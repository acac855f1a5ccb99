/*
 * A widget setting that adds a record count, written as a Records element under the XML type name
 * Widget.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Core.Models
{
    [XmlType("Widget")]
    public class MultiRecordsWidgetSettingModel: WidgetSettingModel
    {
        [XmlElement("Records")]
        public virtual int Records { get; set; }
    }
}
