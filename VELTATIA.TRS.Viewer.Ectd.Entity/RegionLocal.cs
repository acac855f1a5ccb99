/*
 * Reads region locales from the child elements of an XML document's root and returns them sorted
 * by their order attribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class RegionLocale
    {
        public string Code { get; set; }
        public int Order { get; set; }
        public string DisplayName { get; set; }
    }

    public class RegionLocaleParser
    {
        public List<RegionLocale> Parse(XDocument xmlDoc)
        {
            var list = new List<RegionLocale>();
            var ns = xmlDoc.Root.Nodes();
            foreach (var node in ns)
            {
                // Only element children are read, so text and comment nodes are skipped.
                if (node is XElement)
                {
                    var name = ((XElement)node).Value;
                    var code = (string)((XElement)node).Attribute("code");
                    // The explicit int conversion throws when the order attribute is missing or
                    // not an integer, while a missing code just gives null.
                    var order = (int)((XElement)node).Attribute("order");
                    list.Add(new RegionLocale { DisplayName = name, Code = code, Order = order });
                }
            }
            // OrderBy is stable, so locales with equal order keep their document order.
            return list.OrderBy(l => l.Order).ToList();
        }
    }
}
