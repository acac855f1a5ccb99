/*
 * Declares password policy work: expiration info from the last change date and the expiration and
 * warning day counts, a check of a new password against a user's previous ones, reading the
 * settings, and saving VELVOVOConfig entries.
 */
using System.Collections.Generic;
using System;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IPasswordSettingsBusiness
    {
        PasswordExpiration GetsPasswordExpirationInfo(DateTime lastPasswordChangeDate, int passwordExpirationDays, int passwordExpiryWarning);
        bool CheckPreviousPassword(TrsVwrUser user, PasswordSettings passwordSettings, string newPassword);
        PasswordSettings GetPasswordSettings();
        bool UpdateVELVOVOConfigs(List<VELVOVOConfig> velvovoConfigs);
    }
}
