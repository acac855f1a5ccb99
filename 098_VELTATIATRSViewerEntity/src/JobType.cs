namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Each discovery variant has its own fixed code; new job kinds should append after 13 so
    /// existing job records keep their type.
    /// </summary>
    public enum JobType
    {
        eCTDCaching = 0,
        Discovery = 1,
        DiscoveryFS = 2,
        TMFCaching = 3,
        DiscoveryDctm = 4,
        DiscoveryXP = 5,
        DiscoveryTortenex = 6,
        DiscoverySP = 7,
        DiscoveryFD = 8,
        Validation = 9,
        DiscoveryAmazonS3 = 10,
        DiscoveryCara = 11,
        SubmissionGateway = 12,
        TaskAlert = 13,
        Caching = 14,
        UpdateDossierName = 15,
        /// <summary>
        /// The discovery job of each DMS driver, by the driver's name.
        /// </summary>
        FileSystem = DiscoveryFS,
        Documentum = DiscoveryDctm,
        FirstDoc = DiscoveryFD,
        SharePoint2013 = DiscoverySP,
        TortenexVault = DiscoveryTortenex,
        AmazonS3 = DiscoveryAmazonS3,
        Cara = DiscoveryCara,
        /// <summary>
        /// An entry no job wrote (a user's own change).
        /// </summary>
        None = -1
    }
}
