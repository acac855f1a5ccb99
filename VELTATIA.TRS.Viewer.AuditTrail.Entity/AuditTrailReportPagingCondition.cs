/*
 * Holds the criteria for an audit trail report query: user, object type, action type and a date
 * range, plus FilterObjectList. Every criterion is a plain string with no parsing or validation
 * here. Both constructors leave FilterObjectList non-null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Entity.Report;

namespace VELTATIA.TRS.Viewer.AuditTrail.Entity
{
    [DataContract]
    public class AuditTrailReportPagingCondition : AbstractPagingCondition
    {
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string ObjectType { get; set; }
        [DataMember]
        public string ActionType { get; set; }
        /// <summary>
        /// Dates are kept as strings, so their format is whatever the caller and the query reader
        /// agree on.
        /// </summary>
        [DataMember]
        public string FromDate { get; set; }
        [DataMember]
        public string ToDate { get; set; }

        public AuditTrailReportPagingCondition(List<FilterObject> filterObjectList)
        {
            // Copies the items into a new list, so later changes to the caller's list do not
            // affect this condition. AddRange throws ArgumentNullException if filterObjectList is
            // null.
            this.FilterObjectList = new List<FilterObject>();
            this.FilterObjectList.AddRange(filterObjectList);
        }

        public AuditTrailReportPagingCondition()
        {
            this.FilterObjectList = new List<FilterObject>();
        }
    }
}
