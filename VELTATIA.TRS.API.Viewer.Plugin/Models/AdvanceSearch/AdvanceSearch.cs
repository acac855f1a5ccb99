using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.AdvanceSearch
{
    /// <summary>
    /// A saved advanced search (search filter) as the client sees it.
    /// </summary>
    public class AdvanceSearch
    {
        public long Id { get; set; }
        public string SearchName { get; set; }
        public bool IsPublic { get; set; }
        public bool IsFavorite { get; set; }
        public long UserKey { get; set; }
        /// <summary>
        /// Name of the owner.
        /// </summary>
        public string UserName { get; set; }
        public DateTime CreatedDate { get; set; }
        public List<AdvanceSearchCriteria> SearchCriteriaList { get; set; }
    }
}
