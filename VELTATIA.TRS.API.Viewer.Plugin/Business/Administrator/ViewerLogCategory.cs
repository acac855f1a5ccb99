using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    /// <summary>
    /// Subject type of the viewer administration's audit entries (the task auto-assignment rules
    /// and settings), numbered as <see cref="SubjectType"/>.
    /// </summary>
    public enum ViewerLogCategory
    {
        AuditTrail = SubjectType.ConfigureSetting
    }
}
