namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Volume media type
    /// </summary>
    public enum DmsVolumeType
    {
        /// <summary>
        /// Values are explicit integer codes, so adding a back end means appending a new number
        /// rather than reordering; stored or transmitted codes would otherwise change meaning.
        /// </summary>
        Unknown = 0,
        Documentum = 1,
        FirstDoc = 2,
        FileSystem = 3,
        SharePoint2013 = 4,
        TortenexVault = 5,
        AmazonS3 = 6,
        Cara= 7,
        ContentService = 9,
        DmsHitachi = 10,
        LocalWindows = 13,
        // NA, NONE and Unsupported: the names the viewer's parts give a volume of no known type.
        NA = Unknown,
        NONE = Unknown,
        SharePoint = 16,
        Electronic = 17,
        ArchiveVolume = 18,
        Unsupported = Unknown
    };
}
