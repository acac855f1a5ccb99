using VELTATIA.TRS.Viewer.Entity.Constant;

namespace VELTATIA.TRS.Common.Core.Util
{
    /// <summary>
    /// Keys of the products in the platform's product table that the grants and licences carry.
    /// </summary>
    public static class ProductDataAccess
    {
        public const long ViewerProductId = ProductKey.VIEWER;
    }
}
