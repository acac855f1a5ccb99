namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Annotation
{
    /// <summary>
    /// The one document (leaf) of a dossier whose annotations are asked for.
    /// </summary>
    public class AnnotationReportParams
    {
        public long DossierKey { get; set; }
        public string dossierType { get; set; }
        public string SequenceNumber { get; set; }
        public string ModuleNumber { get; set; }
        public string SectionPath { get; set; }
        public string LeafId { get; set; }
        public string NodeType { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Sort order of the outline tree the leaf is looked up in.
        /// </summary>
        public string TreeView { get; set; }
    }
}
