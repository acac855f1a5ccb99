/*
 * Reports the DMS draft flag of leaf documents under an eCTD tree node, saves extended allow/deny
 * access privileges for a user or group, and lists the groups a user belongs to. The draft lookup
 * walks the cached tree in two parallel passes. General leaves are resolved against their DMS
 * volume first, which fills a shared draft-status dictionary keyed by rendition key. Reference
 * leaves are resolved second, so they can reuse that dictionary before falling back to their own
 * DMS query. The finished dictionary is stored in the explorer cache, and group membership flows
 * from LoadListUserGroup's UserGroupEntry values to GetGroupIDsBelongToUser and
 * GetNumberOfGroupAssignedToUser.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic;
using VELTATIA.TRS.API.eCTD.Plugin.Helper;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class ApplicationExplorer : IDisposable
    {
        /// <summary>
        /// Logger named after the declaring type found by reflection; the draft lookup uses it to
        /// log the exceptions it swallows.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so this flag and the label below are shared by every ApplicationExplorer
        /// instance and thread.
        /// </summary>
        private static bool _receivedDraftVersionLabel = false;
        private static string _draftVersionLabel = "VELTATIA-TRS-DISABLEDDRAFT";

        /// <summary>
        /// Resolves the security object and submission, builds parent lookups over the cached
        /// submission tree, splits the requested leaf and folder privileges by Allow and Deny, and
        /// returns the result of SaveExtendedAccessPrivileges; nothing inside is awaited, so it
        /// runs synchronously.
        /// </summary>
        public async Task<bool> UpdateExtendedAccessPrivileges(UserGroupType securityType, string securityKey, IEctdApplication ectdApp, long submissionId, ExtendedAccessPrivilegesModel data)
        {
            // Null data returns false before any lookup, so nothing is saved.
            if (data == null)
            {
                return false;
            }
            var security = GetSecurityObject(securityType, securityKey);
            var submission = ectdApp.GetSubmissionBySubmissionKey(submissionId);
            EctdTreeNode root = GetRootCache(ectdApp.ID, submissionId);
            Dictionary<string, string> nodeParentIdDictionary = new Dictionary<string, string>();
            Dictionary<string, string> addedParentNodeIdDictionary = new Dictionary<string, string>();
            // BuildNodeLookup fills both dictionaries from the tree and the requested members; the
            // save call takes them in the reverse order, added-parent map first, so swapping the
            // arguments would pass each map in the other's place.
            BuildNodeLookup(root, data.FolderMember, data.LeafMember, nodeParentIdDictionary, addedParentNodeIdDictionary); // Build Node Lookup
            // A null member dictionary gives an empty array rather than null, so the save call
            // always receives four arrays; a value that is neither Allow nor Deny lands in no
            // array. Example: LeafMember {a: Allow, b: Deny} gives allow [a] and deny [b].
            string[] allowAddedNode = data.LeafMember?.Where(w => w.Value == ExtendedAccessValueEnum.Allow).Select(s => s.Key).ToArray() ?? new string[0];
            string[] denyAddedNode = data.LeafMember?.Where(w => w.Value == ExtendedAccessValueEnum.Deny).Select(s => s.Key).ToArray() ?? new string[0];
            string[] allowAddedFolder = data.FolderMember?.Where(w => w.Value == ExtendedAccessValueEnum.Allow).Select(s => s.Key).ToArray() ?? new string[0];
            string[] denyAddedFolder = data.FolderMember?.Where(w => w.Value == ExtendedAccessValueEnum.Deny).Select(s => s.Key).ToArray() ?? new string[0];

            return this.GetEctdApplication().SaveExtendedAccessPrivileges(security, ectdApp, submission, allowAddedNode, denyAddedNode, allowAddedFolder, denyAddedFolder, addedParentNodeIdDictionary, nodeParentIdDictionary);
        }

        /// <summary>
        /// Parses the key as a long to choose between lookup by numeric ID and lookup by name; any
        /// type other than User is treated as a group. Example: ("42", User) fetches user 42, while
        /// ("abc", User) looks the user up by the string.
        /// </summary>
        private ISecurityObject GetSecurityObject(UserGroupType secuType, string secuKey)
        {
            long id = 0;
            // A key such as "007" also parses, so a numeric-looking name is always looked up as an
            // ID.
            bool isNumeric = long.TryParse(secuKey, out id);
            ISecurityObject security;
            if (secuType == UserGroupType.User)
            {
                if (isNumeric)
                {
                    security = this.CreateTrsUser().GetUser(id, true);
                }
                else
                {
                    security = this.CreateTrsUser().GetUser(secuKey, false);
                }
            }
            else
            {
                if (isNumeric)
                {
                    security = this.GetUserGroupService().GetUserGroup(id);
                }
                else
                {
                    security = this.GetUserGroupService().GetUserGroup(secuKey);
                }
            }

            return security;
        }

        private string GetFullPath(string url, string driverName)
        {
            if (!string.IsNullOrEmpty(url) && url.IndexOf(":") >= 0)
                url = url.Split(':')[1].Trim('/');

            var driver = driverName + Path.AltDirectorySeparatorChar;
            return $"{driver}{url}".Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Get all DMS Files by node key (from start node to end node) and return list of leaf node to result 
        /// Do not call in other place, this function should be call from preview document and process for optimize performance
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <param name="submissionKey"></param>
        /// <param name="selectedFolderKey"></param>
        /// <returns></returns>
        public async Task<IList<LeafNode>> GetDraftStatusOfFilesByFolderKey(long applicationKey, long submissionKey, long selectedFolderKey)
        {
            // Shared by all tasks in both passes; every Add is locked, and the order of entries
            // depends on task scheduling.
            IList<LeafNode> result = new List<LeafNode>();
            var statusUtility = GetStatusUtility();
            var getLeafObj = GetLeafObjectFunc();
            // The first status recorded for a rendition key wins; reference leaves read it in the
            // second pass, and it is published to the cache at the end.
            var draftStatuses = new Dictionary<long, bool>(); // Cache để lưu trạng thái draft cho từng DmsRenditionKey
            EctdTreeNode ectdTreeNode = this.CreateEctdTreeNode();

            // -1 selects the whole submission tree from the root cache; any other key loads that
            // folder node, so the node created above is always replaced.
            if (selectedFolderKey == -1)
            {
                ectdTreeNode = GetRootCache(applicationKey, submissionKey);
            }
            else
            {
                ectdTreeNode = GetEctdNode(applicationKey, submissionKey, selectedFolderKey, false);
            }

            // If the node is not found, an empty list is returned and the cache is not updated.
            if (ectdTreeNode == null)
                return result;

            List<EctdTreeNode> listLeafNodes = new List<EctdTreeNode>();
            // Collects the subtree's leaf nodes into listLeafNodes.
            GetAllLeafNodes(listLeafNodes, ectdTreeNode);

            // Xử lý song song để lấy trạng thái draft cho từng file
            var tasks = new List<Task<bool>>();
            var nodeMapping = new Dictionary<long, EctdTreeNode>(); // Map leaf ID to node
            IList<EctdTreeNode> refNodes = new List<EctdTreeNode>();

            // Đầu tiên, xử lý các file thông thường từ listLeafNodes
            foreach (EctdTreeNode node in listLeafNodes)
            {
                // Task.Run unwraps the returned Task<bool>, so each entry completes with the
                // lambda's bool. Reference leaves with a target are only queued here so they can
                // reuse first-pass statuses; other non-general leaves are skipped.
                tasks.Add(Task.Run(() =>
                {
                    var leaf = node.LeafObject;

                    if (leaf == null)
                        return Task.FromResult(false);

                    if (leaf.LeafType == LeafType.Reference && leaf.ReferenceLeaf != null)
                    {
                        // refNodes is appended to by many first-pass tasks at once, hence the
                        // lock.
                        lock (refNodes)
                        {
                            refNodes.Add(node);
                        }
                        return Task.FromResult(false);
                    }

                    if (leaf.LeafType != LeafType.General)
                    {
                        return Task.FromResult(false);
                    }

                    return Task.FromResult(GetDMSFile(leaf, result, draftStatuses, refNodes));
                }));
            }

            Task[] tasksArray = tasks.ToArray();
            // Blocks until every general leaf is resolved, so draftStatuses is complete before
            // reference nodes look it up; without this wait a reference could miss a cached status
            // and query the DMS again.
            Task.WaitAll(tasksArray);

            tasks = new List<Task<bool>>();
            // Bây giờ, xử lý các node tham chiếu
            foreach (EctdTreeNode refNode in refNodes)
            {
                // Second pass: one task per reference node, resolving the status of the node's
                // target leaf.
                tasks.Add(Task.Run(() =>
                {
                    try
                    {

                        var leaf = refNode.LeafObject?.ReferenceLeaf;
                        bool cachedDraft;
                        bool isCached;
                        // Locked because other second-pass tasks may be writing to the dictionary
                        // through GetDMSFile at the same time.
                        lock (draftStatuses)
                        {
                            isCached = draftStatuses.TryGetValue(leaf.DmsRenditionKey, out cachedDraft);
                        }
                        if (isCached)
                        {
                            // On a cache hit the entry is built from the reference leaf itself, so
                            // its ID, parent and rendition key are the reference's, paired with
                            // the target's draft flag.
                            LeafNode leafNode = BuildLeafNodeObject(refNode.LeafObject, cachedDraft);
                            lock (result)
                            {
                                result.Add(leafNode);
                            }
                            return Task.FromResult(true);
                        }

                        if (leaf == null)
                            return Task.FromResult(false);

                        // The entry GetDMSFile adds takes the reference node's ID, so it
                        // carries the reference node's ID and not the target's.
                        var refResult = new List<LeafNode>();
                        // On a miss the target is queried directly; GetDMSFile also records the
                        // status in draftStatuses, so reference nodes checked afterwards can hit
                        // the cache.
                        bool found = GetDMSFile(leaf, refResult, draftStatuses, refNodes);
                        for (int i = 0; i < refResult.Count; i++)
                        {
                            LeafNode refLeafNode = refResult[i];
                            // Parent ID and rendition key stay those of the target leaf.
                            refLeafNode.Id = refNode.LeafObject.ID;
                            lock (result)
                            {
                                result.Add(refLeafNode);
                            }
                        }

                        return Task.FromResult(found);
                    }
                    catch (Exception exception)
                    {
                        // The failure is logged and the task still completes with true, so one bad
                        // reference does not make WaitAll throw.
                        Log.Error("Check for reference files failed", exception);
                    }

                    return Task.FromResult(true);
                }));
            }

            tasksArray = tasks.ToArray();
            Task.WaitAll(tasksArray);

            // Publishes the statuses collected by this call to the explorer cache under
            // DraftStatusCacheKey.
            this.ApplicationExplorerCacheManager.AddOrUpdate(DraftStatusCacheKey, draftStatuses);

            // All work is already finished synchronously; the await only wraps the completed list.
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns false for leaves it skips (pending, retired, marked for delete, no rendition
        /// key, no volume, failed login) and true once an entry is added or an exception is logged.
        /// On success it appends a LeafNode to result and records the draft flag in draftStatuses;
        /// both are shared by parallel callers, so each is written under its own lock.
        /// </summary>
        bool GetDMSFile(ILeafObject leaf, IList<LeafNode> result, Dictionary<long, bool> draftStatuses, IList<EctdTreeNode> refNodes)
        {
            try
            {
                switch (leaf.LeafNodeStatus)
                {
                    case LeafStatus.Pending:
                        return false;
                    case LeafStatus.Retired:
                        return false;
                    default:
                        {
                            // The comparison ignores case, so "Delete" and "DELETE" are skipped
                            // too.
                            if (!string.IsNullOrEmpty(leaf.DataModel.Operation) && leaf.DataModel.Operation.ToLower().Equals("delete"))
                            {
                                return false;
                            }
                            long dmsKey = leaf.DmsRenditionKey;

                            // A rendition key of zero or below means there is no DMS rendition to
                            // check.
                            if (dmsKey <= 0)
                            {
                                return false;
                            }
                            // The volume is found by resolving the leaf file's DMS to a driver
                            // service endpoint and then looking up the named volume on it; login
                            // must succeed before the metadata query.
                            var dmsManager = ServiceHelper().DmsManager;
                            string endpointUrl = dmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                            var volume = dmsManager.GetVolume(endpointUrl, leaf.FileObject.Volume);

                            if (volume == null)
                            {
                                return false;
                            }
                            else
                            {
                                if (!dmsManager.LoginProcedure(volume, null))
                                {
                                    return false;
                                }
                                DmsFile file = null;
                                using (LogTimerFactory.DMSTimer(Log, "GetDraftStatusOfFilesByFolderKey - VolumeGetDmsObjectFromLabel"))
                                {
                                    using (var metaRepository = ServiceHelper().GetDmsMetaRepository())
                                    {
                                        // Fetches the DMS object for the rendition's version ID at
                                        // the leaf's bound version, timed under the DMS log timer.
                                        file = metaRepository.VolumeGetDmsObjectFromLabel(volume, leaf.DmsRendition.VersionID, leaf.BindVersion) as DmsFile;
                                    }
                                }

                                LeafNode leafNode = BuildLeafNodeObject(leaf, file.IsDraft);
                                lock (result)
                                {
                                    result.Add(leafNode);
                                }
                                lock (draftStatuses)
                                {
                                    // The first status recorded for a rendition key is kept; a
                                    // later leaf sharing the key adds no entry, and this is not an
                                    // error.
                                    if (!draftStatuses.ContainsKey(leaf.DmsRenditionKey))
                                        draftStatuses.Add(leaf.DmsRenditionKey, leafNode.DraftDocument);
                                }
                                break;
                            }
                        }
                }
            }
            catch (Exception exception)
            {
                Log.Error("Check for draft files failed", exception);
            }

            return true;
        }

        /// <summary>
        /// Copies the leaf's own ID, its parent folder's ID and its rendition key; ParentFolder
        /// must be non-null, or this throws.
        /// </summary>
        LeafNode BuildLeafNodeObject(ILeafObject leaf, bool isDraft)
        {
            LeafNode node = new LeafNode();
            node.Id = leaf.ID;
            node.ParentId = leaf.ParentFolder.ID;
            node.DmsRenditionKey = leaf.DmsRenditionKey;
            node.DraftDocument = isDraft;

            return node;
        }

        /// <summary>
        /// Get a list of sorted child nodes
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        private IList<EctdTreeNode> GetSortedNodes(EctdTreeNode root)
        {
            //Get Result
            var Roots = root.Nodes.ToList().OrderBy((item) => item.Index).ToList();

            //Set result for node Nodes
            root.Nodes = Roots;

            //Return root
            return root.Nodes;
        }

        /// <summary>
        /// Returns an empty list for a null key or any admin type other than User. For a user, it
        /// lists each activated group the user is related to as a UserGroupEntry: key is the
        /// group's DataModel.UserKey, value is always true, and value2 is true only for a system
        /// user. Key 0 skips the user lookup, so no group matches and the list is empty.
        /// </summary>
        public async Task<ArrayList> LoadListUserGroup(long adminType, long? userKey)
        {
            Hashtable adminUserGroupIDs = new Hashtable();
            ArrayList result = new ArrayList();

            if (!userKey.HasValue)
            {
                return result;
            }

            bool isActivated = false;
            bool isSystem = false;

            if (adminType == (long)UserGroupType.User)
            {
                if (userKey != 0)
                {
                    var user = VELVOVOUser.GetUser(userKey.Value, true);

                    isSystem = user.IsSystem;
                    foreach (ISecurityObject g in user.GetRelations(false))
                    {
                        // Used as a set of related group IDs; the stored value is irrelevant.
                        adminUserGroupIDs[g.ID] = null;
                    }
                }
                foreach (UserGroup userGroup in GetUserGroupService().GetUserGroups())
                {
                    // Reset for each group so a previous group's flag does not carry over.
                    isActivated = false;

                    if (userGroup.IsActivated)
                    {
                        if (isSystem)
                            isActivated = true;

                        if (adminUserGroupIDs.ContainsKey(userGroup.ID))
                        {
                            result.Add(new UserGroupEntry<long, bool, bool>(userGroup.DataModel.UserKey, true, isActivated));
                        }
                    }
                }
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// With no key, this uses the logged-in user's DataModel.UserKey, falling back to its ID;
        /// if there is no user, the key stays null and the list is empty. The .Result call returns
        /// at once because LoadListUserGroup completes synchronously.
        /// </summary>
        public List<long> GetGroupIDsBelongToUser(long? userKey = null)
        {
            if (!userKey.HasValue)
            {
                var user = ServiceHelper().LoginService.User;
                userKey = user?.DataModel?.UserKey ?? user?.ID;
            }
            var result = new List<long>();
            foreach (var x in (IList)LoadListUserGroup(1, userKey).Result)
            {
                // Reads key through dynamic, so renaming UserGroupEntry.key would break this only
                // at run time.
                result.Add((long)((dynamic)x).key);
            }
            return result;
        }

        /// <summary>
        /// Counts the same list GetGroupIDsBelongToUser builds, using the same default-user rule.
        /// </summary>
        public int GetNumberOfGroupAssignedToUser(long? userKey = null)
        {
            return GetGroupIDsBelongToUser(userKey).Count();
        }
        /// <summary>
        /// Reads UseOpenApplicationOptimized from the app settings; a missing or unparsable value
        /// counts as false. Returns true only when the setting is true and option is 2.
        /// </summary>
        public bool isApplyOpenOptimizedApplication(int option)
        {
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["UseOpenApplicationOptimized"], out bool isUsingOpenApplicationOptimized);
            return isUsingOpenApplicationOptimized && option == 2;
        }
    }

    #region models
    /// <summary>
    /// Positional triple built by LoadListUserGroup; GetGroupIDsBelongToUser reads the public field
    /// key by that exact name through dynamic.
    /// </summary>
    internal struct UserGroupEntry<TKey, TValue, TValue2>
    {
        public TKey key;
        public TValue value;
        public TValue2 value2;

        public UserGroupEntry(TKey k, TValue v, TValue2 v2)
        {
            key = k;
            value = v;
            value2 = v2;
        }

    }
    #endregion
}
