/*
 * XML-serializable dashboard definition written as a Dashboard element. Its name, public, order
 * and system flags become attributes, and its widgets go inside a MultiRecordsWidgetSettingModel
 * array element.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Core.Models
{
    [XmlType("Dashboard")]
    public class DashboardTabSettingModel
    {
        /// <summary>
        /// Required applies only to model validation; XmlSerializer ignores it.
        /// </summary>
        [Required]
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("IsPublic")]
        public bool IsPublic { get; set; }

        [XmlAttribute("Order")]
        public int Order { get; set; }

        [XmlAttribute("IsSystem")]
        public bool IsSystem { get; set; }

        [XmlArray("MultiRecordsWidgetSettingModel")]
        public MultiRecordsWidgetSettingModel[] Widgets { get; set; }
    }
}
