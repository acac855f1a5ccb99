namespace VELTATIA.TRS.Common.At.Enums
{
    /// <summary>
    /// Subject types of audit trail entries that record an action of a kind rather than of an
    /// object. The administration of users and groups is kept in their history (the user history).
    /// </summary>
    public static class ActionRelatedTo
    {
        public const int Administration = (int)VELTATIA.TRS.Common.AuditTrail.Interface.Enums.SubjectType.INT_USER;
    }
}
