using System.Collections.Generic;
using System;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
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
