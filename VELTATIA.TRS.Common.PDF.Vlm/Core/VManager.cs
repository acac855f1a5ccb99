using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.Common.PDF.Vlm.Core
{
    /// <summary>
    /// Provides services for virtual file management, including DMS information handling, audit link management, and cache operations.
    /// Extends VlmComConnector to integrate with VLM COM components for hyperlink and bookmark validation.
    /// </summary>
    public class VManager : VlmComConnector
    {
        private ICacheFactory _cacheFactory = null;

        private const string VlmDmsInfoCache = "VlmDmsInfoCache";

        /// <summary>
        /// Gets or sets the cache factory for retrieving cache instances.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Gets or sets the factory for obtaining the DMS helper instance.
        /// </summary>
        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        /// <summary>
        /// Gets or sets the factory for obtaining the audit bookmark/hyperlink helper instance.
        /// </summary>
        [Dependency]
        public Func<AuditBKLinkHelper> GetAuditBKLinkHelper { get; set; }

        /// <summary>
        /// Gets the cache factory instance, resolving it lazily if needed.
        /// </summary>
        public ICacheFactory CacheFactory { get { 
                // The factory is resolved on first use and then kept. If no factory was injected
                // this returns null, and the cache methods below will throw when they use it.
                if (this._cacheFactory == null && GetCacheFactory != null) this._cacheFactory = this.GetCacheFactory(); 
                return this._cacheFactory; 
            } 
        }
        #region Public Functions

        /// <summary>
        /// Sets DMS information to bookmark info (source or destination doc) based on document type.
        /// </summary>
        /// <param name="bookmarkInfo">Bookmark info model to update.</param>
        /// <param name="dmsInfo">DMS info model to assign.</param>
        /// <param name="docType">Document type: 1 for source doc, otherwise destination doc.</param>
        public void SetDmsInfoToLMBookmarkInfo(BookmarkInfoData bookmarkInfo, DmsInfo dmsInfo, int docType)
        {
            // Only the value 1 selects the source document. Every other value, including 0 and
            // negative values, sets the destination document.
            if (docType == 1)
            {
                bookmarkInfo.SourceDoc = dmsInfo;
            }
            else
            {
                bookmarkInfo.DestDoc = dmsInfo;
            }
        }

        /// <summary>
        /// Converts DmsInfo to LMDmsDocument with default values for missing fields.
        /// </summary>
        /// <param name="dmsInfo">Source DMS info object.</param>
        /// <returns>LMDmsDocument populated from input or default.</returns>
        public LMDmsDocument GetLMDmsDocument(DmsInfo dmsInfo)
        {
            // A null input gives a plain new document with no empty-string defaults. Use
            // CreateLMDmsDocumentWithDefaultValue when every field must be set.
            if (dmsInfo == null) return new LMDmsDocument();

            // The defaults are written back into the caller's DmsInfo, so the object passed in is
            // changed as a side effect of the conversion.
            if (string.IsNullOrEmpty(dmsInfo.ApplicationKey))
            {
                dmsInfo.ApplicationKey = "0";
            }

            if (string.IsNullOrEmpty(dmsInfo.SubmissionNumber))
            {
                dmsInfo.SubmissionNumber = "0";
            }

            // A submission key that is not a valid long is replaced with "0", so the
            // Convert.ToInt64 call below cannot throw for it. The application key and submission
            // number are only checked for empty, so non-numeric text in them still makes Convert
            // throw.
            if (string.IsNullOrEmpty(dmsInfo.SubmissionKey) || !long.TryParse(dmsInfo.SubmissionKey, out _))
            {
                dmsInfo.SubmissionKey = "0";
            }

            LMDmsDocument doc = new LMDmsDocument
            {
                Dms = dmsInfo.Dms ?? string.Empty,
                Volume = dmsInfo.Volume ?? string.Empty,
                InitialId = dmsInfo.InitialId ?? string.Empty,
                ObjectId = dmsInfo.FileId ?? string.Empty,
                Version = dmsInfo.Version ?? string.Empty,
                ContentType = dmsInfo.ContentType ?? string.Empty,
                RefPath = dmsInfo.ReferencePath ?? string.Empty,
                FileName = dmsInfo.FileName ?? string.Empty,
                IsPrimaryRendition = dmsInfo.IsPrimaryRendition,
                PageCount = dmsInfo.PageCount,
                CreatedDate = dmsInfo.CreatedDate,
                ModifiedDate = dmsInfo.ModifiedDate,
                LeafNodeKey = dmsInfo.LeafNodeKey,
                ApplicationKey = Convert.ToInt64(dmsInfo.ApplicationKey),
                SubmissionNumber = Convert.ToInt32(dmsInfo.SubmissionNumber),
                SubmissionKey = Convert.ToInt64(dmsInfo.SubmissionKey)
            };
            return doc;
        }

        /// <summary>
        /// Converts LMHyperlinkInfo to HyperLinkInfoData, including source and destination doc info.
        /// </summary>
        /// <param name="hyperLinkInfo">LM hyperlink info object.</param>
        /// <returns>HyperLinkInfoData object.</returns>
        public HyperLinkInfoData GetLMHyperlinkInfoData(LMHyperlinkInfo hyperLinkInfo)
        {
            HyperLinkInfoData hyperLinkInfoData = new HyperLinkInfoData
            {
                GroupName = hyperLinkInfo.GroupName != null ? hyperLinkInfo.GroupName : String.Empty,
                Author = hyperLinkInfo.Author != null ? hyperLinkInfo.Author : String.Empty,
                Owner = hyperLinkInfo.Owner != null ? hyperLinkInfo.Owner : String.Empty,
                CurUser = hyperLinkInfo.CurUser != null ? hyperLinkInfo.CurUser : String.Empty,
                ReadOnly = hyperLinkInfo.ReadOnly > 0 ? true : false,
                SharedLink = hyperLinkInfo.SharedLink > 0 ? true : false,
                Status = hyperLinkInfo.Status,
                HyperlinkKey = hyperLinkInfo.HyperlinkKey,
                DocumentKey = hyperLinkInfo.DocumentKey,
                SourcePage = hyperLinkInfo.SourcePage,
                LinkRect = hyperLinkInfo.LinkRect,
                Width = hyperLinkInfo.Width,
                Highlight = hyperLinkInfo.Highlight,
                Style = hyperLinkInfo.Style,
                Color = hyperLinkInfo.Color,
                ActionType = hyperLinkInfo.ActionType,
                DestFile = hyperLinkInfo.DestFile,
                DestPage = hyperLinkInfo.DestPage,
                NamedDest = hyperLinkInfo.NamedDest,
                Magnification = hyperLinkInfo.Magnification,
                ExternalOpenInType = hyperLinkInfo.OpenInWindow,
                Zoom = hyperLinkInfo.Zoom,
                ZoomRect = hyperLinkInfo.ZoomRect,
                IsDeleted = hyperLinkInfo.Deleted > 0 ? true : false,
                HandlingType = hyperLinkInfo.HandlingType,
                ChangedItem = hyperLinkInfo.ChangedItem,
                DestPageType = hyperLinkInfo.DestPageType,
                BookmarkTitle = hyperLinkInfo.BookTitle,
                SourceDoc = new DmsInfo()
                {
                    Dms = hyperLinkInfo.SourceDoc.Dms,
                    Volume = hyperLinkInfo.SourceDoc.Volume,
                    InitialId = hyperLinkInfo.SourceDoc.InitialId,
                    FileId = hyperLinkInfo.SourceDoc.ObjectId,
                    Version = hyperLinkInfo.SourceDoc.Version,
                    ContentType = hyperLinkInfo.SourceDoc.ContentType,
                    ReferencePath = hyperLinkInfo.SourceDoc.RefPath,
                    FileName = hyperLinkInfo.SourceDoc.FileName,
                    IsPrimaryRendition = hyperLinkInfo.SourceDoc.IsPrimaryRendition,
                    PageCount = hyperLinkInfo.SourceDoc.PageCount,
                    CreatedDate = hyperLinkInfo.SourceDoc.CreatedDate,
                    ModifiedDate = hyperLinkInfo.SourceDoc.ModifiedDate,
                    LeafNodeKey = hyperLinkInfo.SourceDoc.LeafNodeKey,
                    SubmissionKey = hyperLinkInfo.SourceDocSubmissionKey,
                    GroupName = hyperLinkInfo.SourceDocLinkGroupName
                },
                DestDoc = new DmsInfo()
                {
                    Dms = hyperLinkInfo.DestDoc.Dms,
                    Volume = hyperLinkInfo.DestDoc.Volume,
                    InitialId = hyperLinkInfo.DestDoc.InitialId,
                    FileId = hyperLinkInfo.DestDoc.ObjectId,
                    Version = hyperLinkInfo.DestDoc.Version,
                    ContentType = hyperLinkInfo.DestDoc.ContentType,
                    ReferencePath = hyperLinkInfo.DestDoc.RefPath,
                    FileName = hyperLinkInfo.DestDoc.FileName,
                    IsPrimaryRendition = hyperLinkInfo.DestDoc.IsPrimaryRendition,
                    PageCount = hyperLinkInfo.DestDoc.PageCount,
                    CreatedDate = hyperLinkInfo.DestDoc.CreatedDate,
                    ModifiedDate = hyperLinkInfo.DestDoc.ModifiedDate,
                    LeafNodeKey = hyperLinkInfo.DestDoc.LeafNodeKey,
                    DocumentKey = hyperLinkInfo.DestDocKey
                },
                Keyword = hyperLinkInfo.Keyword,
                LinkWord = hyperLinkInfo.LinkWord,
                AppType = hyperLinkInfo.AppCategory,
                HistoryDescription = hyperLinkInfo.HistoryDescription,
                IsReconciled = hyperLinkInfo.IsReconciled > 0 ? true : false,
                IsMigrated = hyperLinkInfo.IsMigrate > 0 ? true : false
            };

            return hyperLinkInfoData;
        }

        /// <summary>
        /// Creates an LMDmsDocument with default values.
        /// </summary>
        /// <returns>LMDmsDocument with empty strings and zero keys.</returns>
        public LMDmsDocument CreateLMDmsDocumentWithDefaultValue()
        {
            LMDmsDocument doc = new LMDmsDocument
            {
                Dms = string.Empty,
                Volume = string.Empty,
                InitialId = string.Empty,
                ObjectId = string.Empty,
                ContentType = string.Empty,
                Version = string.Empty,
                CreatedDate = string.Empty,
                ModifiedDate = string.Empty,
                RefPath = string.Empty,
                FileName = string.Empty,
                IsPrimaryRendition = 1,
                PageCount = 0,
                LeafNodeKey = 0,
                ApplicationKey = 0,
                SubmissionNumber = 0,
                SubmissionKey = 0
            };
            return doc;
        }

        /// <summary>
        /// Creates an LMHyperlinkInfo with default values.
        /// </summary>
        /// <returns>LMHyperlinkInfo with empty strings, zero values and default documents.</returns>
        public LMHyperlinkInfo CreateLMHyperlinkInfoWithDefaultValue()
        {
            LMHyperlinkInfo hyperLinkInfo = new LMHyperlinkInfo
            {
                GroupName = string.Empty,
                Author = string.Empty,
                Owner = string.Empty,
                CurUser = string.Empty,
                ReadOnly = 0,
                SharedLink = 0,
                Status = 0,
                HyperlinkKey = 0,
                DocumentKey = 0,
                SourcePage = 0,
                LinkRect = new FixedRect() { Left = 0, Bottom = 0, Right = 0, Top = 0 },
                Width = 0,
                Highlight = 0,
                Style = 0,
                Color = 0,
                ActionType = 0,
                DestFile = string.Empty,
                DestPage = 0,
                NamedDest = string.Empty,
                Magnification = 0,
                OpenInWindow = 0,
                Zoom = 0,
                ZoomRect = new FixedRect() { Left = 0, Bottom = 0, Right = 0, Top = 0 },
                Deleted = 0,
                HandlingType = 0,
                ChangedItem = 0,
                DestPageType = 0,
                BookTitle = string.Empty,
                SourceDoc = CreateLMDmsDocumentWithDefaultValue(),
                DestDoc = CreateLMDmsDocumentWithDefaultValue(),
                Keyword = string.Empty,
                LinkWord = string.Empty,
                AppCategory = string.Empty,
                HistoryDescription = string.Empty,
                IsReconciled = 0,
                IsMigrate = 0
            };
            return hyperLinkInfo;
        }

        /// <summary>
        /// Converts HyperLinkInfoData to LMHyperlinkInfo, handling nulls with default values.
        /// </summary>
        /// <param name="hyperLinkInfoData">HyperLinkInfoData object.</param>
        /// <returns>LMHyperlinkInfo object populated.</returns>
        public LMHyperlinkInfo GetLMHyperlinkInfo(HyperLinkInfoData hyperLinkInfoData)
        {
            LMHyperlinkInfo hyperLinkInfo = new LMHyperlinkInfo
            {
                GroupName = hyperLinkInfoData.GroupName,
                Author = hyperLinkInfoData.Author,
                Owner = hyperLinkInfoData.Owner,
                CurUser = hyperLinkInfoData.CurUser,
                ReadOnly = hyperLinkInfoData.ReadOnly ? 1 : 0,
                SharedLink = hyperLinkInfoData.SharedLink ? 1 : 0,
                Status = hyperLinkInfoData.Status,
                HyperlinkKey = hyperLinkInfoData.HyperlinkKey,
                DocumentKey = hyperLinkInfoData.DocumentKey,
                SourcePage = hyperLinkInfoData.SourcePage,
                LinkRect = hyperLinkInfoData.LinkRect,
                Width = hyperLinkInfoData.Width,
                Highlight = hyperLinkInfoData.Highlight,
                Style = hyperLinkInfoData.Style,
                Color = hyperLinkInfoData.Color,
                ActionType = hyperLinkInfoData.ActionType,
                DestFile = hyperLinkInfoData.DestFile,
                DestPage = hyperLinkInfoData.DestPage,
                NamedDest = hyperLinkInfoData.NamedDest,
                Magnification = hyperLinkInfoData.Magnification,
                OpenInWindow = hyperLinkInfoData.ExternalOpenInType,
                Zoom = hyperLinkInfoData.Zoom,
                ZoomRect = hyperLinkInfoData.ZoomRect,
                Deleted = hyperLinkInfoData.IsDeleted ? 1 : 0,
                HandlingType = hyperLinkInfoData.HandlingType,
                ChangedItem = hyperLinkInfoData.ChangedItem,
                DestPageType = hyperLinkInfoData.DestPageType,
                BookTitle = hyperLinkInfoData.BookmarkTitle,
                SourceDoc = GetLMDmsDocument(hyperLinkInfoData.SourceDoc),
                SourceDocSubmissionKey = hyperLinkInfoData.SourceDoc?.SubmissionKey ?? "",
                SourceDocLinkGroupName = hyperLinkInfoData.SourceDoc?.GroupName ?? "",
                DestDoc = GetLMDmsDocument(hyperLinkInfoData.DestDoc),
                Keyword = hyperLinkInfoData.Keyword,
                LinkWord = hyperLinkInfoData.LinkWord,
                AppCategory = hyperLinkInfoData.AppType,
                HistoryDescription = hyperLinkInfoData.HistoryDescription,
                IsReconciled = hyperLinkInfoData.IsReconciled ? 1 : 0,
                IsMigrate = hyperLinkInfoData.IsMigrated ? 1 : 0,
                DestDocKey = hyperLinkInfoData.DestDoc?.DocumentKey ?? 0
            };

            return hyperLinkInfo;
        }

        /// <summary>
        /// Check DMS file is locked or not.
        /// this function works with virtual dms
        /// </summary>
        /// <param name="dms">DMS identifier.</param>
        /// <param name="volume">Volume identifier.</param>
        /// <param name="InitialId">DMS Initial ID.</param>
        /// <param name="version">DMS Version</param>
        /// <param name="contentType">Content type of the file.</param>
        /// <param name="sKeyName">Key name to check.</param>
        /// <param name="sUser">Output locking user ID.</param>
        /// <param name="sDate">Output locking date.</param>
        /// <returns>True if the lock value is set; otherwise false.</returns>
        public bool DockIsLocked(string dms, string volume, string InitialId, string version, string contentType,
            string sKeyName, out string sUser, out string sDate)
        {
            // The out values start empty so that callers get empty strings, not null, when the
            // status cannot be read.
            sUser = string.Empty;
            sDate = string.Empty;
            LMDmsConfig ldsmConfig = new LMDmsConfig();

            if (GetDmsConfigStatus(dms, volume, InitialId, version, contentType, sKeyName, out ldsmConfig))
            {
                string sValue = ldsmConfig.StringValue;
                sUser = ldsmConfig.UserID;
                sDate = ldsmConfig.ActionDate;

                // Only the exact value "1" counts as locked. The user and date are still passed
                // out whenever the status read succeeds, even when the document is unlocked.
                if (sValue.Equals("1"))//lock
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Update DMS document lock state
        /// this function works with virtual dms
        /// </summary>
        /// <param name="dms">DMS identifier.</param>
        /// <param name="volume">Volume identifier.</param>
        /// <param name="initialID">DMS Initial ID.</param>
        /// <param name="version">DMS Version</param>
        /// <param name="contentType">Content type of the file.</param>
        /// <param name="referencePath">Logical path of the file</param>
        /// <param name="fileName">Name of file</param>
        /// <param name="keyName">Key name to update.</param>
        /// <param name="isLocked">Whether to lock or unlock.</param>
        /// <param name="appType">Application type performing update.</param>
        /// <param name="userId">User ID performing the update.</param>
        /// <returns>True if update succeeded; otherwise false.</returns>
        public bool UpdateDocState(string dms, string volume, string initialID, string version, string contentType, string referencePath, string fileName, string keyName, bool isLocked, ApplicationType appType, string userId)
        {
            bool result = false;

            LMDmsConfig ldsmConfig = new LMDmsConfig
            {
                ValueName = keyName,
                UserID = userId
            };
            ldsmConfig.ApplicationName = GetAppTypeStringValue(appType);

            // A lock request writes "1" unconditionally, even when another user already holds the
            // lock. Only an unlock request is checked against the current holder.
            if (isLocked)
            {
                ldsmConfig.StringValue = "1";
                result = SetDmsDocumentStatus(dms, volume, initialID, version, contentType, referencePath, fileName, ldsmConfig);
            }
            else
            {
                string dbUserID;
                string dbDby;

                if (DockIsLocked(dms, volume, initialID, version, contentType, keyName, out dbUserID, out dbDby))
                {
                    // Only the user who holds the lock can release it; the user ids are compared
                    // ignoring case. Unlocking a document that is not locked, or that another user
                    // locked, writes nothing and returns false.
                    if (string.Compare(userId, dbUserID, true) == 0)
                    {
                        ldsmConfig.StringValue = "0";
                        result = SetDmsDocumentStatus(dms, volume, initialID, version, contentType, referencePath, fileName, ldsmConfig);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Convert enum ApplicationType to application string value.
        /// </summary>
        /// <param name="appType">Application type enum value.</param>
        /// <returns>String value corresponding to the application type.</returns>
        public string GetAppTypeStringValue(ApplicationType appType)
        {
            // Both ADOBE_ACROBAT and WEB_BROWSE map to "Adobe Acrobat". Unlisted values give an
            // empty string, which becomes the application name on the status record.
            switch (appType)
            {
                case ApplicationType.ECTDXPRESS:
                    return "eCTDXPress";

                case ApplicationType.VELVOVO_PUBLISHER:
                    return "VELVOVOPublisher";

                case ApplicationType.ADOBE_ACROBAT:
                    return "Adobe Acrobat";

                case ApplicationType.TRS_VIEWER:
                    return "Viewer";

                case ApplicationType.WEB_BROWSE:
                    return "Adobe Acrobat";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get destination DMS info based on source DMS info and destination file path.
        /// </summary>
        /// <param name="pDestDms">Output destination DMS info.</param>
        /// <param name="srcDms">Source DMS info. Must have Dms/Volume/InitialId/Version filled.</param>
        /// <param name="bUseAbs">True to use Absolute path; False to use ObjectItem code.</param>
        /// <param name="szDestFile">Destination file path.</param>
        /// <param name="sSrcObjectItem">Source file object item code.</param>
        /// <returns>
        /// 1=invalid src dms: missing Dms, Volume, InitialId, Version or src object item not found
        /// 2=invalid dest dms: dest file not found or missing Dms, Volume, InitialId, Version
        /// 3=valid dest dms, output all fields
        /// </returns>
        public int GetDestDMSInfo(ref DmsInfo pDestDms, DmsInfo srcDms, bool bUseAbs, string szDestFile, string sSrcObjectItem)
        {
            // These four source fields are required. When any of them is null or empty, the method
            // returns 1 before pDestDms is touched.
            if (string.IsNullOrEmpty(srcDms.Dms) || string.IsNullOrEmpty(srcDms.Volume)
                || string.IsNullOrEmpty(srcDms.InitialId) || string.IsNullOrEmpty(srcDms.Version))
                return 1;

            // The source store name is compared case-insensitively, so "file system" and "FILE
            // SYSTEM" both take the absolute-path branch when bUseAbs is set. Any other store
            // always resolves through object item codes, even when bUseAbs is true.
            bool isFileSystem = (string.Compare(srcDms.Dms, "File System", StringComparison.InvariantCultureIgnoreCase) == 0);

            // pDestDms is replaced with a new instance before any lookup. On results 2 and 3 the
            // caller never gets back the object it passed in. On the first result 1 it keeps its
            // original value.
            pDestDms = new DmsInfo();
            if (bUseAbs && isFileSystem)
            {
                //Get dest DMS infos by Absolute path
                DmsHelper dmsHelper = this.GetDmsHelper();
                if (!dmsHelper.GetDmsInfoFromFilePath(srcDms.Volume, szDestFile, ref pDestDms))
                    return 2;
            }
            else
            {
                // Get destination DMS infos by (Destination file path + Source file ObjectItem code)
                string sSrcItem = sSrcObjectItem;
                VManager vmanager = this;
                // An empty code or the "!" marker both mean no source object item was supplied. In
                // that case the code is looked up from the source identity, with the content type
                // lowered before the lookup.
                if (string.IsNullOrEmpty(sSrcItem) || string.Compare(sSrcItem, "!", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    string srcContentType = srcDms.ContentType;
                    srcContentType = srcContentType.ToLower();
                    sSrcItem = vmanager.GetObjectItemFromLabel(srcDms.Dms, srcDms.Volume, srcDms.InitialId, srcDms.Version, srcContentType);
                }
                // If the lookup also yields nothing or "!", the source cannot be resolved. This
                // returns 1 rather than 2, because the failure is on the source side.
                if (string.IsNullOrEmpty(sSrcItem) || string.Compare(sSrcItem, "!", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return 1;
                }

                string sDestItem = vmanager.GetDestFileObjectItem(sSrcItem, szDestFile);
                if (String.IsNullOrEmpty(sDestItem))
                {
                    try
                    {
                        // This retry applies only when the store name is exactly "AmazonS3",
                        // compared case-sensitively. It looks the destination up again with only
                        // the file name lowered and the folder part left unchanged. For example,
                        // "A\B\File.PDF" is retried as "A\B\file.pdf".
                        if (srcDms.Dms == "AmazonS3")
                        {
                            // A path with no backslash makes LastIndexOf return -1 and Substring
                            // throw. The catch below turns that into result 2 instead of an
                            // exception.
                            string pathWOFileName = szDestFile.Substring(0, szDestFile.LastIndexOf('\\'));
                            string fileName = szDestFile.Substring(szDestFile.LastIndexOf('\\') + 1);
                            // The trailing separator is re-added because the Substring above drops
                            // it.
                            if (!pathWOFileName.EndsWith("\\"))
                            {
                                pathWOFileName += "\\";
                            }
                            string fileObjItem = pathWOFileName + fileName.ToLower();
                            // The second lookup runs only when lowering the file name actually
                            // changed the path, so an already lower-case name is not looked up
                            // twice.
                            if (!szDestFile.Equals(fileObjItem, StringComparison.Ordinal))
                            {
                                sDestItem = vmanager.GetDestFileObjectItem(sSrcItem, fileObjItem);
                            }
                        }
                    }
                    catch
                    {
                        return 2;
                    }
                    if (String.IsNullOrEmpty(sDestItem))
                    {
                        return 2;
                    }
                }

                // Get all Dest doc info with destObjItem
                pDestDms.Dms = vmanager.GetDmsName(sDestItem);
                pDestDms.Volume = vmanager.GetVolumeName(sDestItem);
                pDestDms.InitialId = vmanager.GetInitialID(sDestItem);
                pDestDms.FileId = vmanager.GetObjectID(sDestItem);
                pDestDms.Version = vmanager.GetVersionLabel(sDestItem);
                pDestDms.ContentType = vmanager.GetContentType(sDestItem);
                if (!String.IsNullOrEmpty(pDestDms.ContentType))
                {
                    pDestDms.ContentType = pDestDms.ContentType.ToLower();
                }
                // The created and modified dates come back as OLE Automation date numbers. They
                // are stored as strings formatted with the current culture, so their text depends
                // on the machine's regional settings.
                DateTime dateTime = DateTime.FromOADate(vmanager.GetFileCreatedDate(sDestItem));
                pDestDms.CreatedDate = dateTime.ToString();
                dateTime = DateTime.FromOADate(vmanager.GetFileModifiedDate(sDestItem));
                pDestDms.ModifiedDate = dateTime.ToString();
                pDestDms.ReferencePath = vmanager.GetFullPath(sDestItem);
                pDestDms.FileName = vmanager.GetFileName(sDestItem);
                string primaryContentType = vmanager.GetPrimaryContentType(sDestItem);

                // The destination counts as the primary rendition only when its content type
                // matches the primary content type, ignoring case. The content type was lowered
                // above, so the match cannot depend on case.
                if (string.Compare(primaryContentType, pDestDms.ContentType, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    pDestDms.IsPrimaryRendition = 1;
                }
                else
                {
                    pDestDms.IsPrimaryRendition = 0;
                }
                // The page count is not looked up here and is always reported as 0 for
                // destinations resolved by object item.
                pDestDms.PageCount = 0;

            }
            // This final check covers both branches. Even after a successful file-path lookup, a
            // destination missing any of Dms, Volume, InitialId or Version returns 2.
            if (String.IsNullOrEmpty(pDestDms.Dms) || String.IsNullOrEmpty(pDestDms.Volume)
                || String.IsNullOrEmpty(pDestDms.InitialId) || String.IsNullOrEmpty(pDestDms.Version))
                return 2;
            return 3;
        }

        private string GetDestMapKey(bool bUseAbsolutePath, string sFilePath)
        {
            string sMapKey;
            // The key is the path with a "T" or "F" prefix, so the same path resolved by absolute
            // path and by object item is cached separately. For example, "TC:\x.pdf" and
            // "FC:\x.pdf".
            sMapKey = string.Format("{0}{1}",
                bUseAbsolutePath ? "T" : "F",
                sFilePath);
            return sMapKey;
        }

        public DmsInfo GetDestDMSInfoFromCache(bool useAbsolutePath, string destFile)
        {
            // Entries missing from the cache, or entries of another type, return null. Callers
            // must handle null rather than an empty DmsInfo.
            string sMapKey = GetDestMapKey(useAbsolutePath, destFile);
            var dmsCache = this.CacheFactory.GetCacheManager(VManager.VlmDmsInfoCache);
            if (dmsCache.Contains(sMapKey))
            {
                return dmsCache.GetData(sMapKey) as DmsInfo;
            }
            return null;
        }

        /// <summary>
        /// Get DMS info from cache, or load from DMS if not cached
        /// </summary>
        /// <param name="user">Username for cache key.</param>
        /// <param name="lDocumentKey">Document key of the DMS document.</param>
        /// <returns>DMS info for the document.</returns>
        public DmsInfo GetDMSInfoFromCache(string user, long lDocumentKey)
        {
            DmsInfo srcDmsInfo = new DmsInfo();
            // The key includes the user, so each user holds a separate copy. For example, user
            // "ann" and key 42 give "ann_GetDMSInfoFromCache_42". ReleaseDMSInfoCache must build
            // the key the same way.
            string sMapKey = user + "_GetDMSInfoFromCache_" + lDocumentKey.ToString();
            var dmsCache = this.CacheFactory.GetCacheManager(VManager.VlmDmsInfoCache);
            if (dmsCache.Contains(sMapKey))
            {
                return dmsCache.GetData(sMapKey) as DmsInfo;
            }
            else
            {
                LMDmsDocument dmsInfo = new LMDmsDocument();
                // The result of the lookup is not checked, so whatever document comes back is
                // converted and cached under this key.
                this.GetDmsDocumentInfo(lDocumentKey, out dmsInfo);
                srcDmsInfo = Helpers.Functions.TransStructDmsInfoDocument(dmsInfo);
                // The document key is set after conversion so that the cached entry always carries
                // the key it was requested with.
                srcDmsInfo.DocumentKey = lDocumentKey;
                dmsCache.AddOrUpdate(sMapKey, srcDmsInfo);
                return srcDmsInfo;
            }
        }

        /// <summary>
        /// Release DMS info cache entries for a given user and document keys.
        /// </summary>
        /// <param name="user">Username for cache key.</param>
        /// <param name="listCachedKeys">List of cached keys to release.</param>
        public void ReleaseDMSInfoCache(string user, IList<long> listCachedKeys)
        {
            // A null list throws. An empty list removes nothing.
            foreach (long lDocumentKey in listCachedKeys)
            {
                string sMapKey = user + "_GetDMSInfoFromCache_" + lDocumentKey.ToString();
                var dmsCache = this.CacheFactory.GetCacheManager(VManager.VlmDmsInfoCache);
                if (dmsCache.Contains(sMapKey))
                {
                    dmsCache.RemoveData(sMapKey);
                }
            }
        }

        /// <summary>
        /// Release DMS info cache entries by cached key list.
        /// </summary>
        public void ReleaseDMSInfoCacheByCachedKeys(IList<string> listCachedKeys)
        {
            var cacheManager = this.CacheFactory.GetCacheManager(VManager.VlmDmsInfoCache);
            listCachedKeys.ForEach(key =>
            {
                if (cacheManager.Contains(key))
                {
                    cacheManager.RemoveData(key);
                }
            });
        }

        public ICacheManager GetCacheVlmDmsInfos => this.CacheFactory.GetCacheManager(VManager.VlmDmsInfoCache); 

        /// <summary>
        /// This stores an entry under the same key format that GetDestDMSInfoFromCache reads,
        /// overwriting any earlier entry for that path and mode.
        /// </summary>
        public void PutDestDMSInfoFromCache(bool useAbsolutePath, string destFile, DmsInfo destDmsInfo)
        {
            string sMapKey = GetDestMapKey(useAbsolutePath, destFile);
            var dmsCache = this.CacheFactory.GetCacheManager(VManager.VlmDmsInfoCache);
            dmsCache.AddOrUpdate(sMapKey, destDmsInfo);
        }

        /// <summary>
        /// Validate a list of DMS files and filter the valid file paths
        /// </summary>
        /// <param name="keywords">List of DMS keyword entity bases to validate.</param>
        /// <returns>List of valid LinkKeyword entries.</returns>
        public IList<LinkKeyword> ValidateDmsFiles(IList<LinkKeyword> keywords)
        {
            List<LinkKeyword> newListLinks = new List<LinkKeyword>();
            List<LinkKeyword> cachedKeywords = new List<LinkKeyword>();
            // Only links whose action is "Goto_View_External" or "Open_File" are checked against
            // the store. All other links are kept as they are. Action must not be null.
            foreach (LinkKeyword keyword in keywords)
            {
                if (keyword.Action.Equals("Goto_View_External")
                    || keyword.Action.Equals("Open_File"))
                {
                    // Each distinct file is fetched once per call. A repeat of a file already seen
                    // takes the earlier result without fetching it again.
                    if (!Existing(cachedKeywords, keyword))
                    {
                        using (Stream stream = this.GetDsmFileToLocalFromDmsInfo(keyword.Dms, keyword.Volume, keyword.InitialID,
                            keyword.Version, keyword.ContentType))
                        {
                            // A link is kept only when its file could be fetched. It is still
                            // flagged with the result, so callers can see why it was dropped.
                            if (stream != null)
                            {
                                newListLinks.Add(keyword);
                            }

                            this.SetItem(keyword, stream != null);
                            cachedKeywords.Add(keyword);
                        }
                    }
                    else
                    {
                        bool valid = Existing(cachedKeywords.Where(GetItem).ToList(), keyword);
                        this.SetItem(keyword, valid);
                        if (valid)
                        {
                            newListLinks.Add(keyword);
                        }
                    }
                }
                else
                {
                    newListLinks.Add(keyword);
                }
            }

            return newListLinks;
        }

        #region Store to audit HyperLink

        /// <summary>
        /// Audit hyperlink properties
        /// </summary>
        /// <param name="dmsInfo">VLM DMS info with source doc identity.</param>
        /// <param name="nSourcePage">Source page number.</param>
        /// <param name="linkRect">Bounding rectangle of the hyperlink.</param>
        /// <param name="nCurAudit">Current audit level to apply.</param>
        /// <returns>Audit result after validating hyperlink properties.</returns>
        public async Task<AuditResult> AuditHyperlinkProperties(DmsVlmInfo dmsInfo, int nSourcePage, FixedRect linkRect, AuditResult nCurAudit)
        {
            AuditResult rs = AuditResult.NO_ERROR;
            AuditBKLinkHelper bmLinkAuditHelper = this.GetAuditBKLinkHelper();
            using (Stream stream = this.GetDsmFileToLocalFromDmsInfo(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId,
            dmsInfo.Version, dmsInfo.ContentType))
            {
                if (stream != null)
                {
                    // The audit runs against the fetched file. A file that cannot be fetched gives
                    // AR_PROPERTY_INVAILD_ACTION, not a file error.
                    rs = bmLinkAuditHelper.AuditHyperlinkProperties(stream, nSourcePage, linkRect, nCurAudit);
                }
                else
                {
                    rs = AuditResult.AR_PROPERTY_INVAILD_ACTION;
                }
            }
            // The work above runs synchronously. The result is only wrapped in a completed task.
            return await Task.FromResult(rs);
        }

        /// <summary>
        /// Audit external goto properties
        /// </summary>
        /// <param name="dmsInfo">VLM DMS info with destination doc identity.</param>
        /// <param name="magnification">Magnification value for external view.</param>
        /// <param name="nNamedDestMagnification">Named destination magnification.</param>
        /// <param name="namedDest">Named destination name.</param>
        /// <param name="nDestPage">Destination page number.</param>
        /// <param name="zoomRect">Zoom rectangle bounds.</param>
        /// <param name="zoom">Zoom value.</param>
        /// <param name="nCurAudit">Current audit level to apply.</param>
        /// <returns>Audit result after validating external DMS goto action.</returns>
        public async Task<AuditResult> AuditActionExternalDmsDoc(DmsVlmInfo dmsInfo, int magnification ,int nNamedDestMagnification, string namedDest, int nDestPage, FixedRect zoomRect, int zoom, AuditResult nCurAudit)
        {
            AuditResult rs = AuditResult.NO_ERROR;
            AuditBKLinkHelper bmLinkAuditHelper = this.GetAuditBKLinkHelper();
            using (Stream stream = this.GetDsmFileToLocalFromDmsInfo(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId, dmsInfo.Version, dmsInfo.ContentType))
            {
                if (stream != null)
                {
                    rs = bmLinkAuditHelper.AuditActionExternalDmsDoc(stream, magnification, nNamedDestMagnification, namedDest, nDestPage, zoomRect, zoom, nCurAudit);
                }
                else
                {
                    rs = AuditResult.AR_PROPERTY_INVAILD_ACTION;
                }
            }
            return await Task.FromResult(rs);
        }

        /// <summary>
        /// Audit external document properties
        /// </summary>
        /// <param name="dmsInfo">VLM DMS info for the external file.</param>
        /// <param name="magnification">Magnification value for external view.</param>
        /// <param name="filePath">External document file path.</param>
        /// <param name="namedDest">Named destination name.</param>
        /// <param name="nDestPage">Destination page number.</param>
        /// <param name="auditLevel">Audit level indicator.</param>
        /// <returns>Audit result after validating the external doc parameters.</returns>
        public async Task<AuditResult> AuditExternalDoc(DmsVlmInfo dmsInfo, int magnification, string filePath, string namedDest, int nDestPage, AuditLevel auditLevel)
        {
            AuditResult rs = AuditResult.NO_ERROR;
            AuditBKLinkHelper bmLinkAuditHelper = this.GetAuditBKLinkHelper();
            using (Stream fileStream = this.GetDsmFileToLocalFromDmsInfo(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId, dmsInfo.Version, dmsInfo.ContentType))
            {
                if (fileStream != null)
                {
                    rs = bmLinkAuditHelper.AuditExternalDoc(fileStream, magnification, filePath, namedDest, nDestPage, auditLevel);
                }
                else
                {
                    // Unlike the two audits above, a file that cannot be fetched here reports
                    // AR_EXTERNAL_INVALID_FILE.
                    rs = AuditResult.AR_EXTERNAL_INVALID_FILE;
                }
            }
            return await Task.FromResult(rs);
        }

        #endregion Store to audit HyperLink

        /// <summary>
        /// Dispose of the service and remove dependency references.
        /// </summary>
        public override void Dispose()
        {
            // The factories are cleared after the base class is disposed. Any later call that
            // resolves a helper through them will fail.
            base.Dispose();
            this.GetCacheFactory = null;
            this.GetDmsHelper = null;
            this.GetAuditBKLinkHelper = null;
        }
        #endregion Public Functions

        #region Private Functions

        /// <summary>
        /// Check if a keyword already exists in a list based on DMS identifiers.
        /// </summary>
        /// <param name="pool">Existing list to check against.</param>
        /// <param name="newItem">New item to check existence of.</param>
        /// <returns>True if the item already exists; otherwise false.</returns>
        private bool Existing(List<LinkKeyword> pool, LinkKeyword newItem)
        {
            foreach (LinkKeyword item in pool)
            {
                // Two keywords match only when all five identifiers are non-empty on the new item
                // and equal to the pooled item's, ignoring case. A new item with any empty
                // identifier never matches.
                if (!String.IsNullOrEmpty(newItem.Dms) && newItem.Dms.Equals(item.Dms, StringComparison.OrdinalIgnoreCase))
                    if (!String.IsNullOrEmpty(newItem.Volume) && newItem.Volume.Equals(item.Volume, StringComparison.OrdinalIgnoreCase))
                        if (!String.IsNullOrEmpty(newItem.InitialID) && newItem.InitialID.Equals(item.InitialID, StringComparison.OrdinalIgnoreCase))
                            if (!String.IsNullOrEmpty(newItem.Version) && newItem.Version.Equals(item.Version, StringComparison.OrdinalIgnoreCase))
                                if (!String.IsNullOrEmpty(newItem.ContentType) && newItem.ContentType.Equals(item.ContentType, StringComparison.OrdinalIgnoreCase))
                                    return true;
            }
            return false;
        }

        /// <summary>
        /// Set the valid file flag on the keyword item.
        /// </summary>
        /// <param name="item">Keyword item to update.</param>
        /// <param name="valid">Whether file path is valid.</param>
        private void SetItem(LinkKeyword item, bool valid)
        {
            item.ValidFilePath = valid;
        }

        /// <summary>
        /// Get the value of file path valid flag on the keyword item.
        /// </summary>
        /// <param name="item">Keyword item to read.</param>
        private bool GetItem(LinkKeyword item)
        {
            return item.ValidFilePath;
        }
        #endregion Private Functions
    }
}
