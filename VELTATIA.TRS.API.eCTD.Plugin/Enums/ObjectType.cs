using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (the object a status change is written for); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class ObjectType
    {
        public const int Folder = (int)SubjectType.INT_FOLDER;
        public const int Leaf = (int)SubjectType.INT_LEAFNODE;
    }
}
