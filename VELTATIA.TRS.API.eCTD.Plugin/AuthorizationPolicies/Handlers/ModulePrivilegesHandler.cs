/*
 * Authorizes access by reading a leaf or folder id from the request for each Leaf or Folder
 * attribute. HandlerHelper resolves the node's dossier module and owning submission, then the
 * application key and the user's submission privileges. The module selects one view privilege,
 * which must be granted. One hasPrivilege flag is shared across attributes: the first failed
 * lookup or missing privilege stops the loop and fails the context, and otherwise the requirement
 * succeeds.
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
    /// Maps each leaf or folder to its dossier module and requires the matching view privilege on
    /// the owning submission. Any failed lookup or missing privilege denies access.
    /// </summary>
    public class ModulePrivilegesHandler : AttributeAuthorizationHandler<ModulePrivilegesRequirement, ModulePrivilegesAttribute>
    {
        /// <summary>
        /// Works synchronously and reports through the context, not the returned task. Each
        /// attribute is checked against its own leaf or folder.
        /// </summary>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ModulePrivilegesRequirement requirement, System.Collections.Generic.IEnumerable<ModulePrivilegesAttribute> modulePrivilegesAttributes)
        {
            long submissionId = 0;
            long appId = 0;
            AccessPrivileges accessPrivilege = AccessPrivileges.VIEW_MEPLATFORM;
            // Only initial values. Each checked attribute overwrites the module through the out
            // parameter and the privilege through the switch.
            Modules module = Modules.REGION_M1;
            // Throws if the resource is not an MVC AuthorizationFilterContext, because the as-cast
            // then yields null before HttpContext is read.
            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;
            HandlerHelper helper = new HandlerHelper();
            // If the package is not registered this is null. GetInputInfoFromLeaf and
            // GetInputInfoFromFolder then return false, so a leaf or folder attribute denies
            // access rather than throwing.
            EctdPluginPackage eCTDPluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            IPrivileges privileges = null;
            // Starts true, so an empty attribute collection succeeds the requirement.
            bool hasPrivilege = true;
            foreach(ModulePrivilegesAttribute modulePrivilegesAttribute in modulePrivilegesAttributes)
            {
                // Attributes with any other resource type are skipped, so they never deny access.
                if(modulePrivilegesAttribute.ResourceType == ResourceTypes.Leaf
                    || modulePrivilegesAttribute.ResourceType == ResourceTypes.Folder)
                {
                    if(modulePrivilegesAttribute.ResourceType == ResourceTypes.Leaf)
                    {
                        long leafId = modulePrivilegesAttribute.GetParamValue<long>(httpContext, "leafid");
                        // The zero test short-circuits before any repository lookup. The helper
                        // also rejects negative ids, leaves mapping to module 0 and leaves with
                        // submission key 0.
                        if(leafId == 0 || !helper.GetInputInfoFromLeaf(eCTDPluginPackage, leafId, out module, out submissionId))
                        {
                            hasPrivilege = false;
                            break;
                        }
                    }
                    else if(modulePrivilegesAttribute.ResourceType == ResourceTypes.Folder)
                    {
                        long folderId = modulePrivilegesAttribute.GetParamValue<long>(httpContext, "folderid");
                        // A folder takes its module from its own template node id first, then from
                        // the nearest node-group ancestor. If neither maps, a template node id
                        // such as "a-m1" (second part "m1") still gives REGION_M1.
                        if(folderId == 0 || !helper.GetInputInfoFromFolder(eCTDPluginPackage, folderId, out module, out submissionId))
                        {
                            hasPrivilege = false;
                            break;
                        }
                    }
                    // GetInputInfoFrom* has already rejected a zero submission key, so this is a
                    // second guard.
                    if(submissionId == 0)
                    {
                        hasPrivilege = false;
                        break;
                    }
                    // An unknown submission key throws inside the helper instead of yielding 0, so
                    // this check only catches an application whose key is itself 0.
                    appId = helper.GetApplicationKeyBySubmissionKey(eCTDPluginPackage, submissionId);
                    if(appId == 0)
                    {
                        hasPrivilege = false;
                        break;
                    }
                    // Fetched again for every attribute, for the logged-in user. The as-cast turns
                    // any non-Privileges result into null, and GetPrivilege below would then
                    // throw.
                    privileges = helper.GetSubmissionUserPrivileges(httpContext, appId, submissionId) as Privileges;
                    // A module outside these five leaves accessPrivilege as it was, which is the
                    // M1 view privilege or the one from the previous attribute.
                    switch(module)
                    {
                        case Modules.REGION_M1:
                            accessPrivilege = AccessPrivileges.VIEW_MEPLATFORM;
                            break;
                        case Modules.MODULE_2:
                            accessPrivilege = AccessPrivileges.VIEW_M2PLATFORM;
                            break;
                        case Modules.MODULE_3:
                            accessPrivilege = AccessPrivileges.VIEW_M3PLATFORM;
                            break;
                        case Modules.MODULE_4:
                            accessPrivilege = AccessPrivileges.VIEW_M4PLATFORM;
                            break;
                        case Modules.MODULE_5:
                            accessPrivilege = AccessPrivileges.VIEW_M5PLATFORM;
                            break;
                    }
                    // One missing privilege ends the loop, so later attributes are never
                    // evaluated.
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
                // Fail marks the whole authorization as failed, even if another handler succeeds
                // the same requirement.
                context.Fail();
            }
            return Task.FromResult(0);
        }
    }
}
