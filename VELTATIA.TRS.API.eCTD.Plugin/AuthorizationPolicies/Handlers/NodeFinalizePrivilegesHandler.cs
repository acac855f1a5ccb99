/*
 * Authorizes finalizing a leaf or folder. HandlerHelper turns each Leaf or Folder attribute's id
 * into a module and submission key, the submission into an application key, and the pair into the
 * user's privileges. The module then picks which finalize privilege must be granted. One flag
 * carries across attributes, and the first failure breaks out and fails the context.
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
    /// Same flow as ModulePrivilegesHandler, but it requires the per-module finalize privilege on
    /// the leaf or folder.
    /// </summary>
    public class NodeFinalizePrivilegesHandler : AttributeAuthorizationHandler<NodeFinalizePrivilegesRequirement, NodeFinalizePrivilegesAttribute>
    {
        /// <summary>
        /// Attributes are evaluated in order against one shared set of locals. The module,
        /// submission and privilege values from one attribute stay in place until the next
        /// attribute overwrites them.
        /// </summary>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, NodeFinalizePrivilegesRequirement requirement, System.Collections.Generic.IEnumerable<NodeFinalizePrivilegesAttribute> nodeFinalizePrivilegesAttributes)
        {
            long submissionId = 0;
            long appId = 0;
            AccessPrivileges accessPrivilege = AccessPrivileges.FINALIZE_MEPLATFORM_NODE;
            // Only initial values. The module comes from the out parameter and the privilege from
            // the switch for each leaf or folder attribute.
            Modules module = Modules.REGION_M1;
            // The resource must be an AuthorizationFilterContext. Any other type makes the cast
            // null, and this line throws.
            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;
            HandlerHelper helper = new HandlerHelper();
            // A null package is caught by the helper's null check, which returns false and denies
            // access.
            EctdPluginPackage eCTDPluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            IPrivileges privileges = null;
            bool hasPrivilege = true;
            foreach(NodeFinalizePrivilegesAttribute nodeFinalizePrivilegesAttribute in nodeFinalizePrivilegesAttributes)
            {
                // Attributes that are neither Leaf nor Folder are ignored. If none remain, the
                // requirement succeeds.
                if(nodeFinalizePrivilegesAttribute.ResourceType == ResourceTypes.Leaf
                    || nodeFinalizePrivilegesAttribute.ResourceType == ResourceTypes.Folder)
                {
                    if(nodeFinalizePrivilegesAttribute.ResourceType == ResourceTypes.Leaf)
                    {
                        long leafId = nodeFinalizePrivilegesAttribute.GetParamValue<long>(httpContext, "leafid");
                        // Ids at or below zero are refused: zero here, negatives inside the
                        // helper. A leaf whose folder cannot be mapped to a module returns false
                        // as module 0.
                        if(leafId == 0 || !helper.GetInputInfoFromLeaf(eCTDPluginPackage, leafId, out module, out submissionId))
                        {
                            hasPrivilege = false;
                            break;
                        }
                    }
                    else if(nodeFinalizePrivilegesAttribute.ResourceType == ResourceTypes.Folder)
                    {
                        long folderId = nodeFinalizePrivilegesAttribute.GetParamValue<long>(httpContext, "folderid");
                        // The folder path skips the leaf lookup and maps the folder directly to
                        // its module and submission key.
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
                    // The helper dereferences the looked-up application, so a submission with no
                    // application throws rather than reaching this zero check.
                    appId = helper.GetApplicationKeyBySubmissionKey(eCTDPluginPackage, submissionId);
                    if(appId == 0)
                    {
                        hasPrivilege = false;
                        break;
                    }
                    // Looked up again for each attribute, for the submission the node belongs to.
                    // A result that is not Privileges becomes null, and the check below throws.
                    privileges = helper.GetSubmissionUserPrivileges(httpContext, appId, submissionId) as Privileges;
                    // Unlisted modules keep the previously assigned finalize privilege, which is
                    // the M1 privilege or the one from an earlier attribute.
                    switch(module)
                    {
                        case Modules.REGION_M1:
                            accessPrivilege = AccessPrivileges.FINALIZE_MEPLATFORM_NODE;
                            break;
                        case Modules.MODULE_2:
                            accessPrivilege = AccessPrivileges.FINALIZE_M2PLATFORM_NODE;
                            break;
                        case Modules.MODULE_3:
                            accessPrivilege = AccessPrivileges.FINALIZE_M3PLATFORM_NODE;
                            break;
                        // For example, a folder whose template node id maps to MODULE_4 sets
                        // FINALIZE_M4PLATFORM_NODE.
                        case Modules.MODULE_4:
                            accessPrivilege = AccessPrivileges.FINALIZE_M4PLATFORM_NODE;
                            break;
                        case Modules.MODULE_5:
                            accessPrivilege = AccessPrivileges.FINALIZE_M5PLATFORM_NODE;
                            break;
                    }
                    // One missing finalize privilege ends the loop, and the remaining attributes
                    // are not checked.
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
                // Fail overrides any success recorded for this requirement by other handlers.
                context.Fail();
            }
            // The handler does no asynchronous work, so it returns an already completed task.
            return Task.FromResult(0);
        }
    }
}
