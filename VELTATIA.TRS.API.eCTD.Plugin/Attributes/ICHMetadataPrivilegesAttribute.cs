/*
 * Marks an action for the EctdICHMetadaPrivileges policy; the required privilege is always EditMD,
 * fixed in the constructor rather than given by the caller.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ICHMetadataPrivilegesAttribute : EctdAuthorizationAttribute
    {
        public AccessPrivileges Privileges { get; private set; }

        public ICHMetadataPrivilegesAttribute()
            : base("EctdICHMetadaPrivileges")
        {
            this.Privileges = AccessPrivileges.EditMD;
        }
    }
}
