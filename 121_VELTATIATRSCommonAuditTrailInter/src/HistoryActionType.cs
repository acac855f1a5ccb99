namespace VELTATIA.TRS.Common.AuditTrail.Interface
{
    /// <summary> Kind of change an audit entry records. </summary>
    public enum HistoryActionType
    {
        Modified = 1,
        NodeGroupModified = 2
    }
}
