using VELTATIA.TRS.API.Core.Models.Widgets;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A widget offered for a dashboard: its localized texts, its size and the widget itself in Value.
    /// </summary>
    public class WidgetInfoModel
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Tag { get; set; }
        public string Thumbnail { get; set; }
        public string Product { get; set; }
        public bool IsMultipleWidget { get; set; }
        public bool IsVisible { get; set; }
        public AdminPrivileges Privilege { get; set; }
        public object Dimension { get; set; }
        public WidgetItem Value { get; set; }
    }
}
