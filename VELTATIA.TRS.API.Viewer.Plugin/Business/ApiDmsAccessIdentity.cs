/*
 * Builds an identifier for DMS access from the current request's Authorization header, prefixing
 * the bearer token with "Viewer_".
 */
using VELTATIA.TRS.Viewer.DmsUtility;
using Microsoft.AspNetCore.Http;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class ApiDmsAccessIdentity : IDmsAccessIdentity
    {
        private IHttpContextAccessor _httpContextAccessor;

        public ApiDmsAccessIdentity(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetIdentifier()
        {
            var token = this._httpContextAccessor?.HttpContext?.Request?.Headers["Authorization"];
            // With no request or no header, ToString gives an empty string, so the identifier is
            // just "Viewer_".
            var dmsToken = token.ToString().Replace("Bearer ", "");
            return "Viewer_" + dmsToken;
        }
    }
}
