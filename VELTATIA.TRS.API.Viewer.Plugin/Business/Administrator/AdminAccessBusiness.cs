using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    /// <summary>
    /// The administrator's access tree of one user (or group): the archive repositories, and under
    /// each the dossiers it holds, with the viewer privilege the account is granted on each node.
    /// With combined privileges a node shows what the account's groups grant as well.
    /// </summary>
    public class AdminAccessBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AdminAccessBusiness));
        private const string REPOSITORY_NODE = "Repository";
        private const string DOSSIER_NODE = "Dossier";

        private readonly long _userKey;
        private readonly bool _isCombinedPrivileges;

        public AdminAccessBusiness(long userKey, bool isCombinedPrivileges)
        {
            _userKey = userKey;
            _isCombinedPrivileges = isCombinedPrivileges;
        }

        private IGrantedObjectBusiness GrantedObjectBusiness
        {
            get
            {
                var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
                return DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            }
        }

        /// <summary>Dossier nodes one expand page holds (viewer setting "AdminAccessTree.PageSize").</summary>
        private static int PageSize => Math.Max(1, ViewerAppSettings.GetViewerConfigValue("AdminAccessTree.PageSize", 100));

        /// <summary>The repositories, each with the account's privilege on it; their dossiers come on expand.</summary>
        public List<RadTreeNode> GetRadTreeNodes()
        {
            var accesses = GetAccesses(_isCombinedPrivileges);
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<ArchiveRepository>>(e => e.GetAllArchiveRepositories())
                .Where(repository => !repository.IsDeleted)
                .Select(repository => ToRepositoryNode(repository, accesses))
                .ToList();
        }

        /// <summary>
        /// One page of the dossiers of the expanded repository; NextPage is the page to ask for next,
        /// or 0 when this page was the last.
        /// </summary>
        public AdminExpandTreeNodeResult GetRadTreeNodesExpand(AdminExpandTreeNode expandNode)
        {
            var parent = expandNode.TreeNode;
            var result = new AdminExpandTreeNodeResult { TreeNodes = new List<RadTreeNode>() };
            if (parent.Type != REPOSITORY_NODE)
            {
                return result;
            }

            var repository = new ArchiveRepository { Key = (int)parent.Id, ArchiveName = parent.NodeTitle, ArchiveType = parent.Attributes.RepositoryType };
            var dossiers = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false }).GetDossierList(repository)
                .OrderBy(dossier => dossier.Name, StringComparer.OrdinalIgnoreCase).ToList();
            int page = Math.Max(0, expandNode.Page);
            var accesses = GetAccesses(_isCombinedPrivileges);
            var parentNode = parent.FormatParentNode(parent);
            result.TreeNodes = dossiers.Skip(page * PageSize).Take(PageSize).Select(dossier => ToDossierNode(dossier, parentNode, accesses)).ToList();
            result.NextPage = (page + 1) * PageSize < dossiers.Count ? page + 1 : 0;
            return result;
        }

        /// <summary>The nodes with the privilege that the account and its groups together hold on each.</summary>
        public List<RadTreeNode> GetCombinedPrivilegesByNodes(List<RadTreeNode> nodes)
        {
            var accesses = GetAccesses(true);
            foreach (var node in nodes)
            {
                SetPrivilege(node, accesses, true);
            }
            return nodes;
        }

        /// <summary>Stores the node's privilege for the account; the node comes back with the privilege now read.</summary>
        public async Task<RadTreeNode> SaveViewerGrantedAccess(RadTreeNode node)
        {
            return await Task.Run(() =>
            {
                Save(node);
                ClearPrivilegeCache();
                SetPrivilege(node, GetAccesses(_isCombinedPrivileges), _isCombinedPrivileges);
                return node;
            });
        }

        /// <summary>Stores each node's privilege for the account of the first node.</summary>
        public List<RadTreeNode> SaveViewerGrantedAccessForMultiNodes(List<RadTreeNode> nodes, RadTreeNode node)
        {
            foreach (var selected in nodes)
            {
                selected.UserKey = node.UserKey;
                Save(selected);
            }
            ClearPrivilegeCache();
            var accesses = GetAccesses(_isCombinedPrivileges);
            nodes.ForEach(selected => SetPrivilege(selected, accesses, _isCombinedPrivileges));
            return nodes;
        }

        /// <summary>The modules (M1-M5) of the dossier node that the account may open, with its privilege on the dossier.</summary>
        public VELTATIA.TRS.Viewer.UserManagement.Entity.ModulePrivilege GetModuleLevelPrivilege(RadTreeNode node)
        {
            var accesses = GetAccesses(_isCombinedPrivileges);
            var dossier = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false }).GetDossier(node.Id);
            return GrantedObjectBusiness.GetModulePrivilege(accesses, new ObjectAccess { UserKey = _userKey, ObjectKey = node.Id }, dossier, _isCombinedPrivileges);
        }

        private List<ObjectAccess> GetAccesses(bool isCombined)
        {
            return GrantedObjectBusiness.GetUserGrantedAccess(_userKey, (long)ObjectType.All, isCombined);
        }

        private void Save(RadTreeNode node)
        {
            var objectType = node.Type == REPOSITORY_NODE ? ObjectType.Repository : ObjectType.Dossier;
            if (!GrantedObjectBusiness.SaveViewerAccessPrivilege(node.Id, objectType, _userKey, node.Attributes.Privilege))
            {
                Log.WarnFormat("The privilege {0} of account {1} on {2} {3} was not saved", node.Attributes.Privilege, _userKey, objectType, node.Id);
            }
        }

        /// <summary>The granted access the dossier views cache per user (EctdManagerBusiness) is read again after a change.</summary>
        private void ClearPrivilegeCache()
        {
            var cacheManager = DIContainerAccess.Instance.Resolve<ICacheFactory>().GetCacheManager("AdminAccessBusiness", "Viewer_Priviledge");
            cacheManager.RemoveData($"Viewer_Priviledge_Mode_{_userKey}_{true}");
            cacheManager.RemoveData($"Viewer_Priviledge_Mode_{_userKey}_{false}");
        }

        private RadTreeNode ToRepositoryNode(ArchiveRepository repository, List<ObjectAccess> accesses)
        {
            var node = new RadTreeNode
            {
                Id = repository.Key,
                Value = repository.Key.ToString(),
                NodeTitle = repository.ArchiveName,
                Type = REPOSITORY_NODE,
                UserKey = _userKey,
                CombinedPrivileges = _isCombinedPrivileges,
                ExpandMode = TreeNodeExpandMode.ServerSideCallBack
            };
            node.Attributes.ObjectKey = node.Value;
            node.Attributes.ObjectType = ((long)ObjectType.Repository).ToString();
            node.Attributes.RepositoryKey = node.Value;
            node.Attributes.RepositoryType = repository.ArchiveType;
            SetPrivilege(node, accesses, _isCombinedPrivileges);
            return node;
        }

        private RadTreeNode ToDossierNode(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier, RadTreeNode parentNode, List<ObjectAccess> accesses)
        {
            var node = new RadTreeNode
            {
                Id = dossier.DossierKey,
                Value = dossier.DossierKey.ToString(),
                NodeTitle = dossier.Name,
                DossierName = dossier.Name,
                DossierTypeName = dossier.DossierType,
                Type = DOSSIER_NODE,
                UserKey = _userKey,
                CombinedPrivileges = _isCombinedPrivileges,
                ExpandMode = TreeNodeExpandMode.ClientSide,
                ParentNode = parentNode,
                IsNonECTD = !(dossier is VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication)
            };
            node.Attributes.ObjectKey = node.Value;
            node.Attributes.ObjectType = ((long)ObjectType.Dossier).ToString();
            node.Attributes.DossierType = dossier.DossierType;
            node.Attributes.RepositoryKey = parentNode.Value;
            node.Attributes.RepositoryType = parentNode.Attributes.RepositoryType;
            SetPrivilege(node, accesses, _isCombinedPrivileges);
            return node;
        }

        /// <summary>
        /// The node's privilege: the highest grant on it, None when a grant refuses it, Inherit when
        /// no grant names it (a dossier then takes its repository's).
        /// </summary>
        private void SetPrivilege(RadTreeNode node, List<ObjectAccess> accesses, bool isCombined)
        {
            long objectType = node.Type == REPOSITORY_NODE ? (long)ObjectType.Repository : (long)ObjectType.Dossier;
            var grants = accesses.Where(a => a.TypeCode == objectType && a.ObjectKey == node.Id && (isCombined || a.UserKey == _userKey)).ToList();
            long privilege = grants.Count == 0 ? (long)Privilege.Inherit
                : grants.Any(a => a.Privilege == (long)Privilege.None) ? (long)Privilege.None
                : grants.Max(a => a.Privilege);
            node.Attributes.Privilege = privilege;
            node.DossierPrivilege = ((Privilege)privilege).ToString();
        }
    }
}
