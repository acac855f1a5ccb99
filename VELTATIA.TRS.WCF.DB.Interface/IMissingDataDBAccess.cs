/*
 * Extends the IRepository contract for VelvovoMissingdata with a DataSet of every row.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IMissingDataDBAccess : IRepository<VelvovoMissingdata>
    {
        DataSet RetrieveAll();
    }
}
