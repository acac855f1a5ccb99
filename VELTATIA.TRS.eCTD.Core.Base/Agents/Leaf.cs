/*
 * Wraps one stored leaf record (the ILeafObject exposed as Handle) and its submission, and exposes
 * the leaf's attributes, labels, rendition file, parent folder, top-level comments and
 * compile-enabled state. Unity fills the factory delegates by property injection, and the agent
 * objects for folders, files and comments are built through them. A leaf must be set up through
 * the two-argument constructor or through the parameterless constructor followed by
 * InitializeData, because nearly every member reads Handle or Submission. The file service,
 * folder, file, enabled flag and xlink type are computed lazily and then cached per instance. A
 * simple pointer leaf with no rendition of its own borrows the rendition of the leaf it
 * references.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Model;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Unity;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using log4net;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using IComment = VELTATIA.TRS.eCTD.Core.Interface.Agents.IComment;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.IFile;
using IModel = VELTATIA.TRS.eCTD.Core.Interface.Model;
using IDms = VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using INode = VELTATIA.TRS.Common.Core.Interface.INode;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{


    /// <summary>
    /// Most members are virtual and read the record through Handle, so a subclass can change where
    /// the data comes from by overriding that one property.
    /// </summary>
    public class Leaf : ILeaf
    {
        #region Dependencies

        /// <summary>
        /// Unity injects this factory after construction; Folder uses it for every parent folder
        /// type except NodeExtension.
        /// </summary>
        [Dependency]
        public Func<IFolderObject, ISubmissionBase, IFolder> AgentFolderFromCoreFolder { get; set; }
        /// <summary>
        /// Folder uses this factory only when the parent folder's type is NodeExtension.
        /// </summary>
        [Dependency]
        public Func<IFolderObject, ISubmissionBase, NodeExtension> NodeExtionFromCoreFolder { get; set; }
        /// <summary>
        /// File calls this factory once a rendition has been found, either the leaf's own or that
        /// of its referenced leaf.
        /// </summary>
        [Dependency]
        public Func<ILeaf, IDmsRendition, IFile> CreateFileInstance { get; set; }
        /// <summary>
        /// Receives one root comment together with the whole comment array of the leaf, so the
        /// built comment object has the full list available.
        /// </summary>
        [Dependency]
        public Func<ILeaf, VELTATIA.TRS.Common.Core.Interface.IComment, VELTATIA.TRS.Common.Core.Interface.IComment[], IComment> AgentCommentObject { get; set; }

        /// <summary>
        /// Labels invokes this factory each time it has to load a referenced leaf's rendition by
        /// key.
        /// </summary>
        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionLogic { get; set; }

        [Dependency]
        public Func<IDms.IFile> GetFileService
        { get; set; }

        private IDms.IFile _fileService;
        /// <summary>
        /// Calls the factory on first use and keeps the result. If the factory is not injected, the
        /// getter returns null and tries again on the next access.
        /// </summary>
        protected IDms.IFile FileService
        {
            get
            {
                if (_fileService is not null)
                    return _fileService;
                if (GetFileService is not null)
                {
                    _fileService = GetFileService();
                }

                return _fileService;
            }

        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Copied from the submission by the constructor or InitializeData, and read by Settings
        /// and Enabled.
        /// </summary>
        protected IConfigurationSettings _settings = null;
        private ISubmissionBase _submission = null;

        /// <summary>
        /// Backing record for Handle. It stays null after the parameterless constructor until
        /// InitializeData runs.
        /// </summary>
        protected ILeafObject _leaf = null;
        /// <summary>
        /// ApplicationVersion and XlinkType fall back to null, a no-op or "simple" while this
        /// element is null.
        /// </summary>
        protected readonly XmlElement _xmlElement = null;

        /// <summary>
        /// SetReference sets this flag on the target leaf, not on the leaf that makes the call.
        /// </summary>
        private bool _referenceValid = false;
        private string _xlinkType = string.Empty;
        private bool _needToBeCompiled = true; // by default
        /// <summary>
        /// Backing field for FileModel only. It is separate from _file, which the File property
        /// resolves.
        /// </summary>
        private IModel.IFile file;
        #endregion

        #region Constructors
        /// <summary>
        /// Used by the Unity container, and leaves submission, settings and leaf null until
        /// InitializeData is called.
        /// </summary>
        [InjectionConstructor]
        public Leaf()
        {
        }


        /// <summary>
        /// Throws NullReferenceException, not ArgumentNullException, when either argument is null.
        /// </summary>
        public Leaf(ISubmissionBase submission, ILeafObject leaf)
        {
            if (submission is null)
                throw new NullReferenceException("Submission is null");
            if (leaf is null)
                throw new NullReferenceException("Leaf is null");

            this._submission = submission;
            _settings = _submission.Settings;

            this._leaf = leaf;
        }
        #endregion

        #region Protected Properties & Fields
        /// <summary>
        /// Filled on first access to Folder and reused afterwards.
        /// </summary>
        protected IFolder _folder = null;

        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The two flags cache the result of Enabled. Once _enabledCached is true, later changes to
        /// Status or to the compile options have no effect.
        /// </summary>
        protected bool _enabledCached = false;
        protected bool _enabled = true;
        #endregion

        /// <summary>
        /// Returns only top-level comments, those whose ParentKey is 0, each wrapped through
        /// AgentCommentObject. A leaf with no comments yields an empty array.
        /// </summary>
        protected virtual IComment[] Comments
        {
            get
            {
                int length = Handle.Comments.Count();
                var arr = new ArrayList(length);
                for (int i = 0; i < length; i++)
                {
                    if (Handle.Comments[i].ParentKey == 0)
                        arr.Add(AgentCommentObject(this, Handle.Comments[i], Handle.Comments));
                }
                return (IComment[])arr.ToArray(typeof(IComment));
            }
        }

        #region Non-Core Properties
        public virtual IConfigurationSettings Settings
        {
            get
            {
                return _settings;
            }
        }

        public virtual bool ReferenceValid
        {
            get
            {
                return _referenceValid;
            }
            set
            {
                _referenceValid = value;
            }
        }
        #endregion

        #region Core Attributes

        /// <summary>
        /// Uses the labels of the rendition version. A simple pointer with no rendition, no
        /// rendition key and a positive reference key loads the referenced leaf and fetches its
        /// rendition by key. If still nothing is found, the result is a one-element array holding
        /// LabelHelper's current label.
        /// </summary>
        public virtual Label[] Labels
        {
            get
            {
                IDmsRendition dmsRendition = Handle.DmsRendition;

                if (Handle.LeafType == LeafType.SimplePointer && dmsRendition is null)
                {
                    if (Handle.DmsRenditionKey == 0 && Handle.ReferenceLeafNodeKey > 0)
                    {
                        ILeafObject refDmsLeaf = Handle.GetLeafObject(Handle.ReferenceLeafNodeKey);
                        if (refDmsLeaf is not null)
                            dmsRendition = GetDmsRenditionLogic().GetByRenditionKey(refDmsLeaf.DmsRenditionKey);
                    }
                }
                return dmsRendition is null ? new[] { new LabelHelper().Current } : dmsRendition.Version.Labels;
            }
        }

        /// <summary>
        /// The setter does nothing when the value is unchanged; otherwise it writes the checksum
        /// and persists the record at once through UpdateDb.
        /// </summary>
        public virtual string Checksum
        {
            get
            {
                return Handle.Checksum;
            }
            set
            {
                if (Handle.Checksum == value)
                    return;

                Handle.Checksum = value;
                Handle.UpdateDb();
            }
        }

        /// <summary>
        /// The setter only changes the in-memory record, and Save must be called to persist it. The
        /// getter logs any exception from the record and returns an empty string instead.
        /// </summary>
        public virtual string HRef
        {
            set
            {
                Handle.HRef = value;
            }

            get
            {
                try
                {
                    return Handle.HRef;
                }
                catch (Exception e)
                {
                    Log.Error($"HRef throw exception: ", e);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// A null or empty href is returned unchanged. Otherwise the path is built as
        /// application/submission/href before it is canonicalised and lower-cased. For example,
        /// application "A", submission "0001" and href "m1/X.pdf" give "A/0001/m1/X.pdf" before
        /// those two steps.
        /// </summary>
        public virtual string FullHRef
        {
            get
            {
                string href = HRef;
                if (StringHelper.IsNullOrEmpty(href))
                    return href;

                var sub = Submission;
                return Path.Canonicalize($"{sub.Application.Name}/{sub.Name}/{HRef}").ToLower();
            }
        }

        public virtual string Id
        {
            get
            {
                return Handle.LeafID;
            }
        }

        /// <summary>
        /// The application argument is not used; the stored modified-file id is returned as is.
        /// </summary>
        public virtual string GetModifiedFileId(IApplicationBase application)
        {
            return Handle.ModifiedFileID;
        }

        public virtual string Type
        {
            get
            {
                return Handle.InfoType;
            }
        }

        public virtual string Title
        {
            get
            {
                return Handle.Title;
            }
        }

        public virtual string ModifiedFile
        {
            get
            {
                return Handle.ModifiedFile;
            }

            set
            {
                Handle.ModifiedFile = value;
            }
        }

        public virtual Operation Operation
        {
            get
            {
                return Handle.Operation;
            }
        }

        /// <summary>
        /// The getter returns null when there is no element or the attribute is absent. The setter
        /// writes only when an element exists.
        /// </summary>
        public virtual string ApplicationVersion
        {
            get
            {
                if (_xmlElement is not null && _xmlElement.HasAttribute(AttributeName.applicationVersion))
                    return _xmlElement.GetAttribute(AttributeName.applicationVersion);
                return null;
            }

            set
            {
                if (_xmlElement is not null)
                    _xmlElement.SetAttribute(AttributeName.applicationVersion, value);
            }
        }

        /// <summary>
        /// The first non-empty attribute value read is cached in _xlinkType. While none is found,
        /// the getter returns "simple" without caching it, so the element is checked again on each
        /// call.
        /// </summary>
        public virtual string XlinkType
        {
            get
            {
                if (string.IsNullOrEmpty(_xlinkType))
                {
                    if (_xmlElement is not null && _xmlElement.HasAttribute(AttributeName.xlink_Type))
                    {
                        _xlinkType = _xmlElement?.GetAttribute(AttributeName.xlink_Type);
                    }
                }

                return string.IsNullOrEmpty(_xlinkType) ? "simple" : _xlinkType;
            }

            set
            {
                if (_xmlElement is not null)
                {
                    _xmlElement.SetAttribute(AttributeName.xlink_Type, value);
                }
            }
        }

        /// <summary>
        /// Reading this property resolves File, which may create the file instance, and it returns
        /// null when no rendition can be found.
        /// </summary>
        public virtual string DmsFileObjectId
        {
            get
            {
                return File is null ? null : File.DmsFile.ObjectId;
            }
        }

        /// <summary>
        /// The base validation accepts every leaf and writes nothing to the logger.
        /// </summary>
        public virtual bool Validate(IRegional regional, ILogger logger)
        {
            return true;
        }
        #endregion

        public virtual string RegionalName
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsElneren
        {
            get
            {
                return _leaf.IsElneren;
            }
        }

        public virtual string Version
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual ISubmissionBase Submission
        {
            get
            {
                return _submission;
            }
        }

        /// <summary>
        /// Uses the submission's hash algorithm name first, then the appSettings key "&lt;runtime
        /// type full name&gt;.DefaultChecksumType", and finally "md5". Because the key uses
        /// GetType, a subclass reads its own key.
        /// </summary>
        public virtual string ChecksumType
        {
            get
            {
                string csType = Submission.Handle.HashAlgorithmName;

                // Check web confiurations if Application.ChecksumType is not set
                if (string.IsNullOrEmpty(csType))
                {
                    csType = System.Configuration.ConfigurationManager.AppSettings[$"{this.GetType().FullName}.DefaultChecksumType"];
                }

                return StringHelper.IsNullOrEmpty(csType) ? "md5" : csType;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool NeedToBeCompiled
        {
            get
            {
                return _needToBeCompiled;
            }
            set
            {
                _needToBeCompiled = value;
            }
        }

        public virtual IFolderNode FolderNode
        {
            get
            {
                return Handle.ParentFolder;
            }
        }

        /// <summary>
        /// A plain stored value that no other member of this class reads or sets.
        /// </summary>
        public virtual IModel.IFile FileModel
        {
            get
            {
                return file;
            }
            set
            {
                file = value;
            }
        }

        public virtual ILeafObject Handle
        {
            get
            {
                return _leaf;
            }
        }

        /// <summary>
        /// Built once from the parent folder record. The folder type decides which injected factory
        /// creates the agent folder.
        /// </summary>
        public virtual IFolder Folder
        {
            get
            {
                if (_folder is null)
                {
                    if (Handle.ParentFolder.FolderType == FolderType.NodeExtension)
                    {
                        _folder = NodeExtionFromCoreFolder(Handle.ParentFolder, Submission);
                    }
                    else
                    {
                        _folder = AgentFolderFromCoreFolder(Handle.ParentFolder, Submission);
                    }
                }

                return _folder;
            }
        }

        /// <summary>
        /// Reports Unspecified when no leaf record is set, and ignores writes in that case. Writes
        /// are not persisted until Save.
        /// </summary>
        public LeafStatus Status
        {
            get
            {
                if (_leaf is null)
                    return LeafStatus.Unspecified;
                return _leaf.LeafNodeStatus;
            }
            set
            {
                if (_leaf is not null)
                    _leaf.LeafNodeStatus = value;
            }
        }

        /// <summary>
        /// Bits 1, 2, 4, 8 and 16 of CompileDocuments enable modules M1 to M5 for leaves with a
        /// status, and bits 256 to 4096 do the same for leaves whose status is Unspecified. Other
        /// modules are always enabled. For example, options 261 (256+4+1) enable an Unspecified M1
        /// leaf and an M3 leaf with a status, but not an M2 leaf with a status (261 &amp; 2 = 0).
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                if (!_enabledCached)
                {
                    var leafStatus = Status;
                    var moduleName = _leaf.Module;

                    // The initial zero is overwritten at once by the job's option mask.
                    uint compileOptions = 0;
                    compileOptions = Settings.Job.Options.CompileDocuments;

                    if (leafStatus == LeafStatus.Unspecified)
                    {
                        switch (moduleName)
                        {
                            case Modules.M1:
                                this._enabled = (compileOptions & 256u) == 256u;
                                break;
                            case Modules.M2:
                                this._enabled = (compileOptions & 512u) == 512u;
                                break;
                            case Modules.M3:
                                this._enabled = (compileOptions & 1024u) == 1024u;
                                break;
                            case Modules.M4:
                                this._enabled = (compileOptions & 2048u) == 2048u;
                                break;
                            case Modules.M5:
                                this._enabled = (compileOptions & 4096u) == 4096u;
                                break;
                            default:                                
                                this._enabled = true;
                                break;
                        }
                    }
                    else
                    {
                        switch (moduleName)
                        {
                            case Modules.M1:
                                this._enabled = (compileOptions & 1u) == 1u;
                                break;
                            case Modules.M2:
                                this._enabled = (compileOptions & 2u) == 2u;
                                break;
                            case Modules.M3:
                                this._enabled = (compileOptions & 4u) == 4u;
                                break;
                            case Modules.M4:
                                this._enabled = (compileOptions & 8u) == 8u;
                                break;
                            case Modules.M5:
                                this._enabled = (compileOptions & 16u) == 16u;
                                break;
                            default:
                                this._enabled = true;
                                break;
                        }
                    }

                    _enabledCached = true;
                }

                return _enabled;
            }
        }

        /// <summary>
        /// Serialises the lazy creation in File so that concurrent readers create at most one file
        /// instance.
        /// </summary>
        private readonly object _lockedObject = new object();
        protected IFile _file = null;

        /// <summary>
        /// Looks for the leaf's own rendition and, for a simple pointer, falls back to the
        /// ReferenceLeaf's rendition. If neither exists, _file stays null and the lookup runs again
        /// on the next access.
        /// </summary>
        public virtual IFile File
        {
            get
            {
                lock (_lockedObject)
                {
                    if (_file is null)
                    {
                        IDmsRendition dmsRendition = Handle.DmsRendition;
                        if (dmsRendition is null)
                        {
                            // This follows ReferenceLeaf directly, whereas Labels looks the
                            // referenced leaf up by ReferenceLeafNodeKey and loads its rendition
                            // by key.
                            if (Handle.LeafType == LeafType.SimplePointer)
                            {
                                var refLeaf = Handle.ReferenceLeaf;
                                if (refLeaf is not null)
                                    dmsRendition = refLeaf.DmsRendition;
                            }
                        }
                        if (dmsRendition is not null)
                            _file = CreateFileInstance(this, dmsRendition);
                    }
                }

                return _file;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// True only for the Final status; when no leaf record is set, Status is Unspecified, so
        /// the result is false.
        /// </summary>
        public virtual bool IsFinalized
        {
            get
            {
                return Status == LeafStatus.Final;
            }
        }

        public virtual string InfoType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Null when no leaf record is set; otherwise the name of the LeafType enum value.
        /// </summary>
        public virtual string TypeLeaf
        {
            get { return _leaf?.LeafType.ToString(); }
        }

        #region Methods
        /// <summary>
        /// Persists in-memory changes such as HRef, ModifiedFile and Status. Checksum already
        /// persists on its own.
        /// </summary>
        public virtual void Save()
        {
            Handle.UpdateDb();
        }


        /// <summary>
        /// The public overload always asks for validation.
        /// </summary>
        public virtual void SetReference(ILeaf target)
        {
            SetReference(target, true);
        }

        /// <summary>
        /// Does nothing when this leaf has no reference key. On success, the target is marked valid
        /// and given the key that was found, in memory only.
        /// </summary>
        protected virtual void SetReference(ILeaf target, bool validate)
        {
            if (Handle.ReferenceLeafNodeKey == 0)
                return;

            if (ValidateReference(target, validate, out var refKey))
            {
                target.ReferenceValid = true;
                target.Handle.ReferenceLeafNodeKey = refKey;
            }
        }

        public virtual bool ValidateReference(ILeaf target, bool validate, out long refKey)
        {
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// Works on the leaf argument, not on this instance. It takes the parent of the configured
        /// application path, adds the leaf's application and submission names, then resolves the
        /// href with the document type and labels. It returns false when no application path is
        /// configured.
        /// </summary>
        public virtual bool Exists(IConfigurationSettings settings, VELTATIA.TRS.Common.Core.Interface.ILeaf leaf, DocumentType documentType)
        {
            var appPath = settings.ApplicationPath;

            if (appPath is null)
                return false;
            var subPath = leaf.Submission;
            var appToCombine = subPath.Application;
            appPath = appPath.Parent.Combine(appToCombine.Name);
            var subPathToCombine = appPath.Combine(subPath.Name);
            var dmsRendition = ((INode)leaf).DmsRendition;
            // Only the first label of the rendition version is used; without a rendition,
            // LabelHelper's current label is used.
            var labels = dmsRendition == null ? new[] { new LabelHelper().Current } : new[] { dmsRendition.Version.Labels[0] };
            var filePath = subPathToCombine.Combine(leaf.HRef, true, documentType, labels);

            // The existence check goes through the lazily created FileService, so GetFileService
            // must be injected before this call.
            return FileService.Exist(settings, filePath);
        }
        /// <summary>
        /// Added for xCTD, because in where the Leaf object is initiated (in Module object), there is no reference to ApplicationBase
        /// </summary>
        public virtual void InitializeData(ISubmissionBase submission, ILeafObject leaf)
        {
            // Applies the same null checks as the two-argument constructor. Cached folder, file
            // and enabled values from an earlier leaf are not cleared when this runs again.
            if (submission is null)
                throw new NullReferenceException("Submission is null");
            if (leaf is null)
                throw new NullReferenceException("Leaf is null");

            this._submission = submission;
            _settings = _submission.Settings;

            this._leaf = leaf;
        }


    }
}
