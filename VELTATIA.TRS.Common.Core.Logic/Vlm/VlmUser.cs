using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Logic.Base;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// The link manager's view of the accounts: users and groups of the user and group table,
    /// their passwords and status, and the product privileges their ACL entries grant.
    /// </summary>
    [Serializable]
    public class VlmUser : IdObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VlmUser));

        /// <summary>Name of the link manager's own product in velvovo_products.</summary>
        private const string VlmProductName = "VLM";

        [InjectionConstructor]
        public VlmUser() { }

        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        [Dependency]
        public Func<IDBUserGroupRepository> GetDBUserGroupRepository { get; set; }

        [Dependency]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }

        [Dependency]
        public Func<IDBObjectTreeRepository> GetDBObjectTreeRepository { get; set; }

        [Dependency]
        public Func<VlmProducts> CreateVcmProducts { get; set; }

        #region Users

        /// <summary>
        /// Every user, the deleted ones too, one TrsUser each.
        /// </summary>
        public ArrayList GetVlmUser()
        {
            ArrayList users = new ArrayList();
            foreach (VelvovoUsergroup model in GetDBUserGroupRepository().FindAllUsers(true))
            {
                TrsUser user = CreateTrsUser();
                user.DataModel = model;
                users.Add(user);
            }
            return users;
        }

        public int GetVlmUserCount()
        {
            return GetVlmUser().Count;
        }

        /// <summary>
        /// The user with the key; null when there is none.
        /// </summary>
        public IUser GetVlmUser(long userKey)
        {
            return CreateTrsUser().GetUser(userKey, false);
        }

        /// <summary>
        /// The user with the name; null when there is none.
        /// </summary>
        public IUser GetVlmUser(string userName)
        {
            return CreateTrsUser().GetUser(userName, false);
        }

        /// <summary>
        /// The name of the user or group with the key; empty when there is none.
        /// </summary>
        public string GetUserName(long userKey)
        {
            return GetDBUserGroupRepository().FindUserGroupById(userKey)?.UserName ?? string.Empty;
        }

        /// <summary>
        /// Whether the account was made for the link manager itself: it holds privileges on the
        /// link manager's product.
        /// </summary>
        public bool IsVlmStandAloneID(long userKey)
        {
            long productKey = CreateVcmProducts().GetProductKey(VlmProductName, string.Empty);
            return productKey > 0 && HasProductEntry(userKey, productKey);
        }

        /// <summary>
        /// Whether a group the user belongs to holds privileges on the link manager's product.
        /// </summary>
        public bool IsParentsInVlm(long userKey)
        {
            long productKey = CreateVcmProducts().GetProductKey(VlmProductName, string.Empty);
            if (productKey < 1) return false;

            foreach (long groupKey in GetDBObjectTreeRepository().GetParentbyChild(userKey))
            {
                if (HasProductEntry(groupKey, productKey)) return true;
            }
            return false;
        }

        /// <summary>
        /// Whether the group holds a system account (the built-in administrator).
        /// </summary>
        public bool IsAdminUserIncluded(long groupKey)
        {
            IDBUserGroupRepository users = GetDBUserGroupRepository();
            foreach (long childKey in GetDBObjectTreeRepository().GetChildrenbyParent(groupKey))
            {
                if (users.FindUserById(childKey)?.IsSystem == 1) return true;
            }
            return false;
        }

        public void UpdateDb(IUser user)
        {
            user.UpdateDb();
        }

        #endregion Users

        #region Passwords

        /// <summary>
        /// The user's current (stored, encrypted) password; empty when the user or its password
        /// is missing.
        /// </summary>
        public string GetVlmUserPasswords(long userKey)
        {
            VelvovoUsergroup model = GetDBUserGroupRepository().FindUserById(userKey);
            if (string.IsNullOrEmpty(model?.EncryptedPassword)) return string.Empty;
            return model.EncryptedPassword.Split(',')[0];
        }

        /// <summary>
        /// Sets the user's status and, when one is given, puts the new (encrypted) password in
        /// front of the password history.
        /// </summary>
        public bool UpdateUserStatusAndPasswordInDb(long userKey, int status, string newPassword)
        {
            IDBUserGroupRepository repository = GetDBUserGroupRepository();
            VelvovoUsergroup model = repository.FindUserById(userKey);
            if (model == null) return false;

            model.Status = status;
            if (!string.IsNullOrEmpty(newPassword))
            {
                model.EncryptedPassword = string.IsNullOrEmpty(model.EncryptedPassword) ? newPassword : newPassword + "," + model.EncryptedPassword;
                model.PasswordChangeDate = DateTime.Now;
            }
            repository.Update(model);
            return true;
        }

        /// <summary>
        /// Checks a user's (stored form of the) password. Returns { confirmed, user name,
        /// privilege on the product, user key, user category, status, date the password last
        /// changed }; an unknown user gives { false, "", 0, 0, 0, 0, DateTime.MinValue }.
        /// </summary>
        public ArrayList ConfirmPasswordFromDb(string userID, string password, long productKey)
        {
            VelvovoUsergroup model = GetDBUserGroupRepository().FindUserByName(userID);
            if (model == null)
            {
                return new ArrayList { false, string.Empty, 0L, 0L, 0, 0, DateTime.MinValue };
            }

            string current = string.IsNullOrEmpty(model.EncryptedPassword) ? string.Empty : model.EncryptedPassword.Split(',')[0];
            bool confirmed = !string.IsNullOrEmpty(password) && current == password;
            if (!confirmed && Log.IsInfoEnabled) Log.InfoFormat("Password of {0} not confirmed", userID);

            return new ArrayList
            {
                confirmed,
                model.UserName,
                GetPrivilegeFromAclEntry(model.UserKey, productKey),
                model.UserKey,
                model.UserCategory ?? 0,
                (int)(model.Status ?? 0),
                model.PasswordChangeDate ?? DateTime.MinValue
            };
        }

        #endregion Passwords

        #region User group info

        /// <summary>
        /// The privilege bits the account's own ACL entries grant on the product.
        /// </summary>
        public long GetPrivilegeFromAclEntry(long userKey, long productKey)
        {
            long privilege = 0;
            foreach (DataRow entry in GetAclEntries(userKey))
            {
                if (IsProductEntry(entry, productKey) && !entry.IsNull("Privilege"))
                {
                    privilege |= Convert.ToInt64(entry["Privilege"]);
                }
            }
            return privilege;
        }

        /// <summary>
        /// The privilege and the product of the account's product-wide ACL entry, the link
        /// manager's working product (WorkDomain) first; 0 and 0 when it has none.
        /// </summary>
        public void GetProductKeyAndPrivilege(long userKey, out long privilege, out long productKey)
        {
            privilege = 0;
            productKey = 0;
            foreach (DataRow entry in GetAclEntries(userKey))
            {
                if (entry.IsNull("ProductKey")) continue;
                long entryProduct = Convert.ToInt64(entry["ProductKey"]);
                if (productKey != 0 && entryProduct != (long)WorkDomain.eCTDXpress) continue;

                productKey = entryProduct;
                privilege = entry.IsNull("Privilege") ? 0 : Convert.ToInt64(entry["Privilege"]);
                if (entryProduct == (long)WorkDomain.eCTDXpress) break;
            }
        }

        /// <summary>
        /// The key of the user (type 1) or group (type 2) with the name; 0 when there is none.
        /// </summary>
        public long IsExistUserGroupInfo(int type, string name)
        {
            IDBUserGroupRepository repository = GetDBUserGroupRepository();
            VelvovoUsergroup model = type == (int)UserCategory.UserGroup ? repository.FindGroupByName(name) : repository.FindUserByName(name);
            return model?.UserKey ?? 0;
        }

        /// <summary>
        /// Stores a new user or group with its privilege on the working product.
        /// </summary>
        public bool InsertUserGroupInfo(VelvovoUsergroup userGroup, long privilege)
        {
            long? key = GetDBUserGroupRepository().AddNew(userGroup);
            if (!(key > 0)) return false;

            userGroup.UserKey = key.Value;
            SetPrivilege(key.Value, (long)WorkDomain.eCTDXpress, privilege);
            return true;
        }

        /// <summary>
        /// Stores the changed user or group and its privilege on the product.
        /// </summary>
        public bool UpdateUserGroupInfo(VelvovoUsergroup userGroup, string privilegeDescription, long privilege, int productID, long workUserKey)
        {
            GetDBUserGroupRepository().Update(userGroup);
            SetPrivilege(userGroup.UserKey, productID, privilege);
            Log.DebugFormat("{0} {1} given privilege {2} ({3}) by {4}", userGroup.UserName, userGroup.UserKey, privilege, privilegeDescription, workUserKey);
            return true;
        }

        /// <summary>
        /// Deletes a user or group and takes it out of every group membership. The system
        /// accounts and the current user cannot be removed.
        /// </summary>
        public bool RemoveOneUserGroup(string curUserName, VelvovoUsergroup userGroup)
        {
            IDBUserGroupRepository repository = GetDBUserGroupRepository();
            VelvovoUsergroup stored = repository.FindUserGroupById(userGroup.UserKey);
            if (stored == null || stored.IsSystem == 1) return false;
            if (string.Equals(stored.UserName, curUserName, StringComparison.OrdinalIgnoreCase)) return false;

            IDBObjectTreeRepository objectTree = GetDBObjectTreeRepository();
            var relations = new List<long>(objectTree.GetObjectKeysbyChild(stored.UserKey));
            relations.AddRange(objectTree.GetObjectKeysbyParent(stored.UserKey));
            foreach (long objectKey in relations)
            {
                objectTree.Delete(objectKey);
            }
            repository.Delete(stored.UserKey);
            return true;
        }

        #endregion User group info

        private DataRowCollection GetAclEntries(long userKey)
        {
            DataSet ds = GetDBAclEntryRepository().GetAclEntryPrivilegeInfor(userKey);
            return (ds?.Tables.Count ?? 0) == 0 ? new DataTable().Rows : ds.Tables[0].Rows;
        }

        private bool HasProductEntry(long userKey, long productKey)
        {
            foreach (DataRow entry in GetAclEntries(userKey))
            {
                if (IsProductEntry(entry, productKey)) return true;
            }
            return false;
        }

        private static bool IsProductEntry(DataRow entry, long productKey)
        {
            return !entry.IsNull("ProductKey") && Convert.ToInt64(entry["ProductKey"]) == productKey;
        }

        /// <summary>
        /// Writes the privilege into the account's product-wide entry for the product, adding the
        /// entry when there is none.
        /// </summary>
        private void SetPrivilege(long userKey, long productKey, long privilege)
        {
            IDBAclEntryRepository aclEntries = GetDBAclEntryRepository();
            foreach (DataRow entry in GetAclEntries(userKey))
            {
                if (!IsProductEntry(entry, productKey) || entry.IsNull("ObjectType") || Convert.ToInt32(entry["ObjectType"]) != (int)ObjectType.Product) continue;

                aclEntries.Update(new VelvovoAclentry
                {
                    AclEntryKey = Convert.ToInt64(entry["AclEntryKey"]),
                    ObjectKey = productKey,
                    ObjectType = (int)ObjectType.Product,
                    UserKey = userKey,
                    Privilege = privilege,
                    ProductKey = (int)productKey
                });
                return;
            }
            aclEntries.AddNew(new VelvovoAclentry
            {
                ObjectKey = productKey,
                ObjectType = (int)ObjectType.Product,
                UserKey = userKey,
                Privilege = privilege,
                ProductKey = (int)productKey
            });
        }

        public override void Dispose()
        {
            CreateTrsUser = null;
            GetDBUserGroupRepository = null;
            GetDBAclEntryRepository = null;
            GetDBObjectTreeRepository = null;
            CreateVcmProducts = null;
        }
    }
}
