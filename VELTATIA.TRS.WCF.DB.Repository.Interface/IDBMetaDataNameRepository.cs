/*
 * Extends IRepository<VelvovoMetadataname> with an int count, a single-object lookup by name, a
 * full DataSet read and two parameterless filtered DataSet selections.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBMetaDataNameRepository : IDBAccess, IDisposable, IRepository<VelvovoMetadataname>
    {
        int CountAll();
        VelvovoMetadataname GetMetadatasbyName(string metadataName);
        DataSet RetrieveAll();
        DataSet SelectAllExplorerUse();
        DataSet SelectAllSystemUse();
    }
}
