namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Download
{
    /// <summary>
    /// Model used when downloading data from the  outline tree.
    /// </summary>
    public class OutlineTreeDownloadRequest
    {
        /// <summary>
        /// Names the leaf to download from the outline tree.
        /// </summary>
        public long DossierKey { get; set; }
        /// <summary>
        /// LeafId and SequenceNumber together pick the document inside the dossier.
        /// </summary>
        public string LeafId { get; set; }
        public string SequenceNumber { get; set; }
        /// <summary>
        /// Dossier type sent as text.
        /// </summary>
        public string DossierType { get; set; }
    }
}
