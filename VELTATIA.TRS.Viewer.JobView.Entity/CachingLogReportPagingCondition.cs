/*
 * A paging condition for a caching log report, exchanged as a data contract. It adds the job id
 * and a language to the paging and filters of AbstractPagingCondition.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Entity.Report;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>Which caching logs a report shows.</summary>
    [DataContract]
    public class CachingLogReportPagingCondition : AbstractPagingCondition
    {
        [DataMember]
        public long CachingJobId { get; set; }

        [DataMember]
        public string Lang { get; set; }

        public CachingLogReportPagingCondition()
        {
            // A condition built with this constructor starts with an empty, non-null
            // FilterObjectList.
            this.FilterObjectList = new List<FilterObject>();
        }
    }
}
