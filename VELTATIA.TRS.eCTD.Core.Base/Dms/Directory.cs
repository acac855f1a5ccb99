/*
 * Represents a folder in a document management repository and provides navigation, lookup,
 * creation and deletion over it. An instance is built either from a path string, which is resolved
 * to a DmsFolder on first use, or from an already-loaded DmsFolder. Most operations open a
 * metadata repository from GetServiceHelper inside a DMS timer, call one repository method against
 * Handle, log any error and rethrow it. Handle and Path are resolved lazily and cached in _folder
 * and _path, and child directories opened by name are cached in _subDirectories. The recursive
 * initialize and delete walks descend through GetFileSystems and remove directories left empty.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using Unity;
using Unity;
using log4net;
using System.Collections.Generic;
using System.IO;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Agent.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
	public class Directory : FileSystem, IDirectory
	{
		private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region Properties

		/// <summary>
		/// The factory delegates are set by the Unity container through property injection; Dispose
		/// clears them, so collection and path methods cannot be used after disposal.
		/// </summary>
		[Dependency]
		public Func<IDirectory, string, FileSystemCollection> CreateFileSystemCollectionWith2Params { get; set; }

		[Dependency]
		public Func<IDirectory, FileSystemCollection> CreateFileSystemCollectionWithParam { get; set; }

		[Dependency]
		public Func<IDirectory, string, DirectoryCollection> CreateDirectoryCollection { get; set; }

		[Dependency]
		public Func<IDirectory, DmsFolder, IDirectory> CreateDirectoryWith2Params2 {get;set;}

		[Dependency]
		public Func<IDirectory, string, FileCollection> CreateFileCollection { get; set; }

		[Dependency]
		public Func<string, IDirectoryPath> CreateDirectoryPathWith1Param { get; set; }

		[Dependency]
		public Func<FileSystemInfoUtils> CreateFileSystemInfoUtils { get; set; }

		/// <summary>
		/// When _baseDirectory is null, _directoryPath is a full path; otherwise it is a name
		/// relative to _baseDirectory. Both stay null for instances built from a DmsFolder.
		/// </summary>
		private readonly string _directoryPath = null;
		private readonly IDirectory _baseDirectory = null;
		private readonly IContext _context = null;
		
		/// <summary>
		/// Cache of subdirectories opened through Open(string), keyed by the exact name passed in,
		/// so repeated opens of one name return the same instance.
		/// </summary>
		private readonly Hashtable _subDirectories = new Hashtable();
		/// <summary>
		/// _folder and _path are filled lazily by Handle and Path, or up front by the DmsFolder
		/// constructors and InitializePath.
		/// </summary>
		private DmsFolder _folder = null;
		private IDirectoryPath _path = null;

		#endregion

		[InjectionConstructor]
		public Directory() {}

		/// <summary>
		/// Path form: path is a full path that is parsed later by Handle and Path.
		/// </summary>
		public Directory(IContext context, string path) : base(context)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (path == null) throw new ArgumentNullException("path");
			
			_context = context;
			_directoryPath = path;
		}

		/// <summary>
		/// Relative form: path is resolved against baseDirectory when Handle or Path is first read.
		/// </summary>
		public Directory(IDirectory baseDirectory, string path) : base(baseDirectory.Context)
		{
			if (baseDirectory == null) throw new ArgumentNullException("baseDirectory");
			if (path == null) throw new ArgumentNullException("path");

			_baseDirectory = baseDirectory;
			_context = _baseDirectory.Context;
			_directoryPath = path;
		}

		/// <summary>
		/// Wraps an already-loaded folder; Path then comes from InitializePath rather than from a
		/// path string.
		/// </summary>
		public Directory(IConfigurationSettings settings, DmsFolder folder) : base(settings)
		{
			_folder = folder;
		}

		public Directory(IDirectory parent, DmsFolder folder) : base(parent)
		{
			_folder = folder;
		}

		/// <summary>
		/// Called by the container after construction. For folder-based instances it fixes _path to
		/// the first entry of FullNames, so Path never falls back to _directoryPath, which is null
		/// in that case.
		/// </summary>
		[InjectionMethod]
		public void InitializePath()
		{
			if(_folder != null)
			{
				_path = CreateDirectoryPathWith1Param(_folder.FullNames[0]);
			}
		}

		#region Creation and Locating methods

		/// <summary>
		/// Returns null instead of throwing for an invalid path; otherwise creation is delegated to
		/// the volume that owns the path.
		/// </summary>
		public IDirectory Create(IConfigurationSettings settings, IDirectoryPath path)
		{
			if (!path.IsValid) return null;
			var volume = CreateVolume.Value.Open(settings, path);
			return volume.CreateDirectory(path);
		}

		/// <summary>
		/// Wrapper over Open that captures failures: it returns null and hands the exception out
		/// instead of throwing.
		/// </summary>
		public IDirectory Open(IConfigurationSettings settings, IDirectoryPath path, out Exception exception)
		{
			try
			{
				exception = null;
				return this.Open(settings, path);
			}
			catch (Exception e)
			{
				exception = e;
			}
			return null;
		}

		/// <summary>
		/// Tries a single repository lookup of the whole path below the volume first. A valid root
		/// path returns the volume's root directory before any lookup.
		/// </summary>
		public IDirectory Open(IConfigurationSettings settings, IDirectoryPath path)
		{
			// Created up front so that an invalid path and a missing folder both report the same
			// full name.
			var exception = new DirectoryNotFoundException(path.FullName);
			if(!path.IsValid) throw exception;
			var volume = CreateVolume.Value.Open(settings, path);
			var directory = volume.RootDirectory;
			if(path.IsRoot) return directory;
			string name = null;

			try
			{
				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "open"))
				{
					using (var getDMSService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						// Logs in for the target path before the repository lookup.
						volume.Login(path);
						var folder = getDMSService.VolumeGetDmsFolder(volume.Handle, path.FullNameWithoutVolume);
						if(folder == null) throw exception;
						return CreateDirectoryWith2Params1(settings, folder);
					}
				}
			}
			catch (NotImplementedException ex1)
			{
				Log.Debug("Open threw NotImplementedException", ex1);
			}

			// Reached only when the lookup threw NotImplementedException. Any other exception,
			// including the DirectoryNotFoundException for a missing folder, has already
			// propagated to the caller. The fallback walks segment by segment from the root: a
			// volume-relative part "/m1/eu/" is trimmed to "m1/eu", split into "m1" and "eu", and
			// each segment is opened in turn.
			name = path.FullNameWithoutVolume;
			name = name.Trim(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
			var names = name.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
			// Each Open throws DirectoryNotFoundException for a missing segment, so a partial path
			// is never returned.
			foreach (var dirName in names) directory = directory.Open(dirName);
			return directory;
		}
		

		/// <summary>
		/// Walks the segments with the non-throwing Open overload and returns false at the first
		/// missing segment. The root of a valid path counts as existing.
		/// </summary>
		public bool Exist(IConfigurationSettings settings, IDirectoryPath path)
		{
			if (!path.IsValid) return false;
			var volume = CreateVolume.Value.Open(settings, path);
			if (path.IsRoot) return true;
			var driverName = GetServiceHelper.Value.DmsManager.GetDriverName(volume.Handle.DmsRepositoryName);
			var directory = volume.RootDirectory;
			string name = path.FullNameWithoutVolume;
			name = name.Trim(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
			var names = name.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
			foreach (var dirName in names)
			{
				Exception ex1 = null;
				directory = directory.Open(dirName, out ex1);
				if (directory == null) return false;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// With no labels, the current version of the named document of that type is selected; with
		/// labels, the version matching the label list is selected.
		/// </summary>
		public virtual DmsVersion OpenFile(string name, DocumentType documentType, VELTATIA.TRS.WCF.DMS.Domain.Label[] labels)
		{
			try
			{
				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "OpenFile"))
				{
					using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						return new LabelHelper().IsNullOrEmpty(labels)
							? getDmsService.FolderSelectSingleCurrentVersionWithDocumentType(this.Handle, name, documentType)
							: getDmsService.FolderSelectSingleVersionLabelList(this.Handle, name, documentType, labels);
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("OpenFile threw exception: ", ex);
				throw;
			}

		}

		/// <summary>
		/// An empty name returns this directory itself. A cached subdirectory is returned before
		/// any repository call. Otherwise the folder is looked up by name under Handle, wrapped
		/// through the CreateDirectory factory, cached and returned.
		/// </summary>
		public virtual IDirectory Open(string name)
		{
			if (StringHelper.IsNullOrEmpty(name, false)) return this;
			var path = this.Path;
			path = path.Combine(name);
			
			// Failures in the cache lookup or the login are only logged at debug level, so the
			// repository lookup below still runs.
			try
			{
				var subDirectory = (Directory) _subDirectories[name];
				if(subDirectory != null) return subDirectory;
				var subPath = this.Path as DirectoryPath;
				subPath = subPath.Combine(name) as DirectoryPath;
				this.Volume.Login(subPath);
			}
			catch (Exception ex)
			{
				Log.Debug(name, ex);
			}
			using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "Open"))
			{
				using (var getService = GetServiceHelper.Value.GetDmsMetaRepository())
				{
					var folder = getService.FolderSelectSingleFolder(this.Handle, name);
					// A missing folder throws with the combined path; the out-exception overload
					// turns this into a null result.
					if(folder == null) throw new DirectoryNotFoundException(path.FullName);
					var subDirectory = (Directory) CreateDirectory().CreateInstance(this, folder);
					_subDirectories[name] = subDirectory;
					return subDirectory;
				}
			}
		}

		/// <summary>
		/// Non-throwing form of Open(string): it returns null and the captured exception on
		/// failure, and Exist relies on this.
		/// </summary>
		public virtual IDirectory Open(string name, out Exception exception)
		{
			try
			{
				exception = null;
				return Open(name);
			}
			catch (Exception ex)
			{
				exception = ex;
			}
			return null;
		}

		/// <summary>
		/// Create a 'copy' of a file and it's versions into this directory
		/// </summary>
		/// <param name="file"></param>
		/// <param name="targetDocumentType"></param>
		/// <param name="targetVersion"></param>
		public virtual void CopyFrom(VELTATIA.TRS.Common.Win.IO.FileInfo file, DocumentType targetDocumentType, NextVersion targetVersion)
		{
			// The local file is opened for reading with shared read access and uploaded as a
			// stream under its own name, with the requested document type and NextVersion. The
			// stream is closed before the repository is disposed.
			string fileName = file.Name;
			try
			{
				var folder = this.Handle;
				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "CopyFrom"))
				{
					using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							getDmsService.FolderCreateRenditionWithStream(folder, stream, fileName, targetDocumentType, targetVersion);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("CopyFrom threw exception: ", ex);
				throw;
			}
		}

		/// <summary>
		/// Logs in for the file's parent path, then asks whether this folder holds a file matching
		/// that name, document type and label set.
		/// </summary>
		public virtual bool HasFile(IFilePath finding)
		{
			try
			{
				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "HasFile - WithLabels"))
				{
					using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						this.Volume.Login(finding.Parent);
						return getDmsService.FolderContainsWithLabels(this.Handle, finding.Name, finding.DocumentType, finding.Labels);
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("HasFile threw exception: ", ex);
				throw;
			}
		}


		/// <summary>
		/// Label-free check that logs in for this directory's own path rather than the file's
		/// parent.
		/// </summary>
		public virtual bool HasFile(string name, DocumentType documentType)
		{
			try
			{
				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "HasFile"))
				{
					using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						this.Volume.Login(this.Path);
						return getDmsService.FolderContains(this.Handle, name, documentType);
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("HasFile threw exception: ", ex);
				throw;
			}
		}

		/// <summary>
		/// A null name becomes the empty string before the file collection is built; enumeration
		/// happens in the returned collection, not here.
		/// </summary>
		public virtual ICollection GetFiles(string name)
		{
			this.Volume.Login(this.Path);
			if (name == null)
			{
				name = string.Empty;
			}
			return this.CreateFileCollection(this, name);
		}

		/// <summary>
		/// Logs in for the combined sub path only when a name is given, then builds a
		/// DirectoryCollection; a null name becomes the empty string.
		/// </summary>
		public virtual ICollection GetDirectories(string name)
		{
			var path = this.Path;
			if(!string.IsNullOrEmpty(name)) path = path.Combine(name);
			this.Volume.Login(path);
			if (name == null)
			{
				name = string.Empty;
			}
			return this.CreateDirectoryCollection(this, name);
		}

        /// <summary>
        /// Initializes every child against the submission but skips util directories. A directory
        /// that is empty after its own initialization is deleted. A delete failure is reported to
        /// the submission's compile log under the DeleteDirectory key and does not stop the loop.
        /// </summary>
        public override void Initialize(ISubmissionBase submission)
        {
            foreach (IFileSystem fileSys in GetFileSystems(null))
            {
                if (fileSys is IDirectory)
                {
                    var dir = (IDirectory)fileSys;
                    // Proces /util folder separately

                    if (dir.IsUtil) continue;

                    fileSys.Initialize(submission);
                    if (dir.IsEmpty)
                    {
                        try
                        {
                            ((IFileSystem)dir).Delete();
                        }
                        catch (Exception ex)
                        {
                            Settings.Logger.CompileError(submission.Handle, ex, "Error.Compile.DeleteDirectory.Failed.1", ((IFileSystem)dir).FullName);
                        }
                    }
                }
                else fileSys.Initialize(submission);
            }
        }

		/// <summary>
		/// True when the name equals util ignoring case, for example Util or UTIL.
		/// </summary>
		public virtual bool IsUtil
		{
			get
			{
				return string.Compare(Name, "util", true) == 0;
			}
		}

		/// <summary>
		/// Builds a new file-system collection on each read and counts its entries.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return GetFileSystems(null).Count == 0;
			}
		}

		/// <summary>
		/// A null or empty name logs in for this path and uses the one-argument factory. Otherwise
		/// the name is combined into the login path and passed to the two-argument factory.
		/// </summary>
		public virtual ICollection GetFileSystems(string name = null)
		{
			var path = this.Path;
			if (name != null && name.Length > 0) path = path.Combine(name);
			this.Volume.Login(path);
			return string.IsNullOrEmpty(name)
				? this.CreateFileSystemCollectionWithParam(this)
				: this.CreateFileSystemCollectionWith2Params(this, name);
		}

		/// <summary>
		/// Depth-first: this directory's file collection comes first, then each subdirectory's
		/// collections in enumeration order. The result holds one collection per directory, not
		/// individual files.
		/// </summary>
		public virtual IEnumerable<ICollection> GetRecursiveFiles()
		{
			var collection = new List<ICollection>();
			collection.Add(GetFiles(null));
			foreach (IDirectory directory in GetDirectories(null))
			{
				collection.AddRange(directory.GetRecursiveFiles());
			}
			return collection;
		}

		/// <summary>
		/// Resolved on first read and cached. Without a base directory, the full path is split into
		/// repository, volume and directory names, the volume is opened through that repository's
		/// driver, and the folder is looked up in it. An unparseable path or an empty directory
		/// name leaves the result null, so later reads try again. With a base directory, the folder
		/// is looked up by name under the base's Handle.
		/// </summary>
		public DmsFolder Handle
		{
			get
			{
				if (_folder == null)
				{
					try
					{
						// The login service user is set from the settings before the repository is
						// opened.
						GetServiceHelper.Value.LoginService.User = _settings.User;
						using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
						{
							if (_baseDirectory == null)
							{
								string repoName = string.Empty;
								string volumeFullName = string.Empty;
								string directoryName = string.Empty;
								if (getDmsService.SplitFullName(_directoryPath, out repoName, out volumeFullName, out directoryName))
								{
									var driver = this.Context.GetDmsDriver(repoName);
									var volume = driver.OpenVolume(_settings, volumeFullName);
									if (!String.IsNullOrEmpty(directoryName))
									{
										_folder = getDmsService.VolumeGetDmsFolder(volume.Handle, directoryName);
									}

									if (_folder != null)
									{
										// Links the found folder to the handle of this directory's
										// Volume.
										_folder.Volume = this.Volume.Handle;
									}
								}
							}
							else
							{
								_folder = getDmsService.FolderSelectSingleFolder(_baseDirectory.Handle, _directoryPath);
							}
						}
					}
					catch (Exception ex)
					{
						if (Log.IsErrorEnabled) Log.Error("Handle threw exception: ", ex);
						throw;
					}
				}
				return _folder;
			}
		}

		protected override DmsObject InternalHandle
		{
			get { return _folder; }
		}

		/// <summary>
		/// Ignores labels, and returns null with the exception instead of throwing.
		/// </summary>
		public virtual DmsVersion OpenFile(string path, DocumentType documentType, out Exception exception)
		{
			try
			{
				exception = null;

				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "OpenFile"))
				{
					using (var getDmnService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						return getDmnService.FolderSelectSingleCurrentVersionWithDocumentType(this.Handle, path, documentType);
					}
				}
			}
			catch (Exception ex)
			{
				exception = ex;
			}
			return null;
		}

		/// <summary>
		/// Builds a fresh array on every read. Each DmsFile child is wrapped through CreateFile,
		/// and every other child is wrapped as a directory through CreateDirectoryWith2Params2.
		/// </summary>
		public virtual DmsObject[] Children
		{
			get
			{
				try
				{
					using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "Children"))
					{
						using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
						{
							var list = new ArrayList();
							var dmsObjects = getDmsService.FolderGetChildren(this.Handle);
							foreach (var dmsOb in dmsObjects)
							{
								if (dmsOb is DmsFile) list.Add(CreateFile(this, dmsOb as DmsFile));
								else list.Add(CreateDirectoryWith2Params2(this, dmsOb as DmsFolder));
							}
							return (DmsObject[])list.ToArray(typeof(DmsObject));
						}
					}
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Children threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Returns null when the repository hands back no folder.
		/// </summary>
		public virtual IDirectory CreateFolder(string name)
		{
			try
			{
				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "CreateFolder"))
				{
					using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						var folder = getDmsService.FolderCreateFolder(this.Handle, name);
						return (folder == null) ? null : CreateDirectoryWith2Params1(this._settings, folder);
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("CreateFolder threw exception: ", ex);
				throw;
			}
		}

		/// <summary>
		/// A null or empty path, as judged by StringHelper, returns this directory. Otherwise the
		/// method logs in for the combined sub path and creates the folder under Handle.
		/// </summary>
		public virtual IDirectory CreateSubDirectory(string path)
		{
			var manager = GetServiceHelper.Value.DmsManager;
			var ignoreCase = StringHelper.IsNullOrEmpty(path, true);
			if (ignoreCase) return this;
			try
			{
				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "CreateSubDirectory"))
				{
					using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						var subPath = this.Path.Combine(path);
						this.Volume.Login(subPath);
						var folder = getDmsService.FolderCreateFolder(this.Handle, path);
						return base.CreateDirectoryWith2Params1(this.Settings, folder);
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("CreateSubDirectory threw exception: ", ex);
				throw;
			}
		}

		/// <summary>
		/// Deletes this folder through the repository with the flag argument set to true.
		/// </summary>
		public override void Delete()
		{
			try
			{
				using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "Delete"))
				{
					using (var getDmsService = GetServiceHelper.Value.GetDmsMetaRepository())
					{
						getDmsService.FolderDelete(this.Handle, true);
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
				throw;
			}
		}

		/// <summary>
		/// Built on first read: a full path string is parsed by the factory, while a relative name
		/// is combined onto the base directory's Path.
		/// </summary>
		public IDirectoryPath Path
		{
			get
			{
				if (_path == null)
				{
					_path = _baseDirectory == null
						? CreateDirectoryPathWith1Param(_directoryPath)
						: _baseDirectory.Path.Combine(_directoryPath);
				}
				return _path;
			}
		}

		public IContext Context
		{
			get { return _context; }
		}


		protected override IPath InternalPath
		{
			get { return this.Path; }
		}

        /// <summary>
        /// Depth-first walk with no util skip: each subdirectory is emptied before its own
        /// emptiness is checked, so empty branches are removed from the bottom up. Files are passed
        /// to Initialize, and delete failures are logged against the submission.
        /// </summary>
        public void DeleteSubItems(ISubmissionBase submission)
        {
            foreach (IFileSystem fileSys in GetFileSystems(null))
            {
                if (fileSys is IDirectory)
                {
                    var dir = (IDirectory)fileSys;
                    dir.DeleteSubItems(submission);
                    if (dir.IsEmpty)
                    {
                        try
                        {
                            ((IFileSystem)dir).Delete();
                        }
                        catch (Exception ex)
                        {
                            Settings.Logger.CompileError(submission.Handle, ex, "Error.Compile.DeleteDirectory.Failed.1", ((IFileSystem)dir).FullName);
                        }
                    }
                }
                else fileSys.Initialize(submission);
            }
        }

		/// <summary>
		/// Delete this and all subdirectories.
		/// </summary>

        public void DeleteRecursively(ISubmissionBase submission)
        {
            // Empties the subitems first; this directory is deleted only if nothing remains, and a
            // failure is logged against the submission rather than thrown.
            DeleteSubItems(submission);
            if (IsEmpty)
            {
                try
                {
                    Delete();
                }
                catch (Exception ex)
                {
                    Settings.Logger.CompileError(submission.Handle, ex, "Error.Compile.DeleteDirectory.Failed.1", FullName);
                }
            }
        }


		/// <summary>
		/// Delete this and all subdirectories.
		/// </summary>
		public void DeleteRecursivelyImport(ISubmissionBase submission)
		{
			// Import variant: same order as DeleteRecursively, but delete failures go only to the
			// class log.
			DeleteSubItemsImport(submission);
			if (IsEmpty)
			{
				try
				{
					Delete();
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("DeleteRecursivelyImport threw exception: ", ex);
				}
			}
		}

		/// <summary>
		/// Delete all files and subdirectories under this directory.
		/// </summary>
		public void DeleteSubItemsImport(ISubmissionBase submission)
		{
			// Casts children to the concrete Directory and File types to reach the import-specific
			// methods. Files get InitializeImport, and emptied subdirectories are deleted.
			foreach (IFileSystem fileSys in GetFileSystems(null))
			{
				if (fileSys is IDirectory)
				{
					var directory = fileSys as Directory;
					directory.DeleteSubItemsImport(submission);
					if (directory.IsEmpty)
					{
						try
						{
							directory.Delete();
						}
						catch (Exception ex)
						{
							if (Log.IsErrorEnabled) Log.Error("DeleteSubItemsImport threw exception: ", ex);
						}
					}
				}
				else
				{
					var file = fileSys as File;
					file.InitializeImport(submission);
				}
			}
		}

		/// <summary>
		/// Drops the injected factories and the cached folder and path before base disposal.
		/// </summary>
		public override void Dispose()
		{
			CreateFileSystemCollectionWith2Params = null;
			CreateFileSystemCollectionWithParam = null;
			CreateDirectoryCollection = null;
			CreateDirectoryWith2Params2 = null;
			CreateFileCollection = null;
			CreateDirectoryPathWith1Param = null;
			CreateFileSystemInfoUtils = null;
			_folder = null;
			_path = null;
			base.Dispose();
		}
	}
}
