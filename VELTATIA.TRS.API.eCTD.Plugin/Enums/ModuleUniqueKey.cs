using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (leaves moved and leaves made by the ELNEREN generation); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class ModuleUniqueKey
    {
        public const int MoveLeafAct = (int)SubjectType.INT_LEAFNODE;
        public const int GeneratedElnerenAct = (int)SubjectType.INT_LEAFNODE;
    }
}
