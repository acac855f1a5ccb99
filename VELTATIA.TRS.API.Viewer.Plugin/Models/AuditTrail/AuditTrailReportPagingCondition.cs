using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.Report;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.AuditTrail
{
    /// <summary>
    /// The audit trail page the client asks for: paging, sorting and the column filters, which the
    /// controller copies into the audit trail entity's condition.
    /// </summary>
    public class AuditTrailReportPagingCondition
    {
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
        public string SortColumn { get; set; }
        public string SortType { get; set; }
        public string UserName { get; set; }
        public string ObjectType { get; set; }
        public string ActionType { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public List<FilterObject> FilterObjectList { get; set; } = new List<FilterObject>();
    }
}
