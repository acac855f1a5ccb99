/*
 * Reads and writes the viewer password policy through IAdministrationService, which is resolved
 * from the container for each call. Reading maps the PasswordSettings the service returns onto the
 * API model. Writing turns each setting into one configuration entry under the shared config name
 * and stores them all in a single call. Both methods do their work synchronously and return a task
 * that has already completed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.Viewer.Plugin.Models.PasswordSetting;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The viewer users' password policy, kept as the "Password Settings" entries of the
    /// VELVOVO configuration (the names the administration logic reads them by).
    /// </summary>
    public class PasswordSettingBusiness
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(PasswordSettingBusiness));
        private const string ConfigName = "Password Settings";

        public async Task<PasswordSettingModel> GetPasswordSettings()
        {
            // The await only unwraps a completed task; the service call has already run on the
            // calling thread.
            var settings = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, PasswordSettings>(e => e.GetPasswordSettings());
            return await Task.FromResult(new PasswordSettingModel
            {
                MinimumPassword = settings.MinimumPassword,
                MaximumPassword = settings.MaximumPassword,
                CombineAlphaNum = settings.CombineAlphaNum,
                ConsecutiveFailure = settings.ConsecutiveFailure,
                PreviousPasswords = settings.PreviousPasswords,
                PasswordExpiration = settings.PasswordExpiration,
                PasswordExpiryWarning = settings.PasswordExpiryWarning
            });
        }

        /// <summary>
        /// Stores every entry of the policy; false when the configuration could not be written.
        /// </summary>
        public async Task<bool> UpdatePasswordSetting(PasswordSettingModel model)
        {
            // Numbers are stored as their text, and the alphanumeric flag is stored as "1" or "0".
            var configs = new List<VELVOVOConfig>
            {
                Entry("Minimum Password", model.MinimumPassword.ToString()),
                Entry("Maximum Password", model.MaximumPassword.ToString()),
                Entry("Combine AlphaNum", model.CombineAlphaNum ? "1" : "0"),
                Entry("Consecutive Failure", model.ConsecutiveFailure.ToString()),
                Entry("Previous Passwords", model.PreviousPasswords.ToString()),
                Entry("Password Expiration", model.PasswordExpiration.ToString()),
                Entry("Password Expiry Warning", model.PasswordExpiryWarning.ToString())
            };
            // All seven entries go to the service in one call. A false answer is logged and passed
            // back to the caller.
            var saved = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e => e.UpdateVELVOVOConfigs(configs));
            if (!saved)
            {
                _log.Error("The password settings were not saved.");
            }
            return await Task.FromResult(saved);
        }

        /// <summary>
        /// Every entry shares ConfigName and differs only in its value name.
        /// </summary>
        private static VELVOVOConfig Entry(string valueName, string value)
        {
            return new VELVOVOConfig { ConfigName = ConfigName, ValueName = valueName, StringValue = value };
        }
    }
}
