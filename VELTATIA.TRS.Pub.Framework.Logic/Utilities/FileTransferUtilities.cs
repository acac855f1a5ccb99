/*
 * Moves document content between a DMS and a local per-session folder, in three directions:
 * downloads into the session folder, uploads from a local path into a DMS folder, and DMS-to-DMS
 * copies that download first and then upload. Each download resolves the source volume, logs in
 * (optionally with a login location built from the volume and initial ID), then fetches the file
 * by version label and writes it under a name whose extension comes from the content type. Login
 * and fetch run in two separate timed blocks, each with its own repository instance. The session
 * folder path comes from the login service and is created on demand. Every public method logs an
 * exception and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Pub.Framework.Interface;
using Unity;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Pub.Framework.Logic.Utilities
{
	using log4net;

	using VELTATIA.TRS.WCF.DMS.Repository.Interface;
	using VELTATIA.TRS.Common.Logging.Timer;
	using VELTATIA.TRS.Common.Utility.Helper;
	

	/// <summary>
	/// Holds no per-call state. Each method asks the injected factories for collaborators and opens
	/// its own short-lived repository scopes.
	/// </summary>
	public class FileTransferUtilities : IFileTransferUtilities
	{
		/// <summary>
		/// One logger for the type, shared by the timing scopes and the error logging in every
		/// method.
		/// </summary>
		private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Set by the Unity container through property injection. Most methods call this factory
		/// several times per operation instead of keeping the result; only the first overload
		/// stores the helper in a local.
		/// </summary>
		[Dependency]
		public Func<IServiceHelper> GetServiceHelper
		{ get; set; }

		/// <summary>
		/// Used only by CopyFilesUniquely, where the result is disposed by a using block.
		/// </summary>
		[Dependency]
		public Func<IDmsUtility> GetDmsUtility
		{ get; set; }

		/// <summary>
		/// Dependencies arrive through the properties, so both factories are null until the
		/// container has filled them.
		/// </summary>
		public FileTransferUtilities() { }

		/// <summary>
		/// Downloads the primary rendition of the latest version of srcObj into the session folder.
		/// Returns false for a null srcObj, an unresolved volume, a failed login or a non-file
		/// object. fileName is rewritten in place: an empty value takes the DMS file name, and the
		/// extension is appended when missing. For example, "report" with a content type mapped to
		/// "pdf" becomes "report.pdf".
		/// </summary>
		public bool CopyFiles(IDmsDocument srcObj, ref string fileName)
		{
			if(srcObj != null)
			{
				try
				{
					bool flag = false;
					DmsVolume srcVolume;
					IServiceHelper serviceHelper = this.GetServiceHelper();

					// Phase one only logs in. The flag carries the login result into phase two,
					// which opens a fresh repository.
					using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
					{
						using(IDmsMetaRepository dmsMetaRepository = serviceHelper.GetDmsMetaRepository())
						{
							srcVolume = serviceHelper.DmsManager.GetDmsVolumeFromFullPath(srcObj.FullName);

							if(srcVolume != null)
							{
								// The folder is created before login so that the later download
								// always has a target directory.
								if(!Directory.Exists(serviceHelper.LoginService.SessionFolder))
								{
									Directory.CreateDirectory(serviceHelper.LoginService.SessionFolder);
								}
								
								string locVol = null;

								// Reverse lookup in the endpoint-to-driver map: the first endpoint
								// whose driver name equals Dms, ignoring case. It is null when
								// none matches.
								string endPoint = dmsMetaRepository.EndPointToDriver
									.Where(x => string.Compare(x.Value, srcObj.Dms, true) == 0)
									.Select(x => x.Key)
									.FirstOrDefault();

								// The login location is Volume and InitialID joined with no
								// separator.
								if(dmsMetaRepository.IsRequiredLoginLocation(endPoint))  locVol = srcObj.Volume + srcObj.InitialID;

								if(serviceHelper.DmsManager.LoginProcedure(srcVolume, locVol))
								{
									flag = true;
								}
							}
						}
					}

					if(srcVolume != null && flag)
					{
						using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
						{
							using(IDmsMetaRepository dmsMetaRepository = serviceHelper.GetDmsMetaRepository())
							{
								// The `as` cast yields null for a non-file object, which falls
								// through to return false.
								DmsFile file = dmsMetaRepository.VolumeGetDmsObjectFromLabel(srcVolume, srcObj.InitialID, srcObj.LatestDmsVersion.VersionLabel)
									as DmsFile;

								if(file != null)
								{
									if(string.IsNullOrEmpty(fileName)) { fileName = file.Name; }

									string extension = dmsMetaRepository.VolumeContentType2DosExt(srcVolume, srcObj.LatestDmsVersion.PrimaryDmsRendition.ContentType);

									// EndsWith is case-sensitive, so "report.PDF" with extension
									// "pdf" becomes "report.PDF.pdf".
									if(!fileName.EndsWith("." + extension))  fileName = fileName + "." + extension;

									// If fileName is a rooted path, Path.Combine returns it as is,
									// and the download goes there instead of the session folder.
									string filePath = Path.Combine(serviceHelper.LoginService.SessionFolder, fileName);

									dmsMetaRepository.FileGetFileWithContentType(file, srcObj.LatestDmsVersion.PrimaryDmsRendition.ContentType, filePath);

									return true;
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					// The bare throw keeps the original stack trace for the caller.
					if(Log.IsErrorEnabled)  Log.Error("CopyFiles threw exception: ", ex);

					throw;
				}
			}

			return false;
		}


		/// <summary>
		/// Copies the files.
		/// </summary>
		/// <param name="srcRnd">The source rendition.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		public bool CopyFiles(IDmsRendition srcRnd, ref string fileName)
		{
			// Dereferenced outside the try, so a null srcRnd throws without being logged. This
			// overload uses the rendition's own version label and content type instead of the
			// latest version.
			IDmsDocument srcObj = srcRnd.Version.Document;

			if(srcObj != null)
			{
				try
				{
					bool flag = false;
					DmsVolume srcVolume;

					using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
					{
						using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
						{
							string endpoint = this.GetServiceHelper().DmsManager.GetDriverServiceEndpoint(srcObj.Dms);
							// Here the volume is found by driver endpoint plus volume name, not by
							// parsing a full path.
							srcVolume = dmsMetaRepository.GetVolume(endpoint, srcObj.Volume);

							if(srcVolume != null)
							{
								if(!Directory.Exists(this.GetServiceHelper().LoginService.SessionFolder))
								{
									Directory.CreateDirectory(this.GetServiceHelper().LoginService.SessionFolder);
								}
								
								string locVol = null;

								if(dmsMetaRepository.IsRequiredLoginLocation(endpoint))
								{
									locVol = srcObj.Volume + srcObj.InitialID;
									// Unlike the other overloads, the login location is trimmed to
									// its directory. For example, "Vol\\" + "Folder\\Doc" gives
									// "Vol\\Folder\\Doc", which trims to "Vol\\Folder".
									locVol = Path.GetDirectoryName(locVol);
								}

								if(this.GetServiceHelper().DmsManager.LoginProcedure(srcVolume, locVol))
								{
									flag = true;
								}
							}
						}
					}

					if(srcVolume != null && flag)
					{
						using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
						{
							using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
							{
								DmsFile file = dmsMetaRepository.VolumeGetDmsObjectFromLabel(srcVolume, srcObj.InitialID, srcRnd.VersionLabel)
									as DmsFile;

								if(file != null)
								{
									if(StringHelper.IsNullOrEmpty(fileName, true))  fileName = file.Name;

									string extension = dmsMetaRepository.VolumeContentType2DosExt(srcVolume, srcRnd.ContentType);

									if(!fileName.EndsWith("." + extension))  fileName = fileName + "." + extension;

									string filePath = Path.Combine(this.GetServiceHelper().LoginService.SessionFolder, fileName);

									dmsMetaRepository.FileGetFileWithContentType(file, srcRnd.ContentType, filePath);

									return true;
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					if(Log.IsErrorEnabled)  Log.Error("CopyFiles threw exception: ", ex);

					throw;
				}
			}

			return false;
		}

		/// <summary>
		/// fileName is passed by value, so the caller never sees the default name or the appended
		/// extension. doc is not null-checked, so a null doc is logged and rethrown. The version
		/// label comes from BindVersion and the content type from the bound version's primary
		/// rendition.
		/// </summary>
		public bool CopyFiles(IDocument doc, string fileName)
		{
			try
			{
				bool flag = false;
				DmsVolume srcVolume;

				using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
				{
					using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
					{
						// The volume is resolved from the Volume property, where the first
						// overload uses FullName.
						srcVolume = this.GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(doc.DmsDocument.Volume);

						if(srcVolume != null)
						{
							if(!Directory.Exists(this.GetServiceHelper().LoginService.SessionFolder))
							{
								Directory.CreateDirectory(this.GetServiceHelper().LoginService.SessionFolder);
							}

							string serverVol = null;

							string endPoint = dmsMetaRepository.EndPointToDriver
								.Where(x => string.Compare(x.Value, doc.DmsDocument.Dms, true) == 0)
								.Select(x => x.Key)
								.FirstOrDefault();

							if(dmsMetaRepository.IsRequiredLoginLocation(endPoint))  serverVol = doc.DmsDocument.Volume + doc.DmsDocument.InitialID;

							if(this.GetServiceHelper().DmsManager.LoginProcedure(srcVolume, serverVol))
							{
								flag = true;
							}
						}
					}
				}

				if(srcVolume != null && flag)
				{
					using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
					{
						using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
						{
							DmsFile file = dmsMetaRepository.VolumeGetDmsObjectFromLabel(srcVolume, doc.DmsDocument.InitialID, doc.BindVersion)
								as DmsFile;

							if(file != null)
							{
								if(string.IsNullOrEmpty(fileName))  fileName = file.Name;

								string extension = dmsMetaRepository.VolumeContentType2DosExt(srcVolume, doc.BindDmsVersion.PrimaryDmsRendition.ContentType);

								if(!fileName.EndsWith("." + extension))  fileName = fileName + "." + extension;

								string filePath = Path.Combine(this.GetServiceHelper().LoginService.SessionFolder, fileName);

								dmsMetaRepository.FileGetFileWithContentType(file, doc.BindDmsVersion.PrimaryDmsRendition.ContentType.ToString(), filePath);

								return true;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				if(Log.IsErrorEnabled)  Log.Error("CopyFiles threw exception: ", ex);

				throw;
			}

			return false;
		}

		/// <summary>
		/// Copies the files.
		/// </summary>
		/// <param name="doc">The source document.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="contentType">The content type.</param>
		/// <returns></returns>
		public bool CopyFiles(IDocument doc, ref string fileName, string contentType)
		{
			try
			{
				bool flag = false;
				DmsVolume srcVolume;

				using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
				{
					using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
					{
						srcVolume = this.GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(doc.DmsDocument.Volume);

						if(srcVolume != null)
						{
							if(!Directory.Exists(this.GetServiceHelper().LoginService.SessionFolder))
							{
								Directory.CreateDirectory(this.GetServiceHelper().LoginService.SessionFolder);
							}

							string serverVol = null;

							string endPoint = dmsMetaRepository.EndPointToDriver
								.Where(x => string.Compare(x.Value, doc.DmsDocument.Dms, true) == 0)
								.Select(x => x.Key)
								.FirstOrDefault();

							if(dmsMetaRepository.IsRequiredLoginLocation(endPoint))  serverVol = doc.DmsDocument.Volume + doc.DmsDocument.InitialID;

							if(this.GetServiceHelper().DmsManager.LoginProcedure(srcVolume, serverVol))
							{
								flag = true;
							}
						}
					}
				}

				if(srcVolume != null && flag)
				{
					using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
					{
						using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
						{
							DmsFile file = dmsMetaRepository.VolumeGetDmsObjectFromLabel(srcVolume, doc.DmsDocument.InitialID, doc.BindVersion)
								as DmsFile;

							if(file != null)
							{
								if(string.IsNullOrEmpty(fileName))  fileName = file.Name;

								string extension = dmsMetaRepository.VolumeContentType2DosExt(srcVolume, contentType);

								if(!fileName.EndsWith("." + extension))  fileName = fileName + "." + extension;

								string filePath = Path.Combine(this.GetServiceHelper().LoginService.SessionFolder, fileName);

								dmsMetaRepository.FileGetFileWithContentType(file, contentType, filePath);

								return true;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				if(Log.IsErrorEnabled)  Log.Error("CopyFiles threw exception: ", ex);

				throw;
			}

			return false;
		}

		/// <summary>
		/// Maps a local file extension to the first content type the volume lists for it. For
		/// example, "C:\\x\\Report.DOCX" gives ".DOCX", which becomes "docx" for the lookup. It
		/// returns null when the path has no extension (including "file.") or when the volume lists
		/// no content type for it.
		/// </summary>
		public string GetContentType(string localPath, DmsVolume volume)
		{
			string ext = Path.GetExtension(localPath);

			if(string.IsNullOrEmpty(ext))  return null;

			try
			{
				using(LogTimerFactory.DMSTimer(Log, "GetContentType"))
				{
					using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
					{
						// Strips the leading dot and lowercases, so the lookup does not depend on
						// the case used on disk.
						string extension = ext.Substring(1).ToLower();
						
						string[] contentTypes = new List<string>(
							dmsMetaRepository.VolumeDosExt2ContentType(volume, extension)
							).ToArray();

						return contentTypes != null && contentTypes.Length > 0 ? contentTypes[0] : null;
					}
				}
			}
			catch(Exception ex)
			{
				if(Log.IsErrorEnabled)  Log.Error("GetContentType threw exception: ", ex);

				throw;
			}
		}

		/// <summary>
		/// Uploads a local file into dmsFolder and returns the DMS file, or null when the folder is
		/// null. An existing file that matches the full file name (with extension) and content type
		/// gets a new minor version. Otherwise a file is created with label "1.0" and checked in as
		/// the initial version.
		/// </summary>
		public DmsFile CopyFiles(string localPath, DmsFolder dmsFolder)
		{
			// build the file name from the local path
			string fileName = Path.GetFileNameWithoutExtension(localPath);

			if(dmsFolder != null)
			{
				try
				{
					using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
					{
						using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
						{
							// GetContentType opens its own timer and repository, nested inside
							// this scope.
							string contentType = this.GetContentType(localPath, dmsFolder.Volume);

							DmsFile file = dmsMetaRepository.FolderGetDmsFileFromPath(dmsFolder, Path.GetFileName(localPath), contentType);

							if(file != null)
							{
								try
								{
									// If checkout throws, the checkout is undone and check-in
									// still proceeds. An exception from the undo reaches the outer
									// catch.
									dmsMetaRepository.FileCheckOut(file);
								}
								catch(Exception)
								{
									dmsMetaRepository.FileUndoCheckOut(file);
								}

								dmsMetaRepository.FileCheckInWithPath(file, localPath, contentType, NextVersion.Minor);
							}
							else
							{
								// New files are named without the extension: "C:\\tmp\\Plan.xlsx"
								// is created as "Plan".
								file = dmsMetaRepository.FolderCreateFile(dmsFolder, fileName, contentType, null, "1.0");
								dmsMetaRepository.FileCheckOut(file);
								dmsMetaRepository.FileCheckInWithPath(file, localPath, contentType, NextVersion.Initial);
							}

							return file;
						}
					}
				}
				catch(Exception ex)
				{
					if(Log.IsErrorEnabled)  Log.Error("CopyFiles threw exception: ", ex);

					throw;
				}
			}
			return null;
		}
		/// <summary>
		/// Same flow as the upload above, except that a new file keeps the full name with
		/// extension, for example "Plan.xlsx".
		/// </summary>
		public DmsFile CopyLiveLinkFiles(string localPath, DmsFolder dmsFolder)
		{
			// build the file name from the local path
			string fileName = Path.GetFileName(localPath);

			if(dmsFolder != null)
			{
				try
				{
					using(LogTimerFactory.DMSTimer(Log, "CopyLiveLinkFiles"))
					{
						using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
						{
							string contentType = this.GetContentType(localPath, dmsFolder.Volume);

							DmsFile file = dmsMetaRepository.FolderGetDmsFileFromPath(dmsFolder, Path.GetFileName(localPath), contentType);

							if(file != null)
							{
								try
								{
									dmsMetaRepository.FileCheckOut(file);
								}
								catch(Exception)
								{
									dmsMetaRepository.FileUndoCheckOut(file);
								}

								dmsMetaRepository.FileCheckInWithPath(file, localPath, contentType, NextVersion.Minor);
							}
							else
							{
								file = dmsMetaRepository.FolderCreateFile(dmsFolder, fileName, contentType, null, "1.0");
								dmsMetaRepository.FileCheckOut(file);
								dmsMetaRepository.FileCheckInWithPath(file, localPath, contentType, NextVersion.Initial);
							}

							return file;
						}
					}
				}
				catch(Exception ex)
				{
					if(Log.IsErrorEnabled)  Log.Error("CopyLiveLinkFiles threw exception: ", ex);

					throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Copy a file from source object to a destination folder.
		/// </summary>
		/// <param name="srcObj"></param>
		/// <param name="dstFolder"></param>
		/// <returns></returns>
		public DmsFile CopyFiles(IDmsDocument srcObj, DmsFolder dstFolder)
		{
			try
			{
				bool flag = false;
				DmsVolume srcVolume;

				using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
				{
					using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
					{
						// The volume is resolved from srcObj.Volume. The first overload uses
						// FullName for this.
						srcVolume = this.GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(srcObj.Volume);

						string locVol = null;

						string endPoint = dmsMetaRepository.EndPointToDriver
							.Where(x => string.Compare(x.Value, srcObj.Dms, true) == 0)
							.Select(x => x.Key)
							.FirstOrDefault();

						if(dmsMetaRepository.IsRequiredLoginLocation(endPoint))  locVol = srcObj.Volume + srcObj.InitialID;

						if(this.GetServiceHelper().DmsManager.LoginProcedure(srcVolume, locVol))
						{
							flag = true;
						}
					}
				}

				if(srcVolume != null && flag)
				{
					using(LogTimerFactory.DMSTimer(Log, "CopyFiles"))
					{
						using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
						{
							DmsFile file = dmsMetaRepository.VolumeGetDmsObjectFromLabel(srcVolume, srcObj.InitialID, srcObj.LatestDmsVersion.VersionLabel)
								as DmsFile;

							// The rendition's content type is lowercased before the Contains
							// check, so it matches only lowercase entries in ContentTypes.
							if( file != null && file.ContentTypes.Contains(srcObj.LatestDmsVersion.PrimaryDmsRendition.ContentType.ToLower()) )
							{
								if(!Directory.Exists(this.GetServiceHelper().LoginService.SessionFolder))
								{
									Directory.CreateDirectory(this.GetServiceHelper().LoginService.SessionFolder);
								}

								string extension = dmsMetaRepository.VolumeContentType2DosExt(srcVolume, srcObj.LatestDmsVersion.PrimaryDmsRendition.ContentType);

								// The local name is the DMS file name plus extension, and the
								// upload overload later looks for an existing destination file
								// under that name.
								string localPath = Path.Combine(this.GetServiceHelper().LoginService.SessionFolder, file.Name + "." + extension);

								dmsMetaRepository.FileGetFileWithContentType(file, srcObj.LatestDmsVersion.PrimaryDmsRendition.ContentType, localPath);

								return this.CopyFiles(localPath, dstFolder);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				if(Log.IsErrorEnabled)  Log.Error("methodname threw exception: ", ex);

				throw;
			}

			return null;
		}

		/// <summary>
		/// Copies the file uniquely, given a target name for the destination file.
		/// If the target filename is not unique, a unique name is generated
		/// </summary>
		/// <param name="rend"></param>
		/// <param name="dstFolder"></param>
		/// <param name="targetName"></param>
		/// <returns></returns>
		public DmsFile CopyFilesUniquely(IDmsRendition rend, DmsFolder dstFolder, string targetName)
		{
			// Uses '_' as the default replacement character for name sanitising.
			return this.CopyFilesUniquely(rend, dstFolder, targetName, '_');
		}

		/// <summary>
		/// Copies a rendition into dstFolder as a new file named after targetName. When that name
		/// is taken, " (n)" suffixes are tried. It returns null on a missing argument, failed
		/// login, non-file object or restricted name, and otherwise returns the new destination
		/// file.
		/// </summary>
		public DmsFile CopyFilesUniquely(IDmsRendition rend, DmsFolder dstFolder, string targetName, char replaceWith)
		{
			// targetName.IsNullOrEmpty is an extension-method call, so a null targetName reaches
			// the helper instead of throwing at the call site.
			if(rend == null || dstFolder == null || targetName.IsNullOrEmpty(true))  return null;

			try
			{
				// 1) Log into the DMS volume of source rendition
				string endpoint = this.GetServiceHelper().DmsManager.GetDriverServiceEndpoint(rend.Dms);
				DmsVolume srcVolume;

				using(LogTimerFactory.DMSTimer(Log, "methodname"))
				{
					using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
					{
						string locVol = null;

						srcVolume = dmsMetaRepository.GetVolume(endpoint, rend.Volume);

						if(dmsMetaRepository.IsRequiredLoginLocation(endpoint)) locVol = rend.Volume + rend.InitialID;

						// On login failure it returns null from inside the using, so the
						// repository is still disposed.
						if(!this.GetServiceHelper().DmsManager.LoginProcedure(srcVolume, locVol))
						{
							return null;
						}
					}
				}

				if(srcVolume != null)
				{
					using(LogTimerFactory.DMSTimer(Log, "methodname"))
					{
						using(IDmsMetaRepository dmsMetaRepository = this.GetServiceHelper().GetDmsMetaRepository())
						{
							DmsFile file = dmsMetaRepository.VolumeGetDmsObjectFromLabel(srcVolume, rend.InitialID, rend.VersionLabel)
								as DmsFile;

							if(file == null)
							{
								return null;
							}

							if(!Directory.Exists(this.GetServiceHelper().LoginService.SessionFolder))
							{
								Directory.CreateDirectory(GetServiceHelper().LoginService.SessionFolder);
							}

							string extension = dmsMetaRepository.VolumeContentType2DosExt(srcVolume, rend.ContentType);

							// A null extension becomes empty, so the local file is saved as, for
							// example, "Memo." and the destination lookups use "".
							if(extension == null)
							{
								extension = string.Empty;
							}

							string localPath;

							using(LogTimerFactory.DMSTimer(Log, "GetValidObjectName"))
							{
								using(IDmsUtility dmsUtility = this.GetDmsUtility())
								{
									// The local copy name is made valid for the source endpoint.
									// The destination name is made valid separately, against the
									// destination repository name.
									localPath = Path.Combine(
										this.GetServiceHelper().LoginService.SessionFolder,
										dmsUtility.GetValidObjectName(endpoint, file.Name, true, replaceWith) + "." + extension
										);

									dmsMetaRepository.FileGetFileWithContentType(file, rend.ContentType, localPath);


									// 4) Check whether the destination folder is writable
									string fileTargetName = dmsUtility.GetValidObjectName(dstFolder.Volume.DmsRepositoryName, targetName, true, replaceWith);
									string possibleName = fileTargetName;
									int fileCounter = 1;

									CreatableStatus fileCreatableStatus;
									// Keeps trying names while the status is Occupied. For
									// example, if "Q3 Plan" and "Q3 Plan (1)" are taken, the loop
									// stops at "Q3 Plan (2)". The counter starts at 1 and is
									// post-incremented.
									while((fileCreatableStatus = dmsUtility.IsCreatableInFolder(dstFolder, possibleName, true, extension)) == CreatableStatus.Occupied)
									{
										possibleName = fileTargetName + " (" + (fileCounter++) + ")";
									}

									// Only Restricted aborts. Any status other than Occupied or
									// Restricted proceeds to creation.
									if(fileCreatableStatus == CreatableStatus.Restricted)  return null;

									string destContentType = null;

									string[] contentType = new List<string>(
										dmsMetaRepository.VolumeDosExt2ContentType(dstFolder.Volume, extension)
									).ToArray();

									// If the destination volume maps the extension to no content
									// type, indexing the empty array throws, and the exception is
									// logged and rethrown.
									destContentType = contentType[0];

									// 5) Create the copy as a dest. Document
									file = dmsMetaRepository.FolderCreateFile(dstFolder, possibleName, destContentType, null, "1.0");
									dmsMetaRepository.FileCheckOut(file);
									dmsMetaRepository.FileCheckInWithPath(file, localPath, destContentType, NextVersion.Initial);
								}
							}
							// file now refers to the newly created destination file, not the
							// source.
							return file;
						}
					}
				}
			}
			catch(Exception ex)
			{
				if(Log.IsErrorEnabled)  Log.Error("methodname threw exception: ", ex);

				throw;
			}

			// Reached only when login succeeds but the volume lookup returned null.
			return null;
		}
	}
}
