namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// Groups every publication-properties tab for one publication into one request or response
    /// body.
    /// </summary>
    public class PublicationPropertiesModel
    {
        /// <summary>
        /// Identifies the publication all tab models below apply to.
        /// </summary>
        public long PublicationID { get; set; }

        /// <summary>
        /// Rule Volume model
        /// </summary>
        public PubOptionVolumeModel VolumeModel { get; set; }

        /// <summary>
        /// Rule Tab model
        /// </summary>
        public PubOptionTabModel TabModel { get; set; }

        /// <summary>
        /// Rule Table model
        /// </summary>
        public PubOptionTableModel TableModel { get; set; }

        /// <summary>
        /// Rule PDF model
        /// </summary>
        public PubOptionPDFModel PdfModel { get; set; }

        /// <summary>
        /// Rule  NodeCover model
        /// </summary>
        public PubOptionNodeCoverModel NodeCoverModel { get; set; }

        /// <summary>
        /// Rule Output model
        /// </summary>
        public PubOptionOutputModel OutputModel { get; set; }
        
        /// <summary>
        /// Rule CustomVariables model
        /// </summary>
        public PubOptionCustomVariablesModel CustomVariablesModel { get; set; }

        /// <summary>
        /// Rule CrossReference model
        /// </summary>
        public PubOptionCrossReferenceModel CrossReferenceModel { get; set; }

        /// <summary>
        /// Rule Bookmark model
        /// </summary>
        public PubOptionBookmarkModel BookmarkModel { get; set; }

        /// <summary>
        /// Rule DocumentProperties model
        /// </summary>
        public PubOptionDocumentPropertiesModel DocumentPropertiesModel { get; set; }

        /// <summary>
        /// Rule Automation model
        /// </summary>
        public PubOptionAutomationModel AutomationModel { get; set; }

        /// <summary>
        /// Rule PrinterOption model
        /// </summary>
        public PrinterOptionModel PrinterOptionModel { get; set; }
    }
}
