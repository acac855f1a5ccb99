using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Admin.Plugin.Resources;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// The administration privileges (AdminPrivileges) a user or group holds for one product.
    /// Groups hold the privileges; a user has those of its groups combined. Granting goes through
    /// the product licence, which must be valid.
    /// </summary>
    public class UsersAndGroupsPrivileges : BaseAdminLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IStringLocalizer _localizer;

        public UsersAndGroupsPrivileges(IStringLocalizerFactory factory)
        {
            _localizer = factory.Create(typeof(AdminPluginResource));
        }

        /// <summary>
        /// Every AdminPrivileges name with whether the user or group holds it for the product. A
        /// user's privileges are always the combined ones of its groups and a group's are its own,
        /// so isCombined changes nothing here.
        /// </summary>
        public async Task<IDictionary<string, bool>> GetPrivilegesByProduct(long productKey, long secuObjKey, int secuObjType, bool isCombined)
        {
            IPrivileges privileges = null;
            if ((UserGroupType)secuObjType == UserGroupType.User)
            {
                privileges = VELVOVOUser.GetUser(secuObjKey, true)?.GetCombinedPrivileges("DEFAULT", "", productKey);
            }
            else
            {
                privileges = GetUserGroupService().GetUserGroup(secuObjKey)?.GetPrivileges(productKey);
            }

            return await Task.FromResult(ToDictionary(privileges));
        }

        /// <summary>
        /// Saves the privileges of a group for the product. A user holds no privileges of its own,
        /// so saving for a user is refused, as is granting any privilege while the product licence
        /// is not valid. Privileges left out of the request keep their stored value.
        /// </summary>
        public async Task<ResultApi> SavePrivilegesByProduct(long productKey, string productName, long secuObjKey, int secuObjType,
            IDictionary<string, bool> privileges)
        {
            var group = (UserGroupType)secuObjType == UserGroupType.Group ? GetUserGroupService().GetUserGroup(secuObjKey) : null;
            if (group == null)
            {
                return await Task.FromResult(new ResultApi { Status = "Error", Code = 200, Result = false, Message = string.Empty });
            }

            var product = GetProducts().GetProductById(productKey);
            if (privileges.Any(p => p.Value) && !CreateGarvanexLicenseService().IsValidProductLicense(product))
            {
                Log.Warn($"Privileges of {group.Name} for {productName} are not saved: the product licence is not valid.");
                return await Task.FromResult(new ResultApi
                {
                    Status = "Warning",
                    Message = _localizer["AdminPlugin.License.Invalid"],
                    Result = false,
                    Code = 200
                });
            }

            var stored = group.GetPrivileges(productKey);
            foreach (var privilege in privileges)
            {
                if (Enum.TryParse(privilege.Key, out AdminPrivileges key))
                {
                    stored.SetPrivilege(key, privilege.Value);
                }
            }

            group.SavePrivileges(stored, productKey, productName);
            return await Task.FromResult(new ResultApi { Status = "Success", Code = 200, Result = true, Message = string.Empty });
        }

        /// <summary>
        /// Which of the asked privileges the product licence allows: all of them when the licence
        /// of the product is valid and has seats left, none otherwise.
        /// </summary>
        public async Task<IDictionary<string, bool>> CheckLicenseInfo(IProducts product, IDictionary<string, bool> privileges)
        {
            var license = CreateGarvanexLicenseService();
            bool allowed = product != null && license.IsValidProductLicense(product) && license.IsValidNumberOfLicense(product);
            return await Task.FromResult((IDictionary<string, bool>)(privileges ?? new Dictionary<string, bool>())
                .ToDictionary(p => p.Key, p => p.Value && allowed));
        }

        private static IDictionary<string, bool> ToDictionary(IPrivileges privileges)
        {
            var result = new Dictionary<string, bool>();
            foreach (var name in Enum.GetNames(typeof(AdminPrivileges)))
            {
                result[name] = privileges != null && privileges.GetPrivilege(Enum.Parse(typeof(AdminPrivileges), name));
            }

            return result;
        }
    }
}
