namespace VELTATIA.TRS.Viewer.Entity.Caching
{
    /// <summary>
    /// Maps a repository path to a local cached copy.
    /// </summary>
    public class CachedDocument
    {
        /// <summary>
        /// Repository Path
        /// </summary>
        public string RepositoryPath { get; set; }

        /// <summary>
        /// Local Path
        /// </summary>
        public string LocalPath { get; set; }
    }

    public class CachingFolder
    {
        /// <summary>
        /// Repository Path
        /// </summary>
        public string RepositoryPath { get; set; }

        /// <summary>
        /// Local Path
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// Link web service URL
        /// </summary>
        public string Url { get; set; }
    }
}
