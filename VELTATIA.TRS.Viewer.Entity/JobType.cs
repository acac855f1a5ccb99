/*
 * Job kinds keyed by number. Values 0 to 15 are the distinct kinds. Every later name except None
 * equals one of them, so it adds no new value, and a switch cannot list an alias beside its
 * target. None is -1, outside that range. ToString on a value that has several names can return
 * any one of those names.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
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
        /// The eCTDCaching-prefixed names equal discovery kinds, not eCTDCaching (0); for example,
        /// eCTDCachingDFS equals DiscoveryCara (11).
        /// </summary>
        eCTDCachingDCTM = DiscoveryDctm,
        eCTDCachingFD = DiscoveryFD,
        eCTDCachingFS = DiscoveryFS,
        eCTDCachingSP = DiscoverySP,
        eCTDCachingTortenex = DiscoveryTortenex,
        eCTDCachingXP = DiscoveryXP,
        eCTDCachingS3 = DiscoveryAmazonS3,
        eCTDCachingDFS = DiscoveryCara,
        /// <summary>
        /// LoadECTD equals Caching (14), while EctdCaching equals eCTDCaching (0), so these two are
        /// different values.
        /// </summary>
        LoadECTD = Caching,
        LoadVTMF = TMFCaching,
        Discovery_DCTM = DiscoveryDctm,
        Discovery_FD = DiscoveryFD,
        Discovery_FS = DiscoveryFS,
        Discovery_SP = DiscoverySP,
        Discovery_TORTENEX = DiscoveryTortenex,
        Discovery_XP = DiscoveryXP,
        Discovery_S3 = DiscoveryAmazonS3,
        Discovery_Cara = DiscoveryCara,
        EctdCaching = eCTDCaching,
        TMF = TMFCaching,
        /// <summary>
        /// An entry no job wrote (a user's own change).
        /// </summary>
        None = -1
    }
}
