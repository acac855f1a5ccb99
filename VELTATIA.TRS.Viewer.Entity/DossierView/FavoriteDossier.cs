namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// This entity class contains basic information of a favorite dossier for a user
    /// </summary>
    public class FavoriteDossier
    {
        /// <summary>
        /// Get or set the unique identifier for this favorite dossier
        /// </summary>
        public long FavoriteKey { get; set; }

        /// <summary>
        /// Get or set the unique identifier for the user
        /// </summary>
        public long UserKey { get; set; }

        /// <summary>
        /// Get or set the unique identifier for the favorited dossier
        /// </summary>
        public long DossierKey { get; set; }

        /// <summary>
        /// Get or set the unique identifier for the favorited TMF View
        /// </summary>
        public long TMFViewKey { get; set; }
    }
}
