/*
 * Represents one user row and also acts as the gateway for finding, creating, changing, restoring
 * and deleting users in the user-and-group repository. Lookups return new TrsUser instances built
 * by the injected factory with the found row as DataModel, so the object they are called on mostly
 * serves as a service. Status flags are bits of the Status column, and the password history is a
 * comma-separated list in EncryptedPassword, newest first. Group memberships, DMS user mappings
 * and per-product privileges are cached on the instance behind one lock. Each administrative
 * change writes an audit trail entry after its repository call.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Unity;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.At.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// A TRS user: a row of the user and group table typed User, with its password history, its
    /// DMS user mappings and its privileges.
    /// </summary>
    public class TrsUser : IUser, IWCFObject<VelvovoUsergroup>
    {
        #region fields

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Combined privileges per product, filled by RefreshPrivileges.
        /// </summary>
        private readonly Dictionary<long, IPrivileges> _privileges = new Dictionary<long, IPrivileges>();

        /// <summary>
        /// Cached groups of the user, filled by GetRelations and guarded by _lock; null means they
        /// have not been read yet.
        /// </summary>
        private ArrayList _groupList;

        /// <summary>
        /// Cached DMS mapping collection, null until VelvovoUserMapping first reads it or after
        /// RefreshVelvovoUserMapping.
        /// </summary>
        private UserMappingCollection _userMapping;

        /// <summary>
        /// Guards _privileges, _groupList and _userMapping, so a lazy load runs once even when
        /// threads race. Repository calls made while it is held block the other cached reads on
        /// this instance.
        /// </summary>
        private readonly object _lock = new object();

        #endregion fields

        /// <summary>
        /// The user row that all properties read and write; lookups replace it with the row found,
        /// and the constructor sets its defaults.
        /// </summary>
        public VelvovoUsergroup DataModel { get; set; } = new VelvovoUsergroup();

        /// <summary>
        /// Empty constructor
        /// For use of IoC initializer
        /// </summary>
        [InjectionConstructor]
        public TrsUser()
        {
            // Defaults for a new user: not a system account, and Status 0 so no status bit is set
            // (activated, no forced password change, password may expire). The row is typed as a
            // user.
            DataModel.IsSystem = 0;
            DataModel.Status = 0;
            DataModel.Type = Convert.ToInt32(ObjectType.User);
        }

        #region dependencies

        /// <summary>
        /// Factory for new TrsUser instances; Wrap and getDMSofGroupforUserByUserID use it so the
        /// objects they return get their dependencies injected too.
        /// </summary>
        [Dependency]
        public Func<TrsUser> GetCreateTrsUser { get; set; }

        [Dependency]
        public Func<IDBUserGroupRepository> GetDBUserGroupRepository { get; set; }
        IDBUserGroupRepository _dbUserGroupRepository;
        /// <summary>
        /// Created from the factory on first use and kept until Dispose. If the factory is not set
        /// it stays null, and any repository call made through it throws NullReferenceException.
        /// </summary>
        protected IDBUserGroupRepository DBUserGroupRepository
        {
            get
            {
                if (_dbUserGroupRepository == null && GetDBUserGroupRepository != null)
                {
                    _dbUserGroupRepository = GetDBUserGroupRepository();
                }
                return _dbUserGroupRepository;
            }
        }

        [Dependency]
        public Func<IDBObjectTreeRepository> GetDBObjectTreeRepository { get; set; }
        IDBObjectTreeRepository _dbObjectTreeRepository;
        /// <summary>
        /// Same lazy pattern as DBUserGroupRepository, for the object tree that links users to
        /// their groups.
        /// </summary>
        protected IDBObjectTreeRepository DBObjectTreeRepository
        {
            get
            {
                if (_dbObjectTreeRepository == null && GetDBObjectTreeRepository != null)
                {
                    _dbObjectTreeRepository = GetDBObjectTreeRepository();
                }
                return _dbObjectTreeRepository;
            }
        }

        [Dependency]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }
        IDBAclEntryRepository _dbAclEntryRepository;
        /// <summary>
        /// Same lazy pattern, for the ACL entries that privileges are read from.
        /// </summary>
        protected IDBAclEntryRepository DBAclEntryRepository
        {
            get
            {
                if (_dbAclEntryRepository == null && GetDBAclEntryRepository != null)
                {
                    _dbAclEntryRepository = GetDBAclEntryRepository();
                }
                return _dbAclEntryRepository;
            }
        }

        /// <summary>
        /// Unlike the repositories, these factories are invoked again on every use and nothing
        /// keeps what they return.
        /// </summary>
        [Dependency]
        public Func<IUserMapping> GetUserMapping { get; set; }

        [Dependency]
        public Func<IDBUserMappingRepository> GetDBUserMappingRepository { get; set; }

        [Dependency]
        public Func<UserGroup> GetUserGroup { get; set; }

        [Dependency]
        public Func<Core.Interface.IServiceHelper> GetServiceHelper { get; set; }

        #endregion dependencies

        #region Properties

        public long ID
        {
            get { return DataModel.UserKey; }
            set { DataModel.UserKey = value; }
        }

        public string Name
        {
            get { return DataModel.UserName; }
            set { DataModel.UserName = value; }
        }

        public string Description
        {
            get { return DataModel.Description; }
            set { DataModel.Description = value; }
        }

        public string Domain
        {
            get { return DataModel.Domain; }
            set { DataModel.Domain = value; }
        }

        public string FederatedUser
        {
            get { return DataModel.FederatedUser; }
            set { DataModel.FederatedUser = value; }
        }

        public string SsoProfile
        {
            get { return DataModel.SsoProfile; }
            set { DataModel.SsoProfile = value; }
        }

        /// <summary>
        /// The kind of account, kept in the UserCategory column.
        /// </summary>
        public UserType UserType
        {
            // A null category reads as 0, cast to UserType.
            get { return (UserType)(DataModel.UserCategory ?? 0); }
            set { DataModel.UserCategory = (int)value; }
        }

        public int Status
        {
            // A null Status reads as 0, that is, no bits set.
            get { return (int)(DataModel.Status ?? 0); }
            set { DataModel.Status = value; }
        }

        public bool IsSystem
        {
            // Only the value 1 counts as system; null or any other value reads false.
            get { return DataModel.IsSystem == 1; }
        }

        /// <summary>
        /// A set Activation bit means deactivated.
        /// </summary>
        public bool IsActivated
        {
            // Example: Status 0 gives IsActivated true. Setting IsActivated to false sets the
            // Activation bit and leaves the other bits as they were.
            get { return !HasStatus(ObjectStatusCodes.Activation); }
            set { SetStatus(ObjectStatusCodes.Activation, !value); }
        }

        public bool ForceChangePassword
        {
            get { return HasStatus(ObjectStatusCodes.ForceChangePassword); }
            set { SetStatus(ObjectStatusCodes.ForceChangePassword, value); }
        }

        public bool PasswordNeverExpires
        {
            get { return HasStatus(ObjectStatusCodes.PasswordNeverExpires); }
            set { SetStatus(ObjectStatusCodes.PasswordNeverExpires, value); }
        }

        /// <summary>
        /// The password history, newest first, kept comma separated in the EncryptedPassword
        /// column.
        /// </summary>
        public List<string> Passwords
        {
            get
            {
                // Builds a new list on every read, so changing it does not change the model;
                // ChangePassword writes its list back with string.Join. A null or empty column
                // gives an empty list.
                return string.IsNullOrEmpty(DataModel.EncryptedPassword)
                    ? new List<string>()
                    : DataModel.EncryptedPassword.Split(',').ToList();
            }
        }

        /// <summary>
        /// Sets the current password, keeping the earlier ones behind it; reads the current one.
        /// </summary>
        public IEncodeString Password { get; set; }

        /// <summary>
        /// Product used by IsAdmin and by the two-argument GetCombinedPrivileges; 0 unless it is
        /// set.
        /// </summary>
        public long ProductId { get; set; }

        /// <summary>
        /// The DMS user mappings of this user, read on first use.
        /// </summary>
        public UserMappingCollection VelvovoUserMapping
        {
            get
            {
                // Loaded once under the lock. The same collection object is returned each time, so
                // additions made by callers stay in the cache.
                lock (_lock)
                {
                    if (_userMapping == null)
                    {
                        _userMapping = (UserMappingCollection)GetUserMapping().GetUserMappingList(this);
                    }
                    return _userMapping;
                }
            }
        }

        #endregion

        #region User mappings

        public void RefreshVelvovoUserMapping()
        {
            lock (_lock)
            {
                // Only drops the cache; the next read of VelvovoUserMapping loads the mappings
                // again.
                _userMapping = null;
            }
        }

        public void AddVelvovoUserMapping(UserMapping userMapping)
        {
            // Reading VelvovoUserMapping may load the stored mappings first. The mapping is then
            // added both to that cached collection and to the model's VelvovoUsermappings list.
            VelvovoUserMapping.Add(userMapping);
            DataModel.VelvovoUsermappings.Add(userMapping.DataModel);
        }

        /// <summary>
        /// A user object that carries the DMS mappings of every group the user belongs to.
        /// </summary>
        public IUser getDMSofGroupforUserByUserID(long userId)
        {
            // The result is a fresh user with only ID set; its name and other fields keep the
            // constructor defaults.
            var result = GetCreateTrsUser();
            result.ID = userId;
            var collection = new UserMappingCollection();
            // GetRelations(false) reads the groups of that ID from the object tree. Each group's
            // mappings are appended to collection, which is passed by ref.
            foreach (UserGroup group in result.GetRelations(false))
            {
                ((UserMapping)GetUserMapping()).GetUserMappingCollection(GetDBUserMappingRepository().GetUserMappings(group.ID), result, group, ref collection);
            }
            // Only the mappings' data models are copied onto the result's model list; the result's
            // VelvovoUserMapping cache is left unloaded.
            foreach (UserMapping mapping in collection)
            {
                result.DataModel.VelvovoUsermappings.Add(mapping.DataModel);
            }
            return result;
        }

        #endregion

        #region Users

        public IUser GetUser(long id)
        {
            return GetUser(id, false);
        }

        /// <summary>
        /// The live row of the key, a user or a group (the DMS credentials and user mappings pass group keys).
        /// </summary>
        public IUser GetUser(long id, bool getFromCached)
        {
            // Wrap turns a null row into null, otherwise into a new instance carrying the row.
            return Wrap(DBUserGroupRepository.FindUserGroupById(id));
        }

        public IUser GetUser(string name, bool getFromCached)
        {
            return Wrap(DBUserGroupRepository.FindUserByName(name));
        }

        /// <summary>
        /// The user of a data model: the model itself when getFromCached is set, else its row read again by key.
        /// </summary>
        public IUser GetUser(VelvovoUsergroup user, bool getFromCached)
        {
            // With getFromCached the given model is wrapped as it is; otherwise only its UserKey
            // is used, to read the row again.
            return getFromCached ? Wrap(user) : GetUser(user.UserKey, false);
        }

        public IUser GetUserById(long id)
        {
            return GetUser(id, false);
        }

        public IUser GetUserByEmail(string email)
        {
            return Wrap(DBUserGroupRepository.FindUserByEmail(email));
        }

        public IUser GetDeletedUser(long id)
        {
            return Wrap(DBUserGroupRepository.FindDeletedUserGroupById(id));
        }

        public IUser GetDeletedUser(string name)
        {
            return Wrap(DBUserGroupRepository.FindDeletedUserByName(name));
        }

        public List<IUser> GetDeletedUsers()
        {
            return DBUserGroupRepository.FindAllDeletedUsers().Select(Wrap).ToList();
        }

        /// <summary>
        /// All users; system users only when @private is set.
        /// </summary>
        public List<IUser> GetUsers(bool @private)
        {
            // Example: a row with IsSystem null passes the filter, since null != 1. When @private
            // is false, only rows with exactly 1 are dropped.
            return DBUserGroupRepository.FindAllUsers()
                .Where(u => @private || u.IsSystem != 1)
                .Select(Wrap)
                .ToList();
        }

        public List<IUser> GetUsers()
        {
            return GetUsers(false);
        }

        public void RestoreUser(string name)
        {
            DBUserGroupRepository.RestoreDeletedUser(name);
            // The audit entry's subject is this object's ID, whereas RestoreUserById uses the
            // restored key.
            AuditAdministration(ID, "AuditTrail.User.Restored.1", name);
        }

        public void RestoreUserById(string name, long userKey)
        {
            DBUserGroupRepository.RestoreDeletedUserById(userKey);
            AuditAdministration(userKey, "AuditTrail.User.Restored.1", name);
        }

        public DateTime GetCurrentDBTime()
        {
            // Returns the local clock of this process; no database is queried.
            return DateTime.Now;
        }

        #endregion

        #region Log on and passwords

        /// <summary>
        /// Finds the user by name and checks the password against the current one; a deactivated
        /// user or a wrong password throws.
        /// </summary>
        public IUser LogOn(string name, IEncodeString password)
        {
            // The checks run in order: missing user, then deactivation, then password. So a
            // deactivated user gets the deactivation error whatever password is given. The cast
            // holds because Wrap builds its instances through Func<TrsUser>.
            var user = (TrsUser)GetUser(name, false);
            if (user == null) throw new LogOnException(null, string.Format("The user '{0}' does not exist.", name));
            if (!user.IsActivated) throw new LogOnException(user, string.Format("The user '{0}' is deactivated.", name));
            if (!user.CheckPassword(password)) throw new WrongPasswordException(user);

            // The log-on date is stamped and saved only after every check passes, through the
            // found user's own repository. That user, not this object, is returned.
            user.DataModel.LastLogOnDate = DateTime.Now;
            user.DBUserGroupRepository.Update(user.DataModel);
            return user;
        }

        public bool CheckPassword(IEncodeString password)
        {
            var passwords = Passwords;
            // Only the newest entry is compared. Example: with EncryptedPassword "b,a", only a
            // password whose EncryptValue is "b" passes. An empty history or a null password gives
            // false.
            return passwords.Count > 0 && password != null && passwords[0] == password.EncryptValue;
        }

        /// <summary>
        /// Puts the new password in front of the history.
        /// </summary>
        public void ChangePassword(IEncodeString password)
        {
            // A null password throws at EncryptValue, after Password has already been set.
            Password = password;
            var passwords = Passwords;
            // Example: history "b,a" and new value "c" give "c,b,a"; nothing here trims older
            // entries. The change stays in the model until the model is saved, for example by
            // UpdateDb.
            passwords.Insert(0, password.EncryptValue);
            DataModel.EncryptedPassword = string.Join(",", passwords);
            DataModel.PasswordChangeDate = DateTime.Now;
        }

        public void UpdatePassword(long userId, string passwords)
        {
            // Writes the given password string for the given key straight to the repository; this
            // object's model is not changed.
            DBUserGroupRepository.UpdatePassword(userId, passwords);
        }

        /// <summary>
        /// A user name is letters, digits and the characters . _ - @ and space.
        /// </summary>
        public bool IsValidName(string name)
        {
            // In .NET regular expressions \w also matches Unicode letters, digits and underscore.
            // Example: "user.1@x" passes and "a/b" fails. InsertDb and UpdateDb reject names that
            // fail here.
            return !string.IsNullOrWhiteSpace(name) && Regex.IsMatch(name, @"^[\w.\-@ ]+$");
        }

        public bool IsEmailValid(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// A name may be given to a new account (user or group): not blank and none of the characters
        /// an account name cannot hold (" / \ [ ] : ; | = , + * ? &lt; &gt;). Its maximum length is a
        /// setting that the callers check.
        /// </summary>
        public bool IsValid(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny("\"/\\[]:;|=,+*?<>".ToCharArray()) < 0;
        }

        /// <summary>
        /// A name to log on with: a valid user name, optionally after "domain\", or an email
        /// address.
        /// </summary>
        public bool IsValidLogin(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            int domainSeparatorIndex = name.IndexOf('\\');
            return IsValid(domainSeparatorIndex < 0 ? name : name.Substring(domainSeparatorIndex + 1)) || IsEmailValid(name);
        }

        #endregion

        #region Privileges

        public bool IsAdmin()
        {
            // Admin when any AdminPrivileges flag is set in the privileges combined for ProductId.
            return GetCombinedPrivileges("DEFAULT", "", ProductId).GetPrivilegeFlag(typeof(AdminPrivileges)) != 0;
        }

        public IPrivileges GetCombinedPrivileges(string section, string name)
        {
            return GetCombinedPrivileges(section, name, ProductId);
        }

        /// <summary>
        /// The privileges of the user and its groups on a product, folded together; read once per
        /// product until RefreshPrivileges.
        /// </summary>
        public IPrivileges GetCombinedPrivileges(string section, string name, long productId)
        {
            lock (_lock)
            {
                // The cache key is the product ID only. The repository read and the fold both run
                // while the lock is held.
                if (!_privileges.TryGetValue(productId, out IPrivileges privileges))
                {
                    // Reads the privilege rows for this ID on the product; only the first table of
                    // the result is used.
                    DataSet dataSet = DBAclEntryRepository.GetPrivilege(ID, productId, Convert.ToInt32(ObjectType.Product), true);
                    privileges = FoldPrivileges(dataSet.Tables[0].Rows.Cast<DataRow>());
                    _privileges[productId] = privileges;
                }
                return privileges;
            }
        }

        public void RefreshPrivileges(long productId)
        {
            lock (_lock)
            {
                // Removal and reload are separate locked steps, so another thread may load the
                // entry in between; the reload then finds it cached.
                _privileges.Remove(productId);
            }
            GetCombinedPrivileges("DEFAULT", "", productId);
        }

        private static IPrivileges FoldPrivileges(IEnumerable<DataRow> rows)
        {
            // The first row is loaded alone, and each later row is combined into the running
            // result. Example: rows A, B, C give Combine(Combine(A, B), C). Each raw value goes
            // through PurifyAdminPrivilege first. With no rows an empty AdminPrivileges set is
            // returned, never null.
            IPrivileges privileges = null;
            var tmpPrivileges = new Privileges();
            foreach (DataRow row in rows)
            {
                var privilege = tmpPrivileges.PurifyAdminPrivilege(row["Privilege"]);
                privileges = privileges == null
                    ? tmpPrivileges.LoadPrivileges(typeof(AdminPrivileges), privilege)
                    : tmpPrivileges.CombinePrivilege(typeof(AdminPrivileges), privileges, tmpPrivileges.LoadPrivileges(typeof(AdminPrivileges), privilege));
            }
            return privileges ?? new Privileges(typeof(AdminPrivileges));
        }

        #endregion

        #region Relations

        /// <summary>
        /// The groups the user belongs to.
        /// </summary>
        public ArrayList GetRelations(bool getFromCached = true)
        {
            lock (_lock)
            {
                // Read again when nothing is cached or getFromCached is false. Each parent key
                // from the object tree becomes a UserGroup, and keys for which no group is found
                // are skipped.
                if (_groupList == null || !getFromCached)
                {
                    _groupList = new ArrayList();
                    foreach (long groupKey in DBObjectTreeRepository.GetParentbyChild(ID))
                    {
                        var group = GetUserGroupById(groupKey);
                        if (group != null) _groupList.Add(group);
                    }
                }
                // A shallow copy is returned, so callers can change the list without touching the
                // cache; the group objects themselves are shared.
                return (ArrayList)_groupList.Clone();
            }
        }

        public void AddRelation(ISecurityObject obj)
        {
            // Links the group as parent and this user as child. The cached group list is not
            // updated; only GetRelations(false) sees the change.
            DBObjectTreeRepository.AddNew(new VelvovoObjecttree()
            {
                ParentKey = obj.ID,
                ParentType = (int)ObjectType.UserGroup,
                ChildKey = ID,
                ChildType = (int)ObjectType.User,
                Info = string.Empty,
                ObjectStatus = 0
            });
            AuditAdministration(ID, "AuditTrail.User.AddedToGroup.2", Name, obj.Name);
        }

        public void RemoveRelation(ISecurityObject obj)
        {
            // The row to delete is identified by the child and parent keys only. As with
            // AddRelation, the cached group list is left as it was.
            DBObjectTreeRepository.DeleteDataObject(new VelvovoObjecttree()
            {
                ChildKey = ID,
                ParentKey = obj.ID
            });
            AuditAdministration(ID, "AuditTrail.User.RemovedFromGroup.2", Name, obj.Name);
        }

        #endregion

        #region Database

        public void InsertDb()
        {
            // The name check and the duplicate-name check run before anything is written.
            if (!IsValidName(Name)) throw new Exception("Invalid Name Format.");
            if (DBUserGroupRepository.FindUserByName(Name) != null) throw new Exception(string.Format("The user '{0}' already exists.", Name));
            // ID takes the key returned by AddNew before the audit, so the audit entry carries the
            // new key.
            ID = DBUserGroupRepository.AddNew(DataModel).Value;
            AuditAdministration(ID, "AuditTrail.User.Created.1", Name);
        }

        public void UpdateDb()
        {
            // Unlike InsertDb, this does not look for another user with the same name.
            if (!IsValidName(Name)) throw new Exception("Invalid Name Format.");
            DBUserGroupRepository.Update(DataModel);
            AuditAdministration(ID, "AuditTrail.User.Modified", Name);
        }

        public void DeleteDb()
        {
            DBUserGroupRepository.Delete(ID);
            AuditAdministration(ID, "AuditTrail.User.Removed.1", Name);
        }

        public VelvovoUsergroup Data2Object(DataRow row)
        {
            // Returns a new model built from the row; DataModel is not changed.
            return row.ConvertToModel<VelvovoUsergroup>();
        }

        #endregion

        #region Private methods

        private bool HasStatus(ObjectStatusCodes code)
        {
            // Tests one bit. A null Status counts as 0, so every flag reads false.
            return ((DataModel.Status ?? 0) & (long)code) != 0;
        }

        private void SetStatus(ObjectStatusCodes code, bool set)
        {
            // ORs the bit in to set it and ANDs its complement to clear it; other bits are kept.
            // Example: a Status with bits 4 and 2 set becomes 4 when bit 2 is cleared.
            DataModel.Status = set ? (DataModel.Status ?? 0) | (long)code : (DataModel.Status ?? 0) & ~(long)code;
        }

        private IUser Wrap(VelvovoUsergroup row)
        {
            if (row == null) return null;
            // The new instance starts with empty caches; only its model is replaced by the row.
            var user = GetCreateTrsUser();
            user.DataModel = row;
            return user;
        }

        private UserGroup GetUserGroupById(long groupKey)
        {
            // A new UserGroup from the factory performs the lookup; callers handle a null result.
            return GetUserGroup().GetUserGroup(groupKey);
        }

        private void AuditAdministration(long subjectId, string resourceId, params string[] args)
        {
            // The history entry is tied to the Administration area, with the resource key and its
            // format arguments.
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(subjectId, ActionRelatedTo.Administration, resourceId, args));
        }

        #endregion

        public override string ToString()
        {
            // Returns null when no name is set.
            return Name;
        }

        #region IDisposable

        public virtual void Dispose()
        {
            // Disposes only the repositories that were actually created. The factories are
            // cleared, so any later call that needs one throws NullReferenceException.
            _groupList = null;
            _userMapping = null;
            _dbUserGroupRepository?.Dispose();
            _dbObjectTreeRepository?.Dispose();
            _dbAclEntryRepository?.Dispose();
            GetCreateTrsUser = null;
            GetDBUserGroupRepository = null;
            GetDBObjectTreeRepository = null;
            GetDBAclEntryRepository = null;
            GetUserMapping = null;
            GetDBUserMappingRepository = null;
            GetUserGroup = null;
            GetServiceHelper = null;
        }

        #endregion
    }
}
