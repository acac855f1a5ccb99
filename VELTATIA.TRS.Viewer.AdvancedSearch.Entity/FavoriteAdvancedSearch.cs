/*
 * Links a user, by UserKey, to a saved advanced search marked as favorite, under its own
 * FavoriteKey.
 */
using System;

namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    [Serializable]
    public class FavoriteAdvancedSearch
    {
        public long FavoriteKey { get; set; }

        public long UserKey { get; set; }

        public long AdvancedSearchKey { get; set; }
    }
}
