/*
 * Carries the filters of a caching-job report page as a data contract. Every property declared
 * here is a DataMember, so all of them are sent. The two inherited filter lists are set to fresh
 * empty lists when an instance is built.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Entity.Report;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>
    /// Which caching jobs a report shows. The filter values are text as the screen sends them
    /// ("-1" for any); the region lists are comma-separated ("None" for no region).
    /// </summary>
    [DataContract]
    public class CachingJobReportPagingCondition : AbstractPagingCondition
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long JobId { get; set; }

        [DataMember]
        public string JobType { get; set; }

        [DataMember]
        public string DossierType { get; set; }

        [DataMember]
        public string Status { get; set; }

        /// <summary>
        /// Kept as text, not DateTime, so the date format is whatever the sender puts in.
        /// </summary>
        [DataMember]
        public string StartDateTime { get; set; }

        [DataMember]
        public string EndDateTime { get; set; }

        [DataMember]
        public string Lang { get; set; }

        /// <summary>
        /// A bool has no "-1" value, so unlike the text filters it cannot mean any, and an unset
        /// value reads as false.
        /// </summary>
        [DataMember]
        public bool IsManual { get; set; }

        [DataMember]
        public bool IsSupportECopy { get; set; }

        [DataMember]
        public bool IsSupportEStar { get; set; }

        [DataMember]
        public string ListRegionSupporteCTD { get; set; }

        [DataMember]
        public string ListRegionSupporteCTD4 { get; set; }

        [DataMember]
        public string ListRegionSupportEAEU { get; set; }

        public CachingJobReportPagingCondition()
        {
            // Fresh empty lists let filters be added at once to a new condition.
            this.FilterObjectList = new List<FilterObject>();
            this.FilterObjects = new List<object>();
        }
    }
}
