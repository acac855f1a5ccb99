/*
 * Declares insert, update, delete and find by key for IpubToccontent; the Int64 keys are the same
 * type as long.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBTocContentRepository : IDBAccess, IDisposable
    {
        Int64? AddNew(IpubToccontent param);
        Int64? Delete(Int64 param);
        IpubToccontent Find(Int64 param);
        Int64? Update(IpubToccontent param);
    }
}
