using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.Val.Plugin.Business
{
    public class AuditTraiConstants
    {
        /// <summary>
        /// Subject type of the audit entries for validation profiles (created, modified, deleted):
        /// a profile is a configuration setting.
        /// </summary>
        public const SubjectType VALIDATION_PROFILE_TYPE = SubjectType.ConfigureSetting;
    }
}
