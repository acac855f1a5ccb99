/*
 * Exposes the children of a DMS directory as a non-generic ICollection, optionally limited to
 * entries with a given name. Each GetEnumerator call gets a new FileSystemEnumerator from an
 * injected factory. When the container builds that enumerator, its injection method logs in as the
 * directory's user and loads the folder's children from the metadata repository. MoveNext walks
 * that list, skipping entries that GetObject rejects and, when a name is set, entries whose name
 * does not match. Current wraps each raw DMS object into an IFileSystem through CreateInstance.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using log4net;
using System;
using System.Collections;
using System.Reflection;
using System.ServiceModel;
using Unity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

// ReSharper disable once CheckNamespace
namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class FileSystemCollection : ICollection
    {
        #region DI Implements
        [Dependency]
        public Func<IDirectory, string, FileSystemEnumerator> CreateFileSystemEnumerator { get; set; }

        [Dependency]
        public Func<IDirectory, FileSystemEnumerator> CreateFileSystemEnumeratorWithoutName { get; set; }
        #endregion

        #region CTOR
        public FileSystemCollection(IDirectory directory, string name)
            : this(directory)
        {
            // An empty name is stored as null, so empty and null both mean no filter in
            // GetEnumerator.
            _name = (name == string.Empty) ? null : name;
        }

        #endregion

        #region Fields
        protected readonly IDirectory _directory = null;
        protected readonly string _name = null;
        #endregion

        #region CTOR
        public FileSystemCollection(IDirectory directory)
        {
            _directory = directory;
        }
        #endregion

        #region ICollection Members
        public virtual bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public virtual int Count
        {
            get
            {
                // Runs a full enumeration, and so a fresh children query, on every call; the
                // result is not cached.
                var enumerator = GetEnumerator();
                int i = 0;
                while (enumerator.MoveNext()) i++;
                return i;
            }
        }

        public virtual void CopyTo(Array array, int index)
        {
            // Each item is cast to FileSystem and written from index upward. The array needs room
            // for Count items from index on, otherwise SetValue throws.
            foreach (FileSystem item in this)
                array.SetValue(item, index++);
        }

        public virtual object SyncRoot
        {
            get
            {
                return this;
            }
        }

        public virtual IEnumerator GetEnumerator()
        {
            return (string.IsNullOrEmpty(_name))
                ? CreateFileSystemEnumeratorWithoutName.Invoke(_directory)
                : CreateFileSystemEnumerator.Invoke(_directory, _name);
        }
        #endregion

        #region FileSystemEnumerator
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public class FileSystemEnumerator : IEnumerator
        {
            #region Fields
            [Dependency]
            public Func<IFileSystem> CreateFileSystem { get; set; }
            [Dependency]
            public Lazy<IServiceHelper> GetServiceHelper { get; set; }
            [Dependency]
            public Func<IFilePath> CreateFilePath { get; set; }
            protected IEnumerator _enumerator = null;
            private readonly string _name = null;
            private readonly IDirectory _parent = null;
            #endregion

            #region CTOR
            public FileSystemEnumerator(IDirectory parent, string name)
            {
                _parent = parent;
                _name = name;
            }

            public FileSystemEnumerator(IDirectory parent)
            {
                _parent = parent;
            }
            #endregion

            #region Implements
            /// <summary>
            /// Called by the Unity container after construction when the enumerator is resolved
            /// through it. Without that call _enumerator stays null, and MoveNext, Current and
            /// Reset throw.
            /// </summary>
            [InjectionMethod]
            public void GetFileSystemEnumerator()
            {
                try
                {
                    // The shared login user is set only when settings and user exist; otherwise it
                    // is left unchanged and only a debug line is written.
                    if (_parent.Settings?.User != null)
                    {
                        GetServiceHelper.Value.LoginService.User = _parent.Settings?.User;
                    }
                    else
                    {
                        Log.Debug($"GetFileSystemEnumerator setting is null");
                    }


                    using (IDmsMetaRepository metaRepository = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        Log.DebugFormat("GetFileSystemEnumerator get children of volume[{0}]", _parent?.Handle?.Name);
                        Log.DebugFormat("GetFileSystemEnumerator Logged Username[{0}]", metaRepository.LoggedOnUser?.UserName);
                        Log.DebugFormat("GetFileSystemEnumerator Dms Mapping Count[{0}]", metaRepository.LoggedOnUser?.DmsMappings?.Count);
                        // The children list is taken while the repository is open and kept after
                        // it is disposed; MoveNext later walks this stored enumerator.
                        _enumerator = metaRepository.FolderGetChildren(_parent.Handle).GetEnumerator();
                    }

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Handle threw exception: ", ex);
                    // Failures are logged and rethrown, so resolving the enumerator fails as a
                    // whole.
                    throw;
                }
            }

            protected virtual DmsObject GetObject()
            {
                return _enumerator.Current as DmsObject;
            }

            public virtual void Reset()
            {
                _enumerator.Reset();
            }

            public virtual object Current
            {
                get
                {
                    // Builds a new wrapper from the raw current item on every read, so two reads
                    // return two distinct objects.
                    return CreateFileSystem.Invoke().CreateInstance(_parent, (DmsObject)(_enumerator.Current));
                }
            }

            public virtual bool MoveNext()
            {
                using (IDmsMetaRepository metaRepository = GetServiceHelper.Value.GetDmsMetaRepository())
                {
                    // Entries for which GetObject returns null are skipped. With no name, the
                    // first remaining entry matches. With a name, the entry's path name is
                    // compared, ignoring case unless the repository reports its DMS repository as
                    // case-sensitive. For example, name a.doc matches A.DOC only in a
                    // case-insensitive repository.
                    while (_enumerator.MoveNext())
                    {
                        bool isCaseSensitive = false;
                        DmsObject dmsObject = GetObject();
                        if (dmsObject != null)
                        {
                            if (string.IsNullOrEmpty(_name))
                                return true;

                            isCaseSensitive = metaRepository.IsCaseSensitive(dmsObject.DmsRepositoryName);
                            IPath pathObj = CreateFilePath.Invoke().Create(dmsObject);

                            if (string.Compare(_name, pathObj.Name, !isCaseSensitive) == 0)
                                return true;
                        }
                    }
                }
                return false;
            }
            #endregion



        }
        #endregion
    }
}
