/*
 * Works out password-expiry reminders, checks a new password against a user's remembered previous
 * passwords, and loads or saves the "Password Settings" configuration values. GetPasswordSettings
 * maps the named rows into a PasswordSettings object, whose values callers feed into
 * GetsPasswordExpirationInfo and CheckPreviousPassword. CheckPreviousPassword changes the given
 * user's Passwords list in place, trimming it to the configured history size.
 */
namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    using System;
    using System.Collections.Generic;
    using VELTATIA.TRS.Viewer.Administration.Entity;
    using VELTATIA.TRS.Viewer.Administration.Interface;
    using VELTATIA.TRS.Viewer.UserManagement.Entity;
    using VELTATIA.TRS.Viewer.Utilities;
    using log4net;
    using VELTATIA.TRS.Viewer.Entity;
    using VELTATIA.TRS.Viewer.Common.DataAccess;
    using VELTATIA.TRS.Common.Security.Cryptography;

    public class PasswordSettingsBusiness : BaseConfig, IPasswordSettingsBusiness
    {
        /// <summary>
        /// Logger for logging exception
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(PasswordSettingsBusiness));
        
        /// <summary>
        /// PasswordSettingsBusiness
        /// </summary>
        /// <param name="dbAccess"></param>
        /// <param name="user"></param>
        public PasswordSettingsBusiness(IConfigDBAccess dbAccess, TrsVwrUser user) : base(dbAccess, user)
        {
        }
        /// <summary>
        /// GetsPasswordExpirationInfo
        /// </summary>
        /// <param name="lastPasswordChangeDate"></param>
        /// <param name="passwordExpirationDays"></param>
        /// <param name="passwordExpiryWarning"></param>
        /// <returns></returns>
        public PasswordExpiration GetsPasswordExpirationInfo(DateTime lastPasswordChangeDate,
                                                                                int passwordExpirationDays,
                                                                                int passwordExpiryWarning)
        {
            // The default object is what callers get when expiry is turned off, when the expiry
            // date is further away than the warning window, or when an exception is caught.
            PasswordExpiration passwordExpiration = new PasswordExpiration();

            try
            {
                // Zero or negative expiration days turn expiry off completely.
                if (passwordExpirationDays > 0)
                {
                    // Both dates are cut to midnight, so the time of day does not change the
                    // count. For example, a change made 85 days ago with 90 expiration days gives
                    // 5 remaining days.
                    DateTime expirationDate = lastPasswordChangeDate.Date.AddDays(passwordExpirationDays);
                    expirationDate = new DateTime(expirationDate.Year, expirationDate.Month, expirationDate.Day);
                    DateTime nowDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                    int remainingDays = (expirationDate - nowDate).Days;
                    // With a warning of 7, 5 remaining days sets RemainingDays to 5 and
                    // IsRemindChangingPassword. 0 or a negative value, for a password already past
                    // its date, sets IsForceToChangePassword. 8 or more leaves every flag unset.
                    if (remainingDays <= passwordExpiryWarning)
                    {
                        passwordExpiration.RemainingDays = remainingDays;
                        if (remainingDays <= 0)
                        {
                            passwordExpiration.IsForceToChangePassword = true;
                        }
                        else
                        {
                            passwordExpiration.IsRemindChangingPassword = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, for example the ArgumentOutOfRangeException
                // AddDays throws near DateTime.MaxValue, so the caller gets the default result
                // with no flags set.
                _log.Error("Error when checking password expiration.", e);
            }

            return passwordExpiration;
        }
        /// <summary>
        /// CheckPreviousPassword
        /// </summary>
        /// <param name="user"></param>
        /// <param name="passwordSettings"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public bool CheckPreviousPassword(TrsVwrUser user, PasswordSettings passwordSettings, string newPassword)
        {
            bool isValid = true;
            int previousPasswords = passwordSettings.PreviousPasswords;
            // user.Passwords is changed in place, and the caller's user object keeps the trimmed
            // list.
            int lastElementIndex = user.Passwords.Count;
            // remove so many passwords
            if (lastElementIndex > previousPasswords)
                user.Passwords.RemoveRange(previousPasswords, lastElementIndex - previousPasswords);
            // encrypt new password
            string newEncryptedPassword = new DesEncode(newPassword, false, user.Name).EncryptValue;
            // check
            foreach (string existPassword in user.Passwords)
            {
                // The comparison ignores case, and one match is enough to reject the password.
                if (newEncryptedPassword.Equals(existPassword, StringComparison.InvariantCultureIgnoreCase))
                {
                    isValid = false;
                    break;
                }
            }
            // remove last password
            if (isValid && user.Passwords.Count > 0 && user.Passwords.Count == previousPasswords)
                user.Passwords.Remove(user.Passwords[user.Passwords.Count - 1]);
            return isValid;
        }

        public PasswordSettings GetPasswordSettings()
        {
            // Each row's ValueName picks the property and its StringValue is converted with
            // Util.Db2Int or Util.Db2Bool.
            var passwordVELVOVOConfigs = GetListVELVOVOConfig("Password Settings");
            PasswordSettings passwordSettings = new PasswordSettings();
            foreach (VELVOVOConfig config in passwordVELVOVOConfigs)
            {
                // Unknown names are ignored, missing names leave the PasswordSettings default, and
                // a repeated name takes the value of its last row.
                switch (config.ValueName)
                {
                    case "Minimum Password":
                        passwordSettings.MinimumPassword = Util.Db2Int(config.StringValue);
                        break;
                    case "Maximum Password":
                        passwordSettings.MaximumPassword = Util.Db2Int(config.StringValue);
                        break;
                    case "Password Expiration":
                        passwordSettings.PasswordExpiration = Util.Db2Int(config.StringValue);
                        break;
                    case "Previous Passwords":
                        passwordSettings.PreviousPasswords = Util.Db2Int(config.StringValue);
                        break;
                    case "Combine AlphaNum":
                        passwordSettings.CombineAlphaNum = Util.Db2Bool(config.StringValue);
                        break;
                    case "Consecutive Failure":
                        passwordSettings.ConsecutiveFailure = Util.Db2Int(config.StringValue);
                        break;
                    case "Password Expiry Warning":
                        passwordSettings.PasswordExpiryWarning = Util.Db2Int(config.StringValue);
                        break;
                }
            }

            return passwordSettings;
        }

        /// <summary>
        /// UpdateVELVOVOConfigs
        /// </summary>
        /// <param name="velvovoConfigs"></param>
        /// <returns></returns>
        public bool UpdateVELVOVOConfigs(List<VELVOVOConfig> velvovoConfigs)
        {
            // Returns false without a write when no database access object is set.
            if (_dbAccess == null) return false;
            return _dbAccess.UpdateVELVOVOConfigs(velvovoConfigs);
        }
    }
}
