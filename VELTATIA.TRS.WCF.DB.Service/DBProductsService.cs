using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBProductsService served in process by ProductsDBAccess.
    /// </summary>
    public class DBProductsService : ProductsDBAccess, IDBProductsService
    {
    }
}
