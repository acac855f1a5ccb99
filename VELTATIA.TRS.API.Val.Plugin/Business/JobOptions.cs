using System;

namespace VELTATIA.TRS.API.Val.Plugin.Business
{
    /// <summary>
    /// The options of a queued validation job as the job manager shows them: the option bag
    /// with the queue row's own fields.
    /// </summary>
    public class JobOptions : VELTATIA.TRS.Common.Core.Interface.Models.JobOptions
    {
        public long JobKey { get; set; }
        public string ItemName { get; set; }
        public string SubItemName { get; set; }
        public long? JobStatus { get; set; }
        public long? Priority { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string UserName { get; set; }
        public int Error { get; set; }
        public int Warning { get; set; }
        public long Information { get; set; }
        public int? ProductKey { get; set; }
        public long? JobType { get; set; }
    }
}
