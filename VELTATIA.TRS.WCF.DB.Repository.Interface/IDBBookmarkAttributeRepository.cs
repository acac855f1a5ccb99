/*
 * Declares LmBookmarkattribute writes that return nullable longs, plus reads and status setters
 * that are each keyed by one bookmark key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBBookmarkAttributeRepository : IDBAccess, IDisposable
    {
        long? AddNew(LmBookmarkattribute param);
        long? Update(LmBookmarkattribute param);
        DataSet GetAttributes(long bookmarkKey);
        DataSet GetBookmarkAuthor(long bookmarkKey);
        DataSet GetBookmarOwner(long bookmarkKey);
        /// <summary>
        /// Each status setter passes its state as a long rather than a bool and reports the outcome
        /// as a bool.
        /// </summary>
        bool UpdateBookmarkStatus(long bookmarkKey, long status);
        bool UpdateMigrationStatus(long bookmarkKey, long isMigrate);
        bool UpdateReconcileStatus(long bookmarkKey, long isReconciled);
        long? Delete(long param);
    }
}
