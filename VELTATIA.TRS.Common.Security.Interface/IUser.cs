/*
 * Contract for a user security object covering profile fields, password handling, privilege lookup
 * and persistence. Single-user lookups take a getFromCached flag, except GetUser(long), which has
 * none. Combined privileges are asked for by section and name, optionally for a given product id.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface IUser : ISecurityObject
    {
        VelvovoUsergroup DataModel { get; set; }

        string Domain { get; set; }

        string FederatedUser { get; set; }

        string SsoProfile { get; set; }

        UserType UserType { get; set; }

        int Status { get; set; }

        bool IsActivated { get; set; }

        bool IsSystem { get; }

        bool ForceChangePassword { get; set; }

        bool PasswordNeverExpires { get; set; }

        /// <summary>
        /// Password is an IEncodeString, and CheckPassword and ChangePassword take that same
        /// encoded type rather than plain text.
        /// </summary>
        IEncodeString Password { get; set; }

        List<string> Passwords { get; }

        long ProductId { get; set; }

        bool IsAdmin();

        IPrivileges GetCombinedPrivileges(string section, string name);

        IPrivileges GetCombinedPrivileges(string section, string name, long productId);

        void RefreshPrivileges(long productId);

        /// <summary>
        /// This default implementation refreshes for the user's current ProductId, so implementers
        /// only need to supply the long overload.
        /// </summary>
        void RefreshPrivileges() => RefreshPrivileges(ProductId);

        IUser GetUser(long id);

        IUser GetUser(long id, bool getFromCached);

        IUser GetUser(string name, bool getFromCached);

        IUser GetUser(VelvovoUsergroup user, bool getFromCached);

        List<IUser> GetUsers(bool @private);

        IUser getDMSofGroupforUserByUserID(long userId);

        DateTime GetCurrentDBTime();

        bool CheckPassword(IEncodeString password);

        void ChangePassword(IEncodeString password);

        void UpdatePassword(long userId, string passwords);

        void AddRelation(ISecurityObject obj);

        void RemoveRelation(ISecurityObject obj);

        void UpdateDb();

        void DeleteDb();
    }
}
