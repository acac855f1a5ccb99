using System;
using System.Collections.Generic;

using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;

using VELTATIA.TRS.Common.Utility.Helper;
using System.IO;

using log4net;

using System.Reflection;
using Unity;

using IDmsFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	/// Default eCTD File implementation.
	/// </summary>
	public class File : IFile
	{
		#region Injection

		/// <summary>
		/// Creates a file instance.
		/// </summary>
		/// <value>Gets the create file instance.</value>
		[Dependency]
		public Func<IDmsFile> CreateFileInstance { get; set; } = null;

		/// <summary>
		/// Creates a dms document instance.
		/// </summary>
		/// <value>The create dms document instance.</value>
		[Dependency]
		public Func<IDmsDocument> DmsDocumentObject { get; set; } = null;

		/// <summary>
		/// Creates a dms version instance.
		/// </summary>
		/// <value>The create dms version instance.</value>
		[Dependency]
		public Func<IDmsVersion> DmsVersionObject { get; set; } = null;

		/// <summary>
		/// Creates a dms rendition instance.
		/// </summary>
		/// <value>The create dms rendition instance.</value>
		[Dependency]
		public Func<IDmsRendition> DmsRenditionObject { get; set; } = null;

		/// <summary>
		/// Creates a IFile instance.
		/// </summary>
		/// <value>The create IFile instance.</value>
		[Dependency]
		public Func<ILeaf, IDmsRendition, IFile> FileObject { get; set; } = null;

		/// <summary>
		/// Gets the service helper.
		/// </summary>
		/// <value>The get service helper.</value>
		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; } = null;

		#endregion

		#region fields directly in instance

		/// <summary>
		/// The settings
		/// </summary>
		protected readonly IConfigurationSettings _settings = default(IConfigurationSettings);

		/// <summary>
		/// The DMS file
		/// </summary>
		private IDmsFile _dmsFile = default(IDmsFile);

		/// <summary>
		/// The lock object guarding the DMS file creation
		/// </summary>
		private readonly object lockedObject = new object();
		#endregion

		#region DI parameter

		/// <summary>
		/// The leaf
		/// </summary>
		protected readonly ILeaf _leaf = default(ILeaf);

		/// <summary>
		/// The file
		/// </summary>
		protected readonly IDmsRendition _file = default(IDmsRendition);
		#endregion

		#region Properties and constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="File"/> class.
		/// </summary>
		/// <param name="leaf">The i leaf.</param>
		/// <param name="file">The file.</param>
		public File( ILeaf leaf, IDmsRendition file )
		{
			// The leaf must not be null; its settings are captured once here and used for every
			// later DMS open and copy.
			_leaf = leaf;
			_settings = _leaf.Settings;
			_file = file;
		}

		/// <summary>
		///		Gets the leaf.
		/// </summary>
		/// <value>The leaf.</value>
		public virtual ILeaf Leaf
		{
			get
			{
				return _leaf;
			}
		}

		/// <summary>
		///		Gets the DMS file.
		/// </summary>
		/// <value>The DMS file.</value>
		public virtual IDmsFile DmsFile
		{
			get
			{
				// Double-checked lock: the DMS file is opened at most once per instance. The inner
				// test stops a second Open when two threads both pass the outer test.
				if (_dmsFile == null)
				{
					lock (lockedObject)
					{
						if (_dmsFile == null)
							_dmsFile = CreateFileInstance().Open(_settings, this);
					}
				}

				return _dmsFile;
			}
		}

        /// <summary>
        /// Determines whether this instance can clone a file.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is clonable; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanClone
        {
            get
            {
                // Without a rendition handle there is nothing to copy, so Clone returns this
                // instance unchanged.
                if (Handle == null)
                    return false;
                return true;
            }
        }

		/// <summary>
		/// Gets the chronicle id of living instance.
		/// </summary>
		/// <value>The chronicle id.</value>
		public virtual string ChronicleId
		{
			get
			{
				// Requires a handle whose version and document are loaded; no null check is made
				// here.
				return Handle.Version.Document.InitialID;
			}
		}

		/// <summary>
		/// Gets the type of the content.
		/// </summary>
		/// <value>The type of the content.</value>
		public ContentType ContentType
		{
			get
			{
				return new ContentType(Handle.ContentType);
			}
		}

		/// <summary>
		/// Gets the driver.
		/// </summary>
		/// <value>The driver.</value>
		public string Driver
		{
			get
			{
				return Handle.Version.Document.Dms;
			}
		}
		#endregion Properties

		#region methods

		/// <summary>
		///		Clones a file to the given eCTD leaf.
		/// </summary>
		/// <param name="leaf">The eCTD to clone to.</param>
		/// <param name="targetDocumentType"></param>
		/// <returns>The new IFile instance.</returns>
		public virtual IFile Clone( ILeaf leaf, DocumentType targetDocumentType )
		{
			// Defaults to this, so a file that cannot be cloned still gets its own handle assigned
			// to the target leaf below.
			IFile result = this;
			if (CanClone)
			{
				// Target folder is DmsCopyPath/application name/submission name, e.g. copy root +
				// "App1" + "0003".
				IDirectoryPath copyPath = _settings.DmsCopyPath;
				copyPath = copyPath.Combine(leaf.Submission.Application.Name);
				copyPath = copyPath.Combine(leaf.Submission.Name);
				string href = leaf.HRef;
				// Only for the "File System" driver, the href's extension is replaced with the
				// rendition's content type when they differ, e.g. "m1/cover.doc" with content type
				// "pdf" becomes "m1/cover.pdf".
				if (Driver.Equals("File System"))
				{
					if (!StringHelper.Equals(Path.GetExtension(href).TrimStart(new char[] { '.' }), Handle.ContentType, true, true, true))
					{
						href = Path.ChangeExtension(href, "." + Handle.ContentType);
					}
				}
				IFilePath targetPath = copyPath.Combine( href, true, targetDocumentType, leaf.Labels );
				IDmsMetaRepository metaRepo;
				IDmsFile docFile = DmsFile;
				DmsRendition newTarget;
				DmsFile targetFile;
				DmsVersion targetVersion;
				DmsVolume targetVolume;
				// The repository is used only for the copy and the lookups. The volume is read
				// before it is disposed.
				using (metaRepo = GetServiceHelper().GetDmsMetaRepository())
				{
					newTarget = docFile.CopyTo(targetPath, targetDocumentType, _settings.TargetVersion);
					targetFile = metaRepo.RenditionGetFile(newTarget);
					targetVersion = metaRepo.FileGetVersion(targetFile);
					targetVolume = targetVersion.Volume;
				}
				// init document
				string driverName = GetServiceHelper().DmsManager.GetDriverName(targetVolume.DmsRepositoryName);
				string volumeName = targetVolume.Name;
				string initialId = targetVersion.InitialID;
				IDmsDocument document = DmsDocumentObject();
				IDmsVersion version = DmsVersionObject();
				IDmsRendition rendition = DmsRenditionObject();
				// Document, version and rendition records are only inserted when no record exists
				// for this driver, volume and initial id. Otherwise the existing ones are reused.
				IDmsDocument existingDoc = document.GetDmsDocumentByContent(driverName, volumeName, initialId);
				if (existingDoc == null)
				{
					document.Dms = driverName;
					document.Volume = volumeName;
					document.InitialID = initialId;
					document.ReferencePath = targetFile.FullPath;
					document.CreationDate = newTarget.CreationTime;
					document.Name = targetFile.Name;
					document.InsertDb();

					// Each child row needs its parent's ID, so the document must be inserted
					// before the version, and the version added before the rendition.
					version.DmsDocumentKey = document.ID;
					version.VersionId = targetVersion.NativeObjectID;
					version.VersionLabel = targetFile.VersionLabel;
					version.UpdatedDate = targetFile.LastWriteTime;

					version = document.AddVersion(version);

					rendition.DmsVersionKey = version.ID;
					rendition.ContentType = newTarget.ContentType.Value;
					rendition.IsPrimaryRendition = newTarget.IsPrimary;

					// int.MaxValue marks an unknown page count; the rendition then keeps its
					// default.
					if (newTarget.PageCount != int.MaxValue)
					{
						rendition.PageCount = newTarget.PageCount;
					}

					rendition = version.AddRendition(rendition);
				}
				else
				{
					// get version
					foreach (IDmsVersion v in existingDoc.DmsVersions)
					{
						// Versions match on label ignoring case. If none matches, the new instance
						// created above is kept.
						if (v.DmsDocumentKey.Value == existingDoc.ID && v.VersionLabel.ToLower() == targetFile.VersionLabel.ToLower())
						{
							version = v;
							break;
						}
					}
					// get rendition
					foreach (IDmsRendition r in version.DmsRenditions)
					{
						// A rendition with a null content type never matches here.
						if (r.DmsVersionKey.Value == version.ID && r.ContentType?.ToLower() == newTarget.ContentType.Value.ToLower())
						{
							rendition = r;
							break;
						}
					}
				}
				result = FileObject(leaf, rendition);
			}
			// The target leaf's rendition is always reassigned, whether or not a copy was made.
			leaf.Handle.DmsRendition = result.Handle;
			return result;
		}
		#endregion

		#region dispose

		public void Dispose()
		{
			// Disposes the lazily opened DMS file and the rendition given to the constructor, then
			// drops the factories, so the instance cannot clone again.
			_dmsFile?.Dispose();
			_file?.Dispose();

			CreateFileInstance = null;
			DmsDocumentObject = null;
			DmsVersionObject = null;
			DmsRenditionObject = null;
			FileObject = null;
			GetServiceHelper = null;
		}

		#endregion dispose

		#region Handle
		/// <summary>
		///		Gets the handle.
		/// </summary>
		/// <value>The handle.</value>
		public virtual IDmsRendition Handle
		{
			get
			{
				return _file;
			}
		}
		#endregion

		#region static fields

		/// <summary>
		///		The logger.
		/// </summary>
		private static readonly ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#endregion
	}
}
