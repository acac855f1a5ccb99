using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Interface
{
    /// <summary>
    /// The object whose history an audit entry belongs to; numbered as <see cref="SubjectType"/>.
    /// </summary>
    public enum HistoryObject
    {
        Folder = SubjectType.INT_FOLDER,
        Leaf = SubjectType.INT_LEAFNODE,
        MissingData = SubjectType.INT_MISSINGDATA
    }
}
