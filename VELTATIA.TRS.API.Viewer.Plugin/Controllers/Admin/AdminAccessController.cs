/*
 * Exposes HTTP endpoints for the admin access tree: reading nodes, expanding a node, combining
 * privileges, reading module-level privilege, and saving granted access for one or many nodes.
 * Every action builds a fresh AdminAccessBusiness from a user key and a combined-privileges flag
 * taken from the request, then hands the request body to one of its methods, so no state carries
 * over between calls. The expand-all limit is the only value read from configuration rather than
 * from the business layer.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.Admin
{
    [Route("api/viewer/[controller]")]
    [ApiController]
    public class AdminAccessController : ViewerBaseController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdminAccessController"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public AdminAccessController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }
        /// <summary>
        /// To get combined privileges by nodes
        /// </summary>
        /// <param name="accessTreeNodes">The list of tree node</param>
        /// <returns></returns>
        [HttpPost("get-combined-privileges-by-nodes")]
        public List<RadTreeNode> GetRadTreeNodes([FromBody] List<RadTreeNode> accessTreeNodes)
        {
            // The first node supplies the user key and combined-privileges flag for the whole
            // batch, so callers must send at least one node; that single business instance then
            // processes the entire list.
            var adminAccessBusiness = new AdminAccessBusiness(accessTreeNodes[0].UserKey, accessTreeNodes[0].CombinedPrivileges);
            return adminAccessBusiness.GetCombinedPrivilegesByNodes(accessTreeNodes);
        }


        /// <summary>
        /// get Rad Tree Nodes
        /// </summary>
        /// <returns></returns>
        [HttpGet("rad-tree-nodes/{userKey}/{isCombinedPrivileges}")]
        public List<RadTreeNode> GetRadTreeNodes(long userKey, bool isCombinedPrivileges)
        {
            // Both values come straight from the route, e.g. rad-tree-nodes/42/true builds the
            // business for user 42 with combined privileges switched on.
            var adminAccessBusiness = new AdminAccessBusiness(userKey, isCombinedPrivileges);
            return adminAccessBusiness.GetRadTreeNodes();
        }

        /// <summary>
        /// To get rad tree nodes when click expand node
        /// </summary>
        /// <param name="expandNode"></param>
        /// <returns></returns>
        [HttpPost("rad-tree-nodes/expand")]
        public AdminExpandTreeNodeResult GetRadTreeNodesExpand([FromBody] AdminExpandTreeNode expandNode)
        {
            // The user context is read from the wrapped tree node inside the request, not from the
            // wrapper object itself.
            var treeNode = expandNode.TreeNode;
            var adminAccessBusiness = new AdminAccessBusiness(treeNode.UserKey, treeNode.CombinedPrivileges);
            return adminAccessBusiness.GetRadTreeNodesExpand(expandNode);
        }

        /// <summary>
        /// Save function of xml admin access
        /// </summary>
        /// <param name="selectedNode"></param>
        /// <returns></returns>
        [HttpPost("SaveViewerGrantedAccess")]
        public async System.Threading.Tasks.Task<RadTreeNode> SaveViewerGrantedAccess([FromBody] RadTreeNode selectedNode)
        {
            // The save is awaited, so the node returned to the caller reflects the completed save.
            var adminAccessBusiness = new AdminAccessBusiness(selectedNode.UserKey, selectedNode.CombinedPrivileges);
            return await adminAccessBusiness.SaveViewerGrantedAccess(selectedNode);
        }
        /// <summary>
        /// To get module level privilege
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        [HttpPost("rad-tree-nodes/get-module-level-privilege")]
        public VELTATIA.TRS.Viewer.UserManagement.Entity.ModulePrivilege GetModuleLevelPrivilege([FromBody] RadTreeNode node)
        {
            var adminAccessBusiness = new AdminAccessBusiness(node.UserKey, node.CombinedPrivileges);
            return adminAccessBusiness.GetModuleLevelPrivilege(node);
        }

		
        /// <summary>
        /// To get limit node for expand all
        /// </summary>      
        /// <returns></returns>
        [HttpGet("rad-tree-nodes/get-limit-node-expand-all")]
        public int GetLimitNodeExpandAll()
        {
            try
            {
                // If the configuration object is null the null-conditional chain leaves limitNodes
                // null and the default below applies; any exception while reading the setting,
                // such as a missing key, is caught and gives the same default.
                var limitNodes = VELTATIA.TRS.Viewer.Configuration.ViewerAppSettings.Configuration?.AppSettings.Settings?["AdminAccessTree.LimitNodeExpandAll"].Value;
                if (string.IsNullOrEmpty(limitNodes))
                {
                    limitNodes = "2";
                }
                // Example: a setting of "5" returns 5; a value such as "abc" makes int.Parse
                // throw, and the catch returns 2.
                return int.Parse(limitNodes);
            }
            catch
            {
                return 2;
            }
        }
        
		[HttpPost("SaveViewerGrantedAccessForMultiNodes")]
        public List<RadTreeNode> SaveViewerGrantedAccessForMultiNodes([FromBody] List<RadTreeNode> selectedNodes)
        {
            List<RadTreeNode> result = new List<RadTreeNode>();
            // A null or empty body skips the business layer and returns an empty list instead of
            // failing.
            if(selectedNodes != null && selectedNodes.Count > 0)
            {
                // The first node gives the user context and is also passed as the reference node
                // alongside the full list.
                RadTreeNode node = selectedNodes[0];
                var adminAccessBusiness = new AdminAccessBusiness(node.UserKey, node.CombinedPrivileges);
                result = adminAccessBusiness.SaveViewerGrantedAccessForMultiNodes(selectedNodes, node);
            }
            return result;
        }
    }
}
