/*
 * Wraps one folder-node lock record and passes lock inserts, queries and deletes to a folder-node
 * lock repository that is resolved lazily from an injected factory. Every read or timed delete
 * computes a cutoff time from the AutoReleaseLockSectionTime app setting. That setting is read
 * again on each call, so a changed value applies to the next call. Lock-state properties read from
 * the wrapped DataModel, while the user-name fields are filled in by the caller. Checking whether
 * another user holds a lock depends on the service helper's logged-in user.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Configuration;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class LockSection : ILockSection, IWCFObject<FolderNodeLock>
    {
        /// <summary>
        /// Cached repository, filled on the first read of DBFolderNodeLockRepository and reused
        /// afterwards.
        /// </summary>
        private IDBFolderNodeLockRepository _dbFolderNodeLockRepository;
        private IServiceHelper _serviceHelper;
        public FolderNodeLock DataModel { get; set; }

        [Dependency]
        public Func<IDBFolderNodeLockRepository> DBGetFolderNodeLockRepository { get; set; }

        protected IDBFolderNodeLockRepository DBFolderNodeLockRepository
        {
            get
            {
                // Resolves the repository at most once. If the factory was never injected, the
                // property returns null, so injection must happen before any lock call.
                if (_dbFolderNodeLockRepository == null && DBGetFolderNodeLockRepository != null)
                {
                    _dbFolderNodeLockRepository = DBGetFolderNodeLockRepository();
                }
                return _dbFolderNodeLockRepository;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Cached instance of Service helper
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                // Same lazy caching as the repository: the factory is called until it first
                // returns a non-null helper.
                if (_serviceHelper == null && GetServiceHelper != null) _serviceHelper = GetServiceHelper();
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Forwards to DataModel, which the constructor always sets. Assigning null to DataModel
        /// makes this and the other forwarding properties throw.
        /// </summary>
        public long FolderNodeKey { get => DataModel.FolderNodekey; set { DataModel.FolderNodekey = value; } }

        public bool IsLocked
        {
            get
            {
                if (DataModel == null)
                {
                    return false;
                }
                // A lock counts only when it names a folder node (key above zero) and a nonzero
                // locking user. For example, key 12 with LockBy 0 is unlocked. The setter below
                // ignores assigned values.
                if (DataModel.FolderNodekey > 0 && DataModel.LockBy != 0)
                {
                    return true;
                }
                return false;
            }
            set { }
        }

        public long LockedBy { get => DataModel.LockBy; set { DataModel.LockBy = value; } }

        /// <summary>
        /// Path of the locked folder ("m1/eu/..."), set by whoever reads the locks with their folders.
        /// </summary>
        public string NodeName { get; set; } = string.Empty;

        public DateTime LockedDate { get => DataModel.LockDate; set { DataModel.LockDate = value; } }

        public bool IsOwner { get; set; }
        public string LockedByUser { get; set; }
        public string LockedUserFirstName { get; set; }
        public string LockedUserLastName { get; set; }
        /// <summary>
        /// Read-only in effect: the setter discards values, and the text is rebuilt from the three
        /// user fields on each read.
        /// </summary>
        public string Description { get { return string.Format("Locked by {0}", GetDisplayedName(LockedByUser, LockedUserFirstName, LockedUserLastName)); } set { } }

        public LockSection()
        {
            // Gives the forwarding properties a record to work on from construction.
            DataModel = new FolderNodeLock();
        }

        public string AddNewLockSection()
        {
            // Inserts the current DataModel and returns the repository's string result unchanged.
            return DBFolderNodeLockRepository.AddFolderNodeLock(DataModel);
        }

        public IList<FolderNodeLock> GetLockSection(long submissionKey)
        {
            // A missing or non-numeric setting parses to 0, so the cutoff becomes the current
            // time. A setting of "8" gives a cutoff eight hours before now.
            long autoReleasedLockSectionTime = 0;
            long.TryParse(ConfigurationManager.AppSettings["AutoReleaseLockSectionTime"], out autoReleasedLockSectionTime);
            DateTime limitedDatetime = DateTime.Now.AddHours(-autoReleasedLockSectionTime);
            return DBFolderNodeLockRepository.GetFolderNodeLock(submissionKey, limitedDatetime);
        }

        public IList<FolderNodeLock> GetLockSectionMultipleSubmissions(IList<long> submissionKeys)
        {
            long autoReleasedLockSectionTime = 0;
            long.TryParse(ConfigurationManager.AppSettings["AutoReleaseLockSectionTime"], out autoReleasedLockSectionTime);
            DateTime limitedDatetime = DateTime.Now.AddHours(-autoReleasedLockSectionTime);
            return DBFolderNodeLockRepository.GetFolderNodeLock(submissionKeys, limitedDatetime);
        }

        public long? DeleteLockSection(long folderNodeKey)
        {
            return DBFolderNodeLockRepository.DeleteFolderNodeLock(folderNodeKey);
        }

        public FolderNodeLock FindLockSection(long folderNodeKey)
        {
            long autoReleasedLockSectionTime = 0;
            long.TryParse(ConfigurationManager.AppSettings["AutoReleaseLockSectionTime"], out autoReleasedLockSectionTime);
            DateTime limitedDatetime = DateTime.Now.AddHours(-autoReleasedLockSectionTime);
            return DBFolderNodeLockRepository.FindFolderNodeLock(folderNodeKey, limitedDatetime);
        }

        /// <summary>
        /// Duplicate keys are queried once. The query is deferred, so each enumeration of the
        /// result runs one FindLockSection call per distinct key.
        /// </summary>
        public IEnumerable<FolderNodeLock> FindLockSections(IEnumerable<long> folderNodeKeys) =>
            folderNodeKeys.Distinct().Select(x => FindLockSection(x));

        public bool IsFolderNodeLock(IEnumerable<FolderNodeLock> folderNodeLocks, long folderNodeKey)
        {
            // A null lock list or key 0 yields false without touching the service helper.
            if (folderNodeLocks != null && folderNodeKey != 0)
            {
                // True when any lock on this key belongs to a user other than the logged-in one,
                // so the caller's own locks never count. This needs ServiceHelper with a logged-in
                // user.
                var hasLock = folderNodeLocks.Select(x => x.FolderNodekey.Equals(folderNodeKey) && !x.LockBy.Equals(ServiceHelper.LoginService.User.ID)).Any(x => x);
                if (hasLock)
                {
                    return true;
                }
            }

            return false;
        }

        public long? DeleteLockSectionByLimitedDateTime()
        {
            long autoReleasedLockSectionTime = 0;
            long.TryParse(ConfigurationManager.AppSettings["AutoReleaseLockSectionTime"], out autoReleasedLockSectionTime);
            DateTime limitedDatetime = DateTime.Now.AddHours(-autoReleasedLockSectionTime);
            // Uses the same cutoff rule as the reads, handed to a repository delete.
            return DBFolderNodeLockRepository.DeleteFolderNodeLockByLimitedDateTime(limitedDatetime);
        }

        /// <summary>
        /// Gets the display name to be used regardless whether firstname and lastname is empty. If firstname and lastname is empty, the username is used instead.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <returns></returns>
        public string GetDisplayedName(string userName, string firstName, string lastName)
        {
            // ("u", null, "") returns "u"; (_, "", "L") returns "L"; (_, "F", "L") returns "F L";
            // (_, "F", null) returns "F " with a trailing space, since Format writes null as
            // empty.
            if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
            {
                return userName;
            }
            else
            {
                return string.Format(string.IsNullOrEmpty(firstName) ? "{1}" : "{0} {1}",
                firstName, lastName);
            }
        }

        #region "IWCFObject"
        public void InsertDb()
        {
            throw new NotImplementedException();
        }

        public void DeleteDb()
        {
            throw new NotImplementedException();
        }

        public void UpdateDb()
        {
            throw new NotImplementedException();
        }

        public FolderNodeLock Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
