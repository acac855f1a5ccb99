namespace VELTATIA.TRS.Common.Core.Util
{
    /// <summary>
    /// Resource keys of audit trail entries; the number at the end is the count of arguments.
    /// </summary>
    public static class AuditTrailConstant
    {
        public static class UserAdministrationMessage
        {
            /// <summary>
            /// {0} user or group, {1} product, {2} the privileges before and after.
            /// </summary>
            public const string AuditTrailMessageUserAdminPrivilegeModifiedFormatter = "AuditTrail.User.AdminPrivilegesModified.3";
        }
    }
}
