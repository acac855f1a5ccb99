/*
 * Declares the LmLinkattribute store. It reads attributes, author and owner for a hyperlink key.
 * It has three status writers, and each takes the hyperlink key and a new long value and returns a
 * long.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBLinkAttributeRepository : IDBAccess, IDisposable, IRepository<LmLinkattribute>
    {
        DataSet GetAttributes(long hyperlinkKey);
        DataSet GetLinkAuthor(long hyperlinkKey);
        DataSet GetLinkOwner(long hyperlinkKey);
        long UpdateLinkStatus(long hyperLinkKey, long status);
        long UpdateMigrationStatus(long hyperLinkKey, long migrate);
        long UpdateReconcileStatus(long hyperLinkKey, long reconciled);
    }
}
