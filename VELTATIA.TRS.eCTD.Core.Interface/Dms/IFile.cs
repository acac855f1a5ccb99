/*
 * Declares the document-management file: a disposable file-system entry that can be opened from
 * settings, a parent directory, a path, a driver plus object id and extension, an eCTD file or a
 * leaf. Once open, it exposes its content type, version, labels, checksum, attributes and local
 * copy. Every Open overload returns an IFile rather than void. Copy operations either produce a
 * TempFile or write a DmsRendition under a target document type and next version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using Path = System.IO.Path;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

    public interface IFile : IFileSystem, IDisposable
    {
        IDmsRendition DmsRenditionService { get; }
        void Initialize();
        void Initialize(ISubmissionBase submission);
        IFile Open(IConfigurationSettings settings, DmsFile dmsFile, ContentType contentType, Label[] labels);
        IFile Open(IDirectory parent, DmsFile dmsFile, ContentType contentType, Label[] labels);
        IFile Open(IConfigurationSettings settings, IFilePath path);
        IFile Open(IConfigurationSettings settings, IFilePath path, ContentType contentType);
        /// <summary>
        /// These two overloads carry an out exception parameter in addition to the returned file.
        /// </summary>
        IFile Open(IConfigurationSettings settings, IFilePath path, out global::System.Exception exception);
        IFile Open(IConfigurationSettings settings, IFilePath path, ContentType contentType, out global::System.Exception exception);
        IFile Open(IConfigurationSettings settings, string driver, string objectId, string extension);
        /// <summary>
        /// This takes the IFile of the parent eCTD namespace, which is a different type from this
        /// Dms IFile despite the shared name.
        /// </summary>
        IFile Open(IConfigurationSettings settings, VELTATIA.TRS.eCTD.Core.Interface.IFile file);
        IFile Open(IConfigurationSettings settings, ILeaf leaf);
        string Extension { get; }
        ContentType ContentType { get; }
        DmsFile Handle { get; }
        long Length { get; }
        TempFile CopyTo();
        TempFile CopyTo(bool exists);
        /// <summary>
        /// The CopyTo overloads that take a document type and next version return a DmsRendition,
        /// while the parameterless and bool overloads return a TempFile.
        /// </summary>
        DmsRendition CopyTo(IDirectory directory, DocumentType targetDocumentType, NextVersion targetVersion);
        DmsRendition CopyTo(IFilePath filePath, DocumentType targetDocumentType, NextVersion targetVersion);
        DmsRendition CopyTo(IFile target, DocumentType targetDocumentType, NextVersion targetVersion);
        string ObjectName { get; }
        StreamWriter CreateText();
        DmsRendition CopyFrom(Common.Win.IO.FileInfo file, DocumentType targetDocumentType, NextVersion targetVersion);
        void Save(DocumentType targetDocumentType, NextVersion targetVersion);
        DmsVersion Version { get; }
        Label[] Labels { get; }
        IDmsRendition CreateLink();
        DateTime CreationTime { get; }
        void Delete();
        IFilePath FilePath { get; }
        bool Exist(IConfigurationSettings settings, IFilePath path);
        /// <summary>
        /// Exist checks the settings and path it is given, not this instance's own path; this
        /// overload adds the ignoreVersionLabel flag.
        /// </summary>
        bool Exist(IConfigurationSettings settings, IFilePath path, bool ignoreVersionLabel);
        bool Exists { get; }
        Common.Win.IO.FileInfo LocalCopy { get; }
        bool IsPdf { get; }
        string Checksum { get; }
        string ApplicationVersion { get; }
        bool HasLocalCopy { get; }
        /// <summary>
        /// forcibly defaults to false, so Purge() and Purge(false) are the same call.
        /// </summary>
        void Purge(bool forcibly = false);
        string ChronicleId { get; }
        DmsFile GetFile(DmsFile file, Label[] labels);
        IFile GetFile(Label[] labels);
        string Name { get; }
        IList<DmsAttribute> Attributes { get; }
        IFilePath Path { get; }
        void InitializeLocalCopy();
        ContentType RenewContentType();
    }
}
