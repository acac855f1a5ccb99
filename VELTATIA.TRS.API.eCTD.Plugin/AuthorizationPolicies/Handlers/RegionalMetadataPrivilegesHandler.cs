/*
 * Authorizes regional metadata requests the same way as the ICH handler. Each
 * RegionalMetadataPrivilegesAttribute supplies a privilege that is checked against the user's
 * privileges for the submission named by the "submissionid" parameter, with the application looked
 * up from that submission. All attributes must pass for success. A zero submission id or one
 * missing privilege fails the requirement and ends the loop.
 */
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    public class RegionalMetadataPrivilegesHandler : AttributeAuthorizationHandler<RegionalMetadataPrivilegesRequirement, RegionalMetadataPrivilegesAttribute>
    {
        /// <summary>
        /// An empty attribute list leaves hasPrivilege true, so the requirement succeeds.
        /// </summary>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, RegionalMetadataPrivilegesRequirement requirement, System.Collections.Generic.IEnumerable<RegionalMetadataPrivilegesAttribute> regionalMetadataPrivilegesAttributes)
        {
            long submissionId = 0;
            long appId = 0;
            // Requires the resource to be an AuthorizationFilterContext; with another type, the as
            // cast yields null and this line throws.
            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;

            HandlerHelper helper = new HandlerHelper();
            EctdPluginPackage eCTDPluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            bool hasPrivilege = true;
            foreach(RegionalMetadataPrivilegesAttribute regionalMetadataPrivilegesAttribute in regionalMetadataPrivilegesAttributes)
            {
                submissionId = regionalMetadataPrivilegesAttribute.GetParamValue<long>(httpContext, "submissionid");
                // Zero counts as no submission id and denies access at once.
                if(submissionId == 0)
                {
                    hasPrivilege = false;
                    break;
                }
                // The application key is needed because submission privileges are looked up per
                // application and submission pair.
                appId = helper.GetApplicationKeyBySubmissionKey(eCTDPluginPackage, submissionId);
                Privileges privileges = helper.GetSubmissionUserPrivileges(httpContext, appId, submissionId) as Privileges;
                if(!privileges.GetPrivilege(regionalMetadataPrivilegesAttribute.Privileges))
                {
                    hasPrivilege = false;
                    break;
                }
            }

            if(hasPrivilege)
            {
                context.Succeed(requirement);
            }
            else
            {
                // Failing, rather than just not succeeding, makes the overall authorization fail
                // whatever other handlers decide.
                context.Fail();
            }
            // Returns a completed task because no awaited work is done.
            return Task.FromResult(0);
        }
    }
}
