using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A favourite link of a user for a product, private or shared.
    /// </summary>
    public class FavoriteModel
    {
        public long FavoriteKey { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public string UserName { get; set; }
        public FavoritesAccessType AccessType { get; set; }
        public long ProductKey { get; set; }
        public string ProductName { get; set; }
    }
}
