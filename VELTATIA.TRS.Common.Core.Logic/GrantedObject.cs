using System;
using System.Collections;
using System.Data;
using System.Linq;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Access granted on one object (application, submission, publication, ...) to a user or group,
    /// kept as access control entries; the privileges are access privilege flags.
    /// </summary>
    public class GrantedObject : IGrantedObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GrantedObject));

        [InjectionConstructor]
        public GrantedObject()
        {
        }

        /// <summary>
        /// Access to the object of the given type in the product, with the given privileges.
        /// </summary>
        public GrantedObject(long productId, ObjectType targetObjectType, IIdObject target, IPrivileges privileges)
        {
            ProductID = productId;
            TargetObjectType = targetObjectType;
            Object = target;
            Privileges = privileges;
        }

        [Dependency]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }

        public ObjectType TargetObjectType { get; set; }

        public virtual long ProductID { get; set; }

        public IIdObject Object { get; set; }

        public IPrivileges Privileges { get; set; } = new Privileges(typeof(AccessPrivileges));

        /// <summary>Stores an entry giving the security object this object's privileges.</summary>
        public void Grant(ISecurityObject user)
        {
            VelvovoAclentry aclEntry = new VelvovoAclentry
            {
                ProductKey = (int)ProductID,
                ObjectType = (int)TargetObjectType,
                ObjectKey = Object.ID,
                UserKey = user.ID,
                Privilege = Privileges.GetPrivilegeFlag(typeof(AccessPrivileges))
            };
            GetDBAclEntryRepository().AddNew(aclEntry);
        }

        /// <summary>Removes the entries of the security object on this object.</summary>
        public void Revoke(ISecurityObject user)
        {
            VelvovoAclentry aclEntry = new VelvovoAclentry
            {
                ObjectType = (int)TargetObjectType,
                ObjectKey = Object.ID,
                UserKey = user.ID
            };
            GetDBAclEntryRepository().DeleteDbObject(aclEntry);
        }

        /// <summary>
        /// The privileges of the entry rows taken together: a flag granted by any row is granted.
        /// Null when there are no rows.
        /// </summary>
        public IPrivileges GetGrantedPrivilege(IEnumerable rows)
        {
            long flags = 0;
            bool found = false;
            foreach (object item in rows)
            {
                object value = item is DataRow row ? row["Privilege"] : (item as DataRowView)?["Privilege"];
                if (value == null || value == DBNull.Value)
                    continue;
                flags |= Convert.ToInt64(value);
                found = true;
            }
            return found ? new Privileges(typeof(AccessPrivileges), flags) : null;
        }

        public IPrivileges GetGrantedPrivilege(DataRowView[] rows)
        {
            return GetGrantedPrivilege((IEnumerable)rows);
        }

        /// <summary>The privileges of the security object on the object, from the entry rows.</summary>
        public IPrivileges GetGrantedPrivilege(DataSet dsPriv, int objecttype, long objectkey, long userkey)
        {
            if (dsPriv == null || dsPriv.Tables.Count == 0)
                return null;
            DataRow[] rows = dsPriv.Tables[0].Select(string.Format("ObjectType = {0} AND ObjectKey = {1} AND UserKey = {2}", objecttype, objectkey, userkey));
            return GetGrantedPrivilege(rows);
        }

        /// <summary>
        /// The entries of the security object (with those of its groups when combined) on objects of the
        /// types, for the product.
        /// </summary>
        public DataSet GetGrantedObjectDataSet(ISecurityObject secu, bool combined, long productId, params ObjectType[] objectTypes)
        {
            bool isUser = secu is IUser;
            return GetDBAclEntryRepository().GetPrivilegeDataSet(secu.ID, isUser, combined, productId, objectTypes.Select(t => (int)t).ToArray());
        }

        public void Dispose()
        {
            Privileges?.Dispose();
        }
    }
}
