using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.Validations
{
    /// <summary>
    /// Log Message
    /// </summary>
    public class LogMessages : Core.Base.Logic.Validations.LogMessages
    {
        /// <summary>Sequence Type Must Have Related Sequence</summary>
        public virtual LogMessage SequenceTypeMustHaveRelatedSequence { get; } = new LogMessage("SequenceTypeMustHaveRelatedSequence");
        /// <summary>Sequence Type Must Not Have Related Sequence</summary>
        public virtual LogMessage SequenceTypeMustNotHaveRelatedSequence { get; } = new LogMessage("SequenceTypeMustNotHaveRelatedSequence");
        /// <summary>ELNEREN list</summary>
        public virtual LogMessage ELNERENList { get; } = new LogMessage("Elneren.List");
        /// <summary>Tracking Table File</summary>
        public virtual LogMessage TrackingTableFile { get; } = new LogMessage("TrackingTableFile");
        /// <summary>
        /// Overrides the base message so findings about extra files in the Module 1 folder are
        /// keyed as "M1Folder.RedundantFiles"; the key is what the message lookup resolves, so
        /// renaming it breaks the text shown for this finding.
        /// </summary>
        public override LogMessage M1FolderRedundantFiles { get; } = new LogMessage("M1Folder.RedundantFiles");
        /// <summary>Empty Folder</summary>
        public override LogMessage FolderEmpty { get; } = new LogMessage("FolderEmpty");
        /// <summary>File Size</summary>
        public override LogMessage FileSize { get; } = new LogMessage("File.Size");
        /// <summary>
        /// ELNEREN category information missing
        /// </summary>
        public override LogMessage StCategoryInformationMissing { get; } = new LogMessage("Elneren.Category.Missing");
        /// <summary>
        /// Referencing Other ELNEREN
        /// </summary>
        public override LogMessage ElnerenReference { get; } = new LogMessage("Elneren.Append.ReferenceOtherElneren");
        /// <summary>
        /// ELNEREN category is not valid
        /// </summary>
        public override LogMessage ElnerenFileTagAndCategory { get; } = new LogMessage("Elneren.Category.NotSupported");
        /// <summary>
        /// Invalid ELNEREN APPEND operation
        /// </summary>
        public override LogMessage InvalidLifeCycleElnerenAppend { get; } = new LogMessage("Elneren.AppendOperation");
        /// <summary>
        /// E3.2.P.7 Container ELNEREN Blocks Are Added
        /// </summary>
        public override LogMessage E3Reference { get; } = new LogMessage("Elneren.E3Info");
        /// <summary>The EnvironRisk Conflict</summary>
        public virtual LogMessage THEnvironriskConflict { get; } = new LogMessage("TH.Environrisk.Conflict");
        /// <summary>PDF Bookmark</summary>
        public virtual LogMessage PdfBookmark { get; } = new LogMessage("Pdf.Bookmark");
        /// <summary>M1 folder does not exist in submission</summary>
        public virtual LogMessage M1FolderNotExist { get; } = new LogMessage("M1Folder.NotExist");
        /// <summary>Document extensions in the sequence are mixed case</summary>
        public virtual LogMessage InconsistentExtensions { get; } = new LogMessage("InconsistentExtensions");
        /// <summary>(eu-ch1.1.1.4) File should not reference across applications</summary>
        public override LogMessage ReferencesAcrossApplication { get; } = new LogMessage("References.AcrossApplication");
        /// <summary>Util File does not exist</summary>
        public virtual LogMessage UtilNotExisted { get; } = new LogMessage("Util.NotExisted");
        /// <summary>
        /// The PDF link and bookmark counters from here on override base members with keys equal to
        /// their property names, so each finding resolves under its own name.
        /// </summary>
        public override LogMessage PdfTotalWebEmailDestinationHyperLinks { get; } = new LogMessage("PdfTotalWebEmailDestinationHyperLinks");
        /// <summary>
        /// Keys here must match the message resource exactly, including case; a typo does not fail
        /// at build time but only when the finding is reported.
        /// </summary>
        public override LogMessage PdfTotalNonRelativeBookmarks { get; } = new LogMessage("PdfTotalNonRelativeBookmarks");
        public override LogMessage PdfTotalWebEmailDestinationBookmarks { get; } = new LogMessage("PdfTotalWebEmailDestinationBookmarks");
        public override LogMessage PdfTotalInActiveBookmarks { get; } = new LogMessage("PdfTotalInActiveBookmarks");
        public override LogMessage PdfTotalBrokenBookmarks { get; } = new LogMessage("PdfTotalBrokenBookmarks");
        public override LogMessage PdfTotalNonRelativeHyperLinks { get; } = new LogMessage("PdfTotalNonRelativeHyperLinks");
        public override LogMessage PdfTotalBrokenHyperLinks { get; } = new LogMessage("PdfTotalBrokenHyperLinks");
        public override LogMessage PdfTotalUnknownActionBookmarks { get; } = new LogMessage("PdfTotalUnknownActionBookmarks");
        public override LogMessage PdfTotalUnknownActionHyperLinks { get; } = new LogMessage("PdfTotalUnknownActionHyperLinks");
        public override LogMessage PdfTotalExternalDestinationBookmarks { get; } = new LogMessage("PdfTotalExternalDestinationBookmarks");
        public override LogMessage PdfTotalExternalDestinationHyperLinks { get; } = new LogMessage("PdfTotalExternalDestinationHyperLinks");
        /// <summary>
        /// Per-document and per-submission bookmark counts are separate keys, so the two scopes
        /// report under different messages.
        /// </summary>
        public override LogMessage PdfNumberOfBookmarksPerDocument { get; } = new LogMessage("PdfNumberOfBookmarksPerDocument");
        public override LogMessage PdfTotalBookmarksInSubmission { get; } = new LogMessage("PdfTotalBookmarksInSubmission");
        public override LogMessage PdfTotalHyperLinks { get; } = new LogMessage("PdfTotalHyperLinks");
        public override LogMessage PdfTotalHyperLinksInSubmission { get; } = new LogMessage("PdfTotalHyperLinksInSubmission");
        /// <summary>
        /// This key covers inactive targets for both bookmarks and hyperlinks, alongside the
        /// separate totals for each kind below and above.
        /// </summary>
        public override LogMessage PdfInactiveBookmarkHyperlink { get; } = new LogMessage("PdfInactiveBookmarkHyperlink");
        public override LogMessage PdfTotalInActiveHyperLinks { get; } = new LogMessage("PdfTotalInActiveHyperLinks");
        /// <summary>
        /// Leaf Id Is Invalid
        /// </summary>
        public override LogMessage LeafIdInvalid { get; } = new LogMessage("LeafId.Invalid");
        /// <summary>
        /// Overrides the base key for a NEW operation that is not allowed; derived profiles read
        /// this member, so changing the string changes which message text they show.
        /// </summary>
        public override LogMessage InvalidNewOperation { get; } = new LogMessage("Operation.InvalidNewOperation");
        /// <summary>
        /// ELNEREN is referenced multiple times
        /// </summary>
        public override LogMessage ElnerenReferencedMultiple { get; } = new LogMessage("Elneren.ReferencedMultiple");
        /// <summary>
        /// ICH Metadata Attribute Empty Value
        /// </summary>
        public override LogMessage ICHMetadataAttributeEmptyValue { get; } = new LogMessage("ICHMetadataAttribute.EmptyValue");
        /// <summary>The DTD Version should be same as per preference</summary>
        public virtual LogMessage InvalidDtdVersion { get; } = new LogMessage("DtdVersion.Invalid");
        /// <summary>Leaf Title should not lead or ends with space</summary>
        public override LogMessage LeafTitleLeadsOrEndsWithSpace { get; } =
            new LogMessage("Leaf.Title.LeadsOrEndsWithSpace");
        /// <summary>Node Extension Title should not lead or ends with space</summary>
        public override LogMessage NodeExtensionTitleLeadsOrEndsWithSpace { get; } =
            new LogMessage("NodeExtension.Title.LeadsOrEndsWithSpace");
        /// <summary>Invalid Leaf operation </summary>
        public override LogMessage InvalidLeafOperation { get; } =
            new LogMessage("InvalidLeafOperation");
        /// <summary>Related Sequence is not created in Dossier Folder</summary>
        public virtual LogMessage InvalidRelatedSequence { get; } = new LogMessage("InvalidRelatedSequence");
    }
}
