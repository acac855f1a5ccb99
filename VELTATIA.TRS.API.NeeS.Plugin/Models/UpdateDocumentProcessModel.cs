/*
 * Bundles document nodes with a cache key. The parameterless constructor starts with an empty list
 * and a null key, while the other constructor stores the list it is given as is, even a null one.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class UpdateDocumentProcessModel
    {
        public List<UpdateDocumentNodeModel> nodes { get; set; }
        public string cachedKey { get; set; }
        public UpdateDocumentProcessModel()
        {
            nodes = new List<UpdateDocumentNodeModel>();
            cachedKey = null;
        }
        public UpdateDocumentProcessModel(List<UpdateDocumentNodeModel> nodes, string cachedKey)
        {
            this.nodes = nodes;
            this.cachedKey = cachedKey;
        }
    }
}
