/*
 * Folder node lock store: add, update, delete and look up FolderNodeLock records. Reads and one
 * bulk delete are bounded by a cutoff DateTime instead of returning every lock.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IFolderNodeLockDBAccess
    {
        /// <summary>
        /// Unlike the other writes, AddFolderNodeLock returns a string rather than a nullable long.
        /// </summary>
        string AddFolderNodeLock(FolderNodeLock param);
        long? DeleteFolderNodeLock(long folderNodeLockKey);
        long? DeleteFolderNodeLockByLimitedDateTime(DateTime limitedDateTime);
        IList<FolderNodeLock> GetFolderNodeLock(long submissionKey, DateTime limitedLockDate);
        /// <summary>
        /// Overload of the single-key read above that takes a list of submission keys with the same
        /// cutoff.
        /// </summary>
        IList<FolderNodeLock> GetFolderNodeLock(IList<long> submissionKeys, DateTime limitedLockDate);
        long? UpdateFolderNodeLock( FolderNodeLock param);
        FolderNodeLock FindFolderNodeLock(long folderNodeKey, DateTime limitedLockDate);
    }
}
