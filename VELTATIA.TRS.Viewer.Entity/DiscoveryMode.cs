namespace VELTATIA.TRS.Viewer.Entity
{
    public enum DiscoveryMode
    {
        None = 0,
        /// <summary>
        /// The import mode
        /// </summary>
        ManualDiscovery = 1,
        /// <summary>
        /// The refresh mode
        /// </summary>
        RefreshDossier = 2,
        DELTA = 3,
        Entire = 4,
        Full = 5,
        Incremental = 6,
        Normal = 7,
        Online = 8,
        Quick = 9,
        Manual = ManualDiscovery,
        Refresh = RefreshDossier
    }
}
