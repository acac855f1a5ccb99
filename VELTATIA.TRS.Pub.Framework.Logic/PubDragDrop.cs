/*
 * Turns dropped data (path arrays, a text stream, paired binary streams, or link text) into
 * repository objects, and reads page counts, titles and named destinations from PDF renditions of
 * repository files. Most lookups resolve a volume and log in through the service helper's
 * DmsManager before a using-scoped IDmsMetaRepository fetches objects, so the login must come
 * first. The PDF helpers download a rendition into the session folder under a GUID name. They open
 * it through an injected IPdfDocument, close it, release it when it is a COM object and then
 * delete the file. A page count found for a bound document is stored on its version's rendition.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using log4net;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;
using Unity;
using System.Runtime.InteropServices;
using VELTATIA.TRS.Common.Logging.Timer;
using IDocument = VELTATIA.TRS.Common.Core.Interface.IDocument;
using IPdfDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;

namespace VELTATIA.TRS.Pub.Framework.Logic
{
	/// <summary>
	/// Keeps no state besides the injected factories and the logger. Methods that need the
	/// repository open and dispose their own IDmsMetaRepository, so calls do not depend on each
	/// other.
	/// </summary>
	public class PubDragDrop
	{
		/// <summary>
		/// Unity sets these factory properties after construction, so they are null inside the
		/// constructor. Each use calls Invoke again and keeps nothing between calls.
		/// </summary>
		[Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }
		[Dependency] public Func<IDmsRendition> CreateDmsRendition { get; set; }
		[Dependency] public Func<IFileSystemUtilities> CreateFileSystemUtilities { get; set; }
		[Dependency] public Func<IDmsHelperUtilities> CreateDmsHelperUtilities { get; set; }
		[Dependency] public Func<IPdfDocument> CreatePdfDocument { get; set; }
		[Dependency] public Func<AttributeMappingUtilities> CreateAttributeMappingUtilities { get; set; }

		/// <summary>
		/// The logger is named after the declaring type. Per-item and top-level failures are logged
		/// here before they are skipped or rethrown.
		/// </summary>
		private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public PubDragDrop()
		{
		}

		/// <summary>
		/// Accepts a mix of file-system path strings, DmsFile and DmsContent items and returns them
		/// all as DmsContent. Items of any other type are ignored, and a path that cannot be
		/// resolved is logged and skipped. The output order follows the input order of the items
		/// kept.
		/// </summary>
		public DmsContent[] GetDmsObjects(Array sourceArray)
		{
			try
			{
				int len = sourceArray.Length;
				ArrayList lArray = new ArrayList(len);
				List<DmsVolume> volumeList = new List<DmsVolume>(len);
				for (int i = 0; i < len; i++)
				{
					Object obj = sourceArray.GetValue(i);
					if (obj is string)
					{
						// The path is converted to its network form. The object ID is the text
						// from the first backslash after the leading pair: "\\server\share\f.pdf"
						// gives index 8 and the ID "\share\f.pdf".
						string pathConvert = new VELTATIA.TRS.Common.Win.Base.FileSystemUtil().ConvertToNetworkPath(obj as string);
						// Start at 2, because of leading "\\"
						int backslashLocation = pathConvert.IndexOf('\\', 2);
						DmsVolume dmsVolume = GetServiceHelper.Invoke().DmsManager.GetDmsVolumeFromFullPath(pathConvert);

						bool bLoggedIn = false;
						// Volumes that already logged in during this call are matched by name and
						// repository name, so each distinct volume logs in once per call.
						DmsVolume foundVolume = volumeList.FirstOrDefault(x => x.Name == dmsVolume.Name && x.DmsRepositoryName == dmsVolume.DmsRepositoryName);
						if (foundVolume == null)
						{
							// Only a successful login is cached. A volume that fails is tried
							// again for each later path on it, and those paths are skipped while
							// it keeps failing.
							bLoggedIn = GetServiceHelper.Invoke().DmsManager.LoginProcedure(dmsVolume, pathConvert);
							if (bLoggedIn)
							{
								volumeList.Add(dmsVolume);
							}
						}
						else
						{
							dmsVolume = foundVolume;
							bLoggedIn = true;
						}

						if (bLoggedIn)
						{
							DmsFile objFile = null;
							try
							{
								using (LogTimerFactory.DMSTimer(Log, "GetDmsObjects"))
								using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
								{
									// If the object is not a DmsFile, the cast gives null and
									// reading ContentType throws. The catch below logs this, and
									// the item is left out.
									objFile = metaRepository.VolumeGetDmsObjectFromID(dmsVolume, pathConvert.Substring(backslashLocation)) as DmsFile;
									lArray.Add(new DmsContent(objFile, objFile.ContentType));
								}
							}
							catch (Exception e2)
							{
								if (Log.IsErrorEnabled)
									Log.Error("GetDmsObjects threw exception: ", e2);
							}
						}
					}
					else if (obj is DmsFile)
					{
						// A bare DmsFile is wrapped with its own ContentType as the rendition to
						// use.
						DmsFile file = obj as DmsFile;
						lArray.Add(new DmsContent(file, file.ContentType));
					}
					else if (obj is DmsContent)
					{
						lArray.Add((DmsContent)obj);
					}
				}

				// Converts the untyped list to a DmsContent array. It is empty when nothing
				// resolved.
				return lArray.ToArray(typeof(DmsContent)) as DmsContent[];
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Holds one parsed link entry: the object ID and the display path of its parent.
		/// GetDmsObjectsFromLL compares the lengths of those paths.
		/// </summary>
		private struct LLDragDropItem
		{
			public string objId;
			public string parentPath;
		}

		// This method is Documentum-specific
		public object[] GetDmsObjects(Stream sourceStream)
		{
			// Returns DmsContent for files and the DmsFolder itself for folders, in record order.
			// Every record must belong to the volume found from the first record. If that volume
			// cannot be found or logged in, the items collected so far are returned.
			try
			{
				DmsVolume savedVolume = null;
				string contentType = string.Empty;
				// The whole stream is read in one call as ASCII text, so the stream length must
				// fit in an int.
				byte[] b = new byte[sourceStream.Length];
				sourceStream.Read(b, 0, Convert.ToInt32(sourceStream.Length));

				ArrayList arrayList = new ArrayList();

				ASCIIEncoding enc = new ASCIIEncoding();
				string temp = enc.GetString(b, 0, Convert.ToInt32(sourceStream.Length));
				// Splits on carriage return and form feed. Records are taken from pieces 2, 9, 16
				// and so on, every seventh piece from index 2.
				string[] tArray = temp.Split(new char[] { '\r', '\xc' });
				for (int i = 2; i < tArray.Length; i += 7)
				{
					string[] t2Array = tArray[i].Split(new char[] { '|' });
					// Each '|' field keeps the text after its first '~'. When there is no '~',
					// IndexOf gives -1 and Substring(0) keeps the whole field.
					int snip = t2Array[0].IndexOf('~');
					string qualifer = t2Array[0].Substring(snip + 1);

					string overrideContentType = null;
					string displayname = string.Empty;
					// With three or more fields, the second is the display name and the third
					// replaces the file's content type. With exactly two, only the display name is
					// taken.
					if (t2Array.Length > 2)
					{
						snip = t2Array[2].IndexOf('~');
						overrideContentType = t2Array[2].Substring(snip + 1);
						snip = t2Array[1].IndexOf('~');
						displayname = t2Array[1].Substring(snip + 1);
					}
					else if (t2Array.Length == 2)
					{
						snip = t2Array[1].IndexOf('~');
						displayname = t2Array[1].Substring(snip + 1);
					}
					else // It's a Folder
					{
						// For a folder, the qualifier is the last '.' segment after its '~'. The
						// second '.' segment is kept as contentType, so at least two segments are
						// needed or the indexer throws.
						string[] t3Array = t2Array[0].Split(new Char[] { '.' });
						qualifer = t3Array[t3Array.Length - 1];
						snip = qualifer.IndexOf('~');
						qualifer = qualifer.Substring(snip + 1);
						contentType = t3Array[1];
					}

					// A qualifier with colons keeps only the text after the last one: "a:b:123"
					// becomes "123".
					if (qualifer.IndexOf(":") != -1)
					{
						// Running on .NET 2+ which no longer has a Win32 aka COM objectref for qualifiers. Extract out object id.
						qualifer = qualifer.Substring(qualifer.LastIndexOf(":") + 1);
					}

					DmsObject dmsObj = null;

					using (LogTimerFactory.DMSTimer(Log, "GetDmsObjects"))
					using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
					{
						// The volume is looked up once, from the first record's qualifier, among
						// the volumes of the endpoint resolved for the "Documentum" driver. It is
						// then reused for every later record.
						if (savedVolume == null)
						{
							string dmsSID = GetServiceHelper.Invoke().DmsManager.GetDriverServiceEndpoint("Documentum");
							savedVolume = metaRepository.VolumeListFindVolumeFromID(metaRepository.Volumes(dmsSID), qualifer);
							if (savedVolume == null) // Probably Vault volume
							{
								// Returns the objects gathered so far. When the first record's
								// volume is not found, that is an empty array.
								return arrayList.ToArray(typeof(object)) as object[];
							}
						}
					}

					// Logs in only when the saved volume is not already logged on. A failed login
					// ends parsing with the partial result.
					if (!savedVolume.IsLoggedOn)
					{
						if (!GetServiceHelper.Invoke().DmsManager.LoginProcedure(savedVolume))
						{
							return arrayList.ToArray(typeof(object)) as object[];
						}
					}

					using (LogTimerFactory.DMSTimer(Log, "GetDmsObjects"))
					using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
					{
						DmsObject dmsObject = metaRepository.VolumeGetDmsObjectFromID(savedVolume, qualifer);

						if (dmsObject != null)
						{
							if (dmsObject is DmsFile)
							{
								DmsFile objFile = dmsObject as DmsFile;
								// An empty third field falls back to the file's own content type.
								if (StringHelper.IsNullOrEmpty(overrideContentType, false))
									overrideContentType = objFile.ContentType;
								arrayList.Add(new DmsContent(objFile, overrideContentType));
							}
							else if (dmsObject is DmsFolder)
							{
								// Folders are returned as DmsFolder objects, not wrapped, so
								// callers must check the element type.
								arrayList.Add(dmsObject);
							}
						}
					}
				}

				return arrayList.ToArray(typeof(object)) as object[];
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Reads an envelope record and fixed-size item records. The record sizes and the text
		/// encoding are inferred from the two stream lengths. Each item is resolved separately on
		/// the volume named by the envelope's host text, and only objects that were found are
		/// returned.
		/// </summary>
		public DmsObject[] GetDmsObjects(Stream envStream, Stream itemStream)
		{
			try
			{
				ArrayList arrayList = new ArrayList();
				int envBytes = 0;
				int itemBytes = 0;
				int itemCount = 0;
				Encoding enc = null;
				byte[] envBuffer = null;
				byte[] itemBuffer = null;

				string tempHost = string.Empty;
				string tempVolume = string.Empty;
				string tempFileID = string.Empty;


				// The wide sizes are checked first. Both lengths must be multiples of the same
				// pair. If neither pair fits, the encoding and buffers stay null, the first Read
				// throws, and the catch logs and rethrows.
				if ((envStream.Length % 2076) == 0 && (itemStream.Length % 688) == 0) //UNICODE
				{
					envBytes = 2076;
					itemBytes = 688;
					// The item count is the item stream length divided by the record size: 1376
					// bytes of wide records gives 2 items.
					itemCount = Convert.ToInt32(itemStream.Length / 688);
					enc = new UnicodeEncoding();
					envBuffer = new byte[envBytes];
					itemBuffer = new byte[itemBytes];
				}
				else if ((envStream.Length % 1048) == 0 && (itemStream.Length % 348) == 0) //ASCII
				{
					envBytes = 1048;
					itemBytes = 348;
					itemCount = Convert.ToInt32(itemStream.Length / 348);
					enc = new ASCIIEncoding();
					envBuffer = new byte[envBytes];
					itemBuffer = new byte[itemBytes];
				}

				// Only the first envelope record is read. Every item below decodes its host from
				// this same buffer.
				envStream.Read(envBuffer, 0, envBytes);
				// parse our envelope
				for (int i = 0; i < itemCount; i++)
				{
					// Each pass reads the next item record into the same buffer, overwriting the
					// previous one.
					itemStream.Read(itemBuffer, 0, itemBytes);
					DmsVolume savedVolume;
					if (enc is UnicodeEncoding)
					{
						int snip = 0;
						// Offsets and counts are in bytes. In the wide layout, 1034 bytes from
						// offset 6 decode to 517 UTF-16 characters, the volume field is 35
						// characters and the file ID field is 17. Each field is cut at its first
						// NUL.
						tempHost = enc.GetString(envBuffer, 6, 1034);
						snip = tempHost.IndexOf('\0');
						if (snip >= 0)
						{
							tempHost = tempHost.Substring(0, snip);
						}

						tempVolume = enc.GetString(itemBuffer, 0, 70);
						snip = tempVolume.IndexOf('\0');
						if (snip >= 0)
						{
							tempVolume = tempVolume.Substring(0, snip);
						}

						tempFileID = enc.GetString(itemBuffer, 70, 34);
						snip = tempFileID.IndexOf('\0');
						if (snip >= 0)
						{
							tempFileID = tempFileID.Substring(0, snip);
						}
					}
					else
					{
						int snip = 0;
						// In the single-byte layout, the host is 523 characters from offset 5, the
						// volume 37 and the file ID 17, each cut at its first NUL.
						tempHost = enc.GetString(envBuffer, 5, 523);
						snip = tempHost.IndexOf('\0');
						if (snip >= 0)
						{
							tempHost = tempHost.Substring(0, snip);
						}

						tempVolume = enc.GetString(itemBuffer, 0, 37);
						snip = tempVolume.IndexOf('\0');
						if (snip >= 0)
						{
							tempVolume = tempVolume.Substring(0, snip);
						}

						tempFileID = enc.GetString(itemBuffer, 37, 17);
						snip = tempFileID.IndexOf('\0');
						if (snip >= 0)
						{
							tempFileID = tempFileID.Substring(0, snip);
						}
					}

					// Only the host text chooses the volume. The decoded tempVolume field is not
					// used in the lookup. Login is attempted again for every item.
					savedVolume = GetServiceHelper.Invoke().DmsManager.GetDmsVolumeFromFullPath(tempHost);

					if (GetServiceHelper.Invoke().DmsManager.LoginProcedure(savedVolume))
					{
						using (LogTimerFactory.DMSTimer(Log, "GetDmsObjects"))
						using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
						{
							DmsObject storedObject = metaRepository.VolumeGetDmsObjectFromID(savedVolume, tempFileID);
							if (storedObject != null)
							{
								arrayList.Add(storedObject);
							}
						}
					}
				}

				return arrayList.ToArray(typeof(DmsObject)) as DmsObject[];
			}
			catch (Exception e)
			{
				// Logged, then rethrown with the original stack trace.
				if (Log.IsErrorEnabled)
					Log.Error("GetDmsObjects threw exception: ", e);
				throw;
			}
		}

		/// <summary>
		/// Parses link text whose ":URL:" value names the host volume. It collects "func=" entries,
		/// each paired with the ":PARENTDISPPATH:" line that follows it, and resolves only the
		/// entries with the shortest parent path. Returns null when the URL marker or its line end
		/// is missing, when the volume is not found or cannot log in, or when no entry was parsed.
		/// </summary>
		public DmsObject[] GetDmsObjectsFromLL(Stream sourceStream)
		{
			byte[] b = new byte[sourceStream.Length];
			sourceStream.Read(b, 0, Convert.ToInt32(sourceStream.Length));
			string s = Encoding.ASCII.GetString(b);

			// The URL runs from just after ":URL:" to the next carriage return. Its host is the
			// volume's full path.
			string idDelimiter = ":URL:";
			int i = s.IndexOf(idDelimiter, 0);
			if (i < 0)
				return null;
			int i2 = i + idDelimiter.Length;
			int i3 = s.IndexOf("\r", i2);
			if (i3 < 0)
				return null;
			string url = s.Substring(i2, i3 - i2);

			// An invalid URL throws here, before the try, so it is not logged by this method.
			Uri uri = new Uri(url);

			try
			{
				// Start here, with volume.

				DmsVolume volume = GetServiceHelper.Invoke().DmsManager.GetDmsVolumeFromFullPath(uri.Host);
				if (volume == null)
				{
					return null;
				}
				if (!GetServiceHelper.Invoke().DmsManager.LoginProcedure(volume))
				{
					return null;
				}

				// OK, exracting LL IDs, and their associated path sizes.

				ArrayList itemAL = new ArrayList();
				while (true)
				{
					// The search starts one past the previous position, so the first pass begins
					// just after the URL marker. Later passes begin after the parent-path line
					// just consumed.
					i = s.IndexOf("func=", i + 1);
					if (i < 0)
						break;
					i2 = i + "func=".Length;
					i3 = s.IndexOf("&", i2);
					if (i3 < 0)
						break;
					string func = s.Substring(i2, i3 - i2);
					// For "ll", the next parameter must start with "objId" (the ID runs to the
					// next '&') or with "objaction" (the ID runs to the line end). Any other
					// parameter ends parsing. A Substring near the end of the text can throw, and
					// that is logged and rethrown.
					if (func == "ll")
					{
						if (s.Substring(i3 + 1, "objId".Length) == "objId")
						{
							i2 = i3 + 1 + "objId=".Length;
							i3 = s.IndexOf("&", i2);
						}
						else if (s.Substring(i3 + 1, "objaction".Length) == "objaction") // passed through WP_helper
						{
							// This skips a fixed prefix of "objaction=overview&objid=" characters.
							// The parameter name and value are not checked.
							i2 = i3 + 1 + "objaction=overview&objid=".Length;
							i3 = s.IndexOf("\r", i2);
						}
						else
						{
							break;
						}
						if (i3 < 0)
						{
							break;
						}
					}
					else if (func == "doc.fetch")
					{
						// i3 points at the '&' after the function name, so this skips "&nodeId="
						// and takes the ID up to the line end.
						i2 = i3 + "&nodeId=".Length;
						i3 = s.IndexOf("\r", i2);
						if (i3 < 0)
						{
							break;
						}
					}
					else
					{
						// Other function names are skipped. The next search starts one past this
						// "func=".
						continue;
					}
					LLDragDropItem item;
					item.objId = s.Substring(i2, i3 - i2);
					i = s.IndexOf(":PARENTDISPPATH:", i3); // from parameter to IndexOf is the existing start index
					if (i < 0)
					{
						break;
					}
					i2 = i + ":PARENTDISPPATH:".Length;
					i3 = s.IndexOf("\r", i2);
					if (i3 < 0)
					{
						break;
					}
					item.parentPath = s.Substring(i2, i3 - i2);
					itemAL.Add(item);
					// Parsing continues after this entry's parent-path line. An entry without that
					// line stops the loop and is dropped.
					i = i3;
				}

				// We need the common root path (hierarchy) of the dragged LLs.

				int lenMax = -1;
				// Only items whose parent path has the shortest length are resolved; longer-path
				// items are discarded. When no item was parsed the method returns null.
				foreach (LLDragDropItem item in itemAL)
				{
					// lenMax ends as the shortest parent path length. A path of length 0 counts
					// and wins.
					if (lenMax < 0 || item.parentPath.Length < lenMax)
					{
						lenMax = item.parentPath.Length;
					}
				}
				if (lenMax < 0)
				{
					return null;
				}

				// There's no need for larger path LLs to remain after at the top level of the repository DM object model.

				using (LogTimerFactory.DMSTimer(Log, "GetDmsObjectsFromLL"))
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					ArrayList resultAL = new ArrayList();
					foreach (LLDragDropItem item in itemAL)
					{
						if (item.parentPath.Length == lenMax)
						{
							// The repository ID adds three zero parts: an objId of "12345" becomes
							// "12345;0;0;0". IDs that resolve to nothing are left out.
							string dmsIDwithDotSemicolon = string.Format("{0};0;0;0", item.objId);
							DmsObject ret = metaRepository.VolumeGetDmsObjectFromID(volume, dmsIDwithDotSemicolon);
							if (ret != null)
							{
								resultAL.Add(ret);
							}
						}
					}
					return resultAL.ToArray(typeof(DmsObject)) as DmsObject[];
				}
			}
			catch (Exception e)
			{
				if (Log.IsErrorEnabled)
					Log.Error("GetDmsObjectsFromLL threw exception: ", e);
				throw;
			}
		}

		/// <summary>
		/// Returns 0 for a null file or when the repository reports no PDF content type. Otherwise
		/// the page count comes from RetrieveFilePageCount, which shows no messages.
		/// </summary>
		public int GetPageCount(DmsFile file)
		{
			int retVal = 0;

			if (file != null)
			{
				string contentType = CreateDmsHelperUtilities.Invoke().GetPdfContentType(file);
				if (contentType.ToLower().IndexOf("pdf") != -1)
				{
					retVal = RetrieveFilePageCount(contentType, file, false);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Unlike the DmsFile overload, this does not check that the content type is PDF. It only
		/// needs a file and a non-blank type.
		/// </summary>
		public int GetPageCount(DmsContent content)
		{
			int retVal = 0;

			if (content.DmsFile != null && !StringHelper.IsNullOrEmpty(content.ContentType, true))
			{
				retVal = RetrieveFilePageCount(content.ContentType, content.DmsFile, false);
			}

			return retVal;
		}

		/// <summary>
		/// Reads a local file directly. Returns 0 for a null or missing path.
		/// </summary>
		public int GetPageCount(string path)
		{
			int retVal = 0;
			if (path != null && File.Exists(path))
			{
				IPdfDocument pdf = CreatePdfDocument.Invoke();
				bool bSuccess;
				// Here, as in RetrieveFilePageCount and RetreiveFileSystemPageCount, a true out
				// flag from Open means no count is read: this method gives 0 and the file-system
				// helper gives -1. A false flag reads PageCount.
				pdf.Open(path, out bSuccess);
				if (bSuccess)
				{
					retVal = 0;
				}
				else
				{
					retVal = pdf.PageCount;
				}
				try
				{
					pdf.Close();
				}
				finally
				{
					// Release runs in finally, so a COM-backed document is released even when
					// Close throws.
					if (Marshal.IsComObject(pdf)) Marshal.ReleaseComObject(pdf);
					pdf = null;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Does not throw: any failure from the full overload is logged and reported as 0 pages.
		/// </summary>
		public int GetPageCount(IDocument doc)
		{
			try
			{
				return GetPageCount(doc, false);
			}
			catch (Exception e)
			{
				if (Log.IsErrorEnabled)
					Log.Error("GetPageCount(IDocument doc) threw exception: ", e);
				return 0;
			}
		}

		/// <summary>
		/// Logs in to the document's volume, loads the bound version by label and chooses a PDF
		/// content type. It counts pages and stores a positive count on that version's rendition
		/// for the chosen type. Returns 0 on a failed login or a missing file, and logs and
		/// rethrows other failures.
		/// </summary>
		public int GetPageCount(IDocument doc, bool suppressMessage)
		{
			int iRetVal = 0;

			IDmsHelperUtilities dmsHelper = CreateDmsHelperUtilities.Invoke();

			try
			{
				DmsVolume dmsVolume;
				using (LogTimerFactory.DMSTimer(Log, "GetPageCount"))
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					ILoginService login = GetServiceHelper.Invoke().LoginService;
					string dms = doc.DmsDocument.Dms;
					string DMSSID = GetServiceHelper.Invoke().DmsManager.GetDriverServiceEndpoint(dms);
					string volume = doc.DmsDocument.Volume;
					dmsVolume = GetServiceHelper.Invoke().DmsManager.GetVolume(DMSSID, volume);
					string login_location = null;
					// Some repositories need a login location. It is the volume name joined
					// directly to the initial ID, so volume "V1" and ID "77" give "V1" + "77" =
					// "V177".
					if (metaRepository.IsRequiredLoginLocation(dmsVolume.DmsRepositoryName))
						login_location = doc.DmsDocument.Volume + doc.DmsDocument.InitialID;
					if (!GetServiceHelper.Invoke().DmsManager.LoginProcedure(dmsVolume, login_location))
					{
						return 0;
					}
				}

				DmsFile file;
				using (LogTimerFactory.DMSTimer(Log, "GetPageCount"))
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					// The second repository scope is opened only after the login above has
					// succeeded.
					file = metaRepository.VolumeGetDmsObjectFromLabel(dmsVolume, doc.DmsDocument.InitialID, doc.BindVersion) as DmsFile;
					if (file == null)
					{
						return iRetVal;
					}

					string contentType = string.Empty;
					// The document's PDF rendition type is preferred when it is set and the file
					// actually has it. Otherwise the repository's PDF content type for the file is
					// used.
					IDmsRendition pdfRendition = doc.DmsRendition.PdfDmsRendition;
					if (pdfRendition != null)
					{
						contentType = pdfRendition.ContentType;
					}
					if (contentType.Length == 0 || !dmsHelper.HasContentType(file, contentType))
					{
						contentType = dmsHelper.GetPdfContentType(file);
					}

					if (contentType.ToLower().IndexOf("pdf") != -1)
					{
						iRetVal = RetrieveFilePageCount(contentType, file, suppressMessage);
						// Only positive counts are saved. A 0 from any failure leaves rendition
						// data unchanged.
						if (iRetVal > 0)
						{
							// Renditions are indexed by content type. A missing one is created
							// with the count and attached to the bound version. An existing one is
							// updated and saved through UpdateDb.
							IDmsRendition rendition = (doc.BindDmsVersion.DmsRenditions as DmsRenditionCollection)[contentType];
							if (rendition == null)
							{
								rendition = CreateDmsRendition.Invoke();
								rendition.DmsVersionKey = doc.BindDmsVersion.ID;
								rendition.PageCount = iRetVal;
								rendition.ContentType = contentType;

								doc.BindDmsVersion.AddRendition(rendition);
							}
							else
							{
								rendition.PageCount = iRetVal;
								rendition.UpdateDb();
							}
						}
					}
					return iRetVal;
				}
			}
			catch (Exception e)
			{
				if (Log.IsErrorEnabled)
					Log.Error("GetPageCount threw exception: ", e);
				throw;
			}
		}

		/// <summary>
		/// Returns a table keyed by destination name. Each value is a seven-item ArrayList in fixed
		/// order: page, action type, left, bottom, right and top coordinates, then zoom. Does not
		/// log in first, and returns null on any failure.
		/// </summary>
		public Hashtable GetNamedDestinations(string Dms, string volume, string fileID, string contentType)
		{
			try
			{
				using (LogTimerFactory.DMSTimer(Log, "GetNamedDestinations"))
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					#region Build Filepath

					DmsVolume dmsVolume = GetServiceHelper.Invoke().DmsManager.GetDmsVolumeFromFullPath(volume);

					DmsObject dmsObject = metaRepository.VolumeGetDmsObjectFromID(dmsVolume, fileID);
					DmsFile file = metaRepository.VolumeGetDmsFileFromPath(dmsVolume, dmsObject.FullPath, contentType);

					ILoginService loginService = GetServiceHelper.Invoke().LoginService;

					// The session folder is created if needed. A GUID file name keeps concurrent
					// downloads apart.
					string tempFolder = loginService.SessionFolder;
					if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
					string pFilepath = Path.Combine(tempFolder, Guid.NewGuid().ToString() + ".pdf");

					metaRepository.FileGetFile(file, pFilepath);

					#endregion

					IPdfDocument pdf = CreatePdfDocument.Invoke();
					bool bSuccess = default(bool);

					#region Getting Named Destinations

					pdf.Open(pFilepath, out bSuccess);

					Hashtable rH = new Hashtable();
					// Destinations are read whatever the Open flag reports.
					for (int i = 0; i < pdf.NamedDestinationCount; i++)
					{
						INamedDestination nD = pdf.GetNamedDestination(i);
						ArrayList hs = new ArrayList();
						hs.Add(nD.Page);
						hs.Add(nD.ActionType);
						hs.Add(nD.ActionLeftCoord);
						hs.Add(nD.ActionBottomCoord);
						hs.Add(nD.ActionRightCoord);
						hs.Add(nD.ActionTopCoord);
						hs.Add(nD.ActionZoom);

						// Hashtable.Add throws on a repeated name, which ends the method with
						// null.
						rH.Add(nD.Name, hs);
					}

					try
					{
						pdf.Close();
					}
					finally
					{
						if (Marshal.IsComObject(pdf)) Marshal.ReleaseComObject(pdf);
						pdf = null;
					}

					#endregion

					try
					{
						// A file that cannot be deleted is logged at debug level only, and the
						// table is still returned.
						File.Delete(pFilepath);
					}
					catch (Exception delEx)
					{
						Log.Debug("GetNamedDestinations::Delete", delEx);
					}

					return rH;
				}
			}
			catch (Exception e)
			{
				string message = "Cannot retrieve named destinations." + "\n" + e.Message;
				// Failures are not logged here, and the caller only sees null.
				return null;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Tries the mounted file system first, but only when the requested type is the file's own
		/// content type and that route gives a count of 0 or more. Otherwise it downloads the
		/// rendition to a temporary file and counts pages there. Any exception gives 0.
		/// </summary>
		private int RetrieveFilePageCount(string contentType, DmsFile file, bool suppressMessage)
		{
			int iRetVal = 0;
			try
			{
				try
				{
					if (file.ContentType == contentType)
					{
						int iPageCount = RetreiveFileSystemPageCount(file);
						if (iPageCount > -1)
						{
							return iPageCount;
						}
					}
					// The fallback download writes into the session folder under a new GUID name,
					// which is deleted after counting.
					string tempFolder = GetServiceHelper.Invoke().LoginService.SessionFolder;
					if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
					string pFilepath = Path.Combine(tempFolder, Guid.NewGuid().ToString() + ".pdf");

					using (LogTimerFactory.DMSTimer(Log, "RetrieveFilePageCount"))
					using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
					{
						metaRepository.FileGetFileWithContentType(file, contentType, pFilepath);
					}

					IPdfDocument pdf = CreatePdfDocument.Invoke();
					bool bSuccess;
					pdf.Open(pFilepath, out bSuccess);
					if (bSuccess)
					{
						if (!suppressMessage)
						{
						}
						iRetVal = 0;
					}
					else
					{
						iRetVal = pdf.PageCount;
					}
					try
					{
						pdf.Close();
						GC.Collect();
					}
					finally
					{
						if (Marshal.IsComObject(pdf)) Marshal.ReleaseComObject(pdf);
						pdf = null;
					}

					try
					{
						File.Delete(pFilepath);
					}
					catch (Exception delEx)
					{
						Log.Debug("RetrieveFilePageCount::Delete", delEx);
					}

					return iRetVal;
				}
				catch (Exception e)
				{
					if (!suppressMessage)
					{
						string message = "Cannot calculate page count." + "\n" + e.Message;
					}
					return 0;
				}
			}
			finally
			{
			}

			return iRetVal;
		}

		/// <summary>
		/// Returns -1 when the driver cannot count pages in place, when Open's flag is true, or on
		/// any exception (logged at debug level). Otherwise it returns the page count from the
		/// file's FullPath.
		/// </summary>
		public int RetreiveFileSystemPageCount(DmsFile file)
		{
			// This function retrieves page count using the file system. Will return -1 if the repository drive is not mounted.

			try
			{
				bool bSuccess = default(bool);
				int iPageCount;

				string sMountedDrivePath;
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					// EndPointToDriver maps endpoints to driver names. The first endpoint whose
					// driver matches the file's repository driver, ignoring case, is chosen, or
					// null when none matches.
					string endpoint = metaRepository.EndPointToDriver
						.Where(x => string.Compare(x.Value, GetServiceHelper.Invoke().DmsManager.GetDriverName(file.Volume.DmsRepositoryName), true) == 0)
						.Select(x => x.Key)
						.FirstOrDefault();
					bool isMounted = metaRepository.CanSupportPageCount(endpoint);
					if (!isMounted)	
					{
						return -1;
					}
				}

				// The file's FullPath is opened directly as a local path.
				sMountedDrivePath = file.FullPath;

				IPdfDocument pdf = CreatePdfDocument.Invoke();
				pdf.Open(sMountedDrivePath, out bSuccess);
				iPageCount = 0;
				if (bSuccess)
				{
					iPageCount = -1;
				}
				else
				{
					iPageCount = pdf.PageCount;
				}

				try
				{
					pdf.Close();
				}
				finally
				{
					if (Marshal.IsComObject(pdf)) Marshal.ReleaseComObject(pdf);
					pdf = null;
					GC.Collect();
				}
				return iPageCount;
			}
			catch (Exception e)
			{
				if (Log.IsErrorEnabled)
				{
					Log.Debug(e);
				}
				return -1;
			}
		}

		/// <summary>
		/// Sets metaData from the file's mapped attributes, not from the PDF. It reads pageCount
		/// whatever the Open flag says. Failures are swallowed, so ref values not yet assigned keep
		/// what the caller passed in.
		/// </summary>
		public void RetrievePDFInformation(string contentType, DmsFile file, ref int pageCount, ref string metaData)
		{
			try
			{
				string tempFolder = GetServiceHelper.Invoke().LoginService.SessionFolder;
				if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
				string pFilepath = Path.Combine(tempFolder, Guid.NewGuid().ToString() + ".pdf");
				using (LogTimerFactory.DMSTimer(Log, "methodname"))
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					metaRepository.FileGetFileWithContentType(file, contentType, pFilepath);
				}

				IPdfDocument pdf = CreatePdfDocument.Invoke();
				bool bSuccess = default(bool);
				pdf.Open(pFilepath, out bSuccess);
				// The title is assigned before PageCount is read, so metaData can change even when
				// the count then fails.
				metaData = GetTitleProperty(file);
				pageCount = pdf.PageCount;

				try
				{
					pdf.Close();
				}
				finally
				{
					if (Marshal.IsComObject(pdf)) Marshal.ReleaseComObject(pdf);
					pdf = null;
				}

				try
				{
					File.Delete(pFilepath);
				}
				catch (Exception delEx)
				{
					Log.Debug("RetrievePDFInformation::Delete", delEx);
				}
			}
			catch (Exception e)
			{
				string message = "Cannot calculate page count." + "\n" + e.Message;
				return;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Downloads the rendition and fills namedDestinations (name to seven-item list, as in
		/// GetNamedDestinations), the PDF Title property and the page count. Errors are swallowed,
		/// leaving whatever was already assigned.
		/// </summary>
		public void RetrievePDFInformation(string contentType, DmsFile file, ref int pageCount, ref string metaData, ref Hashtable namedDestinations)
		{
			try
			{
				using (LogTimerFactory.DMSTimer(Log, "RetrievePDFInformation"))
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					ILoginService loginService = GetServiceHelper.Invoke().LoginService;

					string tempFolder = loginService.SessionFolder;
					if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
					string pFilepath = Path.Combine(loginService.SessionFolder, Guid.NewGuid().ToString() + ".pdf");

					metaRepository.FileGetFileWithContentType(file, contentType, pFilepath);

					IPdfDocument pdf = CreatePdfDocument.Invoke();
					bool bSuccess = default(bool);

					pdf.Open(pFilepath, out bSuccess);

					// The caller's table is reused and cleared, not replaced. A repeated
					// destination name throws and leaves it partly filled.
					if (namedDestinations == null) namedDestinations = new Hashtable();
					namedDestinations.Clear();
					for (int i = 0; i < pdf.NamedDestinationCount; i++)
					{
						INamedDestination nD = pdf.GetNamedDestination(i);
						ArrayList hs = new ArrayList();
						hs.Add(nD.Page);
						hs.Add(nD.ActionType);
						hs.Add(nD.ActionLeftCoord);
						hs.Add(nD.ActionBottomCoord);
						hs.Add(nD.ActionRightCoord);
						hs.Add(nD.ActionTopCoord);
						hs.Add(nD.ActionZoom);

						namedDestinations.Add(nD.Name, hs);
					}

					// Unlike the four-argument overload, the title here is the PDF's own Title
					// property.
					metaData = pdf.GetDocInfoProperty(@"Title");
					pageCount = pdf.PageCount;

					try
					{
						pdf.Close();
					}
					finally
					{
						if (Marshal.IsComObject(pdf)) Marshal.ReleaseComObject(pdf);
						pdf = null;
					}

					try
					{
						File.Delete(pFilepath);
					}
					catch (Exception delEx)
					{
						Log.Debug("RetrievePDFInformation:Delete", delEx);
					}
				}
			}
			catch (Exception e)
			{
				string message = "Cannot calculate page count." + "\n" + e.Message;
				return;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Same as the overload above but without the title: fills and clears the caller's
		/// destination table and sets the page count, swallowing errors.
		/// </summary>
		public void RetrievePDFInformation(string contentType, DmsFile file, ref int pageCount, ref Hashtable namedDestinations)
		{
			try
			{
				using (LogTimerFactory.DMSTimer(Log, "RetrievePDFInformation"))
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					ILoginService loginService = GetServiceHelper.Invoke().LoginService;
					string tempFolder = loginService.SessionFolder;
					if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
					string pFilepath = Path.Combine(loginService.SessionFolder, Guid.NewGuid().ToString() + ".pdf");

					metaRepository.FileGetFileWithContentType(file, contentType, pFilepath);

					IPdfDocument pdf = CreatePdfDocument.Invoke();
					bool bSuccess = default(bool);
					pdf.Open(pFilepath, out bSuccess);

					if (namedDestinations == null) namedDestinations = new Hashtable();
					namedDestinations.Clear();
					for (int i = 0; i < pdf.NamedDestinationCount; i++)
					{
						INamedDestination nD = pdf.GetNamedDestination(i);
						ArrayList hs = new ArrayList();
						hs.Add(nD.Page);
						hs.Add(nD.ActionType);
						hs.Add(nD.ActionLeftCoord);
						hs.Add(nD.ActionBottomCoord);
						hs.Add(nD.ActionRightCoord);
						hs.Add(nD.ActionTopCoord);
						hs.Add(nD.ActionZoom);

						namedDestinations.Add(nD.Name, hs);
					}

					pageCount = pdf.PageCount;

					try
					{
						pdf.Close();
					}
					finally
					{
						if (Marshal.IsComObject(pdf)) Marshal.ReleaseComObject(pdf);
						pdf = null;
					}

					try
					{
						File.Delete(pFilepath);
					}
					catch (Exception delEx)
					{
						Log.Debug("RetrievePDFInformation::Delete", delEx);
					}
				}
			}
			catch (Exception e)
			{
				string message = "Cannot calculate page count." + "\n" + e.Message;
				return;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Finds the named file in a repository folder, creating an empty one when it is missing.
		/// Throws if the folder path does not resolve.
		/// </summary>
		public DmsContent GetDmsContent(string folder, string filename)
		{
			DmsFolder dmsFolder = CreateDmsHelperUtilities.Invoke().GetDmsFolderFromPath(folder);
			if (dmsFolder != null)
			{
				try
				{
					using (LogTimerFactory.DMSTimer(Log, "GetDmsContent"))
					using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
					{
						string fName = System.IO.Path.GetFileName(filename);
						// Only the file name part of filename is used, so any directory part is
						// dropped.
						DmsFile file = metaRepository.FolderGetDmsFileFromPath(dmsFolder, fName, string.Empty);
						if (file == null)
						{
							string extension = System.IO.Path.GetExtension(filename);
							// Drops the leading dot: "report.pdf" gives "pdf". With no extension,
							// GetExtension returns "" and Remove throws, which is logged and
							// rethrown.
							extension = extension.Remove(0, 1);
							// The first content type the volume maps for that extension is used.
							extension = metaRepository.VolumeDosExt2ContentType(dmsFolder.Volume, extension)[0];

							file = metaRepository.FolderCreateFile(dmsFolder, fName, extension, null, "1.0");

							// A new file is checked out and back in as a minor version before it
							// is returned.
							metaRepository.FileCheckOut(file);
							metaRepository.FileCheckIn(file, NextVersion.Minor);
						}
						return new DmsContent(file, file.ContentType);
					}
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetDmsContent threw exception: ", e);
					throw;
				}
			}
			else
			{
				// The exception has no message, so callers cannot tell this case apart by text.
				throw new Exception();
			}
		}

		/// <summary>
		/// Logs in to the document's volume and returns the bound version as DmsContent with the
		/// file's own content type. A failed login or a result that is not a file throws, and the
		/// error is logged and rethrown.
		/// </summary>
		public DmsContent GetDmsContent(IDocument doc)
		{
			try
			{
				string dms = doc.DmsDocument.Dms;
				string DMSSID = GetServiceHelper.Invoke().DmsManager.GetDriverServiceEndpoint(dms);
				string volume = doc.DmsDocument.Volume;
				DmsVolume dmsVolume = GetServiceHelper.Invoke().DmsManager.GetVolume(DMSSID, volume);

				if (!GetServiceHelper.Invoke().DmsManager.LoginProcedure(dmsVolume))
				{
					throw new Exception("Unable to retrieve document information. \nCancelling Job.");
				}

				using (LogTimerFactory.DMSTimer(Log, "GetDmsContent"))
				using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
				{
					// The object is found by initial ID and the document's bound version label.
					DmsObject ret = metaRepository.VolumeGetDmsObjectFromLabel(dmsVolume, doc.DmsDocument.InitialID, doc.BindVersion);

					if (ret is DmsFile)
					{
						DmsFile objFile = ret as DmsFile;

						return new DmsContent(objFile, objFile.ContentType);
					}
					else
					{
						throw new Exception("Unable to access one or more of the files you are trying to queue. The server may be down, or you may need to modify your user mappings.\nCancelling Job.");
					}
				}
			}
			catch (Exception e2)
			{
				if (Log.IsErrorEnabled)
					Log.Error("GetDmsContent threw exception: ", e2);
				throw;
			}
		}

		/// <summary>
		/// Returns the value of the last entry the mapping's enumerator yields, or "" when there
		/// are no mapped attributes. Hashtable order is not fixed, so with several entries the
		/// result depends on enumeration order.
		/// </summary>
		public string GetTitleProperty(DmsFile dmsFile)
		{
			string returnString = "";
			Hashtable attributeMapping = CreateAttributeMappingUtilities.Invoke().GetMappedAttributes(dmsFile);
			IDictionaryEnumerator it = attributeMapping.GetEnumerator();
			while (it.MoveNext())
			{
				returnString = it.Value.ToString();
			}
			return returnString;
		}
	}
}
