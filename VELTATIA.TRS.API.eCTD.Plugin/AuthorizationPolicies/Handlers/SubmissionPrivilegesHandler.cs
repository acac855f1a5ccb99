/*
 * Authorizes requests under the submission privileges requirement by checking every
 * SubmissionPrivilegesAttribute on the action. For a Submission attribute it reads submissionid,
 * derives the application key and loads the user's submission privileges. For an Application
 * attribute it reads appid and loads application privileges. The helper then compares those
 * privileges with the attribute's list and operator, and the first failure fails the whole
 * requirement.
 */
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    /// <summary>
    /// Submission privileges policy handler for the current authenticated user
    /// </summary>
    public class SubmissionPrivilegesHandler : AttributeAuthorizationHandler<SubmissionPrivilegesRequirement, SubmissionPrivilegesAttribute>
    {
        /// <summary>
        /// Validate if user has required privileges on security objects
        /// </summary>
        /// <param name="context"></param>
        /// <param name="requirement"></param>
        /// <param name="submissionPrivilegesAttributes"></param>
        /// <returns></returns>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, SubmissionPrivilegesRequirement requirement, IEnumerable<SubmissionPrivilegesAttribute> submissionPrivilegesAttributes)
        {
            long appId = 0;
            long submissionId = 0;
            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;
            HandlerHelper handlerHelper = new HandlerHelper();
            EctdPluginPackage pluginPackage = httpContext.RequestServices.GetService(typeof(EctdPluginPackage)) as EctdPluginPackage;
            IPrivileges userPrivilege = null;
            
            // Starts true, so an action whose attributes are all of other resource types is
            // authorized.
            bool success = true;

            foreach (SubmissionPrivilegesAttribute submissionPrivilegesAttribute in submissionPrivilegesAttributes)
            {
                // Folder, Leaf and Module attributes are skipped and impose no check in this
                // handler.
                if (submissionPrivilegesAttribute.ResourceType != ResourceTypes.Application && submissionPrivilegesAttribute.ResourceType != ResourceTypes.Submission)
                {
                    continue;
                }

                if (submissionPrivilegesAttribute.ResourceType == ResourceTypes.Submission)
                {
                    // The id is read from the query string first, else from the lowercased JSON
                    // body; 0 means absent or not a number, as with ?submissionid=abc.
                    submissionId = submissionPrivilegesAttribute.GetParamValue<long>(httpContext, "submissionid");
                    if (submissionId == 0)
                    {
                        success = false;
                        break;
                    }

                    // The application key comes from the submission itself, so the request's own
                    // appid is not consulted for Submission attributes.
                    appId = handlerHelper.GetApplicationKeyBySubmissionKey(pluginPackage, submissionId);
                    userPrivilege = handlerHelper.GetSubmissionUserPrivileges(httpContext, appId, submissionId) as VELTATIA.TRS.Common.Security.Base.Privileges;
                }
                else
                {
                    appId = submissionPrivilegesAttribute.GetParamValue<long>(httpContext, "appid");
                    if (appId == 0)
                    {
                        success = false;
                        break;
                    }

                    userPrivilege = handlerHelper.GetApplicationUserPrivileges(httpContext, appId);
                }

                // The attribute's privilege list and operator go to the helper unchanged; the
                // first attribute that fails ends the loop.
                if (! handlerHelper.HasAccessPrivilege(userPrivilege, submissionPrivilegesAttribute.Privileges, submissionPrivilegesAttribute.Operator))
                {
                    success = false;
                    break;
                }
            }

            if (success == true)
            {
                context.Succeed(requirement);
            }
            else
            {
                context.Fail();
            }
            // Nothing is awaited, so an already completed task is returned.
            return Task.FromResult(0);
        }
    }
}
