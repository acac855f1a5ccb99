/*
 * Decides whether the caller may add a comment to a leaf. It resolves the leaf's module and
 * submission, then the submission's application, and checks the add-comment privilege for that
 * module in the caller's submission privileges. Each CommentPrivilegesAttribute is checked in
 * turn, and the first failing step fails the requirement.
 */
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    public class CommentPrivilegesHandler : AttributeAuthorizationHandler<CommentPrivilegesRequirement, CommentPrivilegesAttribute>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, CommentPrivilegesRequirement requirement, IEnumerable<CommentPrivilegesAttribute> commentPrivilegesAttributes)
        {

            long leafId = 0;
            long submissionId = 0;
            long appId = 0;
            // Starts as the M1 privilege and is reassigned by the module switch for each
            // attribute.
            AccessPrivileges checkAccessPrivilege = AccessPrivileges.S4_1_ADDCOMMENT;

            Modules module = Modules.M1;

            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;

            HandlerHelper handlerHelper = new HandlerHelper();
            EctdPluginPackage pluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            IPrivileges submissionUserPrivileges = null;


            bool flags = true;
            foreach (CommentPrivilegesAttribute commentPrivilegesAttribute in commentPrivilegesAttributes)
            {
                // The leaf id is read from the request under the name leafid, and a value of 0
                // refuses access.
                leafId = commentPrivilegesAttribute.GetParamValue<long>(httpContext, "leafid");
                if (leafId == 0)
                {
                    flags = false;
                    break;
                }
                else
                {
                    // The out parameters supply the leaf's module and its submission key. A false
                    // return refuses access.
                    if (!handlerHelper.GetInputInfoFromLeaf(pluginPackage, leafId, out module, out submissionId))
                    {
                        flags = false;
                        break;
                    }

                    // An application key of 0 means the submission could not be tied to an
                    // application, and access is refused.
                    appId = handlerHelper.GetApplicationKeyBySubmissionKey(pluginPackage, submissionId);

                    if (appId == 0)
                    {
                        flags = false;
                        break;
                    }
                    submissionUserPrivileges = handlerHelper.GetSubmissionUserPrivileges(httpContext, appId, submissionId) as VELTATIA.TRS.Common.Security.Base.Privileges;

                    // Example: a leaf in Modules.M3 is checked against S4_1_ADDCOMMENT_M3. A
                    // module with no case keeps the privilege chosen for the previous attribute,
                    // or the M1 default on the first attribute.
                    switch (module)
                    {
                        case Modules.M1:
                            checkAccessPrivilege = AccessPrivileges.S4_1_ADDCOMMENT;
                            break;
                        case Modules.M2:
                            checkAccessPrivilege = AccessPrivileges.S4_1_ADDCOMMENT_M2;
                            break;
                        case Modules.M3:
                            checkAccessPrivilege = AccessPrivileges.S4_1_ADDCOMMENT_M3;
                            break;
                        case Modules.M4:
                            checkAccessPrivilege = AccessPrivileges.S4_1_ADDCOMMENT_M4;
                            break;
                        case Modules.M5:
                            checkAccessPrivilege = AccessPrivileges.S4_1_ADDCOMMENT_M5;
                            break;

                    }
                    if (!submissionUserPrivileges.GetPrivilege(checkAccessPrivilege))
                    {
                        flags = false;
                        break;
                    }

                }
            }
            // With no attributes the loop never runs and the requirement succeeds.
            if (flags)
            {
                context.Succeed(requirement);
            }
            else
            {
                context.Fail();
            }
            return Task.FromResult(0);
        }
    }
}
