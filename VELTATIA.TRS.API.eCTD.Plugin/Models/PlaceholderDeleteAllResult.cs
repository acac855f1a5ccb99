/*
 * Outcome of a placeholder delete-all: whether leaves were deleted and the messages gathered along
 * the way.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class PlaceholderDeleteAllResult
    {
        public bool IsLeavesDeleted { get; set; }
        public IList<PlaceholderDeleteAllMessage> Messages { get; set; }

        /// <summary>
        /// Starts as not deleted with an empty list, so callers can add messages without a null
        /// check.
        /// </summary>
        public PlaceholderDeleteAllResult() 
        {
            IsLeavesDeleted = false;
            Messages = new List<PlaceholderDeleteAllMessage>();
        }
    }
}
