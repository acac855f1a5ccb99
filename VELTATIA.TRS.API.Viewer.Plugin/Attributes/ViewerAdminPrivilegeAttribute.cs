/*
 * An MVC authorization filter that blocks authenticated users who lack one viewer admin privilege,
 * which is fixed by the constructor. OnAuthorization reads the "sid" claim as a numeric user id
 * and asks IUserManagementService, resolved through DIContainerAccess, whether that user holds the
 * privilege. If not, it sets a 401 result. Unauthenticated requests return early with no result
 * set.
 */
using System;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Attributes
{
    /// <summary>
    /// Viewer Admin Privileges
    /// </summary>
    public class ViewerAdminPrivilegeAttribute : AuthorizeAttribute, IAuthorizationFilter
    {
        [Dependency]
        public Lazy<ILoginService> LoginService { get; set; }

        private ViewerAdminPrivileges _vwrPrivilege;

        public ViewerAdminPrivilegeAttribute(ViewerAdminPrivileges privilege)
        {
            this._vwrPrivilege = privilege;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var userClaims = context.HttpContext.User;
            if (userClaims.Identity.IsAuthenticated == false)
            {
                return;
            }

            string sid = userClaims.FindFirst("sid")?.Value;
            // The sid claim must hold a numeric user id, because long.Parse throws when the value
            // is null or not a number.
            long userId = long.Parse(sid);

            // The user id, the constant 6L and true are passed with the stored privilege, and any
            // false answer blocks the request.
            var res = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(e => e.HasAdminPrivilege(userId, 6L, true, _vwrPrivilege));

            if (!res)
            {
                context.Result = new UnauthorizedResult();
            }

        }
    }
}
