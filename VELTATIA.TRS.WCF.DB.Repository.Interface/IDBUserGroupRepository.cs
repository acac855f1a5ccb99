/*
 * Declares user and group data access on the generic repository for VelvovoUsergroup, the one
 * model type used for both users and groups. Lookups go by name, email or id, with separate
 * methods for deleted users and for FindSsoUserByName. Counts, licence and privilege queries and
 * report tables complete the set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBUserGroupRepository : IDBAccess, IDisposable, IRepository<VelvovoUsergroup>
    {
        /// <summary>
        /// Callers that omit includeDeletedUser pass false.
        /// </summary>
        VelvovoUsergroup FindUserByName(string name, bool includeDeletedUser = false);
        VelvovoUsergroup FindDeletedUserByName(string name);
        /// <summary>
        /// Restoring comes in two forms: by name here and by user key below.
        /// </summary>
        void RestoreDeletedUser(string name);
        void RestoreDeletedUserById(long userKey);
        VelvovoUsergroup FindUserByEmail(string email);
        VelvovoUsergroup FindUserById(long id);
        VelvovoUsergroup FindUserGroupById(long id);
        VelvovoUsergroup GetUserName(long id);
        /// <summary>
        /// Callers that omit isIncludeDelete pass false.
        /// </summary>
        IList<VelvovoUsergroup> FindAllUsers(bool isIncludeDelete = false);
        VelvovoUsergroup FindGroupByName(string name);
        VelvovoUsergroup FindGroupById(long id);
        IList<VelvovoUsergroup> FindAllGroups();
        void UpdatePassword(long userKey, string newPassword);
        DataTable GetRelationUsers(long userId, int type);
        DataSet GetLicense(long productId, bool isCombined);
        DataSet GetUserPrivileges(long productId);
        int GetUserCount();
        int GetGroupCount();
        DataTable GetAllUsersOrderById();
        DataTable GetAllGroupsOrderById();
        DataTable GetUserByNameForReport(string name);
        DataTable GetGroupByNameForReport(string name);
        DataTable GetAllUsersForReport();
        DataTable GetAllGroupsForReport();
        DataTable GetAllUsersAndGroupsForReport();
        VelvovoUsergroup FindSsoUserByName(string name);
        IList<VelvovoUsergroup> FindAllDeletedUsers();
        VelvovoUsergroup FindDeletedUserGroupById(long id);
    }
}
