/*
 * Declares VelvovoProduct add, update and delete, all returning nullable longs, plus DataSet reads
 * of all products and of one product by key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBProductsRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoProduct param);
        long? Delete(long param);
        DataSet GetProductByProductKey(long productKey);
        DataSet GetProducts();
        long? Update(VelvovoProduct param);
    }
}
