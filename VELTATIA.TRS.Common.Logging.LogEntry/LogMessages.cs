/*
 * Keeps one fixed set of validation log messages, each held by a get-only property that builds a
 * LogMessage from a string key once, when a LogMessages object is constructed, and returns that
 * same object on every read. Some keys are string literals written inline; others are read from
 * Constants.ResourceKeys, so those keys change whenever the constants do, with no edit here.
 * Callers can reach the messages through ILogMessages or through the concrete type. Nearly every
 * property is virtual, so a derived class can return a different LogMessage without changing any
 * caller. There are no methods, no call order to respect and no state besides these objects.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.Common.Logging.LogEntry
{
    /// <summary>
    /// Each new LogMessages instance runs every property initializer and builds its own fresh
    /// LogMessage objects, so the base properties of two instances never return the same object.
    /// The initializers run before any constructor body. A derived class therefore sees every
    /// property already filled in, and the base object for an overridden property is still created
    /// even though the override hides it.
    /// </summary>
    public class LogMessages : ILogMessages
    {
        #region Log message summary key for different type of validations

        /// <summary>
        /// The property name and its key diverge, so a search of the keys for
        /// IchRegionalBackboneNotExist finds nothing; search for the literal instead.
        /// BackboneNotExist further down has its own key, so editing one never affects the other.
        /// </summary>
        public virtual LogMessage IchRegionalBackboneNotExist { get; } = new LogMessage("EU_CH_GC_AUBackbone.NotExist"); // EU_CH_GC_AUBackbone.NotExist

        /// <summary>
        /// Renaming this property leaves its key untouched, because the key shares no word with the
        /// property name. StyleSheetExist and ELNERENStyleSheetDeclarationMissing further down each
        /// carry their own key, so this entry is not shared with either.
        /// </summary>
        public virtual LogMessage StyleSheetDeclarationMissing { get; } = new LogMessage("Xml.StyleSheet"); //Xml.StyleSheet
        /// <summary>
        /// Many literal keys here use a dotted form while others are a single word. Within this
        /// class the form means nothing; only the exact string handed to LogMessage matters, so
        /// punctuation must be kept as written when a key is copied or compared.
        /// </summary>
        public virtual LogMessage NodeExtensionExist { get; } = new LogMessage("NodeExtension.Exist");//NodeExtension.Exist
        /// <summary>
        /// Unlike the literal-keyed neighbours, this key is read from Constants.ResourceKeys while
        /// the instance is built. It is whatever that constant holds, and the trailing note beside
        /// it does not settle the value; read the constant before relying on the note.
        /// </summary>
        public virtual LogMessage ElectronicFormat { get; } = new LogMessage(Constants.ResourceKeys.ElectronicFormat);//eCTD ElectronicFormat
        // ICHMetadataAttributeEmptyValue
        public virtual LogMessage ICHMetadataAttributeEmptyValue { get; } = new LogMessage(Constants.ResourceKeys.ICHMetadataAttributeEmptyValue);//eCTD ICHMetadataAttributeEmptyValueSummaryText
        // ICHMetadataAttributeEmptyValueOptional
        public virtual LogMessage ICHMetadataAttributeEmptyValueOptional { get; } = new LogMessage(Constants.ResourceKeys.ICHMetadataAttributeEmptyValueOptional);//eCTD ICHMetadataAttributeEmptyValueOptionalSummaryText
        /// <summary>
        /// The literal matches the property name. Renaming the property leaves the key as it is,
        /// while editing the string changes the key that every caller of this property ends up
        /// with.
        /// </summary>
        public virtual LogMessage LeafIdNotFound { get; } = new LogMessage("LeafIdNotFound");//LeafIdNotFound
        // LogFailed
        public virtual LogMessage LogFailed { get; } = new LogMessage(Constants.ResourceKeys.LogFailed);//Constants.ErrorKeys.LogFailed
        // RelatedSequenceNumberCharacters
        public virtual LogMessage RelatedSequenceNumberCharacters { get; } = new LogMessage(Constants.ResourceKeys.RelatedSequenceNumberCharacters);//eCTD RelatedSequenceNumberCharactersSummaryText
        // RelatedSequenceNumberNumeric
        public virtual LogMessage RelatedSequenceNumberNumeric { get; } = new LogMessage(Constants.ResourceKeys.RelatedSequenceNumberNumeric);//eCTD RelatedSequenceNumberNumericSummaryText
        // RelatedSequenceNumberNotExists
        public virtual LogMessage RelatedSequenceNumberNotExists { get; } = new LogMessage(Constants.ResourceKeys.RelatedSequenceNumberNotExists);//eCTD RelatedSequenceNumberNotExDetail
        // SubmissionTypeRelatedSequenceNumberFirstLevel
        public virtual LogMessage SubmissionTypeRelatedSequenceNumberFirstLevel { get; } = new LogMessage(Constants.ResourceKeys.SubmissionTypeRelatedSequenceNumberFirstLevel);//eCTD SubmissionTypeRelatedSequenceNumberFirstLvlDetailText
        // SubmissionTypeRelatedSequenceNumberSecondLevel
        public virtual LogMessage SubmissionTypeRelatedSequenceNumberSecondLevel { get; } = new LogMessage(Constants.ResourceKeys.SubmissionTypeRelatedSequenceNumberSecondLevel);//eCTD SubmissionTypeRelatedSequenceNumberSecondLvlDetailText
        // SubmissionTypeRelatedSequenceNumberRequired
        public virtual LogMessage SubmissionTypeRelatedSequenceNumberRequired { get; } = new LogMessage(Constants.ResourceKeys.SubmissionTypeRelatedSequenceNumberRequired);//eCTD SubmissionTypeRelatedSequenceNumberRequiredDetailText
        // MultipleRelatedSequence
        public virtual LogMessage MultipleRelatedSequence { get; } = new LogMessage(Constants.ResourceKeys.MultipleRelatedSequence);//eCTD MultipleRelatedSequenceSummaryText

        // ChecksumTypeIncorrect
        public virtual LogMessage ChecksumTypeIncorrect { get; } = new LogMessage("ChecksumType.Incorrect");
        /// <summary>
        /// Whatever Constants.ResourceKeys.SubmissionIdentifierValue yields at construction is
        /// passed to LogMessage exactly once. With no setter, the same LogMessage object comes back
        /// for the whole life of the instance.
        /// </summary>
        public virtual LogMessage SubmissionIdentifierValue { get; } = new LogMessage(Constants.ResourceKeys.SubmissionIdentifierValue); // SubmissionIdentifierValue.
        /// <summary>
        /// The key drops the Leaf part of the property name, and LeafIdNotFound and LeafIdInvalid
        /// use differently shaped keys. No single prefix search of the keys finds all three leaf-id
        /// entries.
        /// </summary>
        public virtual LogMessage LeafIdExist { get; } = new LogMessage("Id.AlreadyExist"); // Id.AlreadyExist
        /// <summary>
        /// A bare key with no area prefix. PdfFailed and ELNERENFailed further down each have their
        /// own keys, so changing this one affects only callers of ValidationFailed.
        /// </summary>
        public virtual LogMessage ValidationFailed { get; } = new LogMessage("ValidationFailed");
        /// <summary>
        /// FileSize, VideoFileSize near the end and SpecialFileSize, which reads a constant, are
        /// three separate entries. Editing the key of one leaves the others as they are.
        /// </summary>
        public virtual LogMessage FileSize { get; } = new LogMessage("File.Size");
        /// <summary>
        /// This leaf-attribute check is kept apart from the two ICHMetadataAttributeEmptyValue
        /// entries above, which read constants. The three keys can be changed independently.
        /// </summary>
        public virtual LogMessage LeafAttributeEmptyValue { get; } = new LogMessage("LeafAttribute.EmptyValue");//LeafAttribute.EmptyValue
        /// <summary>
        /// The names share a stem with ModifiedFileIncorrectSyntaxValidation further down, but that
        /// one reads a constant while this one uses a literal. Picking the wrong property silently
        /// yields a different key.
        /// </summary>
        public virtual LogMessage ModifiedFileIncorrectSyntax { get; } = new LogMessage("ModifiedFile.IncorrectSyntax");//ModifiedFile.IncorrectSyntax
        /// <summary>
        /// LeafTitleRequired, LeafTitleEmpty, TitleNotExist and TitleNotProvided are four distinct
        /// entries. Nothing here ties them together, so the caller alone decides which of them a
        /// given condition reports.
        /// </summary>
        public virtual LogMessage LeafTitleRequired { get; } = new LogMessage("LeafTitle.Required");//LeafTitle.Required
        // ApplicationNumberNotMatch
        public virtual LogMessage ApplicationNumberNotMatch { get; } = new LogMessage(Constants.ResourceKeys.ApplicationNumberNotMatch);//eCTD ApplicationNumberNotMatchText
        // SequenceNumberCharacters
        public virtual LogMessage SequenceNumberCharacters { get; } = new LogMessage("SequenceNumberCharacters");//SequenceNumberCharacters
        // SequenceNumberNumeric
        public virtual LogMessage SequenceNumberNumeric { get; } = new LogMessage(Constants.ResourceKeys.SequenceNumberNumeric);//eCTD SequenceNumberNumericSummaryText
        // SequenceNumberNotMatch
        public virtual LogMessage SequenceNumberNotMatch { get; } = new LogMessage("SequenceNumberNotMatch");//SequenceNumberNotMatch
        /// <summary>
        /// The key comes from Constants.ResourceKeys, unlike LeafTitleRequired just above, so its
        /// spelling is governed by that constant rather than by anything written in this file.
        /// </summary>
        public virtual LogMessage TitleNotExist { get; } = new LogMessage(Constants.ResourceKeys.TitleNotExist);//eCTD TitleNotExistSummaryText
        /// <summary>
        /// This entry and ChecksumIsPresent on the next line describe opposite conditions under
        /// separate keys. Nothing here links them, so the caller must pick the one that matches the
        /// state it found.
        /// </summary>
        public virtual LogMessage ChecksumIsNotPresent { get; } = new LogMessage("Checksum.IsNotPresent");//Checksum.IsNotPresent
        public virtual LogMessage ChecksumIsPresent { get; } = new LogMessage("Checksum.IsPresent");//Checksum.IsPresent
        /// <summary>
        /// IndexChecksumInvalidFormat and IndexChecksumFailed further down both start with
        /// Index.Checksum., so a prefix search over the keys finds both together.
        /// </summary>
        public virtual LogMessage IndexChecksumInvalidFormat { get; } = new LogMessage("Index.Checksum.InvalidFormat"); // idx.md5 file with invalid format
        public virtual LogMessage SubmissionChecksumFailed { get; } = new LogMessage("SubmissionChecksum.Failed");//Submission checksum verification failed w/ one or more files listed has line missing.
        /// <summary>
        /// SubmissionChecksumFailed on the line above and this entry are separate keys. A failure
        /// on the checksum file name and a failure in the listed lines can therefore be reported
        /// apart.
        /// </summary>
        public virtual LogMessage SubmissionChecksumFileNameFailed { get; } = new LogMessage("SubmissionChecksumFileName.Failed");//submission checksum file name failed
        /// <summary>
        /// A generic checksum key. DtdChecksumFailed, StyleSheetChecksumFailed, UtilChecksumFailed,
        /// IndexChecksumFailed, IchChecksumFailed and ElnerenChecksumFailed each carry a different
        /// key, so a report made through this entry never matches any of those.
        /// </summary>
        public virtual LogMessage ChecksumFailed { get; } = new LogMessage("Checksum.Failed");//checksum verification failed
        /// <summary>
        /// This entry and AbsolutePathBookmarkInPdf below are separate keys, one plain and one with
        /// the Bookmark suffix. A change meant for both has to be made on both lines.
        /// </summary>
        public virtual LogMessage AbsolutePathInPdf { get; } = new LogMessage("AbsolutePathInPdf");//AbsolutePathInPdf
        public virtual LogMessage AbsolutePathBookmarkInPdf { get; } = new LogMessage("AbsolutePathBookmarkInPdf");//AbsolutePathBookmarkInPdf
        /// <summary>
        /// This key has no Pdf prefix and differs from PdfExternalDestinationBookmark further down.
        /// Search for both spellings when tracing bookmark-related reports.
        /// </summary>
        public virtual LogMessage ExternalBookmark { get; } = new LogMessage("ExternalBookmark");//ExternalBookmark
        /// <summary>
        /// Each PdfTotal entry keys a single count. PdfTotalHyperLinks and
        /// PdfTotalHyperLinksInSubmission on the next line are separate keys, so the per-document
        /// and the submission-wide figure never share a message object.
        /// </summary>
        public virtual LogMessage PdfTotalHyperLinks { get; } = new LogMessage("PdfTotalHyperLinks");//PdfTotalHyperLinks
        public virtual LogMessage PdfTotalHyperLinksInSubmission { get; } = new LogMessage("PdfTotalHyperLinksInSubmission");//PdfTotalHyperLinksInSubmission
        /// <summary>
        /// PdfEncryptedDocument, PdfSecurity, PdfOwnerPassword and PdfRestrictedContents are four
        /// unrelated keys. Each has to be maintained on its own line.
        /// </summary>
        public virtual LogMessage PdfEncryptedDocument { get; } = new LogMessage("PdfEncryptedDocument");//PdfEncryptedDocument
        /// <summary>
        /// From here through PdfTotalBrokenHyperLinks, each Total entry exists once for bookmarks
        /// and once for hyperlinks, under its own key. A wording change meant for both must be made
        /// twice.
        /// </summary>
        public virtual LogMessage PdfTotalNonRelativeBookmarks { get; } = new LogMessage("PdfTotalNonRelativeBookmarks");//PdfTotalNonRelativeBookmarks
        public virtual LogMessage PdfTotalWebEmailDestinationBookmarks { get; } = new LogMessage("PdfTotalWebEmailDestinationBookmarks");//PdfTotalWebEmailDestinationBookmarks
        /// <summary>
        /// This entry and PdfTotalInActiveHyperLinks spell InActive with a capital A, while
        /// PdfInactiveBookmark and PdfInactiveBookmarkHyperlink use Inactive. Keys and names match
        /// their own spelling, so a case-sensitive search for one spelling misses the other.
        /// </summary>
        public virtual LogMessage PdfTotalInActiveBookmarks { get; } = new LogMessage("PdfTotalInActiveBookmarks");//PdfTotalInActiveBookmarks
        public virtual LogMessage PdfTotalBrokenBookmarks { get; } = new LogMessage("PdfTotalBrokenBookmarks");//PdfTotalBrokenBookmarks
        public virtual LogMessage PdfTotalNonRelativeHyperLinks { get; } = new LogMessage("PdfTotalNonRelativeHyperLinks");//PdfTotalNonRelativeHyperLinks
        public virtual LogMessage PdfTotalWebEmailDestinationHyperLinks { get; } = new LogMessage("PdfTotalWebEmailDestinationHyperLinks");//PdfTotalWebEmailDestinationHyperLinks
        public virtual LogMessage PdfTotalBrokenHyperLinks { get; } = new LogMessage("PdfTotalBrokenHyperLinks");//PdfTotalBrokenHyperLinks
        /// <summary>
        /// PdfAttachmentDetected and XmlFhirAttachmentDetected near the end are separate keys. An
        /// attachment found in a PDF and one found in XML are reported through different objects.
        /// </summary>
        public virtual LogMessage PdfAttachmentDetected { get; } = new LogMessage("PdfAttachmentDetected");//PdfAttachmentDetected
        /// <summary>
        /// The pattern here is a single finding for a link, a single finding for a bookmark
        /// (PdfUnknownActionBookmark), and two totals. That makes four keys in all for unknown
        /// actions.
        /// </summary>
        public virtual LogMessage PdfUnknownAction { get; } = new LogMessage("PdfUnknownAction");//PdfUnknownAction
        public virtual LogMessage PdfUnknownActionBookmark { get; } = new LogMessage("PdfUnknownActionBookmark");//PdfUnknownActionBookmark
        public virtual LogMessage PdfTotalUnknownActionBookmarks { get; } = new LogMessage("PdfTotalUnknownActionBookmarks");//PdfTotalUnknownActionBookmarks
        public virtual LogMessage PdfTotalUnknownActionHyperLinks { get; } = new LogMessage("PdfTotalUnknownActionHyperLinks");//PdfTotalUnknownActionHyperLinks
        /// <summary>
        /// External-destination findings follow the same four-way split as unknown actions: per
        /// bookmark, bookmark total, per hyperlink and hyperlink total. Each of the four has its
        /// own literal key.
        /// </summary>
        public virtual LogMessage PdfExternalDestinationBookmark { get; } = new LogMessage("PdfExternalDestinationBookmark");//PdfExternalDestinationBookmark
        public virtual LogMessage PdfTotalExternalDestinationBookmarks { get; } = new LogMessage("PdfTotalExternalDestinationBookmarks");//PdfTotalExternalDestinationBookmarks
        public virtual LogMessage PdfExternalDestinationHyperLink { get; } = new LogMessage("PdfExternalDestinationHyperLink");//PdfExternalDestinationHyperLink
        public virtual LogMessage PdfTotalExternalDestinationHyperLinks { get; } = new LogMessage("PdfTotalExternalDestinationHyperLinks");//PdfTotalExternalDestinationHyperLinks
        /// <summary>
        /// The per-document bookmark count and the submission-wide PdfTotalBookmarksInSubmission on
        /// the next line are separate keys. A caller must pick the one matching the scope it
        /// counted.
        /// </summary>
        public virtual LogMessage PdfNumberOfBookmarksPerDocument { get; } = new LogMessage("PdfNumberOfBookmarksPerDocument");//PdfNumberOfBookmarksPerDocument
        public virtual LogMessage PdfTotalBookmarksInSubmission { get; } = new LogMessage("PdfTotalBookmarksInSubmission");//PdfTotalBookmarksInSubmission
        /// <summary>
        /// The key puts Pdf first and drops the PDF in the middle of the property name.
        /// InvalidPDFInitialView further down is a different key, Pdf.InvalidInitialView, so
        /// irrelevant and invalid initial views never collide.
        /// </summary>
        public virtual LogMessage IrrelevantPDFInitialView { get; } = new LogMessage("Pdf.IrrelevantInitialView");
        public virtual LogMessage IrrelevantPDFLayout { get; } = new LogMessage("Pdf.IrrelevantLayout");
        /// <summary>
        /// This key and PdfInitialViewFailure on the next line use the property names as literals.
        /// They are distinct from PdfFailed, which carries the dotted Pdf.Failed key.
        /// </summary>
        public virtual LogMessage PdfSaveFailure { get; } = new LogMessage("PdfSaveFailure");
        public virtual LogMessage PdfInitialViewFailure { get; } = new LogMessage("PdfInitialViewFailure");
        /// <summary>
        /// RemovePdfURLLink and PDFUseURLLink further down capitalise Pdf differently and carry
        /// unrelated keys. A case-sensitive search for PdfURL finds only this one.
        /// </summary>
        public virtual LogMessage RemovePdfURLLink { get; } = new LogMessage("RemovePdfURLLink");
        /// <summary>
        /// PdfBackslash has a Bookmark counterpart on the next line. ElnerenHRefHasBackslashes
        /// further down is a third, constant-keyed entry, and each of the three is independent.
        /// </summary>
        public virtual LogMessage PdfBackslash { get; } = new LogMessage("PdfBackslash");
        public virtual LogMessage PdfBackslashBookmark { get; } = new LogMessage("PdfBackslashBookmark");
        /// <summary>
        /// This entry is not ApplicationNumberNotMatch, which reads a constant. The Pdf-prefixed
        /// literal is what this property passes, so the two application-number mismatches stay
        /// under separate keys.
        /// </summary>
        public virtual LogMessage PdfApplicationNumberNotMatch { get; } = new LogMessage("PdfApplicationNumberNotMatch");//Application number in PDF document does not match with application number metadata.
        public virtual LogMessage PdfApplicationTypeNotMatch { get; } = new LogMessage("PdfApplicationTypeNotMatch");//Application type in PDF which mentioned against the application number is different from the metadata mentioned for the leaf element.
        public virtual LogMessage PdfFillableFormIncorrect { get; } = new LogMessage("PdfFillableFormIncorrect");//Fillable PDF can contain any number of acceptable data fields, but it can have no more, or less of the (these) required data field(s). -- The form {0} has unrecognized fields: {1}
        /// <summary>
        /// The key abbreviates the property name. A search for PdfReferencedDocumentCorrupted among
        /// keys fails, and the Bookmark variant on the next line follows the same shortened form.
        /// </summary>
        public virtual LogMessage PdfReferencedDocumentCorrupted { get; } = new LogMessage("RefDocCorrupted");
        public virtual LogMessage PdfReferencedDocumentCorruptedBookmark { get; } = new LogMessage("RefDocCorruptedBookmark");
        /// <summary>
        /// PdfDocContainsNoText and PdfAnnotations on the next line key findings about the document
        /// itself rather than its links or bookmarks. Both keys repeat their property names.
        /// </summary>
        public virtual LogMessage PdfDocContainsNoText { get; } = new LogMessage("PdfDocContainsNoText");//PdfDocContainsNoText
        public virtual LogMessage PdfAnnotations { get; } = new LogMessage("PdfAnnotations");//PdfAnnotations
        /// <summary>
        /// PdfMultipleAction and PdfMultipleActionBookmark on the next line form another
        /// link/bookmark pair under separate literal keys.
        /// </summary>
        public virtual LogMessage PdfMultipleAction { get; } = new LogMessage("PdfMultipleAction"); //PdfMultipleAction
        public virtual LogMessage PdfMultipleActionBookmark { get; } = new LogMessage("PdfMultipleActionBookmark");//PdfMultipleActionBookmark
        /// <summary>
        /// InvalidLinkInPdf, BlankLinkInPdf and BrokenLinkInPdf are three distinct keys. Only the
        /// last two have bookmark counterparts in this class.
        /// </summary>
        public virtual LogMessage InvalidLinkInPdf { get; } = new LogMessage("InvalidLinkInPdf");
        /// <summary>
        /// Despite the Bookmark in its name, this key also names a hyperlink. It is separate from
        /// PdfInactiveBookmark on the next line and from the two InActive totals.
        /// </summary>
        public virtual LogMessage PdfInactiveBookmarkHyperlink { get; } = new LogMessage("PdfInactiveBookmarkHyperlink");//PdfInactiveBookmarkHyperlink
        public virtual LogMessage PdfInactiveBookmark { get; } = new LogMessage("PdfInactiveBookmark");//PdfInactiveBookmark
        public virtual LogMessage PdfTotalInActiveHyperLinks { get; } = new LogMessage("PdfTotalInActiveHyperLinks");//PdfTotalInActiveHyperLinks
        /// <summary>
        /// The bookmark counterpart on the next line appends Bookmark to the key.
        /// BookmarkBrokenLinkInPdf further down puts Bookmark in front, so no single prefix or
        /// suffix search finds every bookmark variant.
        /// </summary>
        public virtual LogMessage BlankLinkInPdf { get; } = new LogMessage("BlankLinkInPdf");//BlankLinkInPdf
        public virtual LogMessage BlankLinkInPdfBookmark { get; } = new LogMessage("BlankLinkInPdfBookmark");
        // FileTypeInvalid
        public virtual LogMessage FileTypeInvalid { get; } = new LogMessage(Constants.ResourceKeys.FileTypeInvalid);//DY-File.FileExtension
        /// <summary>
        /// LongPath and LongFileName on the next line keep path length and file-name length under
        /// separate keys, so the two limits can be reported independently.
        /// </summary>
        public virtual LogMessage LongPath { get; } = new LogMessage("LongPath");//LongPath
        public virtual LogMessage LongFileName { get; } = new LogMessage("LongFileName");//LongFileName
        /// <summary>
        /// Path.Invalid is separate from UtilFilesInvalidPath, ZAIndexFilePathFail and
        /// ZAFilePathFail further down. Each keeps its own key.
        /// </summary>
        public virtual LogMessage PathInvalid { get; } = new LogMessage("Path.Invalid");
        /// <summary>
        /// The key reverses the word order of the property name. SpaceInAttribute further down is a
        /// separate key for a narrower character problem.
        /// </summary>
        public virtual LogMessage AttributeCharacterInvalid { get; } = new LogMessage("Attribute.InvalidCharacters");//Attribute.InvalidCharacters
        /// <summary>
        /// File.Extra, File.Extra.InUtil and Folder.Extra.InUtil share dotted stems, so a prefix
        /// search on File.Extra returns both file entries but not the folder one.
        /// </summary>
        public virtual LogMessage FileExtra { get; } = new LogMessage("File.Extra");
        public virtual LogMessage FileExtraInUtil { get; } = new LogMessage("File.Extra.InUtil");
        public virtual LogMessage FolderExtraInUtil { get; } = new LogMessage("Folder.Extra.InUtil");
        /// <summary>
        /// This key is the unprefixed form; its bookmark counterpart on the next line puts Bookmark
        /// at the front of both the key and the name, unlike most pairs here.
        /// </summary>
        public virtual LogMessage BrokenLinkInPdf { get; } = new LogMessage("BrokenLinkInPdf");//BrokenLinkInPdf
        public virtual LogMessage BookmarkBrokenLinkInPdf { get; } = new LogMessage("BookmarkBrokenLinkInPdf");
        /// <summary>
        /// ModifiedFileExist, ModifiedFileNotFound, ModifiedFileNotExist and
        /// ModifiedFileNotExistPrevSequence are four separate entries, and only
        /// ModifiedFileNotExist reads a constant.
        /// </summary>
        public virtual LogMessage ModifiedFileExist { get; } = new LogMessage("ModifiedFileExist");
        /// <summary>
        /// Unlike ModifiedFileIncorrectSyntax, this entry reads a constant. The trailing note names
        /// a schema-validation key that does not match the property name, so read the constant
        /// itself before assuming what the key is.
        /// </summary>
        public virtual LogMessage ModifiedFileIncorrectSyntaxValidation { get; } = new LogMessage(Constants.ResourceKeys.ModifiedFileIncorrectSyntaxValidation);//SchemaValidationModerateErrorsDetail
        // FolderEmpty
        public virtual LogMessage FolderEmpty { get; } = new LogMessage(Constants.ResourceKeys.FolderEmpty);//DY-FolderStructure.EmptyFolder
        /// <summary>
        /// AttributeMissing and ExtraneousAttribute further down key opposite attribute problems,
        /// missing versus extra, under unrelated literals.
        /// </summary>
        public virtual LogMessage AttributeMissing { get; } = new LogMessage("AttributeMissing");//AttributeMissing
        /// <summary>
        /// Unlike its neighbours this property is not virtual, so a derived class cannot override
        /// it and always gets the LogMessage built here.
        /// </summary>
        public LogMessage ModifiedFileNotFound { get; } = new LogMessage("ModifiedFileNotFound");//ModifiedFileNotFound
        /// <summary>
        /// The DTD, style-sheet and util checksum failures on this and the next two lines each have
        /// their own key. The util key is dotted and the other two are not.
        /// </summary>
        public virtual LogMessage DtdChecksumFailed { get; } = new LogMessage("DtdChecksumFailed");//DtdChecksumFailed
        public virtual LogMessage StyleSheetChecksumFailed { get; } = new LogMessage("StyleSheetChecksumFailed");//StyleSheetChecksumFailed
        public virtual LogMessage UtilChecksumFailed { get; } = new LogMessage("Util.Checksum.Failed");
        /// <summary>
        /// The trailing note names a lifecycle key unrelated to the property name. Only the
        /// constant decides which key this entry carries.
        /// </summary>
        public virtual LogMessage ModifiedFileHasInvalidSequence { get; } = new LogMessage(Constants.ResourceKeys.ModifiedFileHasInvalidSequence);//LifeCycle.ParentIcon.Invalid
        /// <summary>
        /// IchDtdExists and IchDtdVersionPreceding on the next line use literals, while the
        /// Succeeding variant and the plain IchDtdVersion further down read constants. The ICH DTD
        /// keys therefore live in two places.
        /// </summary>
        public virtual LogMessage IchDtdExists { get; } = new LogMessage("IchDtdExists");//IchDtdExists
        public virtual LogMessage IchDtdVersionPreceding { get; } = new LogMessage("IchDtdVersionPreceding");//IchDtdVersionPreceding
        /// <summary>
        /// RegionalDtdExists reads a constant, but its neighbour RegionalDtdVersionPreceding uses a
        /// literal. Both are needed when tracing the regional DTD keys.
        /// </summary>
        public virtual LogMessage RegionalDtdExists { get; } = new LogMessage(Constants.ResourceKeys.RegionalDtdExists);//RegionalDtdExists
        public virtual LogMessage RegionalDtdVersionPreceding { get; } = new LogMessage("RegionalDtdVersionPreceding");//RegionalDtdVersionPreceding
        public virtual LogMessage RegionalModFileExist { get; } = new LogMessage("RegionalModFileExist");//RegionalModFileExist
        /// <summary>
        /// HrefRelativePath and ModifiedFileRelativePath further down key relative-path findings
        /// for different attributes under separate literals.
        /// </summary>
        public virtual LogMessage HrefRelativePath { get; } = new LogMessage("HrefRelativePath");
        public virtual LogMessage BackboneNotExist { get; } = new LogMessage("Backbone.NotExist");//Backbone.NotExist
        /// <summary>
        /// M1FolderRedundantFiles, SubmissionFolderRedundantFiles and RootFolderRedundantFiles all
        /// read constants, one per folder level, so each can be retuned independently.
        /// </summary>
        public virtual LogMessage M1FolderRedundantFiles { get; } = new LogMessage(Constants.ResourceKeys.M1FolderRedundantFiles);//M1FolderRedundantFiles
        public virtual LogMessage AttributeInvalidInBackbone { get; } = new LogMessage(Constants.ResourceKeys.AttributeInvalidInBackbone);//AttributeInvalidInBackbone
        /// <summary>
        /// RegionalBackboneMultiple uses a dotted literal, while RegionalBackboneUnreferenced
        /// further down reads a constant.
        /// </summary>
        public virtual LogMessage RegionalBackboneMultiple { get; } = new LogMessage("Regional.Backbone.Multiple");
        /// <summary>
        /// EmptyFolder, FolderEmpty and FolderEmptyTGA are three separate entries. Only this one
        /// uses a literal, and a caller choosing among them gets three different keys.
        /// </summary>
        public virtual LogMessage EmptyFolder { get; } = new LogMessage("EmptyFolder");
        public virtual LogMessage UnsupportedPdfVersion { get; } = new LogMessage("Pdf.UnsupportedPdfVersion");
        /// <summary>
        /// The bookmark variant on the next line prefixes Bookmark. to the whole dotted key rather
        /// than appending it.
        /// </summary>
        public virtual LogMessage InvalidPDFMagnification { get; } = new LogMessage("Pdf.InvalidMagnification");
        public virtual LogMessage BookmarkInvalidPDFMagnification { get; } = new LogMessage("Bookmark.Pdf.InvalidMagnification");
        /// <summary>
        /// PDFUseURLLink and RemovePdfURLLink carry separate keys and differ in the case of Pdf.
        /// </summary>
        public virtual LogMessage PDFUseURLLink { get; } = new LogMessage("Pdf.UseURLLink");
        public virtual LogMessage ModifiedFileUnverifiable { get; } = new LogMessage("ModifiedFile.Unverifiable");
        /// <summary>
        /// HrefPointToFileNotExist, BlankHref, HrefEmpty and HrefInvalid are four distinct href
        /// entries. Only HrefInvalid reads a constant.
        /// </summary>
        public virtual LogMessage HrefPointToFileNotExist { get; } = new LogMessage("HrefPointToFile.NotExist");
        public virtual LogMessage LeafTitleEmpty { get; } = new LogMessage("Leaf.Title.Empty");
        public virtual LogMessage SubmissionFolderRedundantFiles { get; } = new LogMessage(Constants.ResourceKeys.SubmissionFolderRedundantFiles);//SubmissionFolderRedundantFiles
        /// <summary>
        /// SameSequenceNumber reads a constant, whereas UniqueSequenceNumber and
        /// UniqueRelatedSequenceNumber near the end use literals.
        /// </summary>
        public virtual LogMessage SameSequenceNumber { get; } = new LogMessage(Constants.ResourceKeys.SameSequenceNumber);//SameSequenceNumber
        public virtual LogMessage ModifiedFileRelativePath { get; } = new LogMessage("ModifiedFileRelativePath");//ModifiedFileRelativePath
        /// <summary>
        /// The key puts Operation first and the document second, the reverse of the property name.
        /// ApplicationFormInvalidOperation on the next line follows the same pattern.
        /// </summary>
        public virtual LogMessage CoverLetterInvalidOperation { get; } = new LogMessage("Operation.CoverLetter");
        public virtual LogMessage ApplicationFormInvalidOperation { get; } = new LogMessage("Operation.ApplicationForm");
        public virtual LogMessage SchemaVersion { get; } = new LogMessage(Constants.ResourceKeys.SchemaVersion);
        /// <summary>
        /// This entry and its opposite SubmissionIDAndSequenceNumberMatch on the next line both
        /// read constants, so their keys differ only as much as the constants do.
        /// </summary>
        public virtual LogMessage SubmissionIDAndSequenceNumberNotMatch { get; } = new LogMessage(Constants.ResourceKeys.SubmissionIDAndSequenceNumberNotMatch);//SubmissionIDAndSequenceNumberNotMatch
        public virtual LogMessage SubmissionIDAndSequenceNumberMatch { get; } = new LogMessage(Constants.ResourceKeys.SubmissionIDAndSequenceNumberMatch);//SubmissionIDAndSequenceNumberMatch
        /// <summary>
        /// ApplicationNumberCharacters and ApplicationNumberNumeric both read constants. The
        /// parallel SequenceNumberCharacters uses a literal while SequenceNumberNumeric reads a
        /// constant.
        /// </summary>
        public virtual LogMessage ApplicationNumberCharacters { get; } = new LogMessage(Constants.ResourceKeys.ApplicationNumberCharacters);//ApplicationNumberCharacters
        /// <summary>
        /// The property names end in Referenced and ReferencedSupported, but the keys end in
        /// NotExists and Invalid. Match on the key, not the name, when tracing these two entries.
        /// </summary>
        public virtual LogMessage DTDVersionReferenced { get; } = new LogMessage("DTDVersionReference.NotExists");//DTDVersionReference.NotExists
        public virtual LogMessage DTDVersionReferencedSupported { get; } = new LogMessage("DTDVersionReference.Invalid");//DTDVersionReference.Invalid
        /// <summary>
        /// Xml is the shortest key in the class and is distinct from XmlLoad and XmlInvalid.
        /// </summary>
        public virtual LogMessage Xml { get; } = new LogMessage("Xml");
        public virtual LogMessage PdfNonStandardFont { get; } = new LogMessage("PdfNonStandardFont");//PdfNonStandardFont
        /// <summary>
        /// CompanyNameInconsistent and CompanyNameIsNotPresent further down both read constants and
        /// cover different company-name conditions.
        /// </summary>
        public virtual LogMessage CompanyNameInconsistent { get; } = new LogMessage(Constants.ResourceKeys.CompanyNameInconsistent);//CompanyName.Inconsistent
        public virtual LogMessage ApplicationFormIncorrectLocation { get; } = new LogMessage(Constants.ResourceKeys.ApplicationFormIncorrectLocation);
        public virtual LogMessage InvalidLeafOperation { get; } = new LogMessage(Constants.ResourceKeys.InvalidLeafOperation);//InvalidLeafOperation
        public virtual LogMessage CompanyNameIsNotPresent { get; } = new LogMessage(Constants.ResourceKeys.CompanyNameIsNotPresent);//CompanyName.IsNotPresent
        /// <summary>
        /// IchDtdVersion and RegionalDtdVersion on the next line read constants, unlike the
        /// literal-keyed Preceding entries.
        /// </summary>
        public virtual LogMessage IchDtdVersion { get; } = new LogMessage(Constants.ResourceKeys.IchDtdVersion);//IchDtdVersion
        public virtual LogMessage RegionalDtdVersion { get; } = new LogMessage(Constants.ResourceKeys.RegionalDtdVersion);//RegionalDtdVersion
        /// <summary>
        /// This entry and NodeExtensionTitleLeadsOrEndsWithSpace carry the same trailing note but
        /// read two differently named constants. Whether their keys coincide depends only on those
        /// constants.
        /// </summary>
        public virtual LogMessage LeafTitleLeadsOrEndsWithSpace { get; } = new LogMessage(Constants.ResourceKeys.LeafTitleLeadsOrEndsWithSpace);//LeadingOrEndingSpaces
        public virtual LogMessage NodeExtensionTitleLeadsOrEndsWithSpace { get; } = new LogMessage(Constants.ResourceKeys.NodeExtensionTitleLeadsOrEndsWithSpace);//LeadingOrEndingSpaces
        /// <summary>
        /// WrongApplicationForm, MisnamedForm and MissingApplicationForm read three separate
        /// constants. MissingApplicationForm's trailing note repeats WrongApplicationForm, but the
        /// constant it reads is its own.
        /// </summary>
        public virtual LogMessage WrongApplicationForm { get; } = new LogMessage(Constants.ResourceKeys.WrongApplicationForm);//WrongApplicationForm
        public virtual LogMessage MisnamedForm { get; } = new LogMessage(Constants.ResourceKeys.MisnamedForm);//MisnamedForm
        public virtual LogMessage SpaceInAttribute { get; } = new LogMessage("SpaceInAttribute");//SpaceInAttribute
        public virtual LogMessage ExtraneousAttribute { get; } = new LogMessage("ExtraneousAttribute");
        public virtual LogMessage MissingApplicationForm { get; } = new LogMessage(Constants.ResourceKeys.MissingApplicationForm);//WrongApplicationForm
        public virtual LogMessage InvalidNewOperation { get; } = new LogMessage(Constants.ResourceKeys.InvalidNewOperation);//InvalidNewOperation
        /// <summary>
        /// InvalidLetterOfApplication and MultipleApplicationForms on the next line use literals,
        /// unlike the constant-keyed application-form entries just above.
        /// </summary>
        public virtual LogMessage InvalidLetterOfApplication { get; } = new LogMessage("InvalidLetterOfApplication");
        public virtual LogMessage MultipleApplicationForms { get; } = new LogMessage("MultipleApplicationForms");
        public virtual LogMessage PdfSecurity { get; } = new LogMessage("PdfSecurity");
        public virtual LogMessage PdfOwnerPassword { get; } = new LogMessage("PdfOwnerPassword");
        /// <summary>
        /// Pdf.Failed is separate from ValidationFailed and from the PdfSaveFailure and
        /// PdfInitialViewFailure keys.
        /// </summary>
        public virtual LogMessage PdfFailed { get; } = new LogMessage("Pdf.Failed");
        /// <summary>
        /// Both deleted-leaf keys share the DeletedLeaf.Href. stem and differ only in the last
        /// segment.
        /// </summary>
        public virtual LogMessage DeletedLeafHrefNotBlank { get; } = new LogMessage("DeletedLeaf.Href.NotBlank");
        public virtual LogMessage DeletedLeafHrefExists { get; } = new LogMessage("DeletedLeaf.Href.Exists");
        public virtual LogMessage BlankHref { get; } = new LogMessage("BlankHref");//BlankHref
        /// <summary>
        /// InvalidPageModeWhenNoBookmark, Pdf.InvalidInitialView and its .Bookmark variant are
        /// three keys for initial-view settings. Only the last two share a prefix.
        /// </summary>
        public virtual LogMessage InvalidPageModeWhenNoBookmark { get; } = new LogMessage("InvalidPageModeWhenNoBookmark");
        public virtual LogMessage InvalidPDFInitialView { get; } = new LogMessage("Pdf.InvalidInitialView");
        public virtual LogMessage InvalidInitialViewBookmark { get; } = new LogMessage("Pdf.InvalidInitialView.Bookmark");
        public virtual LogMessage UtilFilesInvalidPath { get; } = new LogMessage("UtilFilesInvalidPath");
        /// <summary>
        /// SubmissionDateInvalid and FormatDateInvalid are literals. The key of FormatDateInvalid
        /// puts Date before Format, and SubmissionDateExpired further down reads a constant.
        /// </summary>
        public virtual LogMessage SubmissionDateInvalid { get; } = new LogMessage("SubmissionDate.Invalid");
        public virtual LogMessage FormatDateInvalid { get; } = new LogMessage("DateFormat.Invalid");
        public virtual LogMessage ApplicationNumberNumeric { get; } = new LogMessage(Constants.ResourceKeys.ApplicationNumberNumeric);//ApplicationNumberNumeric
        // ImportNonPrimarySubmission 
        public virtual LogMessage ImportNonPrimarySubmission { get; } = new LogMessage(Constants.ResourceKeys.ImportNonPrimarySubmission);//ImportNonPrimarySubmission.SummaryText
        /// <summary>
        /// MultipleAppNumberExists and the three NonPrimary mismatch entries all read constants, so
        /// each can vary without touching this file.
        /// </summary>
        public virtual LogMessage MultipleAppNumberExists { get; } = new LogMessage(Constants.ResourceKeys.MultipleAppNumberExists);//MultipleAppNumberExists.SummaryText
        public virtual LogMessage NonPrimaryApplicationTypeNotMatch { get; } = new LogMessage(Constants.ResourceKeys.NonPrimaryApplicationTypeNotMatch);//NonPrimaryApplicationTypeNotMatch.SummaryText
        public virtual LogMessage NonPrimarySubmissionTypeNotMatch { get; } = new LogMessage(Constants.ResourceKeys.NonPrimarySubmissionTypeNotMatch);//NonPrimarySubmissionTypeNotMatch.SummaryText
        // NonPrimarySubmissionSubTypeNotMatch
        public virtual LogMessage NonPrimarySubmissionSubTypeNotMatch { get; } = new LogMessage(Constants.ResourceKeys.NonPrimarySubmissionSubTypeNotMatch);//NonPrimarySubmissionSubTypeNotMatch.SummaryText        
        /// <summary>
        /// The three ZA entries read constants, keeping their keys apart from the generic
        /// Path.Invalid.
        /// </summary>
        public virtual LogMessage ZADescriptionOtherTypeRequired { get; } = new LogMessage(Constants.ResourceKeys.ZADescriptionOtherTypeRequired);//ZADescriptionOtherTypeRequired.SummaryText
        public virtual LogMessage ZAIndexFilePathFail { get; } = new LogMessage(Constants.ResourceKeys.ZAIndexFilePathFail);//ZAIndexFilePathFail.SummaryText
        public virtual LogMessage ZAFilePathFail { get; } = new LogMessage(Constants.ResourceKeys.ZAFilePathFail);//ZAFilePathFail.SummaryText
        /// <summary>
        /// XmlLoad and XmlInvalid on the next line are plain literals, separate from the
        /// single-word Xml key.
        /// </summary>
        public virtual LogMessage XmlLoad { get; } = new LogMessage("XmlLoad");
        public virtual LogMessage XmlInvalid { get; } = new LogMessage("XmlInvalid");
        public virtual LogMessage IndexChecksumFailed { get; } = new LogMessage("Index.Checksum.Failed");//Index.Checksum.Failed
        public virtual LogMessage HrefEmpty { get; } = new LogMessage("HrefEmpty");
        public virtual LogMessage HrefInvalid { get; } = new LogMessage(Constants.ResourceKeys.HrefInvalid);//HrefInvalid.SummaryText
        /// <summary>
        /// LeafIdInvalid is the dotted form, while LeafIdNotFound uses a bare literal.
        /// </summary>
        public virtual LogMessage LeafIdInvalid { get; } = new LogMessage("LeafId.Invalid");
        public virtual LogMessage ModifiedFileNotExist { get; } = new LogMessage(Constants.ResourceKeys.ModifiedFileNotExist);//ModifiedFileNotExist.SummaryText
        /// <summary>
        /// PdfFastWebAccess is a plain literal equal to its property name.
        /// </summary>
        public virtual LogMessage PdfFastWebAccess { get; } = new LogMessage("PdfFastWebAccess");
        public virtual LogMessage FolderEmptyTGA { get; } = new LogMessage(Constants.ResourceKeys.FolderEmptyTGA);//TGA Folder structure-EmptyFolder-DetailText.SummaryText
        // NoneLeafElement
        public virtual LogMessage NoneLeafElement { get; } = new LogMessage(Constants.ResourceKeys.NoneLeafElement);//NoneLeafElement.SummaryText        
        public virtual LogMessage ModifiedFileNotExistPrevSequence { get; } = new LogMessage("ModifiedFileNotExistPrevSequence");//ModifiedFileNotExistPrevSequence
        /// <summary>
        /// DeniedPermission and AccessibleFileFolders further down key access-related findings
        /// separately.
        /// </summary>
        public virtual LogMessage DeniedPermission { get; } = new LogMessage("DeniedPermission");//DeniedPermission
        // DefaultVersionLabelUsed
        public virtual LogMessage DefaultVersionLabelUsed { get; } = new LogMessage("DefaultVersionLabelUsed");
        /// <summary>
        /// AttributeImportFailed is a literal and unrelated to the constant-keyed
        /// metadata-combination entries that follow.
        /// </summary>
        public virtual LogMessage AttributeImportFailed { get; } = new LogMessage("AttributeImportFailed");
        // InvalidSubstancesMetadataCombination
        public virtual LogMessage InvalidSubstancesMetadataCombination { get; } = new LogMessage(Constants.ResourceKeys.InvalidSubstancesMetadataCombination);
        // InvalidProductsMetadataCombination
        public virtual LogMessage InvalidProductsMetadataCombination { get; } = new LogMessage(Constants.ResourceKeys.InvalidProductsMetadataCombination);
        // InvalidMetaDataCombination
        public virtual LogMessage InvalidMetaDataCombination { get; } = new LogMessage(Constants.ResourceKeys.InvalidMetaDataCombination);
        /// <summary>
        /// TargetNotFound and DuplicateLinkResolved on the next line are single-word literals equal
        /// to their names.
        /// </summary>
        public virtual LogMessage TargetNotFound { get; } = new LogMessage("TargetNotFound");//TargetNotFound
        public virtual LogMessage DuplicateLinkResolved { get; } = new LogMessage("DuplicateLinkResolved");//DuplicateLinkResolved
        // SpecialFileSize
        public virtual LogMessage SpecialFileSize { get; } = new LogMessage(Constants.ResourceKeys.SpecialFileSize);
        // CompareContentFile
        public virtual LogMessage CompareContentFile { get; } = new LogMessage("File.CompareContent");
        /// <summary>
        /// ICHCompareContentFile and CompareContentFile share the File. prefix but differ in the
        /// final segment.
        /// </summary>
        public virtual LogMessage ICHCompareContentFile { get; } = new LogMessage("File.ICHCompareContent");
        // GalenicFormIsNotPresent
        public virtual LogMessage GalenicFormIsNotPresent { get; } = new LogMessage(Constants.ResourceKeys.GalenicFormIsNotPresent);
        // RiskManagementPlanOperation
        public virtual LogMessage RiskManagementPlanOperation { get; } = new LogMessage(Constants.ResourceKeys.RiskManagementPlanOperation);//RiskManagementPlanOperation
        // SequenceNumberIncreasesIncrementally
        public virtual LogMessage SequenceNumberIncreasesIncrementally { get; } = new LogMessage(Constants.ResourceKeys.SequenceNumberIncreasesIncrementally);//SequenceNumberIncreasesIncrementally
        /// <summary>
        /// CAHighestSequenceInvalid reads a constant.
        /// </summary>
        public virtual LogMessage CAHighestSequenceInvalid { get; } = new LogMessage(Constants.ResourceKeys.CAHighestSequenceInvalid);//CAHighestSequenceInvalid
        /// <summary>
        /// RefOutsideSeqOrApp and its bookmark variant use literals.
        /// ReferenceFileOutsideApplication and ReferenceFileOutsideSequence further down cover
        /// similar ground under other keys.
        /// </summary>
        public virtual LogMessage RefOutsideSeqOrApp { get; } = new LogMessage("RefOutsideSeqOrApp");
        public virtual LogMessage RefOutsideSeqOrAppBookmark { get; } = new LogMessage("RefOutsideSeqOrAppBookmark");//RefOutsideSeqOrAppBookmark
        /// <summary>
        /// These three keys spell Elneren in mixed case while the property names use capitals, so a
        /// case-sensitive search for ELNEREN misses these keys.
        /// </summary>
        public virtual LogMessage ELNERENMissingDtdVersion { get; } = new LogMessage("Elneren.MissingDtdVersion");
        public virtual LogMessage ELNERENUnsupportedDtdVersion { get; } = new LogMessage("Elneren.UnsupportedDtdVersion");
        public virtual LogMessage ELNERENUnsupportedSchemaVersion { get; } = new LogMessage("Elneren.UnsupportedSchemaVersion");
        /// <summary>
        /// The five Envelope country entries here all read constants. EUEnvelopeCepCountry further
        /// down uses a literal, and it is the only envelope country key written in this file.
        /// </summary>
        public virtual LogMessage EnvelopeCountries { get; } = new LogMessage(Constants.ResourceKeys.EnvelopeCountries); // EnvelopeCountries
        public virtual LogMessage EnvelopeDeletedCountries { get; } = new LogMessage(Constants.ResourceKeys.EnvelopeDeletedCountries); // EnvelopeDeletedCountries
        public virtual LogMessage EnvelopeCentralisedCountry { get; } = new LogMessage(Constants.ResourceKeys.EnvelopeCentralisedCountry);//EnvelopeCentralisedCountry
        public virtual LogMessage EnvelopeDecentralisedCountry { get; } = new LogMessage(Constants.ResourceKeys.EnvelopeDecentralisedCountry); //EnvelopeDecentralisedCountry
        public virtual LogMessage EnvelopeNationalCountry { get; } = new LogMessage(Constants.ResourceKeys.EnvelopeNationalCountry); //EnvelopeNationalCountry
        /// <summary>
        /// The key carries an EU. prefix that the property name lacks.
        /// </summary>
        public virtual LogMessage SameIdentifier { get; } = new LogMessage("EU.SameIdentifier");
        /// <summary>
        /// ModifiedFileNotInSameNodeExtension and ModifiedFileNotInSameSection further down share
        /// the ModifiedFile.NotInSame stem.
        /// </summary>
        public virtual LogMessage ModifiedFileNotInSameNodeExtension { get; } = new LogMessage("ModifiedFile.NotInSameNodeExtension");
        public virtual LogMessage EUEnvelopeCepCountry { get; } = new LogMessage("Envelope.Cep.Country");
        /// <summary>
        /// The Succeeding entries on this and the next line read constants, while the Preceding
        /// entries use literals.
        /// </summary>
        public virtual LogMessage IchDtdVersionSucceeding { get; } = new LogMessage(Constants.ResourceKeys.IchDtdVersionSucceeding);//IchDtdVersionSucceeding
        public virtual LogMessage RegionalDtdVersionSucceeding { get; } = new LogMessage(Constants.ResourceKeys.RegionalDtdVersionSucceeding);//RegionalDtdVersionSucceeding
        /// <summary>
        /// StyleSheetExist is separate from StyleSheetDeclarationMissing and from
        /// InvalidStyleSheetLocation.
        /// </summary>
        public virtual LogMessage StyleSheetExist { get; } = new LogMessage("StyleSheetExist");//StyleSheetExist
        /// <summary>
        /// OperationNew is distinct from InvalidNewOperation and InvalidNewOperationForCoverLetter.
        /// </summary>
        public virtual LogMessage OperationNew { get; } = new LogMessage("OperationNew");//OperationNew
        public virtual LogMessage RootFolderRedundantFiles { get; } = new LogMessage(Constants.ResourceKeys.RootFolderRedundantFiles);//RootFolderRedundantFiles
        public virtual LogMessage SubmissionDateExpired { get; } = new LogMessage(Constants.ResourceKeys.SubmissionDateExpired);//SubmissionDateExpired
        public virtual LogMessage ICHM1RootNotExist { get; } = new LogMessage(Constants.ResourceKeys.ICHM1RootNotExist);//ICHM1RootNotExist
        public virtual LogMessage RegionalBackboneUnreferenced { get; } = new LogMessage(Constants.ResourceKeys.RegionalBackboneUnreferenced);//RegionalBackboneUnreferenced
        /// <summary>
        /// NamingConvention, M1NamingConvention and NamingConventionNodeExtensions are three keys.
        /// Only M1NamingConvention reads a constant.
        /// </summary>
        public virtual LogMessage NamingConvention { get; } = new LogMessage("NamingConvention.Inconsistent");//NamingConvention.Inconsistent
        public virtual LogMessage M1NamingConvention { get; } = new LogMessage(Constants.ResourceKeys.M1NamingConvention);//M1NamingConvention
        public virtual LogMessage WrongRegionalBackboneReferencedOperationAttribute { get; } = new LogMessage(Constants.ResourceKeys.WrongRegionalBackboneReferencedOperationAttribute);//WrongRegionalBackboneReferencedOperationAttribute
        /// <summary>
        /// The property is spelled IndentifierInconsistency while the constant it reads is spelled
        /// IdentifierInconsistency, so source searches need both spellings.
        /// </summary>
        public virtual LogMessage IndentifierInconsistency { get; } = new LogMessage(Constants.ResourceKeys.IdentifierInconsistency);//Identifier.Inconsistency
        /// <summary>
        /// The Current and Related submission-mode entries read separate constants.
        /// </summary>
        public virtual LogMessage CurrentSeqSubmissionModeMissing { get; } = new LogMessage(Constants.ResourceKeys.CurrentSeqSubmissionModeMissing);//CurrentSeqSubmissionModeMissing
        // RelatedSeqSubmissionModeMissing
        public virtual LogMessage RelatedSeqSubmissionModeMissing { get; } = new LogMessage(Constants.ResourceKeys.RelatedSeqSubmissionModeMissing);//RelatedSeqSubmissionModeMissing
        // RelatedSeqSubmissionNotAvailable
        public virtual LogMessage RelatedSeqSubmissionNotAvailable { get; } = new LogMessage(Constants.ResourceKeys.RelatedSeqSubmissionNotAvailable);//RelatedSeqSubmissionNotAvailable
        /// <summary>
        /// SequenceNumberUnused reads a constant.
        /// </summary>
        public virtual LogMessage SequenceNumberUnused { get; } = new LogMessage(Constants.ResourceKeys.SequenceNumberUnused);//SequenceNumberUnused
        /// <summary>
        /// NodeExtensionTitleEmpty mirrors the key pattern of LeafTitleEmpty under its own literal.
        /// </summary>
        public virtual LogMessage NodeExtensionTitleEmpty { get; } = new LogMessage("NodeExtension.Title.Empty");//NodeExtension.Title.Empty
        // ReferencesAcrossApplication
        public virtual LogMessage ReferencesAcrossApplication { get; } = new LogMessage(Constants.ResourceKeys.ReferencesAcrossApplication);//ReferencesAcrossApplication
        // RelatedSequenceNumberLower
        public virtual LogMessage RelatedSequenceNumberLower { get; } = new LogMessage(Constants.ResourceKeys.RelatedSequenceNumberLower);//RelatedSequenceNumberLower
        public virtual LogMessage ModifiedFileNotInSameSection { get; } = new LogMessage("ModifiedFile.NotInSameSection");
        // MultipleOperationOnSingleLeaf
        public virtual LogMessage MultipleOperationOnSingleLeaf { get; } = new LogMessage(Constants.ResourceKeys.MultipleOperationOnSingleLeaf);//MultipleOperationOnSingleLeaf
        // InvalidLifeCycleOperationForAppend
        public virtual LogMessage InvalidLifeCycleOperationForAppend { get; } = new LogMessage(Constants.ResourceKeys.InvalidLifeCycleOperationForAppend);//InvalidLifeCycleOperationForAppend
        // InvalidLifeCycleOperationForDelete
        public virtual LogMessage InvalidLifeCycleOperationForDelete { get; } = new LogMessage(Constants.ResourceKeys.InvalidLifeCycleOperationForDelete);//InvalidLifeCycleOperationForDelete
        // InvalidLifeCycleOperationForReplace
        public virtual LogMessage InvalidLifeCycleOperationForReplace { get; } = new LogMessage(Constants.ResourceKeys.InvalidLifeCycleOperationForReplace);//InvalidLifeCycleOperationForReplace
        /// <summary>
        /// The key is plural and reorders words compared with the property name.
        /// ReferenceFileOutsideSequence on the next line reads a constant instead.
        /// </summary>
        public virtual LogMessage ReferenceFileOutsideApplication { get; } = new LogMessage("References.FilesOutsideApplication");
        public virtual LogMessage ReferenceFileOutsideSequence { get; } = new LogMessage(Constants.ResourceKeys.ReferenceFileOutsideSequence);//ReferenceFileOutsideSequence
        // InvalidLifeCyclePatternAppendOnAppend
        public virtual LogMessage InvalidLifeCyclePatternAppendOnAppend { get; } = new LogMessage(Constants.ResourceKeys.InvalidLifeCyclePatternAppendOnAppend);//InvalidLifeCyclePatternAppendOnAppend
        // InvalidLifeCycleOperationForMultipleDelete 
        public virtual LogMessage InvalidLifeCycleOperationForMultipleDelete { get; } = new LogMessage(Constants.ResourceKeys.InvalidLifeCycleOperationForMultipleDelete);//InvalidLifeCycleOperationForMultipleDelete
        // InitialSequenceInvalid
        public virtual LogMessage InitialSequenceInvalid { get; } = new LogMessage(Constants.ResourceKeys.InitialSequenceInvalid);//InitialSequenceInvalid
        /// <summary>
        /// FirstSequenceInvalid, InitialSequenceInvalid and FirstSequenceMustBeInitial are three
        /// distinct entries, and only the last uses a literal.
        /// </summary>
        public virtual LogMessage FirstSequenceInvalid { get; } = new LogMessage(Constants.ResourceKeys.FirstSequenceInvalid);//FirstSequenceInvalid
        /// <summary>
        /// The key mentions Dtd although the property name does not.
        /// </summary>
        public virtual LogMessage InvalidSchemaLocation { get; } = new LogMessage("InvalidSchemaOrDtdLocation");//InvalidSchemaOrDtdLocation
        public virtual LogMessage InvalidStyleSheetLocation { get; } = new LogMessage("InvalidStyleSheetLocation");//InvalidStyleSheetLocation
        // FilesReused
        public virtual LogMessage FilesReused { get; } = new LogMessage(Constants.ResourceKeys.FilesReused);

        /// <summary>
        /// E3Reference, ForeignRegulatoryStatusOperation and the two country-folder entries below
        /// all read constants.
        /// </summary>
        public virtual LogMessage E3Reference { get; } = new LogMessage(Constants.ResourceKeys.E3Reference);//E3Reference

        public virtual LogMessage ForeignRegulatoryStatusOperation { get; } = new LogMessage(Constants.ResourceKeys.ForeignRegulatoryStatusOperation);//ForeignRegulatoryStatusOperation

        public virtual LogMessage CountryFolderInvalidFileName { get; } = new LogMessage(Constants.ResourceKeys.CountryFolderInvalidFileName);//CountryFolderInvalidFileName

        public virtual LogMessage CountryFolderInvalidFolderName { get; } = new LogMessage(Constants.ResourceKeys.CountryFolderInvalidFolderName);//CountryFolderInvalidFolderName

        /// <summary>
        /// SubmissionNumberEmpty and LeafTitleDeleteLifeCycle read constants.
        /// </summary>
        public virtual LogMessage SubmissionNumberEmpty { get; } = new LogMessage(Constants.ResourceKeys.SubmissionNumberEmpty);//SubmissionNumberEmpty

        public virtual LogMessage LeafTitleDeleteLifeCycle { get; } = new LogMessage(Constants.ResourceKeys.LeafTitleDeleteLifeCycle);//LeafTitleDeleteLifeCycle

        /// <summary>
        /// The key is singular while the property name is plural.
        /// </summary>
        public virtual LogMessage AccessibleFileFolders { get; } = new LogMessage("AccessibleFileFolder");
        public virtual LogMessage PdfRestrictedContents { get; } = new LogMessage("Pdf.RestrictedContents");

        /// <summary>
        /// IchChecksumFailed and ElnerenChecksumFailed on the next line are undotted literals, like
        /// DtdChecksumFailed.
        /// </summary>
        public virtual LogMessage IchChecksumFailed { get; } = new LogMessage("IchChecksumFailed");
        public virtual LogMessage ElnerenChecksumFailed { get; } = new LogMessage("ElnerenChecksumFailed");

        /// <summary>
        /// The property name and key differ ("InvalidElnerenFileExtension"). InvalidElnerenFileName further
        /// down reads its key from a constant instead, so the two can resolve to different text.
        /// </summary>
        public virtual LogMessage ValidateFileName { get; } = new LogMessage("InvalidElnerenFileExtension");

        /// <summary>
        /// From here most Elneren entries read constants. NotReferencedInELNEREN is a literal with
        /// an Elneren. prefix.
        /// </summary>
        public virtual LogMessage ELNERENStudyIdNotMatch { get; } = new LogMessage(Constants.ResourceKeys.ELNERENStudyIdNotMatch);//Elneren-StudyIDsNotMatch.Title

        public virtual LogMessage ELNERENStudyIdEmpty { get; } = new LogMessage(Constants.ResourceKeys.ELNERENStudyIdEmpty);//Elneren-MissingStudyId.Title

        public virtual LogMessage ELNERENFileTagNotExist { get; } = new LogMessage(Constants.ResourceKeys.ELNERENFileTagNotExist); //Start of a new file(filetag) not found

        public virtual LogMessage ELNERENXptFileTagInvalid { get; } = new LogMessage(Constants.ResourceKeys.ELNERENXptFileTagInvalid); //XPT filetags invalid       

        public virtual LogMessage ELNERENWrongSection { get; } = new LogMessage(Constants.ResourceKeys.ELNERENWrongSection); //ELNEREN File not in correct section

        public virtual LogMessage ELNERENFailed { get; } = new LogMessage(Constants.ResourceKeys.ELNERENFailed); //Elneren Validation Failed

        public virtual LogMessage ELNERENNotExist { get; } = new LogMessage(Constants.ResourceKeys.ELNERENNotExist); //ELNEREN does not exist

        public virtual LogMessage NotReferencedInELNEREN { get; } = new LogMessage("Elneren.NotReferencedInELNEREN");
        public virtual LogMessage ELNERENCategoryMissing { get; } = new LogMessage(Constants.ResourceKeys.ELNERENCategoryMissing);//Category missing in elneren

        public virtual LogMessage ELNERENCategoryNotSupported { get; } = new LogMessage(Constants.ResourceKeys.ELNERENCategoryNotSupported); //Category not supported

        public virtual LogMessage ELNERENTitleEmpty { get; } = new LogMessage(Constants.ResourceKeys.ELNERENTitleEmpty); //Title missing in category

        public virtual LogMessage ElnerenHRefHasBackslashes { get; } = new LogMessage(Constants.ResourceKeys.ElnerenHRefHasBackslashes);//Elneren-HrefHasBackslashes.Title

        public virtual LogMessage ElnerenDocContentTitleNotMatch { get; } = new LogMessage(Constants.ResourceKeys.ElnerenDocContentTitleNotMatch); //Elneren-DocContentTitleDoesNotMatch.Title

        /// <summary>
        /// ElnerenNotHasReferencedLeaf and ElnerenReferencedLeafExist further down read separate
        /// constants.
        /// </summary>
        public virtual LogMessage ElnerenNotHasReferencedLeaf { get; } = new LogMessage(Constants.ResourceKeys.ElnerenNotHasReferencedLeaf); //Elneren-NotHasReferencedLeaf.Title

        public virtual LogMessage ELNERENTitleNotMatch { get; } = new LogMessage(Constants.ResourceKeys.ELNERENTitleNotMatch); //Titles in eCTD and in dossier does not match verification fail

        public virtual LogMessage ELNERENCumulative { get; } = new LogMessage(Constants.ResourceKeys.ELNERENCumulative); //Cumulative value check fail

        public virtual LogMessage ElnerenReferencedMultiple { get; } = new LogMessage(Constants.ResourceKeys.ElnerenReferencedMultiple);//Elneren-ReferencedMultiple.Title

        public virtual LogMessage ELNERENCategoriesEmpty { get; } = new LogMessage(Constants.ResourceKeys.ELNERENCategoriesEmpty); //Empty categories tag

        public virtual LogMessage ELNERENCategoryInvalid { get; } = new LogMessage(Constants.ResourceKeys.ELNERENCategoryInvalid); //Invalid Category

        public virtual LogMessage ElnerenReferencedElneren { get; } = new LogMessage(Constants.ResourceKeys.ElnerenReferencedElneren); //Elneren-ReferencedElneren.Title

        public virtual LogMessage ElnerenReferencedLeafExist { get; } = new LogMessage(Constants.ResourceKeys.ElnerenReferencedLeafExist);//Elneren-ReferencedLeafExist.Title

        public virtual LogMessage ELNERENContentBlockNotAccepted { get; } = new LogMessage(Constants.ResourceKeys.ELNERENContentBlockNotAccepted);//ContentBlockIsNotAccepted
        public virtual LogMessage ELNERENDtdVersionNotMatch { get; } = new LogMessage(Constants.ResourceKeys.ELNERENDtdVersionNotMatch);//DTDVersionDoesNotMatchesWithEctdDeclaration
        public virtual LogMessage InvalidElnerenFileName { get; } = new LogMessage(Constants.ResourceKeys.InvalidElnerenFileName);//InvalidELNERENFileExtension
        /// <summary>
        /// InvalidLifeCycleElnerenAppend is separate from InvalidLifeCycleOperationForAppend.
        /// </summary>
        public virtual LogMessage InvalidLifeCycleElnerenAppend { get; } = new LogMessage(Constants.ResourceKeys.InvalidLifeCycleElnerenAppend);//InvalidLifeCycleElnerenAppend

        public virtual LogMessage ELNERENXmlDtdDeclarationMissing { get; } = new LogMessage(Constants.ResourceKeys.ELNERENXmlDtdDeclarationMissing);//Elneren-XmlDtdDeclarationMissing.Title

        public virtual LogMessage ELNERENStyleSheetDeclarationMissing { get; } = new LogMessage(Constants.ResourceKeys.ELNERENStyleSheetDeclarationMissing);//ElnerenStyleSheetDeclarationMissing

        public virtual LogMessage ELNERENCategoryDuplicate { get; } = new LogMessage(Constants.ResourceKeys.ELNERENCategoryDuplicate);//DuplicateElnerenCategoryDetected

        public virtual LogMessage ELNERENFileTagNotSupported { get; } = new LogMessage(Constants.ResourceKeys.ELNERENFileTagNotSupported);//FileTagNotSupported       

        public virtual LogMessage ELNERENPropertyNotSupported { get; } = new LogMessage(Constants.ResourceKeys.ELNERENPropertyNotSupported);//PropertyNotSupported

        public virtual LogMessage ELNERENSiteIdInvalid { get; } = new LogMessage(Constants.ResourceKeys.ELNERENSiteIdInvalid);//InvalidElnerenSiteId

        public virtual LogMessage ELNERENAppendReferenceOtherElneren { get; } = new LogMessage(Constants.ResourceKeys.ELNERENAppendReferenceOtherElneren);//InvalidAppendReferenceOtherElneren

        public virtual LogMessage ELNERENMissingProperty { get; } = new LogMessage(Constants.ResourceKeys.ELNERENMissingProperty);//MissingElnerenProperty

        public virtual LogMessage TitleNotProvided { get; } = new LogMessage(Constants.ResourceKeys.TitleNotProvided);//TitleIsNotProvided

        public virtual LogMessage ELNERENFileNameSpecific { get; } = new LogMessage(Constants.ResourceKeys.ELNERENFileNameSpecific);//ELNERENFileNameSpecific   

        public virtual LogMessage ElnerenTrialSummaryPresent { get; } = new LogMessage(Constants.ResourceKeys.ElnerenTrialSummaryPresent);//Elneren-TrialSummary.Title

        public virtual LogMessage ElnerenPropertyBeforeFiletag { get; } = new LogMessage(Constants.ResourceKeys.ElnerenPropertyBeforeFiletag);//Elneren-PropertyBeforeFiletag.Title

        public virtual LogMessage StCategoryInformationMissing { get; } = new LogMessage(Constants.ResourceKeys.StCategoryInformationMissing);//StCategoryInformationMissing

        public virtual LogMessage ElnerenReference { get; } = new LogMessage(Constants.ResourceKeys.ElnerenReference);//Elneren-Reference.Title

        public virtual LogMessage ElnerenFileTagAndCategory { get; } = new LogMessage(Constants.ResourceKeys.ElnerenFileTagAndCategory);//Elneren-FileTagAndCategory.Title

        /// <summary>
        /// The entries from here to ResponseDocForResponseType use literals equal to their property
        /// names.
        /// </summary>
        public virtual LogMessage NotAllowExtensionM1 { get; } = new LogMessage("NotAllowExtensionM1");//NotAllowExtensionM1

        public virtual LogMessage NamingConventionNodeExtensions { get; } = new LogMessage("NamingConventionNodeExtensions");//NamingConventionNodeExtensions

        public virtual LogMessage LeafElementsIn32R { get; } = new LogMessage("LeafElementsIn32R");//LeafElementsIn32R

        public virtual LogMessage NodeExtensionsInModule53 { get; } = new LogMessage("NodeExtensionsInModule53");//NodeExtensionsInModule53

        public virtual LogMessage NodeExtensionsInModule536 { get; } = new LogMessage("NodeExtensionsInModule536");//NodeExtensionsInModule536

        public virtual LogMessage LeafTitleInModule32R3 { get; } = new LogMessage("LeafTitleInModule32R3");//LeafTitleInModule32R3

        public virtual LogMessage NodeExtensionAppropriatelyPlaced { get; } = new LogMessage("NodeExtensionAppropriatelyPlaced");//NodeExtensionAppropriatelyPlaced

        public virtual LogMessage ResponseDocForResponseType { get; } = new LogMessage("ResponseDocForResponseType");//ResponseDocForResponseType

        /// <summary>
        /// The three source-operation keys share one stem with a dotted .New, .Replace or .Delete
        /// suffix, so a prefix search returns all three.
        /// </summary>
        public virtual LogMessage PdfSourceOperationMismatchErrorNew { get; } = new LogMessage("PdfSourceOperationMismatchError.New");//PdfSourceOperationMismatchError.New
        public virtual LogMessage PdfSourceOperationMismatchErrorReplace { get; } = new LogMessage("PdfSourceOperationMismatchError.Replace");//PdfSourceOperationMismatchError.Replace      
        public virtual LogMessage PdfSourceOperationMismatchErrorDelete { get; } = new LogMessage("PdfSourceOperationMismatchError.Delete");//PdfSourceOperationMismatchError.Delete

        // MultipleFilesInSectionError
        public virtual LogMessage MultipleFilesInSectionError { get; } = new LogMessage("MultipleFilesInSectionError");

        // SectionsMissingContentIn32P
        public virtual LogMessage SectionsMissingContentIn32P { get; } = new LogMessage("SectionsMissingContentIn32P");

        // SectionsMissingContentIn32S
        public virtual LogMessage SectionsMissingContentIn32S { get; } = new LogMessage("SectionsMissingContentIn32S");

        // ChecksumInRegionlHtml
        public virtual LogMessage ChecksumInRegionlHtml { get; } = new LogMessage("ChecksumInRegionlHtml");//ChecksumInRegionlHtml

        // UniqueSequenceNumber
        public virtual LogMessage UniqueSequenceNumber { get; } = new LogMessage("UniqueSequenceNumber");

        // UniqueRelatedSequenceNumber
        public virtual LogMessage UniqueRelatedSequenceNumber { get; } = new LogMessage("UniqueRelatedSequenceNumber");

        // RelatedSequenceReferItSelf
        public virtual LogMessage RelatedSequenceReferItSelf { get; } = new LogMessage("RelatedSequenceReferItSelf");

        /// <summary>
        /// The entries from here through InvalidContact share the Envelope. prefix, so a prefix
        /// search finds all nine.
        /// </summary>
        public virtual LogMessage InvalidSequence { get; } = new LogMessage("Envelope.Sequence.Invalid");

        public virtual LogMessage InvalidSequenceTypeCode { get; } = new LogMessage("Envelope.SequenceType.InvalidCode");

        public virtual LogMessage InvalidSequenceDes { get; } = new LogMessage("Envelope.SequenceDes.Invalid");

        public virtual LogMessage InvalidSequenceDate { get; } = new LogMessage("Envelope.SequenceDate.Invalid");

        public virtual LogMessage InvalidSequenceDateLimitTime { get; } = new LogMessage("Envelope.SequenceDate.OverLimit");

        public virtual LogMessage InvalidContactCode { get; } = new LogMessage("Envelope.Contact.InvalidCode");

        public virtual LogMessage InvalidContactName { get; } = new LogMessage("Envelope.ContactName.Invalid");

        public virtual LogMessage InvalidContactEmail { get; } = new LogMessage("Envelope.ContactEmail.Invalid");

        public virtual LogMessage InvalidContact { get; } = new LogMessage("Envelope.Contact.Invalid");

        /// <summary>
        /// Video.File.Size is separate from File.Size.
        /// </summary>
        public virtual LogMessage VideoFileSize { get; } = new LogMessage("Video.File.Size");

        // IncompletedDescription
        public virtual LogMessage IncompletedDescription { get; } = new LogMessage("Incompleted.Description");

        // XmlFhirAttachmentDetected
        public virtual LogMessage XmlFhirAttachmentDetected { get; } = new LogMessage("XmlFhirAttachmentDetected");

        // XmlPmVersionMessage
        public virtual LogMessage XmlPmVersionMessage { get; } = new LogMessage("XmlPmVersionMessage");

        // XmlPmEncodeMessage
        public virtual LogMessage XmlPmEncodeMessage { get; } = new LogMessage("XmlPmEncodeMessage");

        // XmlPmFormatHrefMessage
        public virtual LogMessage XmlPmFormatHrefMessage { get; } = new LogMessage("XmlPmFormatHrefMessage");

        // XmlPmDeclarationMessage
        public virtual LogMessage XmlPmDeclarationMessage { get; } = new LogMessage("XmlPmDeclarationMessage");

        // XmlPmStyleSheetVersionMessage
        public virtual LogMessage XmlPmStyleSheetVersionMessage { get; } = new LogMessage("XmlPmStyleSheetVersionMessage");

        // InvalidNewOperationForCoverLetter
        public virtual LogMessage InvalidNewOperationForCoverLetter { get; } = new LogMessage("InvalidNewOperationForCoverLetter");

        // MinimalRequiredElements
        public virtual LogMessage MinimalRequiredElements { get; } = new LogMessage("MinimalRequiredElements");

        // InvalidPAdES
        public virtual LogMessage InvalidPAdES { get; } = new LogMessage("InvalidPAdES");

        /// <summary>
        /// RequiredXmlLangMessage is a plain literal.
        /// </summary>
        public virtual LogMessage RequiredXmlLangMessage { get; } = new LogMessage("RequiredXmlLangMessage");

        /// <summary>
        /// The only key in the class that ends in .MustBe.Initial.
        /// </summary>
        public virtual LogMessage FirstSequenceMustBeInitial { get; } = new LogMessage("FirstSequence.MustBe.Initial");
        #endregion
    }
}
