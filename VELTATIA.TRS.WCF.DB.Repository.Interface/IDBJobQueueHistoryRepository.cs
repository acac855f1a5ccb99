/*
 * Declares add, find, update and delete for VelvovoJobqueuehistory records taking either the
 * record or an Int64 value. Write calls return a nullable long. Implementers must also provide
 * IDBAccess and Dispose.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBJobQueueHistoryRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoJobqueuehistory param);
        VelvovoJobqueuehistory Find(Int64 param);
        long? Update(VelvovoJobqueuehistory param);
        long? Delete(Int64 param);
    }
}
