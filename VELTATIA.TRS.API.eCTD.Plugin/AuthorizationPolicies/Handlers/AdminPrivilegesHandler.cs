/*
 * Grants or refuses the admin-privileges requirement by checking the caller's admin privilege set
 * against every AdminPrivilegesAttribute found on the controller and the action. The base class
 * collects the attributes. HandlerHelper supplies the privilege set and evaluates each attribute's
 * privileges with that attribute's operator, and a single failing attribute fails the whole
 * requirement.
 */
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.Common.Core.Interface;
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
    // Admin Priviiege
    public class AdminPrivilegesHandler : AttributeAuthorizationHandler<AdminPrivilegesRequirement, AdminPrivilegesAttribute>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, AdminPrivilegesRequirement requirement, IEnumerable<AdminPrivilegesAttribute> adminPrivilegesAttributes)
        {
            // Precondition: context.Resource must be an AuthorizationFilterContext, since the
            // HttpContext is read through that cast.
            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;


            HandlerHelper handlerHelper = new HandlerHelper();
            IPrivileges userAdminPrivileges = handlerHelper.GetUserAdminPrivileges(httpContext);
            bool flags = true;
            // A caller with no admin privilege set is refused at once, before any attribute is
            // looked at, even when there are no attributes.
            if (userAdminPrivileges == null)
            {
                context.Fail();
                return Task.FromResult(0);
            }
            // Attributes are combined with AND. With no attributes the loop never runs, flags
            // stays true and the requirement succeeds.
            foreach (AdminPrivilegesAttribute adminPrivilegesAttribute in adminPrivilegesAttributes)
            {
                if (!handlerHelper.HasAdminPrivilege(userAdminPrivileges, adminPrivilegesAttribute.Privileges, adminPrivilegesAttribute.Operator))
                {
                    flags = false;
                    break;
                }
            }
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
