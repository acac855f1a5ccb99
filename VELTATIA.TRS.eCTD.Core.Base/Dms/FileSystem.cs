/*
 * Base for file and directory wrappers over DMS objects. Subclasses supply InternalHandle (the DMS
 * object) and InternalPath, and this class derives name, id, volume, parent and validity from
 * them. Parent and Volume are resolved lazily and cached in _parent and _volume; each prefers the
 * live DMS object and falls back to the path when no handle is available. DMS access goes through
 * repositories from the shared service helper, each opened and disposed per call. Dispose drops
 * the injected factories, so members not yet resolved can no longer be computed afterwards.
 */
using System;
using System.ServiceModel;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using log4net;
using Unity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

// ReSharper disable once CheckNamespace
namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class FileSystem : IFileSystem
    {
        #region DI Implement
        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency]
        public Func<IDirectory, DmsFile, IFile> CreateFile { get; set; }

        [Dependency]
        public Func<IDirectory, DmsFolder, IDirectory> CreateDirectoryWith2Params { get; set; }
        #endregion

        #region Fields and Properties
        [Dependency]
        public Lazy<IVolume> CreateVolume { get; set; }
        [Dependency]
        public Func<IConfigurationSettings, DmsFolder, IDirectory> CreateDirectoryWith2Params1 { get; set; }
        [Dependency]
        public Func<IDirectory> CreateDirectory { get; set; }
        private readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FileSystem));

        protected readonly IConfigurationSettings _settings = null;
        protected IVolume _volume = null;
        protected IDirectory _parent = null;
        #endregion

        #region CTOR
        public FileSystem()
        {
        }

        /// <summary>
        /// Settings are copied once from the context; a null context is rejected.
        /// </summary>
        protected FileSystem(IContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _settings = context.CurrentSettings;
        }

        protected FileSystem(IConfigurationSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// parent must be non-null: its Settings are read at once, and it also becomes the cached
        /// Parent.
        /// </summary>
        protected FileSystem(IDirectory parent)
        {
            _parent = parent;
            _settings = _parent.Settings;
        }
        #endregion

        #region IFile System
        public virtual IDirectory Parent
        {
            get
            {
                if (_parent == null)
                {
                    using (IDmsMetaRepository metaRepository = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        // A null handle, or a parent that is not a DmsFolder, leaves parent null
                        // and sends control to the path-based fallback below.
                        DmsFolder parent = InternalHandle != null ? metaRepository.ObjectGetParent(InternalHandle) as DmsFolder : null;
                        // case 1: this = vol1:/aaa/bbb/1.doc or this = vol1:/aaa/bbb
                        //     case 1-1: parent = vol1:/aaa/bbb
                        //         => get 'aaa/' as the parent
                        //     case 1-2: parent = null
                        //         => get 'aaa' as the parent
                        // case 2: this = vol1:/1.doc
                        //     case 2-1: parent = vol1:/
                        //         => get Vol1 as the parent
                        //     case 2-2: parent = null
                        //         => get Vol1 as the parent

                        if (parent == null)
                            _parent = CreateDirectory.Invoke().Create(Settings, InternalPath.Parent);
                        else
                            _parent = CreateDirectoryWith2Params1.Invoke(Settings, parent);
                    }

                }
                return _parent;
            }
        }

        public virtual void Initialize(ISubmissionBase submission)
        {
        }

        public virtual void Delete()
        {
        }

        /// <summary>
        /// Chooses the wrapper by the runtime type of obj: folders go to the directory factory and
        /// files to the file factory. The file factory's result must derive from FileSystem, or the
        /// cast throws InvalidCastException. Anything else, including null, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public IFileSystem CreateInstance(IDirectory parent, DmsObject obj)
        {
            DmsFolder objFolder = obj as DmsFolder;
            if (objFolder != null)
                return CreateDirectoryWith2Params.Invoke(parent, objFolder);
            DmsFile objFile = obj as DmsFile;
            if (objFile != null)
                return (FileSystem)CreateFile.Invoke(parent, objFile);
            throw new ArgumentOutOfRangeException();
        }

        public virtual IConfigurationSettings Settings
        {
            get
            {
                return _settings;
            }
        }

        protected virtual IPath InternalPath
        {
            get;
        }
        public virtual string Name
        {
            get
            {
                return InternalPath.Name;
            }
        }

        public virtual string FullName
        {
            get
            {
                return InternalPath.FullName;
            }
        }
       

        /// <summary>
        /// False when there is no handle or the handle has no volume. Otherwise the object is
        /// looked up again by its id in that volume, and the result is true only when the
        /// repository returns an object.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                DmsVolume volume = InternalHandle?.Volume;
                if (volume == null)
                    return false;

                // Sets the user on the shared login service before the repository is opened, so
                // the lookup runs as the settings' user. This change stays visible to other users
                // of the service helper.
                GetServiceHelper.Value.LoginService.User = _settings.User;
                DmsObject dmsObject;
                using (IDmsMetaRepository metaRepository = GetServiceHelper.Value.GetDmsMetaRepository())
                {

                    dmsObject = metaRepository.VolumeGetDmsObjectFromID(volume,
                        ObjectId);
                }
                return dmsObject != null;
            }
        }

        public virtual string ObjectId
        {
            get
            {
                // Throws NullReferenceException when there is no handle; IsValid checks the
                // handle's volume before reaching this.
                return InternalHandle.NativeObjectID;
            }
        }

        protected virtual DmsObject InternalHandle
        {
            get;
        }

        public virtual IVolume Volume
        {
            get
            {
                // Opened once, from the handle's DmsVolume when there is one, otherwise from
                // InternalPath.
                if (_volume == null)
                {
                    var dmsObject = InternalHandle;
                    DmsVolume dmsVolume = dmsObject?.Volume;

                    if (dmsVolume == null)
                        _volume = CreateVolume.Value.Open(_settings, InternalPath);
                    else
                        _volume = CreateVolume.Value.Open(_settings, dmsVolume);
                }
                return _volume;
            }
        }

        /// <summary>
        /// Releases references only. After this call, any member that still has to invoke a factory
        /// or the service helper throws NullReferenceException.
        /// </summary>
        public virtual void Dispose()
        {
            GetServiceHelper = null;
            CreateFile = null;
            CreateDirectoryWith2Params = null;
            CreateVolume = null;
            CreateDirectoryWith2Params1 = null;
            CreateDirectory = null;
            _parent = null;
            _volume = null;
        }
        #endregion
    }
}
