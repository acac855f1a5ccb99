using System.Collections.Generic;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    /// <summary>
    /// Represents a list of versions and renditions for migration linking.
    /// </summary>
    public class MigrateLinkVersionList
    {
        /// <summary>
        /// Gets or sets the array of version renditions.
        /// </summary>
        public List<VersionRendition> ArrVersionList { get; set; }

        /// <summary>
        /// Gets or sets the current version to use for migration.
        /// </summary>
        public string CurrentVersion { get; set; }
        
        /// <summary>
        /// Gets or sets the current rendition to use for migration.
        /// </summary>
        public string CurrentRendition { get; set; }
    }
}
