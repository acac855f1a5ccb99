/*
 * Flat row for a review widget: item ID, item name, sub-item, title and region, all as plain
 * values.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class MyReviewWidgetModel
    {
        public MyReviewWidgetModel() { }
        public long ID { get; set; }
            
        public string ItemName { get; set; }
            
        public string SubItem { get; set; }
            
        public string Title { get; set; }
            
        public string Region { get; set; }
    }
}
