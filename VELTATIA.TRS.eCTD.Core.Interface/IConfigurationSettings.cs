/*
 * Declares the disposable settings object that the DMS file and folder operations in this document
 * take as a parameter. It carries source and target applications, sequences, document types and
 * version, DMS working directories and paths, credentials, user, job, logger and server region.
 * Flags switch validation skipping, link handling, node extensions, incremental compilation and
 * status updates. DTD versions, regional names, language codes and several flags have setters,
 * while most other members are read-only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using IServerRegionDtd = VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd;

    public interface IConfigurationSettings : IDisposable
    {
        /// <summary>
        /// The cache is an untyped Hashtable, so its keys and values are object and callers must
        /// cast what they read.
        /// </summary>
        Hashtable CachedPdfDocuments { get; }
        bool IsCumulativeSubmission { get; set; }
        IEnumerable<ISpecialFolderDefinition> SpecialFolderDefinitions { get; set; }
        void Initialize();
        IExceptionHandler ExceptionHandler { get; set; }
        bool IsNew32ATemplate { get; }
        string CopyFolder { get; }
        IDirectoryPath DmsCopyPath { get; }
        ISequenceNumber SourceSequence { get; }
        VELTATIA.TRS.Common.Configuration.Interface.ICredential DmsCredential { get; }
        string SourceApplicationName { get; }
        string TargetApplicationName { get; }
        string Description { get; }
        IUser User { get; }
        VELTATIA.TRS.Job.Interface.IJob Job { get; }
        bool LinkAuditor { get; }
        bool ForceCopyLinks { get; }
        IEventLog Logger { get; }
        ISubmissionStatus SubmissionStatus { get; }
        bool SetFinalStatus { get; }
        IDirectory DmsWorkingSubmissionDirectory { get; }
        IDirectory DmsWorkingApplicationDirectory { get; }
        IServerRegionDtd ServerRegion { get; }
        bool CopyFile { get; }
        bool NodeExtension { get; }
        bool NodeExtensionRequired { get; }
        /// <summary>
        /// Returns a byte score for how well a folder matches a StringDictionary of values, the
        /// same result type as IFolder.Match with its StringDictionary overload.
        /// </summary>
        byte FolderGetMatchScore(VELTATIA.TRS.Common.Core.Interface.IFolderObject folder, global::System.Collections.Specialized.StringDictionary values);
        bool SkipValidationForFinalized { get; }
        bool SkipValidationForPDFA { get; }
        bool IncrementalCompilation { get; }
        IDirectoryPath ApplicationPath { get; }
        /// <summary>
        /// TargetDocumentType has a setter while SourceDocumentType and TargetVersion are
        /// read-only, so the target type can change on the same settings instance after creation.
        /// </summary>
        VELTATIA.TRS.WCF.DMS.Domain.DocumentType TargetDocumentType { get; set; }
        NextVersion TargetVersion { get; }
        VELTATIA.TRS.WCF.DMS.Domain.DocumentType SourceDocumentType { get; }
        bool ImportAttributes { get; }
        string ApplicationPrefix { get; }
        VELTATIA.TRS.eCTD.Core.Interface.IContext Context { get; }
        bool TrimMetadataValues { get; }
        /// <summary>
        /// This Except works on a non-generic collection and sequence, and its result is a
        /// non-generic IEnumerable, so items come back as object.
        /// </summary>
        global::System.Collections.IEnumerable Except(global::System.Collections.ICollection first, global::System.Collections.IEnumerable second);
        string IchDtdVersion { get; set; }
        string RegionalName { get; set; }
        string RegionalDtdVersion { get; set; }
        string ElnerenDtdVersion { get; set; }
        /// <summary>
        /// Holds a System.Configuration.Configuration object, the type ConfigurationManager returns
        /// when a configuration file is opened.
        /// </summary>
        global::System.Configuration.Configuration ElnerenConfiguration { get; set; }
        string IndexXmlPath { get; }
        bool IsCompileHtmlFile { get; set; }
        Dictionary<string, string> LanguageCodes { get; set; }
        string R022IndexName { get; set; }
        ISequenceNumber TargetSequence { get; }
        bool IncludeComment { get; }
        bool AllowAmpersandInDosageAttributes { get; }
        bool IsNotOpen { get; set; }
        bool IsIgnoreOpenApp { get; set; }
        bool IsSkipUpdateStatus { get; set; }
    }
}
