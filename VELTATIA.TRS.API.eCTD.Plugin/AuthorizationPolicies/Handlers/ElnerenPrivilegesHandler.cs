/*
 * Authorizes requests under the Elneren privileges requirement by walking every
 * ElnerenPrivilegesAttribute on the action. For each Leaf or Folder attribute it reads the node id
 * from the request and resolves the node's module and submission, then the application. It then
 * loads the user's submission privileges and checks the privilege tied to the module. Any missing
 * id, failed lookup or missing privilege fails the whole requirement at once, while attributes of
 * other resource types are ignored.
 */
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    /// <summary>
    /// ELNEREN privileges policy handler for the current authenticated user
    /// </summary>
    public class ElnerenPrivilegesHandler : AttributeAuthorizationHandler<ElnerenPrivilegesRequirement, ElnerenPrivilegesAttribute>
    {
        /// <summary>
        /// Validate if user has required privileges on security objects
        /// </summary>
        /// <param name="context"></param>
        /// <param name="requirement"></param>
        /// <param name="elnerenPrivilegesAttributes"></param>
        /// <returns></returns>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ElnerenPrivilegesRequirement requirement, IEnumerable<ElnerenPrivilegesAttribute> elnerenPrivilegesAttributes)
        {
            // Zero is the not-found value for both keys; the module default is always overwritten
            // by the leaf or folder lookup before it is read.
            long subId = 0;
            long appId = 0;
            AccessPrivileges privilege = AccessPrivileges.EditELNEREN;
            Modules module = Modules.Source;
            // The resource is expected to be the MVC filter context, which is how the HttpContext
            // and its request services are reached.
            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;
            HandlerHelper handlerHelper = new HandlerHelper();
            EctdPluginPackage pluginPackage = httpContext.RequestServices.GetService(typeof(EctdPluginPackage)) as EctdPluginPackage;
            IPrivileges userPrivilege = null;

            // Starts true, so an action with no applicable attribute succeeds; the first failure
            // breaks out of the loop.
            bool success = true;

            foreach (ElnerenPrivilegesAttribute elnerenPrivilegesAttribute in elnerenPrivilegesAttributes)
            {
                if (elnerenPrivilegesAttribute.ResourceType == ResourceTypes.Leaf || elnerenPrivilegesAttribute.ResourceType == ResourceTypes.Folder)
                {
                    if (elnerenPrivilegesAttribute.ResourceType == ResourceTypes.Leaf)
                    {
                        // The key is lowercase because body keys are lowercased before lookup; a
                        // missing or unconvertible id comes back as 0.
                        long id = elnerenPrivilegesAttribute.GetParamValue<long>(httpContext, "leafid");
                        if (id == 0)
                        {
                            success = false;
                            break;
                        }

                        if (!handlerHelper.GetInputInfoFromLeaf(pluginPackage, id, out module, out subId))
                        {
                            success = false;
                            break;
                        }
                    }
                    else if (elnerenPrivilegesAttribute.ResourceType == ResourceTypes.Folder)
                    {
                        long id = elnerenPrivilegesAttribute.GetParamValue<long>(httpContext, "folderid");
                        if (id == 0)
                        {
                            success = false;
                            break;
                        }

                        if (!handlerHelper.GetInputInfoFromFolder(pluginPackage, id, out module, out subId))
                        {
                            success = false;
                            break;
                        }
                    }

                    // A lookup can return true yet yield no submission, and that also counts as
                    // failure.
                    if (subId == 0)
                    {
                        success = false;
                        break;
                    }

                    appId = handlerHelper.GetApplicationKeyBySubmissionKey(pluginPackage, subId);
                    if (appId == 0)
                    {
                        success = false;
                        break;
                    }

                    userPrivilege = handlerHelper.GetSubmissionUserPrivileges(httpContext, appId, subId) as VELTATIA.TRS.Common.Security.Base.Privileges;

                    // Only Source and Compiled nodes are checked. For example, a leaf in Compiled
                    // needs EditCTF and one in Source needs EditELNEREN, while nodes in any other
                    // module pass with no privilege check.
                    if (module == Modules.Source || module == Modules.Compiled)
                    {
                        switch (module)
                        {
                            case Modules.Source:
                                privilege = AccessPrivileges.EditELNEREN;
                                break;

                            case Modules.Compiled:
                                privilege = AccessPrivileges.EditCTF;
                                break;
                        }

                        if (!userPrivilege.GetPrivilege(privilege))
                        {
                            success = false;
                            break;
                        }
                    }
                }
            }

            // Fail makes the whole authorization fail, even if other handlers succeed.
            if (success == true)
            {
                context.Succeed(requirement);
            }
            else
            {
                context.Fail();
            }

            // Nothing is awaited, so a completed task is returned.
            return Task.FromResult(0);
        }
    }
}
