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
        RefreshDossier = 2
    }
}
