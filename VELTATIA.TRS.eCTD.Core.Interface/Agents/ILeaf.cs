/*
 * Describes a leaf of a submission: its link and checksum data, title, operation, version, DMS
 * object id and status, plus the folder, file and model objects it is bound to and the submission
 * that owns it. Most members are read-only; HRef, Checksum, ChecksumType, ModifiedFile,
 * ApplicationVersion, XlinkType, ReferenceValid, NeedToBeCompiled, Status, File and FileModel can
 * be set. InitializeData takes a submission and a leaf object, the same types that Submission and
 * Handle expose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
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
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Model;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.IFile;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using IModel = VELTATIA.TRS.eCTD.Core.Interface.Model;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.IFile;
    using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;

    public interface ILeaf
    {
        IConfigurationSettings Settings { get; }
        bool ReferenceValid { get; set; }
        Label[] Labels { get; }
        string Checksum { get; set; }
        string HRef { get; set; }
        string FullHRef { get; }
        string Id { get; }
        /// <summary>
        /// Takes an IApplicationBase from the caller rather than relying only on the leaf's own
        /// Submission.
        /// </summary>
        string GetModifiedFileId(IApplicationBase application);
        string Type { get; }
        string Title { get; }
        string ModifiedFile { get; set; }
        Operation Operation { get; }
        string ApplicationVersion { get; set; }
        string XlinkType { get; set; }
        string DmsFileObjectId { get; }
        /// <summary>
        /// Reports through the supplied ILogger and returns a bool; the IRegional argument carries
        /// a submission, a node and a regional name.
        /// </summary>
        bool Validate(IRegional regional, ILogger logger);
        string RegionalName { get; }
        bool IsElneren { get; }
        string Version { get; }
        ISubmissionBase Submission { get; }
        string ChecksumType { get; set; }
        bool NeedToBeCompiled { get; set; }
        IFolderNode FolderNode { get; }
        /// <summary>
        /// IModel is the alias for the Model namespace, so FileModel is a Model.IFile, a different
        /// type from File, which is the eCTD.Core.Interface IFile.
        /// </summary>
        IModel.IFile FileModel { get; set; }
        ILeafObject Handle { get; }
        IFolder Folder { get; }
        LeafStatus Status { get; set; }
        bool Enabled { get; }
        IFile File { get; set; }
        bool IsFinalized { get; }
        string InfoType { get; }
        void InitializeData(ISubmissionBase submission, ILeafObject leaf);
    }
}
