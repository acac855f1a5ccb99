using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A template node offered in the custom filter tree, checked where the filter holds it.
    /// </summary>
    public class CustomFilterNode
    {
        public string Title { get; set; }
        public string TemplateNodeId { get; set; }
        public bool Checked { get; set; }
        public List<CustomFilterNode> Children { get; set; }
    }
}
