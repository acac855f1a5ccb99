/*
 * Extends IRepository<VelvovoObjecttree> with parent-child queries that return key lists or
 * DataSets by parent, by child or by both. It also deletes a given object or a parent-child key
 * pair. Key lists come back as IEnumerable<long>.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBObjectTreeRepository : IDBAccess, IDisposable, IRepository<VelvovoObjecttree>
    {
        long? DeleteDataObject(VelvovoObjecttree param);
        long DeleteObjectsbyKeys(long parentKey, long childKey);
        IEnumerable<long> GetChildrenbyParent(long parentKey);
        IEnumerable<long> GetObjectKeysbyChild(long childKey);
        IEnumerable<long> GetObjectKeysbyParent(long parentKey);
        DataSet GetObjectsbyChild(long childKey);
        IEnumerable<long> GetObjectsbyKeys(long parentKey, long childKey);
        DataSet GetObjectsbyParent(long parentKey);
        IEnumerable<long> GetParentbyChild(long childKey);
        DataSet RetrieveAll();
    }
}
