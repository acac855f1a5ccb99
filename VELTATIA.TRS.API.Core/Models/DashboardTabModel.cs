/*
 * XML-serializable dashboard tab: the name and order become attributes of a DashboardTab element,
 * and the widgets are written inside a Widgets array element.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Core.Models
{
    [XmlType("DashboardTab")]
    public class DashboardTabModel
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Order")]
        public int Order { get; set; }

        [XmlArray("Widgets")]
        public WidgetModel[] Widgets { get; set; }
    }
}
