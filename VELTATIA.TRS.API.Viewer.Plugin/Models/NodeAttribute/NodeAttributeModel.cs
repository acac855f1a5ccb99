namespace VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute
{
    /// <summary>
    /// Node attribute model to get the details of the node attribute based on the parameters
    /// </summary>
    public class NodeAttributeModel
    {
        /// <summary>
        /// Names a tree node so its attributes can be read.
        /// </summary>
        public long dossierKey { get; set; }
        /// <summary>
        /// Path of the node in the dossier.
        /// </summary>
        public string fullPath { get; set; }
        public string leafId { get; set; }
        public string sequenceNumber { get; set; }
        /// <summary>
        /// Document object id used when reading DMS attributes.
        /// </summary>
        public string objectId { get; set; }
        public string nodeName { get; set; }
        /// <summary>
        /// Template node ids place the node in the dossier template.
        /// </summary>
        public string templateNodeId { get; set; }
        public string parentTemplateNodeId { get; set; }
        public string nodeType { get; set; }
        public string moduleNumber { get; set; }
        /// <summary>
        /// Full path of the parent node in the tree.
        /// </summary>
        public string treeParentFullPath { get; set; }
        public string treeView { get; set; }
        public string dossierType { get; set; }
    }
}
