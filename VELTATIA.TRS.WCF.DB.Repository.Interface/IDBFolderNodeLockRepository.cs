/*
 * Declares FolderNodeLock storage: add, update and delete, plus reads and bulk deletion bounded by
 * a DateTime cutoff. Unlike the other writes, AddFolderNodeLock returns a string rather than a
 * nullable long.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBFolderNodeLockRepository : IDBAccess, IDisposable
    {
        string AddFolderNodeLock(FolderNodeLock param);
        long? DeleteFolderNodeLock(long folderNodeLockKey);
        long? DeleteFolderNodeLockByLimitedDateTime(DateTime limitedLockDate);
        IList<FolderNodeLock> GetFolderNodeLock(long submissionKey, DateTime limitedLockDate);
        FolderNodeLock FindFolderNodeLock(long folderNodeKey, DateTime limitLockDate);
        long? UpdateFolderNodeLock(FolderNodeLock param);
        /// <summary>
        /// Overload of the read above that takes several submission keys at once with the same
        /// cutoff.
        /// </summary>
        IList<FolderNodeLock> GetFolderNodeLock(IList<long> submissionKeys, DateTime limitedLockDate);
    }
}
