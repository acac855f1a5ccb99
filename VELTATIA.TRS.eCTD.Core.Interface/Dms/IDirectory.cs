/*
 * Describes a DMS folder as a file-system object. It can be created or opened from settings and a
 * path, or opened by name; Open and OpenFile also have overloads that return an Exception through
 * an out parameter. It opens, finds, copies in and lists files and subfolders, including a
 * recursive listing, and it creates and deletes folders and sub-items. Initialize binds it to a
 * submission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;

    public interface IDirectory : IFileSystem, IDisposable
    {
        IDirectory Create(IConfigurationSettings settings, IDirectoryPath path);
        IDirectory Open(IConfigurationSettings settings, IDirectoryPath path, out Exception exception);
        IDirectory Open(IConfigurationSettings settings, IDirectoryPath path);
        IDirectory Open(string name);
        IDirectory Open(string name, out Exception exception);
        bool Exist(IConfigurationSettings settings, IDirectoryPath path);
        DmsVersion OpenFile(string name, DocumentType documentType, VELTATIA.TRS.WCF.DMS.Domain.Label[] labels);
        DmsVersion OpenFile(string path, DocumentType documentType, out Exception exception);
        /// <summary>
        /// Takes a FileInfo from the Win.IO namespace together with a target document type and a
        /// NextVersion.
        /// </summary>
        void CopyFrom(VELTATIA.TRS.Common.Win.IO.FileInfo file, DocumentType targetDocumentType, NextVersion targetVersion);
        bool HasFile(IFilePath finding);
        bool HasFile(string name, DocumentType documentType);
        ICollection GetFiles(string name);
        /// <summary>
        /// name defaults to null when omitted.
        /// </summary>
        ICollection GetDirectories(string name = null);
        void Initialize(ISubmissionBase submission);
        bool IsEmpty { get; }
        IEnumerable<ICollection> GetRecursiveFiles();
        DmsFolder Handle { get; }
        DmsObject[] Children { get; }
        IDirectory CreateFolder(string name);
        IDirectory CreateSubDirectory(string path);
        void Delete();
        IDirectoryPath Path { get; }
        IContext Context { get; }
        bool IsUtil { get; }
        void DeleteSubItems(ISubmissionBase submission);
    }
}
