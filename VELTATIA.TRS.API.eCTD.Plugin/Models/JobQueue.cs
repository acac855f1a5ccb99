/*
 * Carries every setting for one queued job in a single flat object. It covers the job type, the
 * application, submission and sequence it targets, DTD versions and output folders. It also holds
 * groups of flags for validation, compilation, PDF output, cloning and profiles. No property has
 * an initializer, so every list, dictionary and string starts null, numbers start at zero and
 * flags start false. Code that reads an option the caller never set gets these defaults.
 */
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class JobQueue 
    {
        public string JobType { get; set; }
        public string IndexXml { get; set; }
        public string WorkingDocumentFolderPath { get; set; }
        /// <summary>
        /// ApplicationId and SubmissionId are 64-bit keys and SequenceNumber is an int.
        /// DestinationSequenceNumberToString and SourceSequenceNumberToString hold sequence numbers
        /// as text, and are set separately from this int.
        /// </summary>
        public long ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string Description { get; set; }
        public long SubmissionId { get; set; }
        public int SequenceNumber { get; set; }
        /// <summary>
        /// Regional and ICH DTD values appear here and again as IchDtdVersion and RegionalVersion
        /// further down; each is an independent string, so setting one does not set the other.
        /// </summary>
        public string Region { get; set; }
        public string RegionalDtd { get; set; }
        public string IchDtd { get; set; }
        public string ElnerenDtd { get; set; }
        public string DefaultCopyFolder { get; set; }
        public string DefaultOutputFolder { get; set; }

        /// <summary>
        /// These flags are false unless the caller sets them, since no default is given.
        /// </summary>
        public bool CopyFile { get; set; }
        public bool BypassValidationFail { get; set; }
        public bool SetFinalStatus { get; set; }       
        /// <summary>
        /// Both selection lists start null, so a job that selects nothing may carry null rather
        /// than an empty list; check before iterating.
        /// </summary>
        public List<LeafCompileView> SelectedLeafCompile { get; set; }
        /// <summary>
        /// Each ImportSubmission carries its own folder, versions and index XML, so one job can
        /// describe several sequences.
        /// </summary>
        public List<ImportSubmission> SelectedSequences { get; set; }

        /// <summary>
        /// Each validation switch is a separate bool with no link to the others, so turning one on
        /// sets no other.
        /// </summary>
        public bool VerifyWithDtd { get; set; }
        public bool CheckChecksum { get; set; }
        public bool CheckMissingFiles { get; set; }
        public bool CheckExtraFiles { get; set; }
        public bool VerifyElneren { get; set; }
        public bool VerifySpl { get; set; }
        public bool VerifyLeaf { get; set; }
        public bool VerifyTitle { get; set; }
        public bool VerifySequence { get; set; }
        public bool CheckNameConvention { get; set; }
        public bool CheckFilePathLengthLimit { get; set; }
        /// <summary>
        /// The path length limit is a uint, so it cannot hold a negative value; it is set apart
        /// from its flag, so the flag can be true while the value is still the default 0.
        /// </summary>
        public uint FilePathLengthLimitValue { get; set; }
        public bool CheckFileSizeLimit { get; set; }
        /// <summary>
        /// Same pattern as the path limit: a uint value beside an on/off flag, each set on its own.
        /// </summary>
        public uint FileSizeLimitValue { get; set; }
        public bool VerifyApplication { get; set; }
        public bool VerifySecurity { get; set; }
        public bool ValidateLinks { get; set; }
        public bool VerifyPdf { get; set; }
        public bool SkipValidationForFinalized { get; set; }
        public bool SkipValidationForPDFA { get; set; }
        public bool ValidationFromGuidance { get; set; }
        public bool ValidationReport { get; set; }
        /// <summary>
        /// The cluster name, archive type and the three Target values are free-form strings;
        /// nothing here limits them to known names.
        /// </summary>
        public string SelectedClusterName { get; set; }
        public string ArchiveType { get; set; }
        public string TargetDmsDriver { get; set; }
        public string TargetDmsVolume { get; set; }
        public string TargetDirectory { get; set; }
        /// <summary>
        /// The compile flags come in two sets of five, one Locked and one Unlocked flag for each
        /// module M1 to M5, and each of the ten is set on its own.
        /// </summary>
        public bool CompileLockedM1 { get; set; }
        public bool CompileLockedM2 { get; set; }
        public bool CompileLockedM3 { get; set; }
        public bool CompileLockedM4 { get; set; }
        public bool CompileLockedM5 { get; set; }
        public bool CompileUnlockedM1 { get; set; }
        public bool CompileUnlockedM2 { get; set; }
        public bool CompileUnlockedM3 { get; set; }
        public bool CompileUnlockedM4 { get; set; }
        public bool CompileUnlockedM5 { get; set; }
        public bool IncludeRPPart { get; set; }
        public bool IncludeAPPart { get; set; }
        public bool UpdateMD5Checksums { get; set; }
        public bool CreateNodeExtensions { get; set; }
        public bool UpdateElnerenInvalidReferences { get; set; }
        public bool SkipCompilationForPreviouslyCompiledLeaf { get; set; }
        public bool SkipCompilationForDraftVersion { get; set; }
        public bool OnlyUpdateXMLAndLeafStatus { get; set; }
        public bool DeleteFilesAndFolders { get; set; }
        public bool DeleteExtraFiles { get; set; }
        public bool DonotUpdateRegionalXmlFile { get; set; }
        /// <summary>
        /// CompileOutputLocation is a string separate from DefaultOutputFolder, and one job can
        /// carry both.
        /// </summary>
        public string CompileOutputLocation { get; set; }

        /// <summary>
        /// ApplyDocumentType, TargetDocumentType and TargetVersion are set independently of one
        /// another.
        /// </summary>
        public bool ApplyDocumentType { get; set; }
        public string TargetDocumentType { get; set; }
        public string TargetVersion { get; set; }

        public bool ImportAttributes { get; set; }
        /// <summary>
        /// CustomAttributes starts null even when ImportAttributes is true, since neither property
        /// sets the other.
        /// </summary>
        public List<DmsCustomAttributeCompile> CustomAttributes { get; set; }

        /// <summary>
        /// Most PDF options here are strings rather than enums or numbers, including margin,
        /// magnification, color and bookmark expand level, so no range or format is enforced by
        /// this class.
        /// </summary>
        public bool OptimizePdf { get; set; }
        public string PDFInitialViewTab { get; set; }
        public string PDFPageLayout { get; set; }
        public string PDFMagnification { get; set; }
        public string PDFVersion { get; set; }
        public bool IncludeWebLinks { get; set; }
        public bool IncludeWebBookmarks { get; set; }
        public bool CreateVirtualLinks { get; set; }
        public bool CreateVirtualBookmarks { get; set; }
        public bool KeepPlaceholderLinks { get; set; }
        public bool PDFResolveDuplicateLinks { get; set; }
        public string PDFDuplicateLinkResolutionType { get; set; }
        public string PDFDuplicationCheckMargin { get; set; }
        public string PDFLinkMagnification { get; set; }
        public string PDFLinkTextColor { get; set; }
        public string PDFBookmarkExpandLevel { get; set; }

        /// <summary>
        /// SourceApplicationName and DestinationApplicationName are names, held apart from the
        /// numeric ApplicationId.
        /// </summary>
        public string SourceApplicationName { get; set; }
        /// <summary>
        /// One retain flag for each module M1 to M5, along with comments and ELNEREN content.
        /// </summary>
        public bool RetainM1 { get; set; }
        public bool RetainM2 { get; set; }
        public bool RetainM3 { get; set; }
        public bool RetainM4 { get; set; }
        public bool RetainM5 { get; set; }
        public bool RetainComments { get; set; }
        public bool RetainElneren { get; set; }
        public bool CreateLinks { get; set; }
        public bool ForceCopyLinks { get; set; }

        public bool StandardizeLinkAndBookmark { get; set; }
        public bool NodeExtension { get; set; }
        /// <summary>
        /// The two conversion flags for ELNEREN and node extensions run in opposite directions but
        /// are separate bools, each set on its own.
        /// </summary>
        public bool ConvertELNERENToNodeExtension { get; set; }
        public bool ConvertNodeExtensionToELNEREN { get; set; }
        public bool FullPermissions { get; set; }

        public bool ConsolidateSequences { get; set; }
        public bool IncrementalClone { get; set; }
        public bool BatchClone { get; set; }
        /// <summary>
        /// ExclusiveLeaves holds 64-bit leaf ids and starts null.
        /// </summary>
        public List<long> ExclusiveLeaves { get; set; }
        /// <summary>
        /// Each nested JobQueue carries its own full set of options, with its own BatchCloneJobs
        /// that may be null or hold more jobs. Code walking these lists must handle both null and
        /// depth.
        /// </summary>
        public List<JobQueue> BatchCloneJobs { get; set; }
        public bool SectionClone { get; set; }
        public bool PreserveLeafID { get; set; }
        public string DestinationApplicationName { get; set; }
        public string IchDtdVersion { get; set; }
        public string RegionalVersion { get; set; }
        public string DestinationSequenceNumberToString { get; set; }
        public string SourceSequenceNumberToString { get; set; }
        /// <summary>
        /// SourceSequenceNumbers holds Submission objects, while the ToString properties hold
        /// sequence numbers as plain text.
        /// </summary>
        public List<Submission> SourceSequenceNumbers { get; set; }
        public string FileExistAction { get; set; }
        public string ProfileRegion { get; set; }
        public string ProfileVersion { get; set; }
        /// <summary>
        /// Profile identity comes as region, version, numeric id and name, each set separately.
        /// </summary>
        public long ProfileId { get; set; }

        public string ProfileName { get; set; }
        /// <summary>
        /// ValidatedCategories maps string keys to string values and starts null. Because it is
        /// typed as IDictionary, any implementation can be assigned.
        /// </summary>
        public IDictionary<string, string> ValidatedCategories { get; set; }
        public string NodeType { get; set; }
        /// <summary>
        /// NodeType, SelectedNode and SelectedNodePath are separate strings, so a node can be given
        /// without its path or the reverse.
        /// </summary>
        public string SelectedNode { get; set; }
	    public string SelectedNodePath { get; set; }
        public bool ExcludePdfBinaries { get; set; }

        /// <summary>
        /// The flag and the MultipleSequences list are set independently; the list starts null
        /// whatever the flag says.
        /// </summary>
        public bool IsCloneMultipleNormalSequence { get; set; }
        public List<CloneMultipleSequence> MultipleSequences { get; set; }
    }
}
