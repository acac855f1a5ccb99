using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// Outcome of the manual caching of one sequence.
    /// </summary>
    public class ManualCacheResult
    {
        public string SubmssionSequence { get; set; }
        /// <summary>
        /// A CachingErrorCode value.
        /// </summary>
        public int Result { get; set; }
        /// <summary>
        /// When the sequence was last cached, in the user's time zone.
        /// </summary>
        public DateTime LastCachedDateFormat { get; set; }
    }
}
