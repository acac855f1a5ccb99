using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// Subject of the dashboard's audit entries: the dashboard settings, or the user who picks a
    /// default dashboard. Numbered as <see cref="SubjectType"/>.
    /// </summary>
    public enum AuditModules
    {
        UserLogon = SubjectType.INT_USER,
        AdminDashboard = SubjectType.ConfigureSetting
    }
}
