using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.EAEU;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute
{
    /// <summary>
    /// Node Attribute
    /// </summary>
    public class NodeAttribute
    {
        /// <summary>
        /// Application Attribute
        /// </summary>
        public IEnumerable<Property> ApplicationAttribute { get; set; }
        /// <summary>
        /// DMS Attribute
        /// </summary>
        public IEnumerable<Property> DmsAttribute { get; set; }
        /// <summary>
        /// Doc description
        /// </summary>
        public IEnumerable<DocumentDescription> DocumentDescription { get; set; }

        /// <summary>
        /// Updated Attribute
        /// </summary>
        public List<string> UpdatedAtrtibute { get; set; }
    }
}
