using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Summary description for IGrantedObject.
    /// </summary>
    public interface IGrantedObject : IDisposable
    {
        /// <summary>
        /// Granted entry tying a target object and type to privileges.
        /// </summary>
        ObjectType TargetObjectType { get; set; }
        long ProductID { get; set; }
        IIdObject Object { get; set; }
        IPrivileges Privileges { get; set; }

        /// <summary>
        /// Grant and Revoke act for one security object at a time.
        /// </summary>
        void Grant(ISecurityObject user);
        void Revoke(ISecurityObject user);
        /// <summary>
        /// Three overloads read privileges from rows, row views or a DataSet filtered by type,
        /// object and user keys.
        /// </summary>
        IPrivileges GetGrantedPrivilege(IEnumerable rows);

        IPrivileges GetGrantedPrivilege(DataRowView[] rows);
        IPrivileges GetGrantedPrivilege(DataSet dsPriv, int objecttype, long objectkey, long userkey);
        /// <summary>
        /// objectTypes is params, so several object types can be fetched in one call.
        /// </summary>
        DataSet GetGrantedObjectDataSet(ISecurityObject secu, bool combined, long productId, params ObjectType[] objectTypes);
    }
}
