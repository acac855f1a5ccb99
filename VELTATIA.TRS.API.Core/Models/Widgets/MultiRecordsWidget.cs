namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// A widget that lists records, DefaultRecords of them unless the user chooses another count.
    /// </summary>
    public abstract class MultiRecordsWidget : WidgetItem
    {
        public abstract int DefaultRecords { get; }
    }
}
