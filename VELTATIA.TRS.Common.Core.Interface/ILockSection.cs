using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// This interface is used for manual database updating.
    /// </summary>
    public interface ILockSection : IWCFObject<FolderNodeLock>
    {
        /// <summary>
        /// The FolderNodeKey to which this lock item belongs.
        /// </summary>
        long FolderNodeKey { get; set; }

        /// <summary>
        /// Indicates that submission folder is whether locked.
        /// </summary>
        bool IsLocked { get; set; }

        /// <summary>
        /// The number indicates that which user locked this folder.
        /// </summary>
        long LockedBy { get; set; }

        /// <summary>
        /// Indicates whether owning user locked this folder.
        /// </summary>
        bool IsOwner { get; }

        /// <summary>
        /// Login name of user who locked this folder.
        /// </summary>
        string LockedByUser { get; }

        /// <summary>
        /// First Name of user who locked this folder.
        /// </summary>
        string LockedUserFirstName { get; }

        /// <summary>
        /// Last Name of user who locked this folder.
        /// </summary>
        string LockedUserLastName { get; }

        /// <summary>
        /// The Current DateTime.
        /// </summary>
        System.DateTime LockedDate { get; set; }

        /// <summary>
        /// Free text stored with the lock.
        /// </summary>
        System.String Description { get; set; }

        /// <summary>
        /// add a new folder lock section into database.
        /// </summary>
        /// <returns>A string indicates the state of transaction.</returns>
        string AddNewLockSection();

        /// <summary>
        /// Gets the lock section.
        /// </summary>
        /// <param name="submissionKey"></param>
        /// <returns></returns>
        IList<FolderNodeLock> GetLockSection(long submissionKey);

        /// <summary>
        /// Gets the lock section.
        /// </summary>
        /// <param name="submissionKeys"></param>
        /// <returns></returns>
        IList<FolderNodeLock> GetLockSectionMultipleSubmissions(IList<long> submissionKeys);

        /// <summary>
        /// deletes the lock section.
        /// </summary>
        /// <param name="folderNodeKey"></param>
        /// <returns></returns>
        long? DeleteLockSection(long folderNodeKey);

        /// <summary>
        /// get folder node lock manually because WCF object not working in this case.
        /// </summary>
        /// <param name="folderNodeKey"></param>
        /// <returns></returns>
        FolderNodeLock FindLockSection(long folderNodeKey);

        /// <summary>
        /// Batch lookup of locks for many folder node keys in one call.
        /// </summary>
        IEnumerable<FolderNodeLock> FindLockSections(IEnumerable<long> folderNodeKey);

        /// <summary>
        /// Checks an already loaded lock list, so it makes no further lookup.
        /// </summary>
        bool IsFolderNodeLock(IEnumerable<FolderNodeLock> folderNodeLocks, long folderNodeKey);
        /// <summary>
        /// Deletes locks older than a time limit; returns the count or null.
        /// </summary>
        long? DeleteLockSectionByLimitedDateTime();
    }
}
