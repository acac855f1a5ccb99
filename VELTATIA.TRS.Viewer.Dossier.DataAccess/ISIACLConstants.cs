/*
 * Gives the name of the access control entry table and three of its columns as constants.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>The platform's access control entry table.</summary>
    internal static class ISIACLConstants
    {
        public const string TABLE_ACLENTRY = "VELVOVO_ACLENTRY";
        public const string COL_OBJECT_KEY = "ObjectKey";
        public const string COL_OBJECT_TYPE = "ObjectType";
        public const string COL_PRODUCT_KEY = "ProductKey";
    }
}
