/*
 * Plain settings bag for jobs, grouped by comments into validation, compile, PDF property, clone,
 * regional and VLM options. It has no logic, so every value is whatever the caller set or the type
 * default: false, 0 or null.
 */
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class JobOptions
    {
        // Validation Options
		public int EmptyContentBlock { get; set; }
		public string RegionalXml { get; set; }
        public bool SectionClone { get; set; }
        public bool BatchClone { get; set; }
        public bool BypassValidationFail { get; set; }
        public string SectionCloneTempFileName { get; set; }
        public bool AdditionalValidation { get; set; }
        public bool VerifyWithDtd { get; set; }
        public bool CheckChecksum { get; set; }
        public bool CheckMissingFiles { get; set; }
        public bool CheckExtraFiles { get; set; }
        public bool VerifyElneren { get; set; }
        public bool CheckNameConvention { get; set; }
        /// <summary>
        /// FileSizeLimit is unsigned, so it cannot hold a negative limit; it is 0 when unset.
        /// </summary>
        public uint FileSizeLimit { get; set; }
        public bool VerifyLeaf { get; set; }
        public bool VerifyTitle { get; set; }
        public bool VerifySequence { get; set; }
        public bool VerifyApplication { get; set; }
        public bool VerifySecurity { get; set; }
        public bool ValidateLinks { get; set; }
        public bool SkipValidationForFinalized { get; set; }
        public bool SkipValidationForPDFA { get; set; }

        // Compile Options
        public bool OptimizePdf { get; set; }
        /// <summary>
        /// CompileDocuments is numeric (uint), unlike the boolean flags around it.
        /// </summary>
        public uint CompileDocuments { get; set; }
        public bool UpdateChecksum { get; set; }
        public bool CreateLinks { get; set; }
        /// <summary>
        /// ForceCopyLinks also appears on ICopyLinkInfos as a settable property.
        /// </summary>
        public bool ForceCopyLinks { get; set; }
        public bool CreateBookmarks { get; set; }
        public bool KeepPlaceholderLinks { get; set; }
        public string ApplicationPrefix { get; set; }
        public bool NodeExtension { get; set; }
        public bool ValidateElneren { get; set; }
        /// <summary>
        /// IncrementalCompilation here and IncrementalClone further down are independent flags.
        /// </summary>
        public bool IncrementalCompilation { get; set; }
        public bool SkipDraftVersion { get; set; }
        public bool SkipRegional { get; set; }
        public bool DeleteBeforeCompile { get; set; }
        public bool DeleteExtraFiles { get; set; }
        public bool IncludeWebLinks { get; set; }
        public bool IncludeWebBookmarks { get; set; }
        /// <summary>
        /// Destination and TargetDocumentType are strings; an empty or null value is kept as given,
        /// since the class does no checking.
        /// </summary>
        public string Destination { get; set; }
        public string TargetDocumentType { get; set; }

        // PDF Properties Options
        public string PDFInitialShow { get; set; }
        /// <summary>
        /// All PDF settings are strings except PDFResolveDuplicateLinks, so layout, magnification,
        /// color and margin values are held as text.
        /// </summary>
        public string PDFInitialPageLayout { get; set; }
        public string PDFInitialMagnification { get; set; }
        public string PDFLinkTextColor { get; set; }
        public string PDFLinkMagnification { get; set; }
        public string PDFBookmarkExpandLevel { get; set; }
        public bool PDFResolveDuplicateLinks { get; set; }
        public string PDFDuplicateLinkResolutionType { get; set; }
        public string PDFDuplicationCheckMargin { get; set; }

        // Clone Options
        public string SourceApplicationName { get; set; }
        /// <summary>
        /// Clone options name the source and destination by application name and sequence number;
        /// both sequence numbers default to 0 when unset.
        /// </summary>
        public int SourceSequenceNumber { get; set; }
        public bool VerifySpl { get; set; }
        public bool CheckFilePathLength { get; set; }
        /// <summary>
        /// FilePathLengthLimit matches CheckFilePathLength just above by name; both default to off
        /// and zero.
        /// </summary>
        public uint FilePathLengthLimit { get; set; }
        public bool CheckFileSize { get; set; }
        public bool ValidationReport { get; set; }
        public bool Verifypdf { get; set; }
		public string CopyFolder { get; set; }
		public int DestinationSequenceNumber { get; set; }
		public string DmsUserName { get; set; }
		public string DmsPassword { get; set; }
		public string DestinationApplicationName { get; set; }
        public string Description { get; set; }
        public bool CopyFile { get; set; }
        public bool NodeExtensionRequired { get; set; }
        public bool RetainComments { get; set; }
        public NextVersion TargetVersion { get; set; }
		public string SourceDocumentType { get; set; }
		public string SourceVersion { get; set; }
        public bool ImportAttributes { get; set; }
        /// <summary>
        /// RetainM1 through RetainM5 are five separate flags, one for each number in the name.
        /// </summary>
        public bool RetainM1 { get; set; }
        public bool RetainM2 { get; set; }
        public bool RetainM3 { get; set; }
        public bool RetainM4 { get; set; }
        public bool RetainM5 { get; set; }
        public bool RetainElneren { get; set; }
        /// <summary>
        /// Three DTD versions are kept apart: regional, ICH and the one named Elneren.
        /// </summary>
        public string RegionalDtdVersion { get; set; }
        public string IchDtdVersion { get; set; }
        public string ElnerenDtdVersion { get; set; } 
        public bool FullPermissions { get; set; }
        public bool ConsolidateSequences { get; set; }
        public bool IncrementalClone { get; set; }
        /// <summary>
        /// FileExistAction is free text, not an enum, so any string can be stored.
        /// </summary>
        public string FileExistAction { get; set; }

        // Regional Options
        public bool ConvertELNERENToNodeExtension { get; set; }
        /// <summary>
        /// The two conversion flags run in opposite directions between ELNEREN and node extension;
        /// nothing here stops both from being true.
        /// </summary>
        public bool ConvertNodeExtensionToELNEREN { get; set; }
        public bool StandardizeLinkAndBookmark { get; set; }
        public bool PreserveLeafID { get; set; }
        public string IndexXml { get; set; }
        public string TargetDmsVolume { get; set; }
        public string TargetDirectory { get; set; }
        public string TargetDmsDriver { get; set; }
        public string LocatorID { get; set; }
        /// <summary>
        /// ArchiveType is an enum, so when unset it holds the value 0.
        /// </summary>
        public ArchiveType ArchiveType { get; set; }
        public string GuidanceVersion { get; set; }
        public string CompiledPDFVersion { get; set; }
        public bool IgnoreLeafPDFVersion { get; set; }
        public bool SetCompiledForAllLocked { get; set; }
        public bool IncludeAPPart { get; set; }
        public bool IncludeRPPart { get; set; }
        public bool SetFinalStatus { get; set; }
        public string Region { get; set; }
        public string ClusterName { get; set; }
        /// <summary>
        /// Region, ClusterName and ProfileName are plain strings with no defaults.
        /// </summary>
        public string ProfileName { get; set; }

        // VLM Related
        public ArrayList ValidationCategories { get; set; }
        public bool IsShowExcludePdfBinaries { get; set; }
        public bool ExcludePdfBinaries { get; set; }
    }
}
