namespace VELTATIA.TRS.API.Viewer.Plugin.Models.AdvanceSearch
{
    /// <summary>
    /// The saved search to mark or unmark as a favorite of the user.
    /// </summary>
    public class AdvancedSearchFavoriteModel
    {
        public long Id { get; set; }
    }
}
