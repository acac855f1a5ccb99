/*
 * Declares IpubCoverpage writes and one read of cover pages with their DMS renditions, where the
 * deleted filter is passed as an int.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBCoverPageRepository : IDBAccess, IDisposable
    {
        long? AddNew(IpubCoverpage param);
        long? Update(IpubCoverpage param);
        long? Delete(long param);
        DataSet GetConverPageIncludeDmsRenditionByDeleted(int isDeleted);
    }
}
