using VELTATIA.TRS.API.Core.Models;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Archive request. Each Archive flag selects one kind of content to archive for the listed
    /// application and submission keys.
    /// </summary>
    public class TableArchiveModel : ModelBase
    {
        /// <summary>
        /// Product (Ectd/XPro...etc)
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// Application Keys
        /// </summary>
        public long[] ApplicationKeys { get; set; }

        /// <summary>
        /// Submission Keys
        /// </summary>
        public long[] SubmissionKeys { get; set; }

        /// <summary>
        /// Archive Hyperlinks
        /// </summary>
        public bool ArchiveHyperlinks { get; set; }

        /// <summary>
        /// Archive Bookmarks
        /// </summary>
        public bool ArchiveBookmarks { get; set; }

        /// <summary>
        /// Archive Annotations
        /// </summary>
        public bool ArchiveAnnotations { get; set; }

        /// <summary>
        /// Include deleted data
        /// </summary>
        public bool IncludeDeleted { get; set; }

        /// <summary>
        /// Starts as an empty list, so results can be added without a null check. The key arrays
        /// have no such default.
        /// </summary>
        public IList<ErrorMessage> ResultMessage { get; set; } = new List<ErrorMessage>();
    }
}
