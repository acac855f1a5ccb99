using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Unity;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    /// <summary>
    /// Service over one document's virtual hyperlinks held in the database and the link
    /// annotations embedded in its file. Dispose only clears the manager factory; a manager already
    /// cached in _vLinkManager stays in use.
    /// </summary>
    public class Hyperlink : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private VLinkManager _vLinkManager = null;

        public IEventLog EventLogger { get; set; }

        [Dependency]
        public Func<VLinkManager> GetVLinkManager { get; set; }

        [Dependency]
        public Func<HyperlinksConverter> HyperlinksConverter { get; set; }

        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        /// <summary>
        /// Creates the manager on first use and reuses that same instance afterwards, including
        /// inside the parallel bodies of the callers.
        /// </summary>
        protected VLinkManager VLinkManager
        {
            get
            {
                if (_vLinkManager == null)
                {
                    _vLinkManager = GetVLinkManager();
                }
                return _vLinkManager;
            }
        }

        /// <summary>
        /// With existing links in the group and isOverwrite false, does nothing. With isOverwrite
        /// true, deletes every existing group link before converting the links of the file.
        /// </summary>
        public void ConvertVirtualHyperlink(DmsInfo dmsInfo, bool isOverwrite, int appType, string user)
        {
            var linkInfo = new HyperLinkInfoData();
            var linkCount = VLinkManager.GetLinkCount(dmsInfo, user, (int)LinkType.ALL_LINK, linkInfo);
            if (linkCount > 0)
            {
                if (!isOverwrite)
                {
                    return;
                }
                var appTypeName = VLinkManager.GetAppTypeStringValue((ApplicationType)appType);
                foreach (var link in GetAllHyperlinks(LinkType.ALL_LINK, dmsInfo, user))
                {
                    VLinkManager.DeleteLinkFromDB(dmsInfo, link.HyperlinkKey, !string.IsNullOrEmpty(dmsInfo.GroupName), appTypeName, user).Wait();
                }
            }

            using (var hyperlinksConverter = HyperlinksConverter())
            {
                hyperlinksConverter.EventLogger = EventLogger;
                hyperlinksConverter.ConvertHyperlinks(dmsInfo, user, appType, this);
            }
        }

        /// <summary>
        /// The link annotations of the file, page by page in annotation order. includeText also
        /// reads the text under each link. An unopened file gives an empty list.
        /// </summary>
        public IList<LinkAnnotInfo> GetAllLinkInfos(DmsInfo dmsInfo, bool includeText)
        {
            var links = new List<LinkAnnotInfo>();
            IDocument2 pdfDoc = OpenDocument(dmsInfo);
            if (pdfDoc == null)
            {
                return links;
            }
            using (pdfDoc)
            {
                for (int pageIndex = 0; pageIndex < pdfDoc.PageCount; pageIndex++)
                {
                    IPage page = pdfDoc.GetPage(pageIndex);
                    for (int annotIndex = 0; annotIndex < page.AnnotationCount; annotIndex++)
                    {
                        var link = CreateLinkAnnotInfo(pdfDoc, page, page.GetAnnotation(annotIndex), pageIndex, dmsInfo, includeText);
                        if (link != null)
                        {
                            links.Add(link);
                        }
                    }
                }
            }
            return links;
        }

        /// <summary>
        /// Errors are logged and swallowed, so the caller gets an empty list both when the document
        /// cannot be opened and when reading fails.
        /// </summary>
        public Task<IList<LinkAnnotInfo>> GetAcrobatHyperlinks(DmsInfo dmsInfo, bool includeText, string user)
        {
            IList<LinkAnnotInfo> links = new List<LinkAnnotInfo>();
            try
            {
                links = GetAllLinkInfos(dmsInfo, includeText);
            }
            catch (Exception exc)
            {
                Log.Error("GetAcrobatHyperlinks throw expcetion", exc);
            }
            return Task.FromResult(links);
        }

        /// <summary>
        /// One link annotation, found by zero-based page and annotation index; null when the file
        /// cannot be opened or the annotation is not a link.
        /// </summary>
        public Task<LinkAnnotInfo> GetAcrobatHyperlink(DmsInfo dmsInfo, string user, int pageIndex, int annotIndex, CancellationToken cancellationToken)
        {
            LinkAnnotInfo link = null;
            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromResult(link);
            }
            IDocument2 pdfDoc = OpenDocument(dmsInfo);
            if (pdfDoc == null)
            {
                return Task.FromResult(link);
            }
            using (pdfDoc)
            {
                if (pageIndex >= 0 && pageIndex < pdfDoc.PageCount)
                {
                    IPage page = pdfDoc.GetPage(pageIndex);
                    if (annotIndex >= 0 && annotIndex < page.AnnotationCount)
                    {
                        link = CreateLinkAnnotInfo(pdfDoc, page, page.GetAnnotation(annotIndex), pageIndex, dmsInfo, true);
                    }
                }
            }
            return Task.FromResult(link);
        }

        public bool InsertLinkInfoIntoDB(LMHyperlinkInfo info, out long hyperlinkKey, out long srcDocKey, out long dstDocKey)
        {
            Functions.EnsureHyperlinkNotNull(info);
            return VLinkManager.InsertLinkInfoIntoDB(info, out hyperlinkKey, out srcDocKey, out dstDocKey);
        }

        /// <summary>
        /// Inserts a link without a key, deletes a deleted one and updates the others. The model
        /// gets back its HyperlinkKey, DocumentKey and DestDocKey.
        /// </summary>
        public bool SaveHyperlink(SavingHyperLink model, string user)
        {
            return SaveHyperlink(model, user, true);
        }

        /// <summary>
        /// Same as SaveHyperlink, but records no leaf relation for the destination.
        /// </summary>
        public bool SaveHyperlink_NoLeafRelation(SavingHyperLink model, string user)
        {
            return SaveHyperlink(model, user, false);
        }

        private bool SaveHyperlink(SavingHyperLink model, string user, bool leafRelation)
        {
            var info = Functions.TransHyperLinkModelToLMHyperlinkInfo(model);
            info.CurUser = user;
            if (string.IsNullOrEmpty(info.Author)) info.Author = user;
            if (string.IsNullOrEmpty(info.Owner)) info.Owner = info.Author;
            long srcDocKey, dstDocKey;
            bool saved;

            if (model.HyperlinkKey <= 0)
            {
                long hyperlinkKey;
                saved = leafRelation
                    ? VLinkManager.InsertLinkInfoIntoDB(info, out hyperlinkKey, out srcDocKey, out dstDocKey)
                    : VLinkManager.InsertLinkInfoIntoDB_NoLeafRelation(info, out hyperlinkKey, out srcDocKey, out dstDocKey);
                if (saved) model.HyperlinkKey = hyperlinkKey;
            }
            else if (model.IsDeleted)
            {
                info.Status = (int)StateFlag.StateFlagMarkedForDelete;
                saved = VLinkManager.DeleteLinkInfoFromDB(info);
                srcDocKey = info.DocumentKey;
                dstDocKey = info.DestDocKey;
            }
            else
            {
                // A link with a group name belongs to the submission; without one it is generic.
                bool toSubmission = !string.IsNullOrWhiteSpace(info.GroupName);
                saved = leafRelation
                    ? VLinkManager.UpdateLinkInfoInDB(info, out srcDocKey, out dstDocKey, out _, toSubmission, out _)
                    : VLinkManager.UpdateLinkInfoInDB_NoLeafRelation(info, out srcDocKey, out dstDocKey, toSubmission, out _);
            }

            if (saved)
            {
                model.DocumentKey = srcDocKey;
                model.DestDocKey = dstDocKey;
            }
            return saved;
        }

        /// <summary>
        /// Each link of the file that matches a virtual link of the document has been burned in:
        /// the virtual link is deleted and the file link is returned under its page, marked
        /// reconciled with the key of the deleted link.
        /// </summary>
        public ReconcileResult DeleteReconciledLink(DmsInfo dmsInfo, IEnumerable<LinkAnnotInfo> linkAnnotInfos, ApplicationType appType, string user)
        {
            var pages = new SortedDictionary<int, List<LinkAnnotInfo>>();
            var virtualLinks = GetAllHyperlinks(LinkType.ALL_LINK, dmsInfo, user).ToArray();
            if (virtualLinks.Length > 0 && linkAnnotInfos != null)
            {
                var appTypeName = VLinkManager.GetAppTypeStringValue(appType);
                var deletedKeys = new HashSet<long>();
                foreach (var linkAnnotInfo in linkAnnotInfos)
                {
                    int matched;
                    if (!VLinkManager.IsExistSameLink(linkAnnotInfo, virtualLinks, virtualLinks.Length, out matched)) continue;

                    var virtualLink = virtualLinks[matched];
                    if (!deletedKeys.Add(virtualLink.HyperlinkKey)) continue;
                    if (!VLinkManager.DeleteLinkFromDB(dmsInfo, virtualLink.HyperlinkKey, !string.IsNullOrEmpty(dmsInfo.GroupName), appTypeName, user).Result) continue;

                    linkAnnotInfo.HyperLinkKey = virtualLink.HyperlinkKey;
                    linkAnnotInfo.IsReconciled = true;
                    if (!pages.TryGetValue(linkAnnotInfo.SourcePage, out var pageLinks))
                    {
                        pages[linkAnnotInfo.SourcePage] = pageLinks = new List<LinkAnnotInfo>();
                    }
                    pageLinks.Add(linkAnnotInfo);
                }
            }

            return new ReconcileResult
            {
                ReconcilePages = pages.Select(p => new ReconcilePage { PageIndex = p.Key, LinkInfos = p.Value.ToArray() }).ToArray()
            };
        }

        /// <summary>
        /// The reconciled links of the document's group; empty when there are none.
        /// </summary>
        public IEnumerable<HyperLinkInfoData> GetReconciledHyperlinks(DmsInfo dmsDocument, string user)
        {
            var lmDmsDocument = VLinkManager.GetLMDmsDocument(dmsDocument);
            long documentKey;
            if (VLinkManager.GetReconciledLinkCountDB(lmDmsDocument, dmsDocument.GroupName, out documentKey) <= 0)
            {
                return Enumerable.Empty<HyperLinkInfoData>();
            }
            return CreateHyperlinksInfo(VLinkManager.GetReconciledLinks(documentKey, dmsDocument.GroupName), user, dmsDocument);
        }

        /// <summary>
        /// The virtual links of the document's group (and the generic ones), filtered by lock
        /// state; empty when there are none.
        /// </summary>
        public IEnumerable<HyperLinkInfoData> GetAllHyperlinks(LinkType linkType, DmsInfo dmsDocument, string user)
        {
            var linkInfo = new HyperLinkInfoData();
            if (VLinkManager.GetLinkCount(dmsDocument, user, (int)linkType, linkInfo) <= 0)
            {
                return Enumerable.Empty<HyperLinkInfoData>();
            }
            var rows = VLinkManager.GetAllHyperlinks(linkInfo.DocumentKey, dmsDocument.GroupName, user, (long)linkType, 0, 0);
            return CreateHyperlinksInfo(rows, user, dmsDocument);
        }

        /// <summary>
        /// Removes the link from its submission group, recording the change in the history.
        /// </summary>
        public bool UpdateLinkToGeneric(HyperLinkInfoData hyperlinkInfoData)
        {
            var info = VLinkManager.GetLMHyperlinkInfo(hyperlinkInfoData);
            Functions.EnsureHyperlinkNotNull(info);
            return VLinkManager.MakeGenericLink(info, true);
        }

        /// <summary>
        /// Ties the link to the submission of its source document. Returns the leaf node key of the
        /// destination, or -1 when the link could not be made specific.
        /// </summary>
        public long UpdateLinkToSpecific(HyperLinkInfoData hyperlinkInfoData)
        {
            var info = VLinkManager.GetLMHyperlinkInfo(hyperlinkInfoData);
            Functions.EnsureHyperlinkNotNull(info);
            long targetLeafKey;
            return VLinkManager.MakeSubmissionSpecificLink(info, true, out targetLeafKey) ? targetLeafKey : -1;
        }

        public Task<bool> DeleteLinkFromDB(HyperLinkInfoData hyperlinkInfoData)
        {
            var user = string.IsNullOrEmpty(hyperlinkInfoData.CurUser) ? hyperlinkInfoData.Author : hyperlinkInfoData.CurUser;
            return VLinkManager.DeleteLinkFromDB(hyperlinkInfoData.SourceDoc ?? new DmsInfo(), hyperlinkInfoData.HyperlinkKey,
                !string.IsNullOrEmpty(hyperlinkInfoData.GroupName), hyperlinkInfoData.AppType, user);
        }

        /// <summary>
        /// Stores the changed properties of an existing link; the link stays in its group when it
        /// has one.
        /// </summary>
        public bool UpdateLinkPropertiesToDB(HyperLinkInfoData hyperlinkInfoData)
        {
            var info = VLinkManager.GetLMHyperlinkInfo(hyperlinkInfoData);
            Functions.EnsureHyperlinkNotNull(info);
            bool toSubmission = !string.IsNullOrWhiteSpace(info.GroupName);
            return VLinkManager.UpdateLinkInfoInDB(info, out _, out _, out _, toSubmission, out _);
        }

        /// <summary>
        /// Returns the key of the link group, creating the group when it does not exist yet.
        /// </summary>
        public long PreCheckLinkGroup(string linkGroupName)
        {
            LMHyperlinkInfo ol = new LMHyperlinkInfo();

            ol.GroupName = linkGroupName;
            ol.SourceDocLinkGroupName = linkGroupName;
            return VLinkManager.DataModelCreation.InsertLmLinkgroup(ol);
        }

        public bool InsertHistoryInfo(LMContentHistory info)
        {
            return VLinkManager.InsertHistoryInfo(info);
        }

        public void Dispose()
        {
            GetVLinkManager = null;
        }

        private IDocument2 OpenDocument(DmsInfo dmsInfo)
        {
            if (dmsInfo.FilePath == null)
            {
                dmsInfo.FilePath = System.IO.Path.GetDirectoryName(dmsInfo.ReferencePath);
            }
            using (var dmsHelper = GetDmsHelper())
            {
                return !string.IsNullOrEmpty(dmsInfo.StreamId)
                    ? dmsHelper.OpenDocument(dmsHelper.GetWorkingCopyFile(dmsInfo.StreamId))
                    : dmsHelper.OpenDocument(dmsInfo);
            }
        }

        private LinkAnnotInfo CreateLinkAnnotInfo(IDocument doc, IPage page, IAnnotation anno, int pageIndex, DmsInfo dmsInfo, bool includeText)
        {
            if (anno == null || anno.SubType != "Link")
            {
                return null;
            }
            int left, bottom, right, top;
            anno.GetRect(out left, out bottom, out right, out top);
            var link = new LinkAnnotInfo
            {
                AnnotIndex = anno.AnnotationIndex,
                SourcePage = pageIndex,
                AnnotRect = new FixedRect(left, top, right, bottom),
                AnnotAppearance = LinkAnnotInfo.GetLinkAppearance(anno),
                GroupName = dmsInfo.GroupName
            };
            if (anno.Action != null)
            {
                link.ActionInfo = ActionHelper.GetActionInfo(doc, anno.Action, dmsInfo.FilePath);
            }
            if (includeText)
            {
                string linkText;
                int color;
                LinkAnnotInfo.GetLinkText(page, anno, out linkText, out color);
                link.LinkWord = linkText;
                link.TextColor = color;
            }
            return link;
        }

        private IEnumerable<HyperLinkInfoData> CreateHyperlinksInfo(DataRowCollection rows, string user, DmsInfo sourceDoc)
        {
            var links = new List<HyperLinkInfoData>();
            if (rows == null)
            {
                return links;
            }
            foreach (DataRow row in rows)
            {
                var link = DB2Object(row);
                link.SourceDoc = sourceDoc;
                link.CurUser = user;
                // Links to another document carry its DMS identity; the others point inside the
                // source document.
                if (link.ActionType == TRS_ACTION_TYPE.TRS_GOTO_REMOTE || link.ActionType == TRS_ACTION_TYPE.TRS_FILE_NAME)
                {
                    var destDoc = VLinkManager.GetDMSInfoFromCache(user, link.DestDocKey);
                    if (destDoc != null) link.DestDoc = destDoc;
                }
                links.Add(link);
            }
            return links;
        }

        private static HyperLinkInfoData DB2Object(DataRow row)
        {
            return new HyperLinkInfoData()
            {
                HyperlinkKey = GetInt64(row, "HYPERLINK_KEY"),
                DocumentKey = GetInt64(row, "DOCUMENT_KEY"),
                SourcePage = GetInt32(row, "SOURCE_PG"),
                LinkRect = new FixedRect(GetInt32(row, "LINKRECT_L"), GetInt32(row, "LINKRECT_T"), GetInt32(row, "LINKRECT_R"), GetInt32(row, "LINKRECT_B")),
                Width = GetInt32(row, "WIDTH"),
                Highlight = GetInt32(row, "HIGHLIGHT"),
                Style = GetInt32(row, "STYLE"),
                Color = GetInt32(row, "COLOR"),
                LinkWord = GetString(row, "LINKTEXT"),
                ActionType = GetInt32(row, "ACTION_TYPE"),
                DestDocKey = GetInt64(row, "DESTDOC_KEY"),
                DestFile = GetString(row, "DESTDOCNAME"),
                DestPageType = GetInt32(row, "DESTPAGETYPE"),
                DestPage = GetInt32(row, "DEST_PG"),
                BookmarkTitle = GetString(row, "BOOKMARKTITLE"),
                NamedDest = GetString(row, "NAMEDDEST"),
                Magnification = GetInt32(row, "MAGNIFICATION"),
                ExternalOpenInType = GetInt32(row, "OPENINWINDOW"),
                Zoom = GetInt32(row, "ZOOM"),
                ZoomRect = new FixedRect(GetInt32(row, "DESTRECT_L"), GetInt32(row, "DESTRECT_T"), GetInt32(row, "DESTRECT_R"), GetInt32(row, "DESTRECT_B")),
                IsDeleted = GetInt32(row, "DELETED") > 0,
                Author = GetString(row, "AUTHOR"),
                Owner = GetString(row, "OWNER"),
                AppType = GetString(row, "APPCATEGORY"),
                Keyword = GetString(row, "KEYWORD"),
                IsReconciled = GetInt32(row, "ISRECONCILED") > 0,
                IsMigrated = GetInt32(row, "ISMIGRATE") > 0,
                Status = GetInt32(row, "STATUS"),
                ReadOnly = GetInt32(row, "READONLY") > 0,
                SharedLink = GetInt32(row, "SHARELINK") > 0,
                GroupName = GetString(row, "LINKGROUP_NAME"),
                DestDoc = new DmsInfo() { DocumentKey = GetInt64(row, "DESTDOC_KEY"), FileName = GetString(row, "DESTDOCNAME") }
            };
        }

        private static bool HasValue(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value;
        }

        private static string GetString(DataRow row, string column)
        {
            return HasValue(row, column) ? row[column].ToString() : string.Empty;
        }

        private static int GetInt32(DataRow row, string column)
        {
            return HasValue(row, column) ? Convert.ToInt32(row[column]) : 0;
        }

        private static long GetInt64(DataRow row, string column)
        {
            return HasValue(row, column) ? Convert.ToInt64(row[column]) : 0;
        }
    }
}
