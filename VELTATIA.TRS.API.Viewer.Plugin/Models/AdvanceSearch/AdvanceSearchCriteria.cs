/*
 * Data-only model of one saved advanced search condition; its object type, filter and operator use
 * the advanced search entity enums, while the attribute name and its value stay plain strings.
 */
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.AdvanceSearch
{
    /// <summary>
    /// One condition of a saved advanced search.
    /// </summary>
    public class AdvanceSearchCriteria
    {
        public long Id { get; set; }
        public SearchCriteriaType ObjectType { get; set; }
        public string AttributeName { get; set; }
        public string CriteriaName { get; set; }
        public FilterType Filter { get; set; }
        public string AttributeValue { get; set; }
        public SearchOperator Operator { get; set; }
    }
}
