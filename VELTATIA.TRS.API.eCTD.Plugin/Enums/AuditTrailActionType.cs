using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (node extensions: created on a folder, edited on a leaf); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditTrailActionType
    {
        public const int Create = (int)SubjectType.INT_FOLDER;
        public const int Edit = (int)SubjectType.INT_LEAFNODE;
    }
}
