/*
 * Describes a leaf as it appears in a backbone XML document, extending the agent leaf contract. It
 * carries the href and checksum that point at the file, the operation and modified-file reference,
 * status and compile flags, and a set of registration, document and business entity fields. It
 * links out to its folder, parent element, submission, settings, DMS file and ILeafObject handle.
 * It can validate itself against a regional document or a submission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Model;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using IRegional = VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional;
    using ISubmission = VELTATIA.TRS.Common.Core.Interface.ISubmission;

    public interface ILeafElement : VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf
    {
        string Checksum { get; set; }
        string RegistrationFileIndicator { get; set; }
        string DocId { get; set; }
        string DocName { get; set; }
        string DrugRegistrationDocCode { get; set; }
        string DrugRegistrationDocName { get; set; }
        string DrugRegistrationFileCode { get; set; }
        string DrugRegistrationFileName { get; set; }
        string DocCreationDate { get; set; }
        string DocValidityDate { get; set; }
        string BusinessEntityName { get; set; }
        string DrugAttributeEnumText { get; set; }
        string AnyDetails { get; set; }
        /// <summary>
        /// HRef can be set, while FullHRef and HRefToSubmission are read-only, so only the stored
        /// href is changed directly.
        /// </summary>
        string HRef { get; set; }
        string FullHRef { get; }
        string Id { get; }
        /// <summary>
        /// The modified-file lookups all take an application, so the id, the id path and the
        /// submission are resolved against an IApplicationBase rather than this leaf alone.
        /// </summary>
        string GetModifiedFileId(IApplicationBase application);
        string Type { get; }
        string Title { get; }
        string ModifiedFile { get; set; }
        Operation Operation { get; set; }
        string ApplicationVersion { get; set; }
        string XlinkType { get; set; }
        string DmsFileObjectId { get; }
        /// <summary>
        /// Validate is offered against a regional document or against a submission, with the logger
        /// first in one overload and second in the other.
        /// </summary>
        bool Validate(IRegional regional, ILogger logger);
        bool Validate(ILogger logger, ISubmissionBase submission);
        string RegionalName { get; }
        bool IsElneren { get; }
        string Version { get; }
        ISubmissionBase Submission { get; }
        string ChecksumType { get; set; }
        IFolderNode FolderNode { get; }
        /// <summary>
        /// FileModel, from the Model namespace, and File, from the core namespace, both live on the
        /// element beside DmsFile, and all three can be set.
        /// </summary>
        VELTATIA.TRS.eCTD.Core.Interface.Model.IFile FileModel { get; set; }
        bool IsRegional { get; }
        string HRefToSubmission { get; }
        IXmlElement Parent { get; }
        VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings Settings { get; }
        double SortOrder { get; }
        LeafType LeafType { get; }
        string FileNameWithoutExtension { get; }
        string Extension { get; }
        IFilePath DmsFilePath { get; }
        IXmlElement XmlElement { get; }
        ISequenceNumber Sequence { get; }
        bool IsCurrent { get; }
        ILeafElement NextSibling { get; }
        ILeafObject Handle { get; }
        VELTATIA.TRS.eCTD.Core.Interface.IFolder Folder { get; }
        LeafStatus Status { get; set; }
        bool NeedToBeCompiled { get; set; }
        bool IsFinalized { get; }
        bool Enabled { get; }
        VELTATIA.TRS.eCTD.Core.Interface.IFile File { get; set; }
        string InfoType { get; }
        bool ReferenceValid { get; set; }
        Label[] Labels { get; }
        /// <summary>
        /// A call with only the application binds to this overload, because C# prefers a candidate
        /// that needs no default arguments. The second is reached only by passing
        /// folderNodeTemplateId.
        /// </summary>
        string GetModifiedFileIdPath(IApplicationBase application);
        string GetModifiedFileIdPath(IApplicationBase application, string folderNodeTemplateId = "");
        ISubmission GetModifiedSubmission(IApplicationBase application);
        VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile DmsFile { get; set; }
        VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile OpenDmsFile();
        IDirectory CreateDmsFolder(IDirectory directory);
        bool Contained(string[] names);
        string GetHRef(IXmlElement element);
        /// <summary>
        /// The submission and the ILeafObject are passed together, so both pieces of data are set
        /// in one call.
        /// </summary>
        void InitializeData(ISubmissionBase submission, ILeafObject leaf);
        ILeafElement ModifiedLeafElement { get; }
        bool CanConvertToLeaf();
    }
}
