/*
 * Holds a saved search's owner, name, visibility, favorite flag, creation date and criteria.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>A saved advanced search: its header row and its criteria.</summary>
    [Serializable]
    public class SearchFilter
    {
        public long Id { get; set; }

        public long UserKey { get; set; }

        public string SearchName { get; set; }

        public bool IsPublic { get; set; }

        public bool IsFavorite { get; set; }

        public DateTime CreatedDate { get; set; }

        public TrsVwrUser Owner { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new filter never has null criteria.
        /// </summary>
        public List<AdvancedSearchCriteria> SearchCriteriaList { get; set; } = new List<AdvancedSearchCriteria>();
    }
}
