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
        UpdateDossierName = 15
    }
}
