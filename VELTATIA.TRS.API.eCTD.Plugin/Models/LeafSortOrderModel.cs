/*
 * Holds a starting sort order and an increment, both doubles, so fractional steps are possible.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class LeafSortOrderModel
    {
        public double SortOrder { get; set; }
        public double SortOrderIncrement { get; set; }
    }
}
