/*
 * Marks an action for the EctdRegionalMetadataPrivileges policy; the required privilege is always
 * EditRegionMD, set in the constructor, so callers cannot ask for another.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RegionalMetadataPrivilegesAttribute : EctdAuthorizationAttribute
    {
        public AccessPrivileges Privileges { get; private set; }

        public RegionalMetadataPrivilegesAttribute()
            : base("EctdRegionalMetadataPrivileges")
        {
            this.Privileges = AccessPrivileges.EditRegionMD;
        }
    }
}
