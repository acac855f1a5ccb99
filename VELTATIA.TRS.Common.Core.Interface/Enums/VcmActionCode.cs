using System;

namespace VELTATIA.TRS.Common.Core.Interface.Enums
{
    /// <summary>
    /// The values start at 1001 and form a fixed range; they are also serialized, so do not
    /// renumber them.
    /// </summary>
    [Serializable]
    public enum VcmActionCode
    {
        Create = 1001,
        Update = 1002,
        Delete = 1003,
        Migrate = 1004,
        Reconciled = 1005,
        Unreconciled = 1006,
        ReconcileFailed = 1007,
        // 1008 to 1012 are the link manager's export, import, convert, take-owner and archive codes.
        Copy = 1013,
        LinkCopy = 1014,
        CreatedWithSourceApp = 1015
    }
}
