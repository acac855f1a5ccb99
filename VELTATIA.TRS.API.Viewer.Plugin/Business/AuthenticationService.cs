/*
 * Supplies the current user for a request, built from the request's claims and kept in _user once
 * built. The first read checks, locks and checks again, so each instance builds its user at most
 * once. The lock object is static and shared by every instance. A failed build returns null and
 * caches nothing, so the next read tries again.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using Microsoft.AspNetCore.Http;
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class AuthenticationService : IAuthenticationService
    {
        protected IHttpContextAccessor _httpContextAccessor;
        protected IUserGroup _user;
        protected Func<ICacheFactory> GetCacheFactory;

        public AuthenticationService(IHttpContextAccessor httpContextAccessor, ICacheFactory cacheFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            GetCacheFactory = () => cacheFactory;
        }

        public IUserGroup User
        {
            get
            {
                if (_user == null)
                {
                    lock (lockedObj)
                    {
                        if (_user != null) return _user;

                        // tokenStr is null only when there is no HttpContext or request; a missing
                        // header gives an empty value, and the claim checks below decide.
                        var tokenStr = _httpContextAccessor?.HttpContext?.Request?.Headers["Authorization"];
                        if (tokenStr is null) { return null; }

                        var token = tokenStr.ToString().Replace("Bearer ", "");

                        var userId = _httpContextAccessor?.HttpContext?.User?.FindFirst("sid")?.Value;
                        var userName = _httpContextAccessor?.HttpContext?.User?.FindFirst("nameid")?.Value;
                        var domain = _httpContextAccessor?.HttpContext?.User?.FindFirst("website")?.Value;
                        var userType = _httpContextAccessor?.HttpContext?.User?.FindFirst("typ")?.Value;
                        // Without an id, a name or a "typ" claim, no user is built.
                        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userType)) return null;

                        // long.Parse and int.Parse throw FormatException when the sid or typ claim
                        // is not numeric; typ is cast to UserType by its integer value.
                        _user = new TrsVwrUser
                        {
                            Name = userName,
                            ID = long.Parse(userId),
                            Domain = domain,
                            UserType = (VELTATIA.TRS.Viewer.Entity.UserType)int.Parse(userType)
                        };
                    }

                }

                return _user;
            }
        }

        private static object lockedObj = new object();
    }
}
