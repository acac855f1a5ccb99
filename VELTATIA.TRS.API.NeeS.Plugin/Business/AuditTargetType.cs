using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// What a publishing audit entry is about. Numbered as <see cref="SubjectType"/>: the entries are
    /// kept in the history of the publication or the node whose key is their subject.
    /// </summary>
    public enum AuditTargetType
    {
        Publication = SubjectType.INT_PUBLICATION,
        Node = SubjectType.INT_TREENODE
    }
}
