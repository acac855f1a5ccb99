namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Outcome of loading the split-by-bookmark dialog, the Status number of its answer.
    /// </summary>
    public static class DropMenuLoadSplitDocumentBookmarkResult
    {
        public const int CannotSplitBookmarkNoSubBookmark = 0;
        public const int Success = 1;
        public const int Exception = 2;
    }
}
