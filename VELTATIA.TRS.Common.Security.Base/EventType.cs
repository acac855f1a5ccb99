using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// Subject types of the audit entries of security events. An authentication (a second-factor
    /// sign-in, its registration or removal) is about the user, as the other sign-in audits are.
    /// </summary>
    public static class EventType
    {
        public const int Authentication = (int)SubjectType.INT_USER;
    }
}
