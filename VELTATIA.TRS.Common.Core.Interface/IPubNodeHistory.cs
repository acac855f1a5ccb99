using System;
using System.Collections;
using System.Data;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Interface representing the pub node history.  This is separate from the pub node auduit trail
    /// in that the Node History only tracks Draft, Basic, and Ready for Upload.  The audit trail
    /// tracks all events.
    /// </summary>
    public interface IPubNodeHistory
    {
        /// <summary>
        /// Job keys held in cache; ResetJobKeyCache clears them.
        /// </summary>
        Hashtable JobKeysCached { get; }

        /// <summary>
        /// Every history row, and the cached rows for the current publication.
        /// </summary>
        DataTable AllHistory { get; }

        DataTable NodeHistoryForCurrentPubCache { get; }

        DateTime LastModified { get; set; }
        ArrayList AllJobKeys { get; set; }

        DateTime Created { get; set; }

        /// <summary>
        /// Last job that published this node, and the last time it was queued for hybrid
        /// publishing.
        /// </summary>
        long LastPublishedJobKey { get; set; }

        DateTime LastQueuedForHybridPublish { get; set; }

        /// <summary>
        /// Tells whether the node is queued and when it was published.
        /// </summary>
        void GetPublishedForHybridInfo(out bool isQueued, out DateTime datePublished);
        /// <summary>
        /// Reloads from the database; the two Reset methods clear the caches.
        /// </summary>
        void RefreshHistory();
        void ResetJobKeyCache();
        
        void ResetPubNodeHistoryCache();

        /// <summary>
        /// Checks whether this node was queued for the given job.
        /// </summary>
        bool WasQueuedForJobKey(long jobKey, IPublication publication);

        /// <summary>
        /// Node that this history belongs to.
        /// </summary>
        IPubNode Node { get; set; }

        /// <summary>
        /// Replaces the history with the given table.
        /// </summary>
        void SetAllHistory(DataTable dataTable);
    }
}
