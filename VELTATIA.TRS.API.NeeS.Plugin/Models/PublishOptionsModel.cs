/*
 * Holds the parameters of a publish job request: queue type and priority, cluster, user,
 * publication ID, an option string, the selected volumes and the published node IDs. Both arrays
 * stay null unless a caller sets them.
 */
using System;
using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// Model for publish plugin action
    /// </summary>
    public class PublishOptionsModel
    {
        public JobQueueType JobType { get; set; }

        public JobQueuePriority Priority { get; set; }

        public string Cluster { get; set; }

        public string UserName { get; set; }

        public Int64 PublicationId { get; set; }

        public string OptionString { get; set; }

        public string[] SelectedVolumes { get; set; }

        public bool IsIncrementalPublish { get; set; }

        public long[] PublishedNodes { get; set; }
    }
}
