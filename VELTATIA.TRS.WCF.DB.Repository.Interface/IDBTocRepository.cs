/*
 * Declares key-based insert, update, delete and find for IpubToc. It adds DataSet reads of the
 * publications that reference a tocTemplateKey, which is an int unlike the long keys, and of one
 * user's table list.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBTocRepository : IDBAccess, IDisposable
    {
        Int64? AddNew(IpubToc param);
        Int64? Delete(Int64 param);
        IpubToc Find(Int64 param);
        DataSet GetReferencingPublicationsOnTOCTemplateKey(int tocTemplateKey);
        DataSet GetTableList(long userId);
        Int64? Update(IpubToc param);
    }
}
