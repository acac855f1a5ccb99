namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Outcome of loading the split-by-bookmark dialog; sent to the client by name.
    /// </summary>
    public enum DropMenuLoadSplitDocumentBookmarkResult
    {
        CannotSplitBookmarkNoSubBookmark,
        Success,
        Exception
    }
}
