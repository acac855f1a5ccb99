/*
 * Guards edits to node status. For each Leaf or Folder attribute it reads the node id from the
 * request, resolves module and submission through HandlerHelper, looks up the application and the
 * user's submission privileges, and requires the module's status-edit privilege. A failure at any
 * step sets the shared flag to false and ends the loop, and the flag then decides between Succeed
 * and Fail.
 */
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Unity;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    /// <summary>
    /// Same flow as ModulePrivilegesHandler, but it requires the per-module privilege to edit node
    /// status.
    /// </summary>
    public class NodeStatusPrivilegesHandler : AttributeAuthorizationHandler<NodeStatusPrivilegesRequirement, NodeStatusPrivilegesAttribute>
    {
        /// <summary>
        /// Returns only after all attributes pass or one fails. The outcome goes to the context,
        /// not the task.
        /// </summary>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, NodeStatusPrivilegesRequirement requirement, System.Collections.Generic.IEnumerable<NodeStatusPrivilegesAttribute> nodeStatusPrivilegessAttributes)
        {
            long submissionId = 0;
            long appId = 0;
            AccessPrivileges accessPrivilege = AccessPrivileges.EDIT_MEPLATFORM_NODE_STATUS;
            // Only initial values. They are replaced for each leaf or folder attribute before use.
            Modules module = Modules.REGION_M1;
            // Throws when the resource is not an AuthorizationFilterContext, since the cast gives
            // null.
            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;
            HandlerHelper helper = new HandlerHelper();
            // May be null if unregistered. The helper then returns false, so leaf and folder
            // attributes deny access.
            EctdPluginPackage eCTDPluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            IPrivileges privileges = null;
            // True until a check fails, so an empty attribute list leaves it true.
            bool hasPrivilege = true;
            foreach(NodeStatusPrivilegesAttribute nodeStatusPrivilegesAttribute in nodeStatusPrivilegessAttributes)
            {
                // Attributes of other resource types are skipped. With none left, the requirement
                // succeeds.
                if(nodeStatusPrivilegesAttribute.ResourceType == ResourceTypes.Leaf
                    || nodeStatusPrivilegesAttribute.ResourceType == ResourceTypes.Folder)
                {
                    if(nodeStatusPrivilegesAttribute.ResourceType == ResourceTypes.Leaf)
                    {
                        long leafId = nodeStatusPrivilegesAttribute.GetParamValue<long>(httpContext, "leafid");
                        // The helper returns false for a missing leaf, a module of 0 or a
                        // submission key of 0. The out values are then unused.
                        if(leafId == 0 || !helper.GetInputInfoFromLeaf(eCTDPluginPackage, leafId, out module, out submissionId))
                        {
                            hasPrivilege = false;
                            break;
                        }
                    }
                    else if(nodeStatusPrivilegesAttribute.ResourceType == ResourceTypes.Folder)
                    {
                        long folderId = nodeStatusPrivilegesAttribute.GetParamValue<long>(httpContext, "folderid");
                        // A folder's module comes from its template node id, or from the nearest
                        // node-group ancestor that has a parent template id.
                        if(folderId == 0 || !helper.GetInputInfoFromFolder(eCTDPluginPackage, folderId, out module, out submissionId))
                        {
                            hasPrivilege = false;
                            break;
                        }
                    }
                    if(submissionId == 0)
                    {
                        hasPrivilege = false;
                        break;
                    }
                    // A submission key with no application throws in the helper, so only an
                    // application key of 0 reaches the denial below.
                    appId = helper.GetApplicationKeyBySubmissionKey(eCTDPluginPackage, submissionId);
                    if(appId == 0)
                    {
                        hasPrivilege = false;
                        break;
                    }
                    // Privileges belong to the node's own submission and are fetched anew for each
                    // attribute. A non-Privileges result casts to null and makes GetPrivilege
                    // throw.
                    privileges = helper.GetSubmissionUserPrivileges(httpContext, appId, submissionId) as Privileges;
                    // Unlisted modules reuse the last assigned status privilege, which starts as
                    // the M1 status privilege.
                    switch(module)
                    {
                        case Modules.REGION_M1:
                            accessPrivilege = AccessPrivileges.EDIT_MEPLATFORM_NODE_STATUS;
                            break;
                        case Modules.MODULE_2:
                            accessPrivilege = AccessPrivileges.EDIT_M2PLATFORM_NODE_STATUS;
                            break;
                        case Modules.MODULE_3:
                            accessPrivilege = AccessPrivileges.EDIT_M3PLATFORM_NODE_STATUS;
                            break;
                        // For example, a leaf in a MODULE_4 folder needs
                        // EDIT_M4PLATFORM_NODE_STATUS.
                        case Modules.MODULE_4:
                            accessPrivilege = AccessPrivileges.EDIT_M4PLATFORM_NODE_STATUS;
                            break;
                        case Modules.MODULE_5:
                            accessPrivilege = AccessPrivileges.EDIT_M5PLATFORM_NODE_STATUS;
                            break;
                    }
                    // The first missing status privilege stops the loop before later attributes
                    // are checked.
                    if(!privileges.GetPrivilege(accessPrivilege))
                    {
                        hasPrivilege = false;
                        break;
                    }
                }
            }

            if(hasPrivilege)
            {
                context.Succeed(requirement);
            }
            else
            {
                // Fail keeps the requirement from succeeding even if another handler calls Succeed
                // for it.
                context.Fail();
            }
            // Completed task, as nothing here is awaited.
            return Task.FromResult(0);
        }
    }
}
