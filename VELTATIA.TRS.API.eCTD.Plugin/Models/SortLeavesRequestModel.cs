/*
 * Request to reorder leaves within a folder of an application, given leaf IDs and new indexes.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class SortLeavesRequestModel
    {
        [Required]
        public long ApplicationId { get; set; }
        [Required]
        public long FolderId { get; set; }
        [Required]
        public List<long> LeafIds { get; set; }
        /// <summary>
        /// Required rejects a null list but accepts an empty one.
        /// </summary>
        [Required]
        public List<int> NewIndexes { get; set; }
    }
}
