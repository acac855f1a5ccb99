using VELTATIA.TRS.Common.Core.Logic.Enums;

namespace VELTATIA.TRS.Common.Core.Logic.Constants
{
    public class AuditTrailConstants
    {
        /// <summary>
        /// Subject type of the entries the server writes on its own account (notification messages).
        /// </summary>
        public const AuditTrailClass SERVER_CATEGORY = AuditTrailClass.System;
    }
}
