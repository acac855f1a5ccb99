/*
 * Extends IRepository for VelvovoUsergroup, a single record type that serves for both users and
 * groups. It adds lookups by name, email and id, restore of deleted users, a password update,
 * counts, and report tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IUserGroupDBAccess : IRepository<VelvovoUsergroup>
    {
        void UpdatePassword( long userkey, string newPassword );
        /// <summary>
        /// includeDeletedUser defaults to false when omitted; FindAllUsers takes the same optional
        /// flag.
        /// </summary>
        VelvovoUsergroup FindUserByName( string name, bool includeDeletedUser = false );
        VelvovoUsergroup FindSsoUserByName( string name );
        /// <summary>
        /// Deleted users can be restored by name or by key; FindDeletedUserByName and
        /// FindDeletedUserGroupById look them up.
        /// </summary>
        void RestoreDeletedUser(string name);
        void RestoreDeletedUserById(long userKey);
        VelvovoUsergroup FindDeletedUserByName(string name);
        VelvovoUsergroup FindUserByEmail(string email);
        VelvovoUsergroup FindUserById(long id);
        VelvovoUsergroup FindUserGroupById(long id);
        VelvovoUsergroup FindDeletedUserGroupById(long id);
        VelvovoUsergroup GetUserName(long id);
        IList<VelvovoUsergroup> FindAllUsers(bool includeDeletedUser = false);
        IList<VelvovoUsergroup> FindAllDeletedUsers();
        VelvovoUsergroup FindGroupByName(string name);
        VelvovoUsergroup FindGroupById(long id);
        IList<VelvovoUsergroup> FindAllGroups();
        /// <summary>
        /// Takes a productId, not a user key.
        /// </summary>
        DataSet GetUserPrivileges(long productId);
        int GetUserCount();
        int GetGroupCount();
        /// <summary>
        /// The counts return an int, and each list or report query returns a single DataTable.
        /// </summary>
        DataTable GetAllUsersOrderById();
        DataTable GetAllGroupsOrderById();
        DataTable GetUserByNameForReport(string name);
        DataTable GetGroupByNameForReport(string name);
        DataTable GetAllUsersForReport();
        DataTable GetAllGroupsForReport();
        DataTable GetAllUsersAndGroupsForReport();
    }
}
