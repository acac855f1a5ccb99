/*
 * Carries the settings for queuing a table job, from the job and table types through the
 * publication, volume and selected node IDs to an option string. There is no constructor, so
 * SelectedNodeIds is null until set.
 */
using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class QueueTableOptionsModel
    {
        public JobQueueType JobType { get; set; }
        public int TableType { get; set; }
        public bool SkipLatest { get; set; }
        public string Cluster { get; set; }
        public string UserName { get; set; }
        public long PublicationId { get; set; }
        public bool QueueSelected { get; set; }
        public string VolumeName { get; set; }
        public long VolumeId { get; set; }
        public long[] SelectedNodeIds { get; set; }
        public string OptionString { get; set; }
    }
}
