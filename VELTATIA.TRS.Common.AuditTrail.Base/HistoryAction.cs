using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Subject type of the audit entries of a change made to a group row (its description, its
    /// activation): kept in the history of the group, a row of the user and group table, so
    /// numbered as <see cref="SubjectType.INT_USER"/>.
    /// </summary>
    public static class HistoryAction
    {
        public const int Modified = (int)SubjectType.INT_USER;
    }
}
