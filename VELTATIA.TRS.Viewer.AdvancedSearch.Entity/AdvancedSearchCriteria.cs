using System;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>
    /// One condition of an advanced search: an attribute of the dossier or of its metadata, a
    /// filter and a value, joined to the conditions before it by Operator.
    /// </summary>
    [Serializable]
    public class AdvancedSearchCriteria
    {
        public long Id { get; set; }

        public SearchCriteriaType ObjectType { get; set; }

        public string AttributeName { get; set; }

        /// <summary>The name shown for the attribute; not stored.</summary>
        public string CriteriaName { get; set; }

        public FilterType Filter { get; set; }

        public string AttributeValue { get; set; }

        public SearchOperator Operator { get; set; }
    }
}
