using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Util
{
    /// <summary>
    /// Subject type of a user administration entry, numbered as <see cref="SubjectType"/>: the
    /// entry belongs to the user or group whose settings changed.
    /// </summary>
    public enum TrsHistoryType
    {
        Modification = SubjectType.INT_USER
    }
}
