using System;
using System.Collections;
using System.Data;
using Unity;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// The groups the link manager lists and the product privilege an account has through them.
    /// </summary>
    [Serializable]
    public class VlmGroup : IdObject
    {
        [Dependency]
        public Func<IDBUserGroupRepository> GetDBUserGroupRepository { get; set; }

        [Dependency]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }

        [Dependency]
        public Func<UserGroup> CreateUserGroup { get; set; }

        [InjectionConstructor]
        public VlmGroup()
        {
        }

        public int GetVcmGroupCount()
        {
            return GetDBUserGroupRepository().GetGroupCount();
        }

        /// <summary>
        /// Every group, one UserGroup each.
        /// </summary>
        public ArrayList GetVcmGroup()
        {
            ArrayList groups = new ArrayList();
            foreach (var model in GetDBUserGroupRepository().FindAllGroups())
            {
                UserGroup group = CreateUserGroup();
                group.DataModel = model;
                groups.Add(group);
            }
            return groups;
        }

        /// <summary>
        /// The privilege bits on the product that the account's groups (relations of the given
        /// type) hold, together.
        /// </summary>
        public long GetGroupPrivilegeFromDb(long userKey, int type, long productKey)
        {
            long privilege = 0;
            IDBAclEntryRepository aclEntries = GetDBAclEntryRepository();
            foreach (DataRow group in GetDBUserGroupRepository().GetRelationUsers(userKey, type).Rows)
            {
                DataSet ds = aclEntries.GetAclEntryPrivilegeInfor(Convert.ToInt64(group["UserKey"]));
                if ((ds?.Tables.Count ?? 0) == 0)
                    continue;

                foreach (DataRow entry in ds.Tables[0].Rows)
                {
                    if (!entry.IsNull("ProductKey") && Convert.ToInt64(entry["ProductKey"]) == productKey && !entry.IsNull("Privilege"))
                    {
                        privilege |= Convert.ToInt64(entry["Privilege"]);
                    }
                }
            }
            return privilege;
        }

        public override void Dispose()
        {
            GetDBUserGroupRepository = null;
            GetDBAclEntryRepository = null;
            CreateUserGroup = null;
        }
    }
}
