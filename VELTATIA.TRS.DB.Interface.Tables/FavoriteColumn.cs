/*
 * Column names for favorite links, with both a ProductKey and a UserKey, plus AccessType and
 * IsDeleted columns whose strings other classes here also use.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Store user's frequent used link as favorite.
    /// </summary>
    public class FavoriteColumn
    {
        public const string FavoriteKey = "FavoriteKey";
        public const string Title = "Title";
        public const string Link = "Link";
        public const string LastUpdate = "LastUpdate";
        public const string LastCheckDate = "LastCheckDate";
        public const string IsDeleted = "IsDeleted";
        public const string ProductKey = "ProductKey";
        public const string AccessType = "AccessType";
        public const string UserKey = "UserKey";
    }
}
