using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (status changes of folders and leaves); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditCategory
    {
        public const int Folder = (int)SubjectType.INT_FOLDER;
        public const int Leaf = (int)SubjectType.INT_LEAFNODE;
    }
}
