using System.Data.OleDb;

namespace VELTATIA.TRS.Viewer.Entity.Report
{
    /// <summary>
    /// Audit Trail Filter Information
    /// </summary>
    public class AuditTrailFilterInfo
    {
        /// <summary>
        /// User Key
        /// </summary>
        public string UserKey { get; set; }

        /// <summary>
        /// Object Type
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// Action Type
        /// </summary>
        public string ActionType { get; set; }

        /// <summary>
        /// From Date
        /// </summary>
        public string FromDate { get; set; }

        /// <summary>
        /// To Date
        /// </summary>
        public string ToDate { get; set; }
    }
}
