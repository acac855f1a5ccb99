using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.API.Admin.Plugin.Business;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// The rules a user's entries (the password) are checked against: the password settings.
    /// </summary>
    public static class UserValidationRuleModel
    {
        /// <summary>
        /// Reads the rules through the plugin's PasswordSettings. The controllers get it from the root
        /// container, so it takes the plugin package, whose container holds the business types.
        /// </summary>
        public class UserValidationRule
        {
            private readonly AdminPluginPackage package;

            public UserValidationRule(AdminPluginPackage package)
            {
                this.package = package;
            }

            /// <summary>
            /// Every rule, on or off (for the administration).
            /// </summary>
            public Task<IList<PasswordSettingModel>> GetAllValidationRule()
            {
                return package.PluginContainer.Resolve<PasswordSettings>().GetPasswordSettings();
            }

            /// <summary>
            /// Only the rules that are on: what a user's new password must meet.
            /// </summary>
            public async Task<IList<PasswordSettingModel>> GetUserValidationRule()
            {
                return (await GetAllValidationRule()).Where(r => r.Checked).ToList();
            }
        }
    }
}
