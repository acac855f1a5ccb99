/*
 * Adds privilege checks to ServerGrantedSubmission that look up the application's regional object
 * through CreateServerRegionalObject and then combine the caller's privileges. The IGrantedObject
 * members pass their arguments unchanged to the service returned by GrantedObject and return its
 * result.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    using System.Collections;
    using System.Data;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.Security.Interface;
    using VELTATIA.TRS.DB.Interface.Tables;

    public partial class ServerGrantedSubmission
    {
        /// <summary>
        /// As the overload taking the regional object, with the application's regional object looked
        /// up.
        /// </summary>
        public CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app, bool sortOnID, CollectionBase allSubs)
        {
            // app must not be null, because its ID is read for the lookup. Whatever the lookup
            // returns is passed on to the other overload.
            IRegionalObject regional = CreateServerRegionalObject().GetRegionalByApplicationID(app.ID);
            return GetSubmissionsWithCombinedPrivilge(regional, user, app, sortOnID, allSubs);
        }

        /// <summary>
        /// Whether the user, with the privileges of the groups it belongs to, holds the privilege on
        /// the submission (or, without a submission entry, on its application).
        /// </summary>
        public bool HasPrivilege(IUser user, long appid, long subid, AccessPrivileges privCode)
        {
            // Passing true adds the privileges of the groups the user belongs to into the data
            // set.
            DataSet dsPriv = GetAllPrivilgeDataSet(user, true, appid, subid);
            IRegionalObject regional = CreateServerRegionalObject().GetRegionalByApplicationID(appid);
            IPrivileges privileges = GetCombinedSubmissionPrivilege(regional, dsPriv, appid, subid, user);
            // A null combined result is treated as having no privilege, so the method returns
            // false instead of throwing.
            return privileges != null && privileges.GetPrivilege(privCode);
        }

        #region IGrantedObject: read through the granted-object service

        public IPrivileges GetGrantedPrivilege(IEnumerable rows)
        {
            return GrantedObject().GetGrantedPrivilege(rows);
        }

        public IPrivileges GetGrantedPrivilege(DataRowView[] rows)
        {
            return GrantedObject().GetGrantedPrivilege(rows);
        }

        public IPrivileges GetGrantedPrivilege(DataSet dsPriv, int objecttype, long objectkey, long userkey)
        {
            return GrantedObject().GetGrantedPrivilege(dsPriv, objecttype, objectkey, userkey);
        }

        /// <summary>
        /// Because of params, callers may pass any number of object types, or none. They reach the
        /// service as an array.
        /// </summary>
        public DataSet GetGrantedObjectDataSet(ISecurityObject secu, bool combined, long productId, params ObjectType[] objectTypes)
        {
            return GrantedObject().GetGrantedObjectDataSet(secu, combined, productId, objectTypes);
        }

        #endregion
    }
}
