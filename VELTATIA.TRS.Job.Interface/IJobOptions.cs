/*
 * Contract for a job's option set. Initialize takes the options as one string,
 * ToString(renewOptions) returns a string form, and XmlDocument exposes an XML view. Most members
 * are typed flags and strings for validation, compilation, cloning, PDF and DMS settings. Exists,
 * GetBooleanValue, the string indexer and Keys give keyed access to entries beyond the typed ones.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.Xml;
using System;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface.Enums;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Job.Interface
{
    public interface IJobOptions
    {
        /// <summary>
        /// ServiceHelper is read-only here, so only the implementation can supply it.
        /// </summary>
        IServiceHelper ServiceHelper { get; }
        void Initialize(string options);
        string ToString(bool renewOptions);
        XmlDocument XmlDocument { get; }
        bool AdditionalValidation { get; set; }
        bool ValidationReport { get; set; }
        bool CheckChecksum { get; set; }
        bool CheckMissingFiles { get; set; }
        bool ValidateLinks { get; set; }
        bool VerifySecurity { get; set; }
        bool CheckExtraFiles { get; set; }
        bool DeleteExtraFiles { get; set; }
        bool CheckNameConvention { get; set; }
        bool VerifyElneren { get; set; }
        bool VerifyLeaf { get; set; }
        bool VerifyTitle { get; set; }
        bool VerifySequence { get; set; }
        bool VerifyApplication { get; set; }
        bool VerifyWithDtd { get; set; }
        bool CheckFileSize { get; set; }
        /// <summary>
        /// FileSizeLimit, FilePathLengthLimit and CompileDocuments are uint, so negative values
        /// cannot be set.
        /// </summary>
        uint FileSizeLimit { get; set; }
        bool CheckFilePathLength { get; set; }
        uint FilePathLengthLimit { get; set; }
        bool Verifypdf { get; set; }
        bool BypassValidationFail { get; set; }
        bool OptimizePdf { get; set; }
        bool DeleteBeforeCompile { get; set; }
        uint CompileDocuments { get; set; }
        bool KeepPlaceholderLinks { get; set; }
        bool NodeExtension { get; set; }
        bool ConvertELNERENToNodeExtension { get; set; }
        bool ConvertNodeExtensionToELNEREN { get; set; }
        bool NodeExtensionRequired { get; set; }
        bool SkipRegional { get; set; }
        bool UpdateChecksum { get; set; }
        bool IncludeAPPart { get; set; }
        bool IncludeRPPart { get; set; }
        string DmsDriver { get; set; }
        string DmsUserName { get; set; }
        /// <summary>
        /// DmsPassword is a plain string, unlike ISecureCredential, which wraps its password in an
        /// IEncryptedString.
        /// </summary>
        string DmsPassword { get; set; }
        string Volume { get; set; }
        string DocID { get; set; }
        string VerID { get; set; }
        string VerLabel { get; set; }
        string Destination { get; set; }
        bool SetFinalStatus { get; set; }
        bool RetainM1 { get; set; }
        bool RetainM2 { get; set; }
        bool RetainM3 { get; set; }
        bool RetainM4 { get; set; }
        bool RetainM5 { get; set; }
        bool RetainComments { get; set; }
        bool StandardizeLinkAndBookmark { get; set; }
        bool CreateLinks { get; set; }
        bool ForceCopyLinks { get; set; }
        bool IncludeWebLinks { get; set; }
        bool CreateBookmarks { get; set; }
        bool IncludeWebBookmarks { get; set; }
        bool RetainElneren { get; set; }
        bool PreserveLeafID { get; set; }
        /// <summary>
        /// FullClone is a string rather than a bool, so it can carry more than two states.
        /// </summary>
        string FullClone { get; set; }
        string Procedure { get; set; }
        string IchDtdVersion { get; set; }
        string ElnerenDtdVersion { get; set; }
        string Description { get; set; }
        string ProcedureName { get; set; }
        string RegionalDtdVersion { get; set; }
        string GuidanceVersion { get; set; }
        string LocID { get; set; }
        string Region { get; set; }
        bool CopyFile { get; set; }
        string CopyFolder { get; set; }
        string OutputFolder { get; set; }
        string IndexXml { get; set; }
        string WorkingDocumentFolderPath { get; set; }
        string IndexXmlOriginal { get; set; }
        string RegionalXml { get; set; }
        string TargetDmsDriver { get; set; }
        string TargetDmsVolume { get; set; }
        string TargetDirectory { get; set; }
        string TargetDocumentType { get; set; }
        string SourceDocumentType { get; set; }
        string LocatorID { get; set; }
        string SourceApplicationName { get; set; }
        string DestinationApplicationName { get; set; }
        /// <summary>
        /// SourceSequenceNumber, SourceSequenceNumbers (an untyped ArrayList) and
        /// SourceSequenceNumbersAsString are independent members; nothing in this contract keeps
        /// them consistent.
        /// </summary>
        int SourceSequenceNumber { get; set; }
        ArrayList SourceSequenceNumbers { get; set; }
        string SourceSequenceNumbersAsString { get; set; }
        int DestinationSequenceNumber { get; set; }
        bool VerifySpl { get; set; }
        bool ValidateElneren { get; set; }
        bool SkipValidationForFinalized { get; set; }
        bool SkipValidationForPDFA { get; set; }
        bool IncrementalCompilation { get; set; }
        bool SkipDraftVersion { get; set; }
        bool ApplyDocumentType { get; set; }
        bool ImportAttributes { get; set; }
        /// <summary>
        /// TargetVersion uses the NextVersion type, while SourceVersion is a plain string.
        /// </summary>
        NextVersion TargetVersion { get; set; }
        string SourceVersion { get; set; }
        string PDFInitialShow { get; set; }
        string PDFInitialPageLayout { get; set; }
        string PDFInitialMagnification { get; set; }
        string CompiledPDFVersion { get; set; }
        bool IgnoreLeafPDFVersion { get; set; }
        string PDFLinkTextColor { get; set; }
        string PDFLinkMagnification { get; set; }
        string PDFBookmarkExpandLevel { get; set; }
        /// <summary>
        /// CustomAttributes and ValidateDataset are non-generic IDictionary, so their keys and
        /// values need casts.
        /// </summary>
        IDictionary CustomAttributes { get; set; }
        string ApplicationPrefix { get; set; }
        bool FullPermissions { get; set; }
        bool ConsolidateSequences { get; set; }
        bool IncrementalClone { get; set; }
        bool BatchClone { get; set; }
        /// <summary>
        /// BatchJobs holds nested IJobOptions, so one option set can contain others.
        /// </summary>
        List<IJobOptions> BatchJobs { get; set; }
        bool SectionClone { get; set; }
        /// <summary>
        /// ExclusiveLeaves is an untyped ArrayList, so its items need casts.
        /// </summary>
        ArrayList ExclusiveLeaves { get; set; }
        string SectionCloneTempFileName { get; set; }
        string FileExistAction { get; set; }
        bool PDFResolveDuplicateLinks { get; set; }
        string PDFDuplicateLinkResolutionType { get; set; }
        string PDFDuplicationCheckMargin { get; set; }
        int EmptyContentBlock { get; set; }
        string DestinationTemplateName { get; set; }
        ArchiveType ArchiveType { get; set; }
        bool SetCompiledForAllLocked { get; set; }
        bool Exists(Names name);
        /// <summary>
        /// Exists and GetBooleanValue are keyed by Names, while the indexer is keyed by string.
        /// GetBooleanValue takes a defaultValue, and Exists lets a caller tell an absent entry
        /// apart from one set to that same value.
        /// </summary>
        bool GetBooleanValue(Names name, bool defaultValue);
        IProperty Property { get; }
        /// <summary>
        /// The indexer is get-only, so keyed entries are read through it but not written.
        /// </summary>
        string this[string key] { get; }
        ICollection Keys { get; }
        /// <summary>
        /// The file name returned here is what GetSectionCloneData takes as dataFileName with the
        /// same copyFolder. deleteAfterLoad chooses whether that file is removed once read.
        /// </summary>
        string CreateSectionCloneTempFile(string copyFolder, ArrayList data);
        ArrayList GetSectionCloneData(string copyFolder, string dataFileName, Boolean deleteAfterLoad);
        IEctdApplication Application { get; set; }
        string ClusterName { get; set; }
        string ProfileRegion { get; set; }
        string ProfileVersion { get; set; }
        string ProfileId { get; set; }
        string ProfileXmlId { get; set; }
        IDictionary ValidateDataset { get; set; }
        string NodeType { get; set; }
        string SelectedNode { get; set; }
        string SelectedNodePath { get; set; }
        bool SupportLanguage { get; set; }
        bool SendEmailNotification { get; set; }
        IEnumerable<string> FilePaths { get; set; }
        /// <summary>
        /// ValidateFilePaths is IEnumerable&lt;dynamic&gt;, so members of its items are bound at
        /// run time, and a misspelled member fails only then.
        /// </summary>
        IEnumerable<dynamic> ValidateFilePaths { get; set; }
        string OriginalDestination { get; set; }
        string ReportDestination { get; set; }
        bool ExcludePdfBinaries { get; set; }
        /// <summary>
        /// LeafID is a long, like the ids taken by IUser.GetUser and IJob.GetJobWithID.
        /// </summary>
        long LeafID { get; set; }
        bool IsCloneMultipleNormalSequence { get; set; }
        /// <summary>
        /// MultipleSequences is an OrderedDictionary, so its entries keep insertion order and can
        /// be reached by index or by key.
        /// </summary>
        OrderedDictionary MultipleSequences { get; set; }
    }
}
