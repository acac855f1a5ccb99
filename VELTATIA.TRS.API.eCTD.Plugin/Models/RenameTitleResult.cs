/*
 * Outcome of a title rename. It collects the messages, the leaf IDs found invalid, and either a
 * single parent leaf ID or a list of them.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class RenameTitleResult
    {

        public IList<RenameTitleMessage> Messages { get; set; }
        public IList<long> InvalidLeaves { get; set; }
        public long ParentLeavesId { get; set; }
        public List<long> ListParentLeavesId { get; set; }

        /// <summary>
        /// All collections start empty and ParentLeavesId starts at 0, so an unfilled result reads
        /// as no messages and no invalid leaves.
        /// </summary>
        public RenameTitleResult() 
        { 
            ParentLeavesId = 0;
            InvalidLeaves = new List<long>();
            Messages = new List<RenameTitleMessage>();
            ListParentLeavesId = new List<long>();
        }
        
    }
}
