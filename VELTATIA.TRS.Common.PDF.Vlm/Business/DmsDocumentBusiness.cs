using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    /// <summary>
    /// The document side of link management: lock states kept in LM_DMSCONFIG, the histories of
    /// a document's links, bookmarks and annotations, its audits and what the DMS holds of it.
    /// </summary>
    public class DmsDocumentBusiness : BaseLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string BookmarkLockKeyName = "Bookmark Lock";

        [Dependency]
        public Func<VManager> GetVManager { get; set; }

        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        [Dependency]
        public Func<PDF.Library.XodConverter> GetXodConverter { get; set; }

        public bool UpdateDocState(string dms, string volume, string initialId, string version, string contentType, string referencePath, string fileName, string keyName, bool isLocked, ApplicationType appType, string userId)
        {
            using (var vManager = GetVManager())
            {
                return vManager.UpdateDocState(dms, volume, initialId, version, contentType, referencePath, fileName, keyName, isLocked, appType, userId);
            }
        }

        /// <summary>
        /// The lock date is the stored action date; a date that does not parse leaves it at its default.
        /// </summary>
        public bool DocIsLocked(string dms, string volume, string initialId, string version, string contentType, string keyName, out string author, out string lockDateText, out DateTime lockDate)
        {
            using (var vManager = GetVManager())
            {
                bool isLocked = vManager.DockIsLocked(dms, volume, initialId, version, contentType, keyName, out author, out lockDateText);
                DateTime.TryParse(lockDateText, out lockDate);
                return isLocked;
            }
        }

        /// <summary>
        /// The document converted to XOD with the user's preferences; null when it cannot be opened.
        /// </summary>
        public object ConvertPdfToXod(DmsVlmInfo dmsInfo, PreferenceInfoModel preferenceInfo, bool isMigrate, bool isConvertVirtualBookmark)
        {
            using (var document = OpenDocument(dmsInfo))
            {
                return document == null ? null : GetXodConverter().Convert(document, preferenceInfo, isMigrate, isConvertVirtualBookmark);
            }
        }

        /// <summary>
        /// Whether the volume holds the document in the given version.
        /// </summary>
        public async Task<bool> IsExisting(DmsVlmInfo dmsInfo)
        {
            using (var repository = ServiceHelper.GetDmsMetaRepository())
            {
                DmsVolume dmsVolume = repository.GetVolume(ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsInfo.Dms), dmsInfo.Volume);
                return await Task.FromResult(dmsVolume != null && repository.VolumeGetDmsObjectFromLabel(dmsVolume, dmsInfo.InitialId, dmsInfo.Version) is DmsFile);
            }
        }

        /// <summary>
        /// The crop box of a page (index from 0), or null when the document cannot be opened.
        /// </summary>
        public async Task<FixedRect> GetCropBox(DmsVlmInfo dmsInfo, int pageNum)
        {
            using (var document = OpenDocument(dmsInfo))
            {
                if (document == null)
                {
                    return null;
                }
                document.GetPage(pageNum).GetCropBox(out int left, out int top, out int right, out int bottom);
                return await Task.FromResult(new FixedRect(left, top, right, bottom));
            }
        }

        public async Task<int> GetPageCount(DmsVlmInfo dmsInfo)
        {
            using (var document = OpenDocument(dmsInfo))
            {
                return await Task.FromResult(document?.PageCount ?? 0);
            }
        }

        public async Task<AuditResult> AuditHyperlinkProperties(DmsVlmInfo dmsInfo, int sourcePage, FixedRect linkRect, AuditResult curAudit)
        {
            using (var vManager = GetVManager())
            {
                return await vManager.AuditHyperlinkProperties(dmsInfo, sourcePage, linkRect, curAudit);
            }
        }

        public async Task<AuditResult> AuditActionExternalDmsDoc(DmsVlmInfo dmsInfo, int magnification, int namedDestMagnification, string namedDest, int destPage, FixedRect zoomRect, int zoom, AuditResult curAudit)
        {
            using (var vManager = GetVManager())
            {
                return await vManager.AuditActionExternalDmsDoc(dmsInfo, magnification, namedDestMagnification, namedDest, destPage, zoomRect, zoom, curAudit);
            }
        }

        public async Task<AuditResult> AuditExternalDoc(DmsVlmInfo dmsInfo, int magnification, string filePath, string namedDest, int destPage, AuditLevel auditLevel)
        {
            using (var vManager = GetVManager())
            {
                return await vManager.AuditExternalDoc(dmsInfo, magnification, filePath, namedDest, destPage, auditLevel);
            }
        }

        /// <summary>
        /// The keywords whose files the DMS does not hold.
        /// </summary>
        public IList<LinkKeyword> ValidateDmsFiles(IList<LinkKeyword> keywords)
        {
            using (var vManager = GetVManager())
            {
                return vManager.ValidateDmsFiles(keywords);
            }
        }

        /// <summary>
        /// The history of one link, bookmark or annotation of the document (contentsKey), or of all
        /// of the chosen kind when contentsKey is 0; none when the document is not stored.
        /// </summary>
        public IEnumerable<HistoryInfo> GetHistoriesInfo(DmsInfo document, long contentsKey, HistoryViewType viewType, string appType)
        {
            using (var vManager = GetVManager())
            {
                DataRowCollection rows = vManager.GetHistoryInfo(contentsKey, vManager.GetLMDmsDocument(document), document.GroupName, (long)viewType, contentsKey <= 0);
                if (rows == null)
                {
                    return Enumerable.Empty<HistoryInfo>();
                }

                return rows.Cast<DataRow>().Select((row, index) => new HistoryInfo
                {
                    Index = index,
                    ContentsKey = Convert.ToInt64(row["HYPERLINK_KEY"]),
                    ContentType = ((HistoryViewType)Convert.ToInt32(row["CONTENTTYPE"])).ToString(),
                    DocumentKey = Convert.ToInt64(row["DOCUMENT_KEY"]),
                    Action = ((VcmActionCode)Convert.ToInt32(row["ACTION"])).ToString(),
                    ChangedItem = row["CHANGED_ITEM"] == DBNull.Value ? 0 : Convert.ToInt32(row["CHANGED_ITEM"]),
                    User = Convert.ToString(row["USER_ID"]),
                    ActionDateTime = row["ACTIONDATETIME"] == DBNull.Value ? default(DateTime) : Convert.ToDateTime(row["ACTIONDATETIME"]),
                    Description = Convert.ToString(row["DESCRIPTION"]),
                    AppCategory = Convert.ToString(row["APPCATEGORY"])
                }).ToList();
            }
        }

        /// <summary>
        /// The bookmark lock states of the documents, as the lock type selects them, that the
        /// application set.
        /// </summary>
        public List<LMDocState> GetDocStateInfoFromDB(LmDocumentLockType documentLockType, ApplicationType appType)
        {
            using (var vManager = GetVManager())
            {
                string applicationName = vManager.GetAppTypeStringValue(appType);
                DataRowCollection rows = vManager.GetBookmarkLockInfo(BookmarkLockKeyName, (int)documentLockType);
                if (rows == null)
                {
                    return new List<LMDocState>();
                }

                return rows.Cast<DataRow>()
                    .Where(row => string.Equals(Convert.ToString(row["APPLICATIONNAME"]), applicationName, StringComparison.OrdinalIgnoreCase))
                    .Select(row => new LMDocState
                    {
                        DocumentKey = Convert.ToInt64(row["DMSRENDITIONKEY"]),
                        User = Convert.ToString(row["USERID"]),
                        DocumentName = System.IO.Path.GetFileName(Convert.ToString(row["REFERENCEPATH"])),
                        ActionDateTime = Convert.ToString(row["ACTIONDATE"]),
                        Key = Convert.ToString(row["VALUENAME"]),
                        Value = Convert.ToString(row["STRINGVALUE"]),
                        Dms = Convert.ToString(row["DMS"]),
                        Volume = Convert.ToString(row["VOLUME"]),
                        FileName = Convert.ToString(row["REFERENCEPATH"]),
                        ApplicationName = Convert.ToString(row["APPLICATIONNAME"])
                    }).ToList();
            }
        }

        /// <summary>
        /// Sets the stored state of the rendition: "1" locks, "0" unlocks; false when the rendition
        /// has no such state.
        /// </summary>
        public bool UpdateDocStateToDB(long dmsRenditionKey, string userId, string keyName, bool isLock)
        {
            using (var vManager = GetVManager())
            {
                return vManager.UpdateDmsConfigByDocumentKey(new LMDmsConfig { DmsRenditionKey = dmsRenditionKey, UserID = userId, ValueName = keyName, StringValue = isLock ? "1" : "0" });
            }
        }

        /// <summary>
        /// The stored document with its key, object id, path and page count; null when it is not stored.
        /// </summary>
        public DmsInfo GetFullDmsInfo(string dms, string volume, string contentType, string version, string initialId)
        {
            using (var vManager = GetVManager())
            {
                long documentKey = vManager.GetDocumentKey(dms, volume, initialId, version, contentType);
                if (documentKey <= 0 || !vManager.GetDmsDocumentInfo(documentKey, out LMDmsDocument document))
                {
                    return null;
                }

                return new DmsInfo
                {
                    Dms = document.Dms,
                    Volume = document.Volume,
                    InitialId = document.InitialId,
                    FileId = document.ObjectId,
                    Version = document.Version,
                    ContentType = document.ContentType,
                    ReferencePath = document.RefPath,
                    FileName = document.FileName,
                    IsPrimaryRendition = document.IsPrimaryRendition,
                    PageCount = document.PageCount,
                    CreatedDate = document.CreatedDate,
                    ModifiedDate = document.ModifiedDate,
                    DocumentKey = documentKey,
                    DmsRenditionKey = documentKey
                };
            }
        }

        private PDF.Interface.IDocument2 OpenDocument(DmsVlmInfo dmsInfo)
        {
            using (var dmsHelper = GetDmsHelper())
            {
                return dmsHelper.OpenDocument(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId, dmsInfo.Version, dmsInfo.ContentType);
            }
        }
    }
}
