/*
 * Wraps one user-group row (DataModel) and maps the IGroup members onto its columns. Database work
 * goes through three repositories, each resolved lazily from a factory delegate that the container
 * injects. Membership is read through GetRelations, which caches it under a lock. Privileges are
 * merged from ACL rows into one IPrivileges. Lookups build new, fully injected UserGroup instances
 * through GetCreateUserGroup and then swap in the found row. Inserts, updates, deletes, membership
 * changes and privilege saves each write audit entries through the service helper. Dispose
 * disposes the repositories already resolved and drops every delegate.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.At.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// Class describing a trs group asset
    /// </summary>
    public class UserGroup : IGroup, IWCFObject<VelvovoUsergroup>
    {
        #region fields

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cached member list filled by GetRelations; null means it is not loaded yet, and callers
        /// only ever get a clone of it.
        /// </summary>
        private ArrayList _groupList;
        /// <summary>
        /// Held by GetRelations while it reads or rebuilds _groupList, so concurrent calls on one
        /// instance do not interleave the rebuild.
        /// </summary>
        private object _lock = "";

        #endregion fields

        /// <summary>
        /// Every property reads and writes this row directly; the lookup methods replace it as a
        /// whole with the row they found.
        /// </summary>
        public VelvovoUsergroup DataModel { get; set; } = new VelvovoUsergroup();

        /// <summary>
        /// Empty constructor 
        /// For use of IoC initializer
        /// </summary>
        [InjectionConstructor]
        public UserGroup()
        {
            // Defaults give a non-system group whose Status 0 has no flag bits set (activated, MFA
            // not required), typed as UserGroup so that MFARequired works.
            DataModel.IsSystem = 0;
            DataModel.Status = 0;
            DataModel.Type = Convert.ToInt32(ObjectType.UserGroup);
        }

        #region dependencies

        /// <summary>
        /// Container factory that yields a new UserGroup with its own dependencies; the lookup
        /// methods build their results through it.
        /// </summary>
        [Dependency]
        public Func<UserGroup> GetCreateUserGroup { get; set; }

        /// <summary>
        /// Builds through the factory and sets only the system flag; invoking the factory when it
        /// is null (not injected, or after Dispose) throws NullReferenceException.
        /// </summary>
        public UserGroup CreateUserGroup1Parameter(bool isSystem)
        {
            UserGroup userGroup = GetCreateUserGroup();
            userGroup.DataModel.IsSystem = isSystem ? 1 : 0;
            return userGroup;
        }

        [Dependency]
        public Func<IDBUserGroupRepository> GetDBUserGroupRepository { get; set; }
        IDBUserGroupRepository _dbUserGroupRepository;
        /// <summary>
        /// Resolves the repository on first use and keeps it; if no factory was injected it stays
        /// null, so callers then fail with NullReferenceException.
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
        /// Same lazy, resolve-once pattern as DBUserGroupRepository.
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
        /// Same lazy, resolve-once pattern as DBUserGroupRepository.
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
        /// Supplies the audit trail service and the login service; it is invoked again on every use
        /// rather than cached.
        /// </summary>
        [Dependency]
        public Func<Core.Interface.IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Each call yields a new TrsUser, used both for name validation and as the wrapper for
        /// each member row.
        /// </summary>
        [Dependency]
        public Func<TrsUser> GetTrsUser { get; set; }

        #endregion dependencies


        /// <summary>
        /// Gets a value indicating whether this instance is system.
        /// </summary>
        /// <value><c>true</c> if this instance is system; otherwise, <c>false</c>.</value>
        public bool IsSystem
        {
            get
            {
                // Only the value 1 counts as system; 0 or any other value reads as false.
                return DataModel.IsSystem == 1;
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public int Status
        {
            get
            {
                // A null Status column reads as 0.
                return (int)(DataModel.Status ?? 0);
            }
            set
            {
                DataModel.Status = value;
            }
        }

        /// <summary>
        /// Gets the name of object.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return DataModel.UserName;
            }

            set
            {
                DataModel.UserName = value;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return DataModel.Description;
            }
            set
            {
                DataModel.Description = value;
            }
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public long ID
        {
            get
            {
                // ID is the UserKey column; InsertDb sets it from the key that the repository
                // returns.
                return DataModel.UserKey;
            }
            set
            {
                DataModel.UserKey = value;
            }
        }

        /// <summary>
        /// Gets the effective privillages.
        /// </summary>
        /// <returns></returns>
        public IPrivileges GetPrivileges()
        {            
            // Reads every ACL row for this group's key, not scoped to one product, and merges them
            // through the private overload.
            DataSet dataSet = DBAclEntryRepository.GetPrivilegeByUserkey(ID, false);
            Interface.IPrivileges privileges = GetPrivileges(dataSet.Tables[0].Rows.Cast<System.Data.DataRow>());
            if (privileges == null) privileges = new Privileges(typeof(AdminPrivileges));

            return privileges;
        }


        /// <summary>
        /// Gets the effective privillages.
        /// </summary>
        /// <param name="pid">The pid.</param>
        /// <returns></returns>
        public IPrivileges GetPrivileges(long pid)
        {
            // Product-scoped variant: only ACL rows for this group on the product key pid with
            // object type Product are merged.
            DataSet dataSet = DBAclEntryRepository.GetPrivilege(ID, pid, Convert.ToInt32(ObjectType.Product), false);
            IPrivileges privileges = GetPrivileges(dataSet.Tables[0].Rows.Cast<System.Data.DataRow>());
            if (privileges == null) privileges = new Privileges(typeof(AdminPrivileges));

            return privileges;
        }

        /// <summary>
        /// Saves the privileges.
        /// </summary>
        /// <param name="priv">The priv.</param>
        /// <param name="pid">The pid.</param>
        /// <param name="pName">Name of the p.</param>
        public void SavePrivileges(Interface.IPrivileges priv, long pid, string pName)
        {
            //DBAclEntry

            var velvovoAclentry = new VelvovoAclentry
            {
                ObjectKey = pid,
                ObjectType = Convert.ToInt32(ObjectType.Product),
                Privilege = priv == null ? 0 : priv.GetPrivilegeFlag(typeof(AdminPrivileges)),
                ProductKey = (int)pid,
                UserKey = ID
            };
            // Always adds a new ACL row; a null priv is stored as privilege flag 0, and ProductKey
            // takes pid narrowed to int, so pid is expected to fit in int range.
            DBAclEntryRepository.AddNew(velvovoAclentry);
            // The rename is case-insensitive and affects only the audit text below, not the stored
            // entry.
            if (pName.Equals(System.Enum.GetName(typeof(TrsProducts), TrsProducts.AdministrationShell), StringComparison.InvariantCultureIgnoreCase)) pName = "Administration";

            // The entry is keyed to the group and records the logged-in user's name, the product
            // name and the group name.
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(ID, ActionRelatedTo.Administration, "AuditTrail.Group.AdministrationPrivilegesModified.2", new string[] { GetServiceHelper().LoginService.User.Name, pName, this.Name }));
        }


        /// <summary>
        /// Determines whether [is related].
        /// query the related object to groups
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// true if object is a member of the object
        /// </returns>
        public bool IsRelated(string obj)
        {
            // Matching ignores case by lowering both sides, so "ADMIN" matches "admin"; it uses
            // the cached member list, and a null obj throws.
            var objLower = obj.ToLower();
            foreach (IUser entry in GetRelations())
            {
                if (entry.Name.ToLower() == objLower) return true;
            }
            return false;
        }



        /// <summary>
        /// Gets the relations.
        /// </summary>
        /// <returns>ArrayList</returns>
        public ArrayList GetRelations(bool getFromCached = true)
        {
            lock (_lock)
            {
                // The list is rebuilt when nothing is cached or when the caller passes
                // getFromCached false. AddRelation and RemoveRelation do not touch this cache, so
                // pass false to see their effect.
                if (_groupList == null || !getFromCached)
                {
                    _groupList = new ArrayList();
                    var dt = DBUserGroupRepository.GetRelationUsers(ID, Convert.ToInt32(ObjectType.UserGroup));

                    foreach (DataRow row in dt.Rows)
                    {
                        // Both branches do the same thing: every row, whatever its Type, becomes a
                        // fresh TrsUser holding the row's data.
                        if (Convert.ToInt32(row["Type"]) == Convert.ToInt32(ObjectType.User))
                        {
                            var trsUser = GetTrsUser();
                            trsUser.DataModel = trsUser.Data2Object(row);
                            _groupList.Add(trsUser);
                        }
                        else
                        {
                            var newTrsUser = GetTrsUser();
                            newTrsUser.DataModel = newTrsUser.Data2Object(row);
                            _groupList.Add(newTrsUser);
                        }
                    }
                }
                // ArrayList.Clone is shallow, so callers can change the returned list without
                // changing the cache, but the TrsUser objects are shared.
                return (ArrayList)_groupList.Clone();
            }
        }



        /// <summary>
        /// Adds the relation.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public void AddRelation(ISecurityObject obj)
        {
            var serviceHelper = GetServiceHelper();
            var objectTree = new VelvovoObjecttree()
            {
                ParentKey = ID,
                ParentType = (int)ObjectType.UserGroup,
                ChildKey = obj.ID,
                ChildType = (int)ObjectType.User,
                Info = string.Empty,
                ObjectStatus = 0
            };
            
            // Writes one link row with this group as parent and obj as a child of type User. No
            // check for an existing link is made here.
            DBObjectTreeRepository.AddNew(objectTree);

            // Two audit entries follow, one keyed to the group and one to the member, both naming
            // the member and the group.
            serviceHelper.AuditTrailService.Audit(new TrsHistory(ID, ActionRelatedTo.Administration, "AuditTrail.Group.UserAdded.2",                
                new string[] { obj.Name, this.Name }
                ));

            serviceHelper.AuditTrailService.Audit(new TrsHistory(obj.ID, ActionRelatedTo.Administration, "AuditTrail.User.AddedToGroup.2",
                 new string[] { obj.Name, this.Name } ));
        }



        /// <summary>
        /// Removes the relation.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public void RemoveRelation(ISecurityObject obj)
        {
            var serviceHelper = GetServiceHelper();
            var objectTree = new VelvovoObjecttree()
            {
                ChildKey = obj.ID,
                ParentKey = ID
            };
            // The delete is identified only by child and parent keys, and the two audit entries
            // mirror those of AddRelation.
            DBObjectTreeRepository.DeleteDataObject(objectTree);

            serviceHelper.AuditTrailService.Audit(new TrsHistory(ID, ActionRelatedTo.Administration, "AuditTrail.Group.UserRemoved.2", new string[] { obj.Name, this.Name }));

            serviceHelper.AuditTrailService.Audit(new TrsHistory(obj.ID, ActionRelatedTo.Administration, "AuditTrail.User.RemovedFromGroup.2", new string[] { obj.Name, this.Name} ));
        }

        /// <summary>
        /// Inserts the group in to database.
        /// </summary>
        public void InsertDb()
        {
            var serviceHelper = GetServiceHelper();
            var user = GetTrsUser();
            // When this validator accepts the name, the group is inserted and audited. Otherwise
            // TrsUser.IsValidName decides: if it accepts, the group is inserted without audit
            // entries, and if it rejects, "Invalid Name Format." is thrown.
            var isValid = new Validator().IsValid(Name, "\\w+");
            if (!isValid)
            {
                if (user.IsValidName(Name))
                {
                    // The duplicate check is a lookup by name before the insert, and it throws a
                    // plain Exception naming the group.
                    if (this.GetUserGroup(Name) != null) throw new Exception(string.Format("The group '{0}' already exists.", Name));
                    this.ID = DBUserGroupRepository.AddNew(DataModel).Value;
                }
                else
                {
                    throw new Exception("Invalid Name Format.");
                }
            }
            else
            {
                if (this.GetUserGroup(Name) != null) throw new Exception(string.Format("The group '{0}' already exists.", Name));
                this.ID = DBUserGroupRepository.AddNew(DataModel).Value;

                // The first entry is keyed to the new group and the second to the logged-in user
                // who created it.
                serviceHelper.AuditTrailService.Audit(new TrsHistory(ID, ActionRelatedTo.Administration, "AuditTrail.Group.Created.2",
                    new string[] { Name, serviceHelper.LoginService.User.Name }));

                serviceHelper.AuditTrailService.Audit(new TrsHistory(serviceHelper.LoginService.User.ID, ActionRelatedTo.Administration, "AuditTrail.Group.Created.1", new string[] { Name }));
            }
        }

        /// <summary>
        /// Updates the database.
        /// </summary>
        public void UpdateDb()
        {
            var serviceHelper = GetServiceHelper();
            var user = GetTrsUser();
            // Only TrsUser.IsValidName is applied here; no duplicate-name check is made before the
            // row is written.
            if (!user.IsValidName(Name)) throw new Exception("Invalid Name Format.");
            DBUserGroupRepository.Update(DataModel);

            // The single entry is keyed to the logged-in user, not to the group.
            serviceHelper.AuditTrailService.Audit(new TrsHistory(serviceHelper.LoginService.User.ID, ActionRelatedTo.Administration, "AuditTrail.User.Modified", new string[] { "Updated Group" }));
        }

        /// <summary>
        /// Deletes the group.
        /// </summary>
        public void DeleteDb()
        {
            var serviceHelper = GetServiceHelper();
            // Deletes by ID, then writes the same message key twice: once against the group's key
            // and once against the logged-in user.
            DBUserGroupRepository.Delete(ID);

            serviceHelper.AuditTrailService.Audit(new TrsHistory(ID, ActionRelatedTo.Administration, "AuditTrail.Group.Removed.1", new string[] { Name }));

            serviceHelper.AuditTrailService.Audit(new TrsHistory(serviceHelper.LoginService.User.ID, ActionRelatedTo.Administration, "AuditTrail.Group.Removed.1", new string[] { Name }));
        }

        #region IWCFObject

        /// <summary>
        /// Converts the specified row to object.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>
        /// </returns>
        public VelvovoUsergroup Data2Object(DataRow row)
        {
            // Maps the row's columns onto a new VelvovoUsergroup through the ConvertToModel
            // extension.
            return row.ConvertToModel<VelvovoUsergroup>();
        }
        #endregion IWCFObject

        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetUserGroups()
        {
            var groupArray = new ArrayList();
            // Each group row is wrapped in a new UserGroup that carries its own injected
            // dependencies.
            // The DB access gives null, not an empty list, when there is no group.
            var groups = DBUserGroupRepository.FindAllGroups() ?? new List<VelvovoUsergroup>();
            foreach (var group in groups)
            {
                // The IsSystem value passed in is then overwritten anyway, because the whole row
                // replaces DataModel on the next line.
                var usergroup = CreateUserGroup1Parameter(group.IsSystem == 1);
                usergroup.DataModel = group;
                groupArray.Add(usergroup);
            }
            return groupArray;
        }

        /// <summary>
        /// Gets the group.
        /// </summary>
        /// <param name="GroupID">The group identifier.</param>
        /// <returns></returns>
        public UserGroup GetUserGroup(long GroupID)
        {
            // Returns null when no group has this ID; otherwise a new injected UserGroup carrying
            // the found row.
            var velvovoUserGroup = DBUserGroupRepository.FindGroupById(GroupID);
            if (velvovoUserGroup == null) return null;

            var userGroup = CreateUserGroup1Parameter(velvovoUserGroup.IsSystem == 1);
            userGroup.DataModel = velvovoUserGroup;
            return userGroup;
        }

        /// <summary>
        /// Gets the group.
        /// </summary>
        /// <param name="GroupName">Name of the group.</param>
        /// <returns></returns>
        public UserGroup GetUserGroup(string GroupName)
        {
            // Returns null when no group has this name; InsertDb relies on that null for its
            // duplicate check.
            var velvovoUserGroup = DBUserGroupRepository.FindGroupByName(GroupName);
            if (velvovoUserGroup == null) return null;

            var userGroup = CreateUserGroup1Parameter(velvovoUserGroup.IsSystem == 1);
            userGroup.DataModel = velvovoUserGroup;
            return userGroup;
        }

        #region Private private methods

        /// <summary>
        /// Gets the effective privillages.
        /// </summary>
        /// <param name="rows">The factory.</param>
        /// <returns></returns>
        private IPrivileges GetPrivileges(IEnumerable<DataRow> rows)
        {
            // The first row's privilege is loaded directly, and each later row is loaded and
            // merged into the running result with CombinePrivilege. For two rows A and B the
            // result is Combine(Load(A), Load(B)). Each raw value is passed through
            // PurifyAdminPrivilege first.
            IPrivileges privileges = null;
            var tmpPrivileges = new Privileges();
            foreach (DataRow row in rows)
            {
                var privilege = tmpPrivileges.PurifyAdminPrivilege(row["Privilege"]);
                if (privileges == null)
                    privileges = tmpPrivileges.LoadPrivileges(typeof(AdminPrivileges), privilege);
                else
                    privileges = tmpPrivileges.CombinePrivilege(typeof(AdminPrivileges), privileges,
                        tmpPrivileges.LoadPrivileges(typeof(AdminPrivileges), privilege));
            }

            // With no rows at all, an empty AdminPrivileges set is returned, so this method never
            // returns null.
            if (privileges == null)
            {
                privileges = new Privileges(typeof(AdminPrivileges));
            }

            return privileges;
        }

        #endregion Private private methods

        #region Overriden base class implementations

        /// <summary>
        ///  toString
        /// </summary>
        /// <returns>string as group name</returns>
        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Properties

    

        /// <summary>
        /// Determines whether this instance is activated.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is activated; otherwise, <c>false</c>.
        /// </returns>
        public bool IsActivated
        {
            get
            {
                // The Activation bit marks a deactivated group, so the test is inverted: Status 0
                // reads as activated, and a null Status also reads as activated because the lifted
                // comparison is false.
                return !((DataModel.Status & (long)ObjectStatusCodes.Activation) > 0);
            }
            set
            {
                if (value)
                    DataModel.Status &= ~(long)ObjectStatusCodes.Activation;
                else
                    DataModel.Status |= (long)ObjectStatusCodes.Activation;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [MFA required].
        /// </summary>
        /// <value><c>true</c> if [MFA required]; otherwise, <c>false</c>.</value>
        public bool MFARequired
        {
            // True only for rows of type UserGroup that have the MFARequired bit set.
            get { return (DataModel.Type == (int)ObjectType.UserGroup) && ((DataModel.Status & (long)ObjectStatusCodes.MFARequired) > 0); }
            set
            {
                // Changes are ignored for system groups and for rows of any other type, so setting
                // the value on them has no effect.
                if (DataModel.Type != (int)ObjectType.UserGroup || IsSystem == true)
                    return;

                if (value == false)
                    DataModel.Status = DataModel.Status & ~(long)ObjectStatusCodes.MFARequired;
                else
                    DataModel.Status = DataModel.Status|(long)ObjectStatusCodes.MFARequired;

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [MFA registered].
        /// </summary>
        /// <value><c>true</c> if [MFA registered]; otherwise, <c>false</c>.</value>
        public bool MFARegistered
        {
            // The double negation leaves the value unchanged. The result is true only when the row
            // is not system, its category is not Local, its type is not UserGroup, and the
            // MFARegistered bit is set.
            get { return  !!(!IsSystem && DataModel.UserCategory != (int)VelvovoUsergroup.UserCategories.Local && DataModel.Type != (int)ObjectType.UserGroup && ((DataModel.Status & (long)ObjectStatusCodes.MFARegistered) > 0)); }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Drops the cache and disposes only the repositories already resolved, then nulls every
        /// factory delegate. Any later call that invokes one of these delegates throws
        /// NullReferenceException.
        /// </summary>
        public virtual void Dispose()
        {

            _groupList = null;

            GetCreateUserGroup = null;

            _dbUserGroupRepository?.Dispose();
            GetDBUserGroupRepository = null;

            _dbObjectTreeRepository?.Dispose();
            GetDBObjectTreeRepository = null;

            _dbAclEntryRepository?.Dispose();
            GetDBAclEntryRepository = null;

            GetServiceHelper = null;

            GetTrsUser = null;
        }
        #endregion
    }
}
