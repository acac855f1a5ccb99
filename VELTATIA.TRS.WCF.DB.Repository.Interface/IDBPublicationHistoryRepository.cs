/*
 * Extends IRepository<IpubPublicationhistory> with a DataSet of history for one publication key
 * and a DataSet across all publications for one action code.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBPublicationHistoryRepository : IDBAccess, IDisposable, IRepository<IpubPublicationhistory>
    {
        DataSet GetPublicationHistory(long publicationKey);
        DataSet GetAllPublicationHistoryInfo(long actionCode);
    }
}
