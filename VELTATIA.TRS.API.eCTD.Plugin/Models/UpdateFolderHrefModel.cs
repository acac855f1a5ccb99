using System;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Identifies the leaf by ApplicationId and LeafId together and carries its replacement href.
    /// </summary>
    public class UpdateFolderHrefModel
    {
        /// <summary>
        /// Application 
        /// </summary>
        public long ApplicationId { get; set; }
        /// <summary>
        /// Leaf id
        /// </summary>
        public long LeafId { get; set; }
        /// <summary>
        /// New href.
        /// </summary>
        public string NewHref { get; set; }
    }
}
