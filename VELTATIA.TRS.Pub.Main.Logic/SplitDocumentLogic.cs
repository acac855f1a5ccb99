/*
 * Loads a document node's file from its DMS volume into a temporary PDF in the session folder,
 * then works out page ranges and split points so the node can be divided into several document
 * nodes. The three public loading methods repeat the same sequence: resolve endpoint and volume,
 * log in, resolve the file by label twice, choose a PDF content type, download and open the file.
 * Page results come back as string lists whose first entry is a numeric status code, with "8"
 * followed by the values on success. Bookmark splitting flattens bookmarks into a sorted page map,
 * picks split bookmarks from pub options and a threshold, and SaveSplitDocument turns the chosen
 * pages into new nodes placed after the original.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;
using IPdfDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;

namespace VELTATIA.TRS.Pub.Main.Logic
{
	/// <summary>
	/// Collaborators arrive as factory delegates through Unity property injection, so the delegates
	/// are null until the container has built up the instance.
	/// </summary>
	public class SplitDocumentLogic : ISplitDocumentLogic
	{
		#region Dependency

		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }
		[Dependency]
		public Func<IPubNodeHelper> GetPubNodeHelper { get; set; }
		[Dependency]
		public Func<IDocumentNode> CreateDocumentNodeInject { get; set; }
		[Dependency]
		public Func<IDocument> CreateDocument { get; set; }

		[Dependency]
		public Func<IPdfDocument> CreatePdfDocument { get; set; }

		#endregion

		private readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public SplitDocumentLogic()
		{
		}

		/// <summary>
		/// Gets if the Endpoint requires Login Location
		/// </summary>
		/// <param name="endpointName">Endpoint name</param>
		private bool IsRequireLoginLocation(string endpointName)
		{
			// Opens a repository for this single query and disposes it afterwards, timing the call
			// under the DMS timer.
			IServiceHelper helper = GetServiceHelper();
			using (LogTimerFactory.DMSTimer(Log, "IsRequireLoginLocation"))
			using (IDmsMetaRepository repository = helper.GetDmsMetaRepository())
			{
				return repository.IsRequiredLoginLocation(endpointName);
			}
		}

		/// <summary>
		/// Status codes returned: "1" when the file has no PDF content type, "2" for a PDF of at
		/// most one page, "3" for a split document whose start and end pages are equal, "7" when
		/// login fails, "4" or "5" for COM errors with or without the access-denied text, "6" for
		/// any other exception, and "8" followed by the start and end pages.
		/// </summary>
		public List<string> LoadSplitDocumentByPageNumber(IPubNode selectedPubNode)
		{
			// Receives the out flag from Open; it is not read afterwards.
			System.Boolean dummy = false;
			List<string> list = new List<string>( );
			// Zero means no bound was taken from the stored document; both are defaulted to the
			// whole PDF further down.
			Int32 startPage = 0;
			Int32 endPage = 0;

			String tempFileName = null;

			IPdfDocument pdfDoc = null;
			IDocumentNode docNode = null;

			IServiceHelper helper = GetServiceHelper();

			try
			{
				// A node that is not a DocumentNode becomes null here, so the next line throws and
				// the general handler returns "6".
				docNode = selectedPubNode as DocumentNode;
				IDmsDocument document = docNode.Document.DmsDocument;
				String user = null;

				String endpointName = helper.DmsManager.GetDriverServiceEndpoint(document.Dms);
				var volume = helper.DmsManager.GetVolume(endpointName, document.Volume);
				// The login user is the volume concatenated with the initial ID only when the
				// endpoint requires a login location; otherwise null is passed.
				if (IsRequireLoginLocation(endpointName))
					user = document.Volume + document.InitialID;
				if (helper.DmsManager.LoginProcedure(volume, user))
				{
					using (LogTimerFactory.DMSTimer(Log, "SplitDocument"))
					using (IDmsMetaRepository repository = helper.GetDmsMetaRepository())
					{
						DmsFile file = null;
						// The first lookup uses the document's initial ID; the second uses the
						// initial ID of the object found, with the same bind version, and file
						// stays null when the first result is not a DmsFile.
						DmsFile tempFile = repository.VolumeGetDmsObjectFromLabel(volume, document.InitialID, docNode.Document.BindVersion) as DmsFile;
						if (tempFile != null)
						{
							file = repository.VolumeGetDmsObjectFromLabel(volume, tempFile.InitialID, docNode.Document.BindVersion) as DmsFile;
						}
						// Prefers the content type of the node's PDF rendition, otherwise the
						// first content type the volume maps to the "pdf" extension; First throws
						// when there is none.
						string pdfCType = docNode.PDFDmsRendition != null ? docNode.PDFDmsRendition.ContentType : repository.VolumeDosExt2ContentType(volume, "pdf").First();
						// A case-insensitive substring match, so any content type containing the
						// PDF type counts.
						if (file.ContentTypes.Any(x => x.IndexOf(pdfCType, StringComparison.OrdinalIgnoreCase) >= 0))
						{
							String temporaryFolder = helper.LoginService.SessionFolder;
							if (!Directory.Exists(temporaryFolder))
							{
								Directory.CreateDirectory(temporaryFolder);
							}
							// Each download gets a fresh GUID file name inside the session folder,
							// so repeated loads never overwrite each other.
							tempFileName = Path.Combine(temporaryFolder, Guid.NewGuid().ToString());
							repository.FileGetFileWithContentType(file, pdfCType, tempFileName);
							pdfDoc = CreatePdfDocument();
							pdfDoc.Open(tempFileName, out dummy);
						}
						else
						{
							docNode = null;
							list.Add(1.ToString( ));
							return list;
						}
						// A single-page document has nothing to split.
						if (pdfDoc.PageCount <= 1)
						{
							docNode = null;
							list.Add(2.ToString( ));
							return list;
						}
						// Only documents already split carry a stored page range worth reusing.
						if (docNode != null && docNode.Document != null && docNode.Document.IsSplit)
						{
							if (docNode.Document.EndPage == docNode.Document.StartPage)
							{
								docNode = null;
								list.Add(3.ToString( ));
								return list;
							}
							else if (docNode.Document.StartPage <= docNode.Document.EndPage)
							{
								if (docNode.Document.StartPage >= 1)
									startPage = docNode.Document.StartPage;
								if (docNode.Document.EndPage <= pdfDoc.PageCount)
									endPage = docNode.Document.EndPage;
							}
						}
						if (startPage == 0)
							startPage = 1;
						if (endPage == 0)
							endPage = pdfDoc.PageCount;
						docNode = null;

						list.Add(8.ToString( ));
						list.Add(startPage.ToString( ));
						list.Add(endPage.ToString( ));
						return list;
					}
				}

				// Reached only when the login procedure fails.
				docNode = null;
				list.Add(7.ToString( ));
				return list;
			}
			catch (COMException comException)
			{
				if (comException.Message.StringContain("Description = Access denied."))
				{
					docNode = null;
					list.Add(4.ToString( ));
					return list;
				}
				else
				{
					docNode = null;
					list.Add(5.ToString( ));
					return list;
				}
			}
			catch (Exception ex)
			{
				Log.Error("An error occurred in the constructor for the Split Document Dialog.", ex);
				docNode = null;
			   list.Add(6.ToString( ));
				return list;
			}
		}

		/// <summary>
		/// Runs the same load as the page-number variant but returns the PDF's bookmarks and
		/// reports the page range through the ref parameters. An empty collection is returned when
		/// login fails, the file has no PDF content type or anything throws, and the ref values are
		/// then left as the caller passed them.
		/// </summary>
		public PubBookmarkCollection LoadSplitDocumentByBookmark(IPubNode selectedPubNode, ref int fromPage, ref int toPage)
		{
			System.Boolean dummy = false;
			String tempFileName = null;

			IPdfDocument pdfDoc = null;
			IDocumentNode docNode = null;
			IServiceHelper helper = GetServiceHelper();

			try
			{
				docNode = selectedPubNode as DocumentNode;
				IDmsDocument document = docNode.Document.DmsDocument;
				String user = null;

				String endpointName = helper.DmsManager.GetDriverServiceEndpoint(document.Dms);
				var volume = helper.DmsManager.GetVolume(endpointName, document.Volume);
				if (IsRequireLoginLocation(endpointName))
					user = document.Volume + document.InitialID;
				if (helper.DmsManager.LoginProcedure(volume, user))
				{
					using (LogTimerFactory.DMSTimer(Log, "SplitDocument"))
					using (IDmsMetaRepository repository = helper.GetDmsMetaRepository())
					{
						DmsFile file = null;
						DmsFile tempFile = repository.VolumeGetDmsObjectFromLabel(volume, document.InitialID, docNode.Document.BindVersion) as DmsFile;
						if (tempFile != null)
						{
							file = repository.VolumeGetDmsObjectFromLabel(volume, tempFile.InitialID, docNode.Document.BindVersion) as DmsFile;
						}
						string pdfCType = docNode.PDFDmsRendition != null ? docNode.PDFDmsRendition.ContentType : repository.VolumeDosExt2ContentType(volume, "pdf").First();
						if (file.ContentTypes.Any(x => x.IndexOf(pdfCType, StringComparison.OrdinalIgnoreCase) >= 0))
						{
							String temporaryFolder = helper.LoginService.SessionFolder;
							if (!Directory.Exists(temporaryFolder))
							{
								Directory.CreateDirectory(temporaryFolder);
							}
							tempFileName = Path.Combine(temporaryFolder, Guid.NewGuid().ToString());
							repository.FileGetFileWithContentType(file, pdfCType, tempFileName);
							pdfDoc = CreatePdfDocument();
							pdfDoc.Open(tempFileName, out dummy);

							// The bookmarks are read against the open PDF; the cast yields null if
							// the result is another collection type.
							var pubBookmarkCol = docNode.GetBookmarksFromPubClient(true, pdfDoc) as PubBookmarkCollection;

							if (docNode != null && docNode.Document != null && docNode.Document.IsSplit)
							{
								// Only in-range stored bounds overwrite the ref values, so a
								// caller's own nonzero values survive otherwise.
								if (docNode.Document.StartPage <= docNode.Document.EndPage)
								{
									if (docNode.Document.StartPage >= 1)
										fromPage = docNode.Document.StartPage;
									if (docNode.Document.EndPage <= pdfDoc.PageCount)
										toPage = docNode.Document.EndPage;
								}
							}

							// Zero is treated as unset and widened to the first or last page.
							if (fromPage == 0)
								fromPage = 1;
							if (toPage == 0)
								toPage = pdfDoc.PageCount;
							return pubBookmarkCol;
						}

						return new PubBookmarkCollection();
					}
				}
				return new PubBookmarkCollection();
			}
			catch (Exception ex)
			{
				Log.Error("An error occurred in the constructor for the Split Document By Bookmark Dialog.", ex);
				docNode = null;
				return new PubBookmarkCollection();
			}
		}

		/// <summary>
		/// Converts the chosen split bookmarks into 1-based page numbers; TargetPageNumber is
		/// zero-based, so a target of 29 becomes page 30. Any exception is logged and yields an
		/// empty list.
		/// </summary>
		public List<int> GetPageNumbersToSplitAutoBookmark(IPublication publication, PubBookmarkCollection pubBookmarkCol, int fromPage, int toPage, int numPages, bool isClosest, bool isClosestUnder, bool isClosestUnderThreshold)
		{
			List<IPubBookmark> listBookmarks;

			try
			{
				listBookmarks = GetBookmarksToSplit(publication, pubBookmarkCol, fromPage, toPage, numPages, isClosest, isClosestUnder, isClosestUnderThreshold).Cast<IPubBookmark>().ToList<IPubBookmark>();
				var returnArrayListPageNumber = listBookmarks.Select(m => Convert.ToInt32(m.Action.TargetPageNumber) + 1).ToList();

				return returnArrayListPageNumber;
			}
			catch (Exception ex)
			{
				Log.Error("An error occurred in the constructor for the Split Document By Bookmark Dialog.", ex);
				return new List<int>();
			}
		}

		/// <summary>
		/// Depth-first walk that maps each 1-based target page within fromPage..toPage to the
		/// bookmarks pointing at it, in visit order, so index 0 is the first one seen and parents
		/// precede children. Children are visited even when their parent lies outside the range.
		/// </summary>
		private void GetSortedBookmarks(PubBookmarkCollection bookmarks, ref SortedList sorted, int fromPage, int toPage)
		{
			foreach (IPubBookmark bookmark in bookmarks)
			{
				int i = (int)bookmark.Action.TargetPageNumber + 1;
				if (i >= fromPage && i <= toPage)
				{
					ArrayList al;
					if (sorted.ContainsKey(i))
					{
						al = sorted[i] as ArrayList;
						al.Add(bookmark);
						sorted[i] = al;
					}
					else
					{
						al = new ArrayList( );
						al.Add(bookmark);
						sorted.Add(i, al);
					}
				}
				GetSortedBookmarks(bookmark.ChildCollection as PubBookmarkCollection, ref sorted, fromPage, toPage);
			}
		}

		/// <summary>
		/// Steps outward one page at a time in both directions from pageNum. The returned bookmark
		/// is the first bookmark on pageNum itself, or else on the first key reached, with the
		/// lower side checked first on a tie. The out values are the nearest keys strictly below
		/// and above, or -1 when none exists. Example: keys 10, 25, 40 and pageNum 30 give the
		/// bookmark on 25, closestUnder 25 and closestOver 40.
		/// </summary>
		private IPubBookmark GetClosestTo(int pageNum, SortedList bookmarks, out int closestUnder, out int closestOver)
		{
			IPubBookmark bookmark = null;
			closestUnder = pageNum;
			closestOver = pageNum;
			int closestUnderSuc = -1;
			int closestOverSuc = -1;

			// The list is sorted, so the last key is the highest page; an empty list makes the
			// index -1 and throws.
			int max = (int)bookmarks.GetKeyList()[bookmarks.Count - 1];

			if (bookmarks.ContainsKey(pageNum))
			{
				bookmark = (bookmarks[pageNum] as ArrayList)[0] as IPubBookmark;
			}

			while (true)
			{
				closestUnder--;
				closestOver++;


				if (closestUnderSuc <= -1)
				{
					if (bookmarks.ContainsKey(closestUnder))
					{
						closestUnderSuc = closestUnder;
						if (bookmark == null)
							bookmark = (bookmarks[closestUnder] as ArrayList)[0] as IPubBookmark;
					}
				}
				if (closestOverSuc <= -1)
				{
					if (bookmarks.ContainsKey(closestOver))
					{
						closestOverSuc = closestOver;
						if (bookmark == null)
							bookmark = (bookmarks[closestOver] as ArrayList)[0] as IPubBookmark;
					}
				}

				if (closestOverSuc > -1 && closestUnderSuc > -1)
					break;
				// Keys are at least 1, so once the lower probe reaches -1 and the upper one passes
				// the highest key, both sides are exhausted.
				if (closestUnder <= -1 && closestOver > max)
					break;
			}

			closestUnder = closestUnderSuc;
			closestOver = closestOverSuc;
			return bookmark;
		}

		/// <summary>
		/// Walks forward through the document in steps of numPages, choosing one bookmark per step
		/// according to the three mode flags; the threshold from the publication's options is used
		/// only by the default mode.
		/// </summary>
		private ArrayList GetBookmarksToSplit(IPublication publication, PubBookmarkCollection pubBookmarkCol, int fromPage, int toPage, int numPages, bool isClosest, bool isClosestUnder, bool isClosestUnderThreshold)
		{
			int startPage = fromPage;
			int threshold = publication.PubOptions.Threshold;
			int totalPages = toPage - fromPage;
			int numPagesTemp = numPages;

			ArrayList splitList = new ArrayList();

			SortedList sortedList = new SortedList();
			GetSortedBookmarks(pubBookmarkCol, ref sortedList, fromPage, toPage);

			// Each pass looks for a split near startPage + numPages. The loop compares the
			// target counted from fromPage as page 1 against the span toPage - fromPage. Example:
			// with fromPage 1, toPage 100 and numPages 30, totalPages is 99 and splits are sought
			// near pages 31, 61 and 91 while the next target stays below 99.
			while (totalPages > (startPage - fromPage + 1 + numPagesTemp))
			{
				int closestUnder;
				int closestOver;
				int desiredPage = startPage + numPagesTemp;
				IPubBookmark bookmark = GetClosestTo(desiredPage, sortedList, out closestUnder, out closestOver);

				int bookmarkPage = (int)bookmark.Action.TargetPageNumber + 1;

				if (bookmark == null)
					return splitList;
				// A bookmark landing exactly on the desired page is always taken.
				if (bookmarkPage == desiredPage)
				{
					splitList.Add(bookmark);
				}
				else  // use the pub options
				{
					if (isClosest)
					{
						// The nearest bookmark is accepted only if it lies at least a quarter of
						// numPages past startPage. Example: startPage 31, numPages 20 and nearest
						// 34 give 3 / 20 = 0.15, so the nearest bookmark above is taken instead.
						if ((float)(bookmarkPage - startPage) / numPagesTemp >= 0.25)
						{
							splitList.Add(bookmark);
						}
						else if (closestOver > -1)
						{
							bookmark = (sortedList[closestOver] as ArrayList)[0] as IPubBookmark;
							splitList.Add(bookmark);
						}
						else
						{
							break;
						}
					}
					else if (isClosestUnder)
					{
						// Prefers the nearest bookmark below the desired page under the same
						// quarter rule; a missing one (-1) gives a negative ratio and falls
						// through to the one above.
						if ((float)(closestUnder - startPage) / numPagesTemp >= 0.25)
						{
							bookmark = (sortedList[closestUnder] as ArrayList)[0] as IPubBookmark;
							splitList.Add(bookmark);
						}
						else if (closestOver > -1)
						{
							bookmark = (sortedList[closestOver] as ArrayList)[0] as IPubBookmark;
							splitList.Add(bookmark);
						}
						else
						{
							break;
						}
					}
					else
					{
						// Takes the nearest bookmark above when it lies within threshold pages of
						// the desired page. Example: desired 61 and threshold 5 accept a bookmark
						// on 64 but not one on 70.
						if (closestOver > -1 && closestOver <= desiredPage + threshold)
						{
							bookmark = (sortedList[closestOver] as ArrayList)[0] as IPubBookmark;
							splitList.Add(bookmark);
						}
						else if ((float)(closestUnder - startPage) / numPagesTemp >= 0.25)
						{
							bookmark = (sortedList[closestUnder] as ArrayList)[0] as IPubBookmark;
							splitList.Add(bookmark);
						}
						else if (closestOver > -1)
						{
							bookmark = (sortedList[closestOver] as ArrayList)[0] as IPubBookmark;
							splitList.Add(bookmark);
						}
						else
						{
							break;
						}
					}
				}
				// Keys are 1-based while TargetPageNumber is zero-based, so this removes every key
				// below the chosen page and keeps the chosen page's own key.
				ArrayList toBeRemoved = new ArrayList();
				foreach (int key in sortedList.Keys)
				{
					if (key <= bookmark.Action.TargetPageNumber)
						toBeRemoved.Add(key);
				}
				foreach (int remKey in toBeRemoved)
					sortedList.Remove(remKey);

				// The next pass measures from the chosen 1-based page.
				startPage = (int)bookmark.Action.TargetPageNumber + 1;
			}
			return splitList;
		}

		/// <summary>
		/// Status codes: "9" when the text resolves to no page, "10" when the page is outside
		/// fromPages..toPages, "11" when the page is already listed, else "8", the page and the
		/// original text. int.Parse throws on non-numeric bounds, and this method does not catch
		/// it.
		/// </summary>
		public List<string> AddSplitPageNumber(string fromPages, string toPages, string pageText, List<int> listPageNumber)
		{
			List<string> list = new List<string>( );
			int pageNum = GetDestinationPage(pageText, fromPages, toPages);

			if (pageNum == -1)
			{
				list.Add(9.ToString( ));
				return list;
			}
			else if (pageNum < int.Parse(fromPages) || pageNum > int.Parse(toPages))
			{
				list.Add(10.ToString( ));
				return list;
			}
			else if (listPageNumber.Exists( m => m == pageNum))
			{
				list.Add(11.ToString( ));
				return list;
			}

			list.Add(8.ToString( ));
			list.Add(pageNum.ToString( ));
			list.Add(pageText.ToString( ));
			return list;
		}

		/// <summary>
		/// Numeric text within range is returned as is; anything else is tried as a named
		/// destination, whose zero-based result is raised by one. Example: bounds 1 and 50 with
		/// text "75" give 75, the name lookup finds nothing, 75 is returned and the caller reports
		/// "10"; non-numeric text that resolves to nothing gives -1.
		/// </summary>
		private int GetDestinationPage(string dest, string fromPages, string toPages)
		{
			int pageNum = -1;
			IPdfDocument pdfDocument = null;
			int wrongPageNumber = -1;

			try
			{
				pageNum = Convert.ToInt32(dest);
				if (pageNum < int.Parse(fromPages) || pageNum > int.Parse(toPages) )
				{
					wrongPageNumber = pageNum;
					// Throwing routes an out-of-range number into the named-destination lookup
					// below.
					throw new Exception();
				}
			}
			catch (Exception ex)
			{
				Log.Debug("GetDestinationPage::1", ex);
				try
				{
					pdfDocument = CreatePdfDocument();
					pageNum = pdfDocument.ResolveName(dest);
					if (pageNum > -1)
						pageNum++;
					else
						pageNum = wrongPageNumber;
				}
				catch (Exception exception)
				{
					Log.Debug("GetDestinationPage::retry::1", exception);
				}
			}
			return pageNum;
		}

		/// <summary>
		/// The new document shares the source's rendition and copies its master page, name and
		/// description; the caller sets its page range.
		/// </summary>
		private IDocument CreateDocumentObject(IDmsRendition dmsObj, IDocumentNode docNode) 
		{
			IDocument doc = CreateDocument();
			doc.DmsRendition = dmsObj;
			doc.IsSplit = true;
			doc.MasterPage = docNode.Document.MasterPage;
			doc.Name = docNode.Document.Name;
			doc.Description = docNode.Document.Description;
			return doc;
		}

		/// <summary>
		/// The node copies name, volume, publication and table omission from the source node, and
		/// its document is marked split.
		/// </summary>
		private IDocumentNode CreateDocumentNode(IDocument document, IDocumentNode docNode)
		{
			IDocumentNode newDocNode = CreateDocumentNodeInject();
			newDocNode.Document = document;
			newDocNode.Name = docNode.Name;
			newDocNode.Volume = docNode.Volume;
			newDocNode.Publication = docNode.Publication;
			newDocNode.Document.IsSplit = true;
			newDocNode.OmitFromTable = docNode.OmitFromTable;
			return newDocNode;
		}

		/// <summary>
		/// listPageNumber and listPageName are parallel lists of split pages and labels. Duplicate
		/// page numbers, a shorter name list, or a PDF that failed to load make this throw, which
		/// returns "7"; success returns "8".
		/// </summary>
		public List<string> SaveSplitDocument(IPubNode selectedPubNode, bool isByPages, bool isCheckNodeNumber, bool isUseBookmarkName, List<int> listPageNumber, List<string> listPageName)
		{
			System.Boolean dummy = false;
			List<string> list = new List<string>( );
			String tempFileName = null;

			IPdfDocument pdfDoc = null;
			IDocumentNode docNode = null;
			IServiceHelper helper = GetServiceHelper();

			try
			{
				docNode = selectedPubNode as DocumentNode;

				IDmsDocument dmsDocument = docNode.Document.DmsDocument;
				String user = null;

				String endpointName = helper.DmsManager.GetDriverServiceEndpoint(dmsDocument.Dms);
				var volume = helper.DmsManager.GetVolume(endpointName, dmsDocument.Volume);
				if (IsRequireLoginLocation(endpointName))
					user = dmsDocument.Volume + dmsDocument.InitialID;
				if (helper.DmsManager.LoginProcedure(volume, user))
				{
					using (LogTimerFactory.DMSTimer(Log, "SplitDocument"))
					using (IDmsMetaRepository repository = helper.GetDmsMetaRepository())
					{
						DmsFile file = null;
						DmsFile tempFile = repository.VolumeGetDmsObjectFromLabel(volume, dmsDocument.InitialID, docNode.Document.BindVersion) as DmsFile;
						if (tempFile != null)
						{
							file = repository.VolumeGetDmsObjectFromLabel(volume, tempFile.InitialID, docNode.Document.BindVersion) as DmsFile;
						}
						string pdfCType = docNode.PDFDmsRendition != null ? docNode.PDFDmsRendition.ContentType : repository.VolumeDosExt2ContentType(volume, "pdf").First();
						if (file.ContentTypes.Any(x => x.IndexOf(pdfCType, StringComparison.OrdinalIgnoreCase) >= 0))
						{
							String temporaryFolder = helper.LoginService.SessionFolder;
							if (!Directory.Exists(temporaryFolder))
							{
								Directory.CreateDirectory(temporaryFolder);
							}
							tempFileName = Path.Combine(temporaryFolder, Guid.NewGuid().ToString());
							repository.FileGetFileWithContentType(file, pdfCType, tempFileName);
							pdfDoc = CreatePdfDocument();
							pdfDoc.Open(tempFileName, out dummy);
						}
					}
				}

				// errs counts sorted keys consumed so far, which keeps it aligned as the index of
				// the next key when a slice's end is computed; freep counts keys to skip.
				Int32 errs = 0;
				Int32 freep = 0;
				SortedList pagesToBookmarks = new SortedList();
				for (int i = 0; i < listPageNumber.Count; i++ )
				{
					pagesToBookmarks.Add(listPageNumber[i], listPageName[i]);
				}
				bool first = false;
				int docStartPage = docNode.Document.StartPage;
				// Stored bounds outside the PDF fall back to its first and last pages.
				if (docStartPage < 1 || docStartPage > pdfDoc.PageCount)
					docStartPage = 1;

				int docEndPage = docNode.Document.EndPage;
				if (docEndPage < 1 || docEndPage > pdfDoc.PageCount)
					docEndPage = pdfDoc.PageCount;
				IDmsRendition selectedPubNodeDmsRendition = docNode.Document.DmsRendition;
				String selectedPubName = docNode.Name;

				IDocumentNode lnode = docNode;
				ArrayList newNodes = new ArrayList();
				// Example: keys 10, 20 and 35 on a 50-page document shorten the original to pages
				// 1 to 9 and create slices 10 to 19, 20 to 34 and 35 to 50.
				foreach (int pagesToBookmark in pagesToBookmarks.Keys)
				{
					if (freep > 0)
					{
						freep--;
					}
					else
					{
						IDocument document = CreateDocumentObject(selectedPubNodeDmsRendition, docNode);
						document.StartPage = pagesToBookmark;

						// A start on or before the document's first page would leave the original
						// empty, and one past the end has no pages, so such keys are skipped.
						if (document.StartPage <= docStartPage | document.StartPage <= 1 | document.StartPage > docEndPage || document.StartPage > pdfDoc.PageCount)
						{
							errs++;
							continue;
						}

						// The first valid split ends the original node on the page before it and
						// saves it, once only.
						if (!first)
						{
							if (docNode.Document.StartPage < 1)
								docNode.Document.StartPage = 1;
							docNode.Document.IsSplit = true;
							docNode.Document.EndPage = document.StartPage - 1;
							docNode.Document.UpdateDb();
							docNode.UpdateDb();
							first = true;
						}

						while (true)
						{
							errs++;
							if (pagesToBookmarks.Count > errs)
							{
								// Each slice ends on the page before the next key; the last one
								// runs to the document's end.
								document.EndPage = (int)pagesToBookmarks.GetKey(errs) - 1;
								if (document.EndPage == -1)
									document.EndPage = document.StartPage;
								if (document.EndPage < document.StartPage)
								{
									freep++;
									continue;
								}
							}
							else
							{
								document.EndPage = docEndPage;
							}
							break;
						}
						document.IsSplit = true;
						document.InsertDb();

						IDocumentNode newDocNode = CreateDocumentNode(document, docNode);

						if (isCheckNodeNumber)
							newDocNode.NodeNumber = docNode.NodeNumber;

						bool notUseBookmarkName = false;
						// Bookmark titles are used only when splitting by bookmark: every nested
						// bookmark is searched and the first one targeting the slice's first page
						// names the node.
						if (!isByPages & isUseBookmarkName)
						{
							var pubBookmarkCol = docNode.GetBookmarksFromPubClient(true, pdfDoc, selectedPubNode) as PubBookmarkCollection;
							PubBookmarkCollection newBookmarks = new PubBookmarkCollection();
							GetAllBookmarks(pubBookmarkCol, ref newBookmarks);
							IBookmark bookmark = newBookmarks.ToIBookmarkArray().FirstOrDefault(m => m.Action.TargetPageNumber + 1 == document.StartPage);
							if (bookmark != null)
							{
								newDocNode.Name = bookmark.Title;
								notUseBookmarkName = true;
							}
						}

						if (!notUseBookmarkName)
						{
							// Otherwise the name is the original name plus the start page, for
							// example "Report - 10".
							newDocNode.Name = selectedPubName + " - " + document.StartPage;
						}
						newNodes.Add(newDocNode);

						// Later slices copy their fields from this node, which holds the values
						// copied from the original.
						docNode = newDocNode;
					}
				}

				// The new nodes are stored in bulk under the original's parent and then placed
				// right after the original in its sibling list; lnode keeps the original because
				// docNode has moved on.
				IPubNode[] nodes = newNodes.ToArray(typeof(IPubNode)) as IPubNode[];
				GetPubNodeHelper().BulkInsertDb(ref nodes, lnode.ParentNode,true);
				((PubNodeCollection)lnode.Siblings).InsertRange(nodes, lnode);

				list.Add(8.ToString( ));
				return list;
			}
			catch (Exception ex)
			{
				Log.Error("Error while splitting node.", ex);
				list.Add(7.ToString( ));
				return list;
			}
		}

		/// <summary>
		/// Flattens a bookmark tree depth-first into newBookmarks, each parent before its children,
		/// appending to whatever the collection already holds.
		/// </summary>
		public void GetAllBookmarks(PubBookmarkCollection bookmarks, ref PubBookmarkCollection newBookmarks)
		{
			foreach (IPubBookmark bookmark in bookmarks)
			{
				newBookmarks.Add(bookmark);
				GetAllBookmarks((PubBookmarkCollection)bookmark.ChildCollection, ref newBookmarks);
			}

		}

	}
}
