/*
 * Declares add, update and delete for VelvovoProduct records keyed by long; GetProducts returns a
 * DataSet and takes no filter argument.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IProductsDBAccess
    {
        long? AddNew(VelvovoProduct param);
        long? Delete(long param);
        long? Update(VelvovoProduct param);
        DataSet GetProducts();
    }
}
