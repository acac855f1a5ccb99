namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A widget placed on a dashboard tab.
    /// </summary>
    public class WidgetModel
    {
    }
}
