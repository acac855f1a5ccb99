using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using Unity;
using System.Reflection;
using log4net;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class PasswordSettings : BaseAdminLogic
    {
        /// <summary>
        ///     The log.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string ConfigName = "Password Settings";
        private const string MinPassword = "Minimum Password";
        private const string MaxPassword = "Maximum Password";
        private const string PasswordExpDays = "Password Expiration";
        private const string PasswordExpWarning = "Password Expiry Warning";
        private const string CombineAlphaNum = "Combine AlphaNumeric";
        private const string ConsecutiveFailure = "Consecutive Failure";
        private const string PrevPasswords = "Previous Passwords";
        private const string NotContainUsername = "Cannot Contain Username";

        [Dependency]
        public Func<IConfig> GetConfigInstance { get; set; }

        public Task<IList<PasswordSettingModel>> GetPasswordSettings()
        {
            try
            {
                IList<PasswordSettingModel> passwordSettingModel = new List<PasswordSettingModel>();
                PasswordSettingModel emptyPasswordSetting = new PasswordSettingModel();
                var configIns = GetConfigInstance();

                var configPasswords = configIns.GetConfigList(ConfigName) as ConfigCollection;
                foreach (IConfig configPassword in configPasswords)
                {
                    passwordSettingModel.Add(emptyPasswordSetting.Data2Model(configPassword));
                }

                return Task.FromResult(passwordSettingModel);
            }
            catch (Exception ex)
            {
                Log.Error("GetPasswordSettings", ex);
                throw ex;
            }
        }

        public async Task<bool> SavePasswordSetting(List<PasswordSettingModel> passwordSetting)
        {
            try
            {
                foreach (var passwordSettingModel in passwordSetting)
                {
                    switch (passwordSettingModel.ValueName)
                    {
                        case MinPassword:
                            SaveConfigPassword(passwordSettingModel);
                            break;
                        case MaxPassword:
                            SaveConfigPassword(passwordSettingModel);
                            break;
                        case PasswordExpDays:
                            SaveConfigPassword(passwordSettingModel);
                            break;
                        case CombineAlphaNum:
                            SaveConfigAlphaNumeric(passwordSettingModel);
                            break;
                        case ConsecutiveFailure:
                            SaveConfigPassword(passwordSettingModel);
                            break;
                        case PrevPasswords:
                            SaveConfigPassword(passwordSettingModel);
                            break;
                        case PasswordExpWarning:
                            SaveConfigPassword(passwordSettingModel);
                            break;
                        case NotContainUsername:
                            SaveConfigAlphaNumeric(passwordSettingModel);
                            break;
                    }
                }

                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("SavePasswordSetting", ex);
                throw ex;
            }
        }

        private void SaveConfigPassword(PasswordSettingModel configPassword)
        {
            var configIns = GetConfigInstance();
            configIns.Name = ConfigName;
            configIns.ValueName = configPassword.ValueName;

            var oldString = configIns.GetConfig(ConfigName, configPassword.ValueName)?.StringValue;

            if (configPassword.Checked == false)
            {
                if (oldString != configPassword.StringValue && oldString != null)
                {
                    configIns.StringValue = configPassword.StringValue;
                    configIns.Save();
                    GetServiceHelper().AuditTrailService.AuditAsync(
                        new TrsHistory(GetServiceHelper().LoginService.User.ID, (int)AuditTrail.TrsType.Configuration,
                            "AuditTrail.Configuration.Modified.4", ConfigName, configIns.ValueName, oldString, "None"));
                }
                
            }
            else
            {
                if (oldString == "0" || oldString == null)
                {
                    oldString = "None";
                }
                if (oldString != configPassword.StringValue)
                {
                    configIns.StringValue = configPassword.StringValue;
                    configIns.ValueName = configPassword.ValueName;
                    configIns.Save();
                    GetServiceHelper().AuditTrailService.AuditAsync(
                        new TrsHistory(GetServiceHelper().LoginService.User.ID, (int)AuditTrail.TrsType.Configuration,
                            "AuditTrail.Configuration.Modified.4", ConfigName, configIns.ValueName, oldString,
                            configIns.StringValue));
                }
            }
        }

        private void SaveConfigAlphaNumeric(PasswordSettingModel configPassword)
        {
            var configIns = GetConfigInstance();
            configIns.Name = ConfigName;
            configIns.ValueName = configPassword.ValueName;

            var oldString = configIns.GetConfig(ConfigName, configPassword.ValueName)?.StringValue;

            if (configPassword.StringValue != oldString)
            {
                bool oldInit = oldString == "1" ? true : false;
                bool newInit = configPassword.StringValue == "1" ? true : false;

                configIns.StringValue = configPassword.StringValue;

                configIns.Save();
                GetServiceHelper().AuditTrailService.AuditAsync(
                    new TrsHistory(GetServiceHelper().LoginService.User.ID, (int)AuditTrail.TrsType.Configuration,
                        "AuditTrail.Configuration.Modified.4", ConfigName, configIns.ValueName, oldInit.ToString(),
                        newInit.ToString()));
            }
            
        }
    }
}
