using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using log4net;
using System.Collections;
using System.Composition;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Reports which status-related admin flags the logged-in user holds.
    /// </summary>
    public class StatusManagement : BaseAdminLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<ArrayList> GetPrivileges()
        {
            ArrayList res = new ArrayList();
            // Rights are reloaded first, so changes saved since login are seen.
            LoggedinUser.RefreshPrivileges(LoggedinUser.ProductId);
            // If no login service or user is found, the result is an empty list and not a pair of
            // false flags.
            IPrivileges privileges = ServiceHelper.LoginService?.User?.GetCombinedPrivileges("DEFAULT", "");
            if (privileges != null)
            {
                var c = new p<string, bool>("comment", privileges.GetPrivilege(AdminPrivileges.AdminPrivilege_EditCommentFlag));
                res.Add(c);
                var s = new p<string, bool>("submission", privileges.GetPrivilege(AdminPrivileges.AdminPrivilege_EditStatusFlag));
                res.Add(s);
            }
            return await Task.FromResult(res);
        }
    }
}
