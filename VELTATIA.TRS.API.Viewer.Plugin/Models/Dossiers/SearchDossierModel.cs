using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Search request with a keyword and advanced filters.
    /// </summary>
    public class SearchDossierModel
    {
        /// <summary>
        /// Search Key Word
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// Search Advanced Filters Condition
        /// </summary>
        public List<VELTATIA.TRS.Viewer.AdvancedSearch.Entity.AdvancedSearchCriteria> AdvancedSearchCriterias { get; set; }
    }
}
