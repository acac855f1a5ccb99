namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    /// <summary>
    /// History actions written with a bookmark or link change.
    /// </summary>
    public enum HistoryTypes
    {
        HistoryTypeInsertBookmark = 1001,
        HistoryTypeDeleteBookmark = 1003
    }
}
