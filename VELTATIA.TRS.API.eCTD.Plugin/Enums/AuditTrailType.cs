using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (folder changes and leaf moves of the folder explorer); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditTrailType
    {
        public const int FolderAction = (int)SubjectType.INT_FOLDER;
        public const int LeafMoved = (int)SubjectType.INT_LEAFNODE;
    }
}
