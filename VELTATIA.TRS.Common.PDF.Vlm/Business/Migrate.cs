using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    /// <summary>
    /// Carries the virtual links, bookmarks and annotations of a document version over to a later
    /// version, and answers the questions a migration asks first: which versions are stored, which
    /// of them hold links, and whether a version was migrated already. Dispose may be called twice.
    /// </summary>
    public class Migrate : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private VLinkManager _vLinkManager = null;
        private VBookmarkManager _vBookmarkManager = null;
        private readonly VersionRenditionHelper _versionHelper = new VersionRenditionHelper();

        [Dependency]
        public Func<VLinkManager> GetVLinkManager { get; set; }

        [Dependency]
        public Func<VBookmarkManager> GetVBookmarkManager { get; set; }

        [Dependency]
        public Func<Hyperlink> GetHyperlink { get; set; }

        [Dependency]
        public Func<Bookmark> GetBookmark { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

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

        protected VBookmarkManager VBookmarkManager
        {
            get
            {
                if (_vBookmarkManager == null)
                {
                    _vBookmarkManager = GetVBookmarkManager();
                }
                return _vBookmarkManager;
            }
        }

        /// <summary>
        /// The logged-in user's name; empty when no one is logged in.
        /// </summary>
        private string CurrentUser
        {
            get
            {
                try
                {
                    return GetServiceHelper?.Invoke()?.LoginService?.User?.Name ?? string.Empty;
                }
                catch (Exception ex)
                {
                    Log.Error("CurrentUser throw exception", ex);
                    return string.Empty;
                }
            }
        }

        #region Versions

        /// <summary>
        /// The previous versions of the document (same rendition) that hold virtual links of its
        /// group, newest first: the versions whose links can be migrated to this one.
        /// </summary>
        public async Task<IList<VersionRendition>> MigrateLinkCommand(DmsInfo dmsInfo)
        {
            var versionList = await RemoveHigherVersion(dmsInfo.Version, await GetVersionList(dmsInfo));
            var candidates = new List<VersionRendition>();
            foreach (var versionRendition in versionList.ArrVersionList.AsEnumerable().Reverse())
            {
                if (CompareVersion(versionRendition.Version, dmsInfo.Version) == 0)
                {
                    continue;
                }
                var previous = dmsInfo.Clone();
                previous.Version = versionRendition.Version;
                previous.ContentType = versionRendition.Rendition;
                previous.FileId = null;
                long docKey;
                if (VLinkManager.GetLinkCountFromDB(VLinkManager.GetLMDmsDocument(previous), dmsInfo.GroupName, CurrentUser, (int)LinkType.ALL_LINK, out docKey) > 0)
                {
                    candidates.Add(versionRendition);
                }
            }
            return candidates;
        }

        /// <summary>
        /// The stored versions of the document that have its rendition, oldest first. Version
        /// labels other than "major" or "major.minor" are left out.
        /// </summary>
        public Task<MigrateLinkVersionList> GetVersionList(DmsInfo dmsInfo)
        {
            var versions = new List<VersionRendition>();
            DataRowCollection rows = VLinkManager.GetListObjectVersionLabels(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId);
            if (rows != null)
            {
                foreach (DataRow row in rows)
                {
                    string version = Convert.ToString(row["VersionLabel"]);
                    if (IsVersion(version) && Convert.ToString(row["ContentType"]) == dmsInfo.ContentType)
                    {
                        versions.Add(new VersionRendition { Version = version, Rendition = dmsInfo.ContentType });
                    }
                }
            }
            versions.Sort((a, b) => CompareVersion(a.Version, b.Version));

            return Task.FromResult(new MigrateLinkVersionList
            {
                ArrVersionList = versions,
                CurrentVersion = dmsInfo.Version,
                CurrentRendition = dmsInfo.ContentType
            });
        }

        /// <summary>
        /// Drops the versions above docVersion, and those that are no version number, from the
        /// list; the list object is changed and returned.
        /// </summary>
        public Task<MigrateLinkVersionList> RemoveHigherVersion(string docVersion, MigrateLinkVersionList obj)
        {
            if (!IsVersion(docVersion))
            {
                throw new ArgumentException($"'{docVersion}' is not a document version.", nameof(docVersion));
            }
            obj.ArrVersionList = (obj.ArrVersionList ?? new List<VersionRendition>())
                .Where(v => IsVersion(v.Version) && CompareVersion(v.Version, docVersion) <= 0)
                .ToList();
            return Task.FromResult(obj);
        }

        /// <summary>
        /// The index in the list of the lowest version above sVersion, the version a link to
        /// sVersion maps to; -1 when the list holds no later version.
        /// </summary>
        public Task<int> GetVersionIndex(List<VersionRendition> listVersion, string sVersion)
        {
            if (!IsVersion(sVersion))
            {
                throw new ArgumentException($"'{sVersion}' is not a document version.", nameof(sVersion));
            }
            int index = -1;
            for (int i = 0; i < (listVersion?.Count ?? 0); i++)
            {
                string version = listVersion[i].Version;
                if (IsVersion(version) && CompareVersion(version, sVersion) > 0
                    && (index < 0 || CompareVersion(version, listVersion[index].Version) < 0))
                {
                    index = i;
                }
            }
            return Task.FromResult(index);
        }

        #endregion

        #region Counts and checks

        /// <summary>
        /// The number of bookmarks of the document's group and the document key, as { count, key }.
        /// </summary>
        public Task<object> GetBookmarkCountByGroupName(DmsInfo dmsInfo)
        {
            long docKey;
            long count = VBookmarkManager.GetBookmarkCountByGroupName(VBookmarkManager.GetLMDmsDocument(dmsInfo), dmsInfo.GroupName, CurrentUser, out docKey);
            return Task.FromResult<object>(new { count, key = docKey });
        }

        /// <summary>
        /// The number of links of the given LinkType in the document's group and the document key,
        /// as { count, key }.
        /// </summary>
        public Task<object> GetLinkCountFromDB(DmsInfo dmsInfo, int linkType)
        {
            long docKey;
            long count = VLinkManager.GetLinkCountFromDB(VLinkManager.GetLMDmsDocument(dmsInfo), dmsInfo.GroupName, CurrentUser, linkType, out docKey);
            return Task.FromResult<object>(new { count, key = docKey });
        }

        /// <summary>
        /// Whether an undeleted migrated link of the document is generic or in its group. The links
        /// are read here: VlmLink.IsExistMigratedLink takes the one-row count table of its query
        /// for a found link.
        /// </summary>
        public Task<bool> IsExistMigratedLink(DmsInfo dmsInfo)
        {
            string group = dmsInfo.GroupName ?? string.Empty;
            using (var hyperlink = GetHyperlink())
            {
                return Task.FromResult(hyperlink.GetAllHyperlinks(LinkType.ALL_LINK, dmsInfo, CurrentUser)
                    .Any(l => l.IsMigrated && !l.IsDeleted && (string.IsNullOrEmpty(l.GroupName) || (group.Length > 0 && l.GroupName == group))));
            }
        }

        public Task<bool> IsExistMigratedBookmark(DmsInfo dmsInfo)
        {
            return Task.FromResult(VBookmarkManager.IsExistMigratedBookmark(VBookmarkManager.GetLMDmsDocument(dmsInfo), dmsInfo.GroupName ?? string.Empty));
        }

        public Task<ObjCount> GetLinkIsExist(string dms, string volume, string initialId, string version, string contentType, string groupName)
        {
            long docKey;
            long count = VLinkManager.GetLinkIsExistFromDB(dms, volume, initialId, version, contentType, groupName ?? string.Empty, out docKey);
            return Task.FromResult(new ObjCount { Count = count, DocumentKey = docKey });
        }

        public Task<ObjCount> GetBookmarkIsExist(string dms, string volume, string initialId, string version, string contentType, string groupName)
        {
            long docKey;
            long count = VBookmarkManager.GetBookmarkIsExistByGroupName(dms, volume, initialId, version, contentType, groupName ?? string.Empty, out docKey);
            return Task.FromResult(new ObjCount { Count = count, DocumentKey = docKey });
        }

        /// <summary>
        /// The submission of the application, up to the given sequence number, that holds the
        /// previous document in the leaf's lifecycle; 0 when the document is not stored.
        /// </summary>
        public Task<long> GetSubmissionKeyContainsPrevDocument(DmsVlmInfo prevDocument, long applicationKey, string submissionNumber, long leafNodeKey)
        {
            int sequenceNumber;
            if (!int.TryParse(submissionNumber, out sequenceNumber))
            {
                throw new ArgumentException($"'{submissionNumber}' is not a submission number.", nameof(submissionNumber));
            }
            long renditionKey = VLinkManager.GetDocumentKey(prevDocument.Dms, prevDocument.Volume, prevDocument.InitialId, prevDocument.Version, prevDocument.ContentType);
            if (renditionKey < 1)
            {
                return Task.FromResult(0L);
            }
            return Task.FromResult(VLinkManager.GetSubmissionKeyContainsGivenRendition(applicationKey, sequenceNumber, renditionKey, leafNodeKey));
        }

        #endregion

        #region Documents

        public Task<string> GetFileIDFromInitialID(string dms, string volume, string initialId, string version)
        {
            return Task.FromResult(VLinkManager.GetFileIDFromInitialID(dms, volume, initialId, version));
        }

        /// <summary>
        /// Stores the document and returns its key; a stored document keeps its key.
        /// </summary>
        public Task<long> InsertNewDocument(DmsInfo dmsInfo)
        {
            long srcDocKey;
            if (!VLinkManager.InsertNewDocument(VLinkManager.GetLMDmsDocument(dmsInfo), out srcDocKey))
            {
                throw new InvalidOperationException($"The document '{dmsInfo.InitialId}' could not be stored.");
            }
            return Task.FromResult(srcDocKey);
        }

        /// <summary>
        /// The stored document of the key; null when the key is not stored.
        /// </summary>
        public Task<LMDmsDocument> GetDmsDocumentInfo(long dmsRenditionKey)
        {
            LMDmsDocument document;
            return Task.FromResult(VLinkManager.GetDmsDocumentInfo(dmsRenditionKey, out document) ? document : null);
        }

        public Task<ConfigModel> GetConfigValueFromDB(string configName, string valueName)
        {
            object[] values = VLinkManager.GetConfigValueObjectsFromDB(configName, valueName);
            return Task.FromResult(new ConfigModel
            {
                Status = values != null && Convert.ToBoolean(values[0]),
                Value = values == null ? string.Empty : Convert.ToString(values[1])
            });
        }

        #endregion

        #region Migration

        public Task<bool> DeleteLinkFromDB(DmsInfo sourceDocDmsInfo, long hyperLinkKey, bool submissionLink, string appType)
        {
            return VLinkManager.DeleteLinkFromDB(sourceDocDmsInfo, hyperLinkKey, submissionLink, appType, CurrentUser);
        }

        /// <summary>
        /// With CreateVirtualLink, copies the virtual links of the previous version's group onto the
        /// new version, marked migrated, in the group that MigrateGroupType names (the link's own,
        /// none, or LinkGroupName); links past the new version's last page stay behind. With
        /// UpdateDestDocKey, links of other documents that pointed at the previous version then
        /// point at the new one. False when a version is not stored or a link could not be copied.
        /// </summary>
        public async Task<bool> MigrateLink(MigrateLinkModel model)
        {
            CheckVersions(model.DmsInfo, model.PreDmsInfo);
            string user = string.IsNullOrEmpty(model.CurUserID) ? CurrentUser : model.CurUserID;
            string appType = VLinkManager.GetAppTypeStringValue((ApplicationType)model.AppType);
            long prevKey = model.PrevSrcDocVerKey > 0 ? model.PrevSrcDocVerKey : GetDocumentKey(model.PreDmsInfo);
            long newKey = model.NewDocumentKey > 0 ? model.NewDocumentKey : await InsertNewDocument(model.DmsInfo);
            if (prevKey < 1 || newKey < 1)
            {
                return false;
            }

            bool migrated = true;
            if (model.CreateVirtualLink)
            {
                var previous = model.PreDmsInfo.Clone();
                previous.GroupName = model.LinkGroupName;
                IEnumerable<HyperLinkInfoData> links;
                using (var hyperlink = GetHyperlink())
                {
                    links = hyperlink.GetAllHyperlinks(LinkType.ALL_LINK, previous, user).ToList();
                }
                foreach (var link in links.Where(l => !l.IsDeleted))
                {
                    if (model.SrcNumPages > 0 && link.SourcePage >= model.SrcNumPages)
                    {
                        continue;
                    }
                    var target = model.DmsInfo.Clone();
                    target.GroupName = GroupOf((Migration)model.MigrateGroupType, link.GroupName, model.LinkGroupName);
                    link.HyperlinkKey = 0;
                    link.SourceDoc = target;
                    link.DestDoc = DestinationOf(link.DestDoc, link.DestDocKey, prevKey, target, user);
                    link.GroupName = target.GroupName;
                    link.IsMigrated = true;
                    link.CurUser = user;
                    link.AppType = appType;
                    link.HistoryDescription = $"Migrated from version {model.PreDmsInfo.Version} by '{user}'";

                    var info = VLinkManager.GetLMHyperlinkInfo(link);
                    info.DocumentKey = newKey;
                    Functions.EnsureHyperlinkNotNull(info);
                    long hyperlinkKey, srcDocKey, dstDocKey;
                    if (!VLinkManager.InsertLinkInfoIntoDB(info, out hyperlinkKey, out srcDocKey, out dstDocKey))
                    {
                        Log.Error($"MigrateLink could not copy link {link.LinkWord} of page {link.SourcePage} to document {newKey}");
                        migrated = false;
                    }
                }
            }

            if (model.UpdateDestDocKey)
            {
                migrated &= (Migration)model.MigrateGroupType == Migration.MIGRATION_GENERIC
                    ? VLinkManager.UpdateDestDocKeyForGenericMigrate(prevKey, newKey, 1)
                    : VLinkManager.UpdateDestDocKeyForMigrate(prevKey, newKey, 1);
            }
            return migrated;
        }

        /// <summary>
        /// As MigrateLink, for the virtual bookmarks of the BookmarkGroupName group: with
        /// CreateBookmark they are copied parents first, so each copy hangs under its parent's copy.
        /// </summary>
        public async Task<bool> MigrateBookmark(MigrateBookmarkModel model)
        {
            CheckVersions(model.DmsInfo, model.PreDmsInfo);
            string user = string.IsNullOrEmpty(model.CurUserID) ? CurrentUser : model.CurUserID;
            string appType = VBookmarkManager.GetAppTypeStringValue((ApplicationType)model.AppType);
            long prevKey = model.PrevSrcDocVerKey > 0 ? model.PrevSrcDocVerKey : GetDocumentKey(model.PreDmsInfo);
            long newKey = model.NewDocumentKey > 0 ? model.NewDocumentKey : await InsertNewDocument(model.DmsInfo);
            if (prevKey < 1 || newKey < 1)
            {
                return false;
            }

            bool migrated = true;
            if (model.CreateBookmark)
            {
                var previous = model.PreDmsInfo.Clone();
                previous.GroupName = model.BookmarkGroupName;
                List<BookmarkInfoData> bookmarks;
                using (var bookmark = GetBookmark())
                {
                    bookmarks = bookmark.GetAllVirtualBookmarks(previous, user)?.ToList() ?? new List<BookmarkInfoData>();
                }
                var keyMap = new Dictionary<long, long>();
                foreach (var bookmark in bookmarks.Where(b => b.Deleted == 0))
                {
                    // A root keeps its parent key of -1.
                    long parentKey = bookmark.ParentBookmarkKey;
                    if (bookmark.ParentBookmarkKey > 0 && !keyMap.TryGetValue(bookmark.ParentBookmarkKey, out parentKey))
                    {
                        // The parent was not copied, so neither is its subtree.
                        continue;
                    }
                    var target = model.DmsInfo.Clone();
                    target.GroupName = GroupOf((Migration)model.MigrateGroupType, bookmark.GroupName, model.BookmarkGroupName);
                    bookmark.DestDoc = DestinationOf(bookmark.DestDoc, bookmark.DestDoc?.DocumentKey ?? 0, prevKey, target, user);
                    bookmark.GroupName = target.GroupName;
                    bookmark.Migrated = true;
                    bookmark.CurUser = user;
                    bookmark.AppType = appType;
                    bookmark.HistoryDescription = $"Migrated from version {model.PreDmsInfo.Version} by '{user}'";

                    var info = new LMBookmarkInfo();
                    Functions.TransStructBookmarkInfo(info, bookmark, target);
                    info.BookmarkKey = 0;
                    info.DocumentKey = newKey;
                    info.ParentKey = parentKey;
                    long bookmarkKey, srcDocKey, dstDocKey;
                    if (VBookmarkManager.InsertBookmarkInfo(info, out bookmarkKey, out srcDocKey, out dstDocKey))
                    {
                        keyMap[bookmark.BookmarkKey] = bookmarkKey;
                    }
                    else
                    {
                        Log.Error($"MigrateBookmark could not copy bookmark '{bookmark.Title}' to document {newKey}");
                        migrated = false;
                    }
                }
            }

            if (model.UpdateDestDocKey)
            {
                migrated &= (Migration)model.MigrateGroupType == Migration.MIGRATION_GENERIC
                    ? VBookmarkManager.UpdateDestDocKeyForGenericMigrate(prevKey, newKey, 2)
                    : VBookmarkManager.UpdateDestDocKeyForMigrate(prevKey, newKey, 2);
            }
            return migrated;
        }

        /// <summary>
        /// Copies the owner's annotations of the group from the previous document onto the current
        /// one, recording contentHistory; false when the previous document holds none.
        /// </summary>
        public bool MigrateAnno(DmsVlmInfo preDmsInfo, DmsVlmDoc curDmsDoc, string groupName, string author, string owner, string appType, long curLeafNodeKey, LMContentHistory contentHistory)
        {
            var annot = VLinkManager.DataModelCreation.CreateVcmAnnot();
            return annot.MigrateAnnot(preDmsInfo.Dms, preDmsInfo.Volume, preDmsInfo.InitialId, preDmsInfo.Version, preDmsInfo.ContentType,
                curDmsDoc.Dms, curDmsDoc.Volume, curDmsDoc.InitialID, curDmsDoc.Version, curDmsDoc.ContentType, curDmsDoc.ObjectID,
                curDmsDoc.ReferencePath, curDmsDoc.FileName, curDmsDoc.IsPrimaryRendition, curDmsDoc.PageCount,
                curDmsDoc.GetDateTime(curDmsDoc.CreatedDate), curDmsDoc.GetDateTime(curDmsDoc.ModifiedDate),
                curLeafNodeKey, author, owner, groupName ?? string.Empty, appType,
                VLinkManager.DataModelCreation.ExtractToLmHyperlinkAudittrail(contentHistory));
        }

        #endregion

        #region Helpers

        private long GetDocumentKey(DmsInfo dmsInfo)
        {
            return VLinkManager.GetDocumentKey(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId, dmsInfo.Version, dmsInfo.ContentType);
        }

        /// <summary>
        /// Only a later version of the same document can take over what a previous one holds.
        /// </summary>
        private void CheckVersions(DmsInfo current, DmsInfo previous)
        {
            if (current == null || previous == null)
            {
                throw new ArgumentException("Both the document and its previous version are needed.");
            }
            if (IsVersion(current.Version) && IsVersion(previous.Version) && CompareVersion(previous.Version, current.Version) >= 0)
            {
                throw new ArgumentException($"Version {previous.Version} is not before version {current.Version}.");
            }
        }

        private static string GroupOf(Migration migration, string ownGroup, string migrateGroup)
        {
            switch (migration)
            {
                case Migration.MIGRATION_GENERIC:
                    return string.Empty;
                case Migration.MIGRATION_SPECIFIC:
                    return migrateGroup ?? string.Empty;
                default:
                    return ownGroup ?? string.Empty;
            }
        }

        /// <summary>
        /// A destination in the previous version itself becomes the new version; another stored
        /// document known only by its key is read back so it can be stored with the copy.
        /// </summary>
        private DmsInfo DestinationOf(DmsInfo destination, long destDocKey, long prevKey, DmsInfo target, string user)
        {
            if (destDocKey == prevKey || (destination?.DocumentKey ?? 0) == prevKey)
            {
                return target;
            }
            if (destDocKey > 0 && string.IsNullOrEmpty(destination?.Dms))
            {
                return VLinkManager.GetDMSInfoFromCache(user, destDocKey);
            }
            return destination;
        }

        private bool IsVersion(string version)
        {
            int major, minor;
            return !string.IsNullOrEmpty(version) && _versionHelper.VersionFilterring(version)
                && _versionHelper.GetVersionFromFloadString(version, out major, out minor);
        }

        private int CompareVersion(string left, string right)
        {
            int leftMajor, leftMinor, rightMajor, rightMinor;
            _versionHelper.GetVersionFromFloadString(left, out leftMajor, out leftMinor);
            _versionHelper.GetVersionFromFloadString(right, out rightMajor, out rightMinor);
            return leftMajor != rightMajor ? leftMajor.CompareTo(rightMajor) : leftMinor.CompareTo(rightMinor);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _vLinkManager?.Dispose();
            _vLinkManager = null;
            _vBookmarkManager?.Dispose();
            _vBookmarkManager = null;
        }

        #endregion
    }
}
