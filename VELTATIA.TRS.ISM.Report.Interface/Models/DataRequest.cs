using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// A request for report data: the criteria values in variable order, and the page and sort
    /// the client shows.
    /// </summary>
    public class DataRequest
    {
        public List<CriteriaValue> CriteriaValues { get; set; } = new List<CriteriaValue>();

        /// <summary>
        /// Rows to skip (paging); 0 for the first page.
        /// </summary>
        public int Skip { get; set; }

        /// <summary>
        /// Rows in a page; 0 or less returns every row.
        /// </summary>
        public int Take { get; set; }

        public List<SortDescription> Sort { get; set; }

        /// <summary>
        /// The value given for the variable with this ID, or null when there is none.
        /// </summary>
        public object GetCriteriaValueById(long id)
        {
            return CriteriaValues?.FirstOrDefault(c => c != null && c.Id == id)?.Value;
        }

        /// <summary>
        /// True when the client asked for no sort, so the report applies its own default order.
        /// </summary>
        public bool UseDefaultSort()
        {
            return Sort == null || !Sort.Any(s => s != null && !string.IsNullOrEmpty(s.Field));
        }
    }
}
