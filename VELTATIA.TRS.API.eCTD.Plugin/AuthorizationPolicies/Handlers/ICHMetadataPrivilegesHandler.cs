/*
 * Authorizes ICH metadata requests. For each ICHMetadataPrivilegesAttribute on the action, it
 * reads the "submissionid" parameter, finds the owning application, loads the user's submission
 * privileges and checks the privilege named by the attribute. The requirement succeeds only if
 * every attribute passes. Evaluation stops at the first zero submission id or missing privilege,
 * which fails it.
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
    public class ICHMetadataPrivilegesHandler : AttributeAuthorizationHandler<ICHMetadataPrivilegesRequirement, ICHMetadataPrivilegesAttribute>
    {
        /// <summary>
        /// With no attributes the loop never runs, hasPrivilege stays true and the requirement
        /// succeeds.
        /// </summary>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ICHMetadataPrivilegesRequirement requirement, System.Collections.Generic.IEnumerable<ICHMetadataPrivilegesAttribute> ichMetadataPrivilegesAttributes)
        {
            long submissionId = 0;
            long appId = 0;
            // Relies on context.Resource being an AuthorizationFilterContext; any other resource
            // makes this line throw.
            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;

            HandlerHelper helper = new HandlerHelper();
            EctdPluginPackage eCTDPluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            bool hasPrivilege = true;
            foreach(ICHMetadataPrivilegesAttribute ichMetadataPrivilegesAttribute in ichMetadataPrivilegesAttributes)
            {
                submissionId = ichMetadataPrivilegesAttribute.GetParamValue<long>(httpContext, "submissionid");
                // A submission id of 0 is treated as missing and denies access.
                if(submissionId == 0)
                {
                    hasPrivilege = false;
                    break;
                }
                appId = helper.GetApplicationKeyBySubmissionKey(eCTDPluginPackage, submissionId);
                Privileges privileges = helper.GetSubmissionUserPrivileges(httpContext, appId, submissionId) as Privileges;
                if(!privileges.GetPrivilege(ichMetadataPrivilegesAttribute.Privileges))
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
                // Fail marks the whole authorization as failed, so success from other handlers
                // cannot override it.
                context.Fail();
            }
            // All work is synchronous, so an already completed task is returned.
            return Task.FromResult(0);
        }
    }
}
