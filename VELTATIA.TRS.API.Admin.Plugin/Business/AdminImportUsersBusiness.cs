/*
 * Imports a batch of user rows into the user store, creating new users or updating stored ones,
 * attaching each to its listed groups, and counting every outcome in one ImportUserResultModel.
 * ProcessImport first creates any missing groups named in the rows' member lists, but only when
 * some row asks for that. It then splits the rows into inserts and updates and sends each row to
 * ImportUser or UpdateUsers. Both of those validate the row, apply rules for its user category
 * (domain, SSO, standard or anonymous), save the record and finish with SaveListUseGroup, which
 * syncs group membership under license checks. Password rules, the common-password list, SSO
 * profiles and domains are loaded lazily on first use and kept in fields, so one instance works
 * from one snapshot of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using Unity;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// AdminImport Users Business.
    /// </summary>
    public class AdminImportUsersBusiness : ApiBaseLogic
    {
        /// <summary>
        /// Process Import
        /// </summary>
        /// <param name="userModels">a list of userModels.</param>
        /// <param name="userAuth">Current user auth.</param>
        /// <returns>The result of the import.</returns>
        public async Task<ImportUserResultModel> ProcessImport(IList<UserAndGroupModel> userModels, UserAuthentication userAuth)
        {
            // One result object collects the counters from all three phases (groups, inserts,
            // updates). It also gets one resultList entry for every user row that ImportUser or
            // UpdateUsers actually processes.
            var result = new ImportUserResultModel();    
            //validate user domain access in multitenancy mode.
            bool isMultiTenancyMode = AppSetting.MultiTenancyMode;
            // The domain is read once and passed to every row. Rows compare it with string.Equals,
            // which is an exact, case-sensitive match, so "Acme" and "acme" differ.
            string multiTenancyDomain = AppSetting.MultiTenancyDomain.ToString();
            
            // Groups are created before any user is written. Without this, SaveListUseGroup would
            // not find a brand-new group through GetUserGroup and would return InvalidGroup for
            // that user.
            ImportUserResultModel groupResult = await ImportGroupsAsync(userModels);
            result.SuccessGroup += groupResult.SuccessGroup;
            // The group phase's own Failed count is reported as FailedGroup. This keeps group
            // failures out of the per-user Failed counter.
            result.FailedGroup += groupResult.Failed;

            // When no row sets UpdateIfExist, every row is inserted. A row whose name already
            // exists is then rejected by ImportUser's "already exists" handling as
            // ExistedInformation.
            var tmpImportUers = userModels;
            List<UserAndGroupModel> userUpdates = new List<UserAndGroupModel>();
            IList<IUser> userDb = new List<IUser>();

            // One row with UpdateIfExist switches the split on for the whole batch, whatever the
            // other rows' own flags say.
            if (userModels.FirstOrDefault(x => x.UpdateIfExist == true) != null)
            {
                // Stored users are loaded once. The same list is reused in the update phase to
                // pick the record each update row applies to.
                userDb = CreateTrsUser().GetUsers(true);
                tmpImportUers = new List<UserAndGroupModel>();

                foreach (var user in userModels)
                {
                    // A row becomes an update when its name matches a stored user, ignoring case.
                    // It also becomes one when an earlier row in this batch already claimed the
                    // same name for insert. For example, with rows "Ann" and "ANN" and no stored
                    // Ann, "Ann" is inserted and "ANN" is routed to the updates list.
                    if (userDb.FirstOrDefault(u => u.Name.ToLower() == user.UserName.ToLower()) != null || tmpImportUers.FirstOrDefault(u => u.UserName.ToLower() == user.UserName.ToLower()) != null)
                    {
                        userUpdates.Add(user);
                    }
                    else
                    {
                        tmpImportUers.Add(user);
                    }
                }
            }

            #region Import

            // Rows are imported one at a time and in input order. ImportUser catches its own
            // exceptions and turns them into a Failed code, so one bad row does not stop the rest
            // of the batch.
            foreach (var user in tmpImportUers)
            {
                DomainConfigModel resultDetail = new DomainConfigModel();
                // Each insert is awaited before the next row starts. Checks that depend on state,
                // such as the SSO license check or the multitenancy email check, therefore see the
                // rows already inserted earlier in the batch.
                DmsFaultModel userImportDetail = await this.ImportUser(user, userAuth, isMultiTenancyMode, multiTenancyDomain);

                // The row's user name and the outcome message are recorded. Entries appear in
                // processing order, with all inserts before all updates.
                resultDetail.Key = user.UserName;
                resultDetail.Value = userImportDetail.Message;
                result.resultList.Add(resultDetail);

                // The ErrorCode is mapped onto one counter. A code that matches no ImportResult
                // value goes to default, so it is counted nowhere but still has its resultList
                // entry.
                switch (userImportDetail.ErrorCode)
                {
                    case (int)ImportResult.Success:
                        Log.Info("Import the user " + user.UserName + " successfully.");
                        result.Success++;
                        break;
                    case (int)ImportResult.Failed:
                        Log.Info($"Failed to import user {user.UserName}.");
                        result.Failed++;
                        break;
                    case (int)ImportResult.InvalidGroup:
                        Log.Info("Failed to add the user " + user.UserName + " to invalid groups.");
                        result.InvalidGroup++;
                        break;
                    case (int)ImportResult.InvalidInformation:
                        Log.Info("Failed to import the user " + user.UserName + " because the information is invalid.");
                        result.InvalidInformation++;
                        break;
                    case (int)ImportResult.InvalidProductLicense:
                        Log.Info("Failed to add the user " + user.UserName + " to groups because the maximum number of licenses has been reached.");
                        result.InvalidProductLicense++;
                        break;
                    case (int)ImportResult.InvalidSSOLicense:
                        Log.Info("Failed to import the user " + user.UserName + " because because the maximum number of SSO User licenses has been reached.");
                        result.InvalidSSOLicense++;
                        break;
                    case (int)ImportResult.ExistedInformation:
                        Log.Info("Failed to import the user " + user.UserName + " because the information already exists.");
                        result.ExistedInformation++;
                        break;
                    default:
                        break;
                }
            }

            #endregion

            #region Update user

            // Updates run only after every insert has finished, against the user list that was
            // loaded before those inserts.
            foreach (UserAndGroupModel user in userUpdates)
            {
                // The stored record is chosen by a case-insensitive name match. When several
                // records share the name, a record with IsDeleted equal to 0 is preferred,
                // otherwise the first match is used. For example, a deleted "bob" followed by a
                // live "Bob" resolves to the live record.
                IUser u = userDb.FirstOrDefault(x => x.Name.ToLower() == user.UserName.ToLower());
                IEnumerable<IUser> queryUsers = userDb.Where(x => x.Name.ToLower() == user.UserName.ToLower());

                if (queryUsers.Count() > 1)
                {
                    var queryUsers2 = queryUsers.Where(x => x.DataModel.IsDeleted == 0);

                    if (queryUsers2.Count() >= 1)
                    {
                        u = queryUsers2.First();
                    }
                    else
                    {
                        u = queryUsers.First();
                    }
                }

                // When no stored record carries the name, no update is attempted and nothing is
                // added to resultList or the counters for this row.
                if (u != null)
                {
                    DomainConfigModel resultDetail = new DomainConfigModel();
                    // UpdateUsers catches its own exceptions, so every row here produces a result
                    // code and the loop continues.
                    DmsFaultModel userImportDetail = await this.UpdateUsers(user, u, userAuth, isMultiTenancyMode, multiTenancyDomain);

                    resultDetail.Key = user.UserName;
                    resultDetail.Value = userImportDetail.Message;
                    result.resultList.Add(resultDetail);
                    // The mapping is the same as in the insert phase. Only the success and failure
                    // log lines say "update".
                    switch (userImportDetail.ErrorCode)
                    {
                        case (int)ImportResult.Success:
                            Log.Info("Update the user " + user.UserName + " successfully.");
                            result.Success++;
                            break;
                        case (int)ImportResult.Failed:
                            Log.Info($"Failed to update user {user.UserName}.");
                            result.Failed++;
                            break;
                        case (int)ImportResult.InvalidGroup:
                            Log.Info("Failed to add the user " + user.UserName + " to invalid groups.");
                            result.InvalidGroup++;
                            break;
                        case (int)ImportResult.InvalidInformation:
                            Log.Info("Failed to import the user " + user.UserName + " because the information is invalid.");
                            result.InvalidInformation++;
                            break;
                        case (int)ImportResult.InvalidProductLicense:
                            Log.Info("Failed to add the user " + user.UserName + " to groups because the maximum number of licenses has been reached.");
                            result.InvalidProductLicense++;
                            break;
                        case (int)ImportResult.InvalidSSOLicense:
                            Log.Info("Failed to import the user " + user.UserName + " because because the maximum number of SSO User licenses has been reached.");
                            result.InvalidSSOLicense++;
                            break;
                        case (int)ImportResult.ExistedInformation:
                            Log.Info("Failed to import the user " + user.UserName + " because the information already exists.");
                            result.ExistedInformation++;
                            break;
                        default:
                            break;
                    }
                }
            }

            #endregion

            // Every counter and resultList entry is already filled in, so the result is returned
            // as it stands.
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Applies one row to an existing stored user. It validates the row, changes the user type
        /// as the category requires, writes every changed field with an audit-trail entry, restores
        /// a soft-deleted record, saves, clears the cached profile and then syncs groups. The
        /// returned ErrorCode is either an ImportResult value or whatever SaveListUseGroup reports.
        /// </summary>
        private async Task<DmsFaultModel> UpdateUsers(UserAndGroupModel userProfile, IUser userDb, UserAuthentication userAuth, bool isMultiTenancyMode, string multiTenancyDomain = "")
        {
            DmsFaultModel res = new DmsFaultModel();

            #region update user

            try
            {
                // Only rows whose Type is User are handled here. Any other type returns
                // InvalidInformation "User Type". A null Type makes .Value throw, and the outer
                // catch turns that into Failed.
                if (userProfile.Type.Value == (int)PackageObjectType.User)
                {
                    bool isValidProfile = true;

                    // Message is set before the check's outcome is known. It is only returned if
                    // isValidProfile turns out false.
                    if (isValidProfile && isMultiTenancyMode)
                    {
                        isValidProfile = multiTenancyDomain.Equals(userProfile.Domain);
                        res.Message = "Invalid Information: Domain in MultiTenancy mode";
                    }

                    // The email is validated only when it differs from the stored one and is not
                    // empty. An empty email skips validation here, and the copy step further down
                    // then writes that empty value over the stored email.
                    if (isValidProfile && userDb.DataModel.Email != userProfile.Email && !string.IsNullOrEmpty(userProfile.Email))
                    {
                        isValidProfile = ValidateEmail(userProfile.Email);
                        res.Message = "Invalid Information: Email";
                    }

                    // Each check runs only while the profile is still valid, so Message names the
                    // first check that failed. For example, a wrong tenant domain leaves the
                    // domain message in place because the email check never runs.
                    if (!isValidProfile)
                    {
                        res.ErrorCode = (int)ImportResult.InvalidInformation;
                        return await Task.FromResult(res);
                    }

                    // System users
                    if (userDb.IsSystem)
                    {
                        // A system record accepts only the Anonymous category. The Anonymous
                        // branch below also rejects non-system records, so the two always go
                        // together.
                        if (userProfile.UserCategory.Value != (int)UserType.Anonymous)
                        {
                            res.Message = "Invalid Information: User Category";
                            res.ErrorCode = (int)ImportResult.InvalidInformation;
                            return await Task.FromResult(res);
                        }
                    }

                    if (isMultiTenancyMode)
                    {
                        // In multitenancy mode, a new email that another user already holds is
                        // rejected as ExistedInformation. An unchanged or empty email is not
                        // looked up.
                        if (userDb.DataModel.Email != userProfile.Email && !string.IsNullOrEmpty(userProfile.Email) && this.VELVOVOUser.GetUserByEmail(userProfile.Email) != null)
                        {
                            res.Message = "Existed Information: Email in MultiTenancy mode";
                            res.ErrorCode = (int)ImportResult.ExistedInformation;
                            return await Task.FromResult(res);
                        }
                    }
                    // oldValue is reused for each audit entry, so every SaveAuditTrail call reads
                    // it right after it is set.
                    string oldValue = null;
                    // A null UserCategory makes .Value throw into the outer catch and gives
                    // Failed. An integer that matches no listed UserType falls to default.
                    switch ((UserType)userProfile.UserCategory.Value)
                    {
                        case UserType.Domain:
                            // The domain must be a key of DomainDic, which is matched exactly and
                            // case-sensitively. If loading the domains failed, DomainDic is empty
                            // and every domain row is rejected.
                            if (string.IsNullOrEmpty(userProfile.Domain) || !this.DomainDic.Keys.Contains(userProfile.Domain))
                            {
                                res.Message = "Invalid Information: Domain";
                                res.ErrorCode = (int)ImportResult.InvalidInformation;
                                return await Task.FromResult(res);
                            }

                            // The type is changed and audited only when the stored type differs
                            // from the row's category.
                            if ((int)userDb.UserType != userProfile.UserCategory.Value)
                            {
                                oldValue = userDb.UserType.ToString();
                                userDb.UserType = (UserType)userProfile.UserCategory.Value;
                                this._adminProfileFunc()
                                    .SaveAuditTrail(oldValue, userProfile.UserCategory.ToString(), "User Type", userDb);
                            }

                            // Domain users never expire their password and lose any SSO profile or
                            // federated name. A user moved from SSO to domain therefore drops its
                            // SSO settings.
                            userDb.PasswordNeverExpires = true;
                            userDb.Domain = userProfile.Domain;
                            //rest some values
                            userDb.SsoProfile = string.Empty;
                            userDb.FederatedUser = string.Empty;
                            break;
                        case UserType.SSO:

                            // A license check runs only when this row would add a live SSO user:
                            // the record is not SSO yet, or is deleted, or is deactivated, and the
                            // row activates it. An active SSO user that stays active skips the
                            // check. Reactivating a deactivated one must pass CanAddNewSsoUser.
                            if (userDb.UserType != UserType.SSO || (userDb.DataModel.IsDeleted.GetValueOrDefault() == (int)IsDeleted.Deleted || !userDb.IsActivated))
                            {
                                if (userProfile.IsActivated && !this.CreateGarvanexLicenseService().CanAddNewSsoUser())
                                {
                                    res.Message = "Exceed the License: SSO License";
                                    res.ErrorCode = (int)ImportResult.InvalidSSOLicense;
                                    return await Task.FromResult(res);
                                }
                            }

                            bool isSsoProfileExisted = true;

                            // SsoProfile may name either a profile alias (a dictionary key) or a
                            // profile Id. A match on either one is accepted.
                            if (string.IsNullOrEmpty(userProfile.SsoProfile)
                                || (!this.SSOProfileDic.Keys.Contains(userProfile.SsoProfile)
                                    && !this.SSOProfileDic
                                        .Values.Select(x => x.Id).Contains(userProfile.SsoProfile)))
                            {
                                isSsoProfileExisted = false;
                            }

                            // An alias match wins over an Id match. When a value is one profile's
                            // alias and another profile's Id, the profile with that alias is used.
                            var ssoProfile = isSsoProfileExisted ? (this.SSOProfileDic.Keys.Contains(userProfile.SsoProfile)
                                                                    ? this.SSOProfileDic[userProfile.SsoProfile]
                                                                    : this.SSOProfileDic.Values.FirstOrDefault(x => x.Id == userProfile.SsoProfile)) : null;

                            // A profile found by alias whose Id is null is still rejected, because
                            // Id is what gets stored on the user.
                            isSsoProfileExisted = (ssoProfile != null && ssoProfile.Id != null);
                            if (!isSsoProfileExisted)
                            {
                                res.Message = "Invalid Information: SSO Profile";
                                res.ErrorCode = (int)ImportResult.InvalidInformation;
                                return await Task.FromResult(res);
                            }

                            if ((int)userDb.UserType != userProfile.UserCategory.Value)
                            {
                                oldValue = userDb.UserType.ToString();
                                userDb.UserType = (UserType)userProfile.UserCategory.Value;
                                this._adminProfileFunc()
                                    .SaveAuditTrail(oldValue, userProfile.UserCategory.ToString(), "User Type", userDb);
                            }

                            // SSO users keep the profile's Id and the row's federated name, never
                            // expire their password, and have any domain cleared.
                            userDb.PasswordNeverExpires = true;
                            userDb.SsoProfile = ssoProfile.Id;
                            userDb.FederatedUser = userProfile.FederatedUser;
                            userDb.Domain = "";
                            break;
                        case UserType.Standard:
                        case UserType.Anonymous:
                            // If AesEncode can decode the given password and the row is Encrypted,
                            // the AES-decoded value replaces the password. If it can decode and
                            // the row is not Encrypted, that decoded value goes through DesEncode
                            // with false and its EncryptValue is used. If it cannot decode, the
                            // password is left as given for the checks that follow.
                            AesEncode aesEncode = new AesEncode(userProfile.Password, true, userProfile.UserName);

                            if (aesEncode.CanDecode)
                            {
                                if (userProfile.Encrypted)
                                {
                                    userProfile.Password = aesEncode.DecryptValue;
                                }
                                else 
                                {
                                    var encodeString2 = new DesEncode(aesEncode.DecryptValue, false, userProfile.UserName);
                                    if (encodeString2?.EncryptValue != null)
                                    {
                                        userProfile.Password = encodeString2.EncryptValue;
                                    }
                                }
                            }
                            
                            // The update path passes the row's Encrypted flag as isAdd. A row that
                            // is not Encrypted therefore also has its password checked against the
                            // user's password history.
                            if (!this.ValidateConfigPassword(userProfile, userProfile.Encrypted))
                            {
                                res.Message = "Invalid Information: Password";
                                res.ErrorCode = (int)ImportResult.InvalidInformation;
                                return await Task.FromResult(res);
                            }

                            // The Anonymous category is accepted only for system records.
                            if (userProfile.UserCategory.Value == (int)UserType.Anonymous)
                            {
                                if (!userDb.IsSystem)
                                {
                                    res.Message = "Invalid Information: User Category";
                                    res.ErrorCode = (int)ImportResult.InvalidInformation;
                                    return await Task.FromResult(res);
                                }
                            }

                            if ((int)userDb.UserType != userProfile.UserCategory.Value)
                            {
                                oldValue = userDb.UserType.ToString();
                                userDb.UserType = (UserType)userProfile.UserCategory.Value;
                                this._adminProfileFunc()
                                    .SaveAuditTrail(oldValue, userProfile.UserCategory.ToString(), "User Type", userDb);
                            }
                            // Only Standard and Anonymous users take PasswordNeverExpires and
                            // ForceChangePassword from the row, each audited when it changes. The
                            // domain and SSO branches force never-expires to true.
                            if (userDb.PasswordNeverExpires != userProfile.PasswordNeverExpires)
                            {
                                oldValue = userDb.PasswordNeverExpires.ToString();
                                userDb.PasswordNeverExpires = userProfile.PasswordNeverExpires;
                                this._adminProfileFunc().SaveAuditTrail(oldValue, userProfile.PasswordNeverExpires.ToString(), "Password Never Expires", userDb);
                            }

                            if (userDb.ForceChangePassword != userProfile.ForceChangePassword)
                            {
                                oldValue = userDb.ForceChangePassword.ToString();
                                userDb.ForceChangePassword = userProfile.ForceChangePassword;
                                this._adminProfileFunc().SaveAuditTrail(oldValue, userProfile.ForceChangePassword.ToString(), "Must Change Password when next logon", userDb);
                            }

                            // The password is always reset for these categories, even when it
                            // matches the current one. The DesEncode is built with the stored
                            // record's Name, which may differ in letter case from the row's
                            // UserName.
                            userDb.ChangePassword(new DesEncode(userProfile.Password, true, userDb.Name));

                            userDb.Domain = "";
                            //rest some values
                            userDb.SsoProfile = string.Empty;
                            userDb.FederatedUser = string.Empty;

                            break;
                        default:
                            res.Message = "Invalid Information: User Category";
                            res.ErrorCode = (int)ImportResult.InvalidInformation;
                            return await Task.FromResult(res);
                    }

                    // Each common field is written and audited with its old and new values only
                    // when it differs. Unchanged fields produce no audit entry.
                    if (userDb.Description != userProfile.Description)
                    {
                        oldValue = userDb.DataModel.Description;
                        userDb.Description = userProfile.Description;
                        this._adminProfileFunc().SaveAuditTrail(oldValue, userProfile.Description, "Description", userDb);
                    }

                    if (userDb.DataModel.FirstName != userProfile.FirstName)
                    {
                        oldValue = userDb.DataModel.FirstName;
                        userDb.DataModel.FirstName = userProfile.FirstName;
                        this._adminProfileFunc().SaveAuditTrail(oldValue, userProfile.FirstName, "First Name", userDb);
                    }

                    if (userDb.DataModel.MiddleInitial != userProfile.MiddleInitial)
                    {
                        oldValue = userDb.DataModel.MiddleInitial;
                        userDb.DataModel.MiddleInitial = userProfile.MiddleInitial;
                        this._adminProfileFunc().SaveAuditTrail(oldValue, userProfile.MiddleInitial, "Middle Initial", userDb);
                    }

                    if (userDb.DataModel.LastName != userProfile.LastName)
                    {
                        oldValue = userDb.DataModel.LastName;
                        userDb.DataModel.LastName = userProfile.LastName;
                        this._adminProfileFunc().SaveAuditTrail(oldValue, userProfile.LastName, "Last Name", userDb);
                    }
                    
                    if (userDb.DataModel.Email != userProfile.Email)
                    {
                        oldValue = userDb.DataModel.Email;
                        userDb.DataModel.Email = userProfile.Email;
                        this._adminProfileFunc().SaveAuditTrail(oldValue, userProfile.Email, "Email", userDb);
                    }

                    // The activation flag is copied without an audit entry.
                    userDb.IsActivated = userProfile.IsActivated;
                    try
                    {
                        // A soft-deleted record is restored before the save, so updating a deleted
                        // user brings it back.
                        if (userDb.DataModel.IsDeleted.GetValueOrDefault() == (int)IsDeleted.Deleted)
                        {
                            this.VELVOVOUser.RestoreUserById(userProfile.UserName, userDb.DataModel.UserKey);
                        }

                        // The cached profile is cleared only after the save succeeds. If UpdateDb
                        // throws, the cache is left untouched.
                        userDb.UpdateDb();

                        this._adminProfileFunc().ClearCacheUserProfile(userProfile.UserName);
                    }
                    catch (Exception ex)
                    {
                        // Any save failure is logged and returned as Failed "System error". The
                        // group sync further down is then skipped.
                        Log.Error("UpdateUsers throws an exception: ", ex);

                        if (ex.Message == string.Format("Update user '{0}' failed.", userDb.Name))
                        {
                            res.Message = "System error";
                            res.ErrorCode = (int)ImportResult.Failed;
                            return await Task.FromResult(res);
                        }

                        res.Message = "System error";
                        res.ErrorCode = (int)ImportResult.Failed;
                        return await Task.FromResult(res);
                    }
                }
                else
                {
                    res.Message = "Invalid Information: User Type";
                    res.ErrorCode = (int)ImportResult.InvalidInformation;
                    return await Task.FromResult(res);
                }

                // Group sync runs only after a successful save, and its result becomes this row's
                // result. The stored UserKey is passed so SaveListUseGroup loads the user by key.
                return await Task.FromResult(this.SaveListUseGroup(userProfile.UserName, userDb.DataModel.UserKey, userProfile.Type, userProfile.Member));
            }
            catch (Exception ex)
            {
                // Anything thrown outside the save block, including a null Type or UserCategory,
                // ends here as Failed.
                Log.Error("UpdateUsers throws an exception: ", ex);
                res.Message = "System error";
                res.ErrorCode = (int)ImportResult.Failed;
                return res;
            }
            #endregion
        }

        //For now we will import the groups first and not validate that all groups will be importable
        //This step is currently considered optional
        private async Task<ImportUserResultModel> ImportGroupsAsync(IList<UserAndGroupModel> userModels)
        {
            // Creates the groups named in the rows' member lists that do not exist yet. A failure
            // is counted in Failed and never stops the user import that follows.
            var result = new ImportUserResultModel();
            try
            {
                // The step runs only when at least one row sets CreateGroupIfNotExist. The names
                // then come from every row's members, not just the row that set the flag.
                var createGroupIfNotExists = userModels.FirstOrDefault(x => x.CreateGroupIfNotExist) != null;
                if (!createGroupIfNotExists)
                {
                    return await Task.FromResult(result);
                }

                // Member keys from all rows are merged, and null member lists count as empty.
                // Duplicates are dropped by exact, case-sensitive text, and blank names are
                // skipped. The query is deferred, so it is evaluated once by Any and again by the
                // loop.
                var groupNames = userModels.SelectMany(x => x.Member ?? new MemberModel[0])
                    .Select(x => x.Key)
                    .Distinct()
                    .Where(x => !string.IsNullOrWhiteSpace(x));

                if (!groupNames.Any())
                {
                    return await Task.FromResult(result);
                }

                // Existing groups are read once. Groups created in this loop are not added to this
                // list, but Distinct already keeps a name from being created twice.
                var existingGroups = this.GetUserGroupService()
                                        .GetUserGroups()
                                        .Cast<UserGroup>();

                foreach (var groupName in groupNames)
                {
                    try
                    {
                        //if group name exist do not import
                        var existingGroup = existingGroups.FirstOrDefault(x => x.Name == groupName);
                        // Existence is an exact, case-sensitive name match, so "Sales" does not
                        // match an existing "sales" and gets its own creation attempt.
                        if (existingGroup != null)
                        {
                            continue;
                        }
                        //if group name not exist insert db
                        if (existingGroup == null)
                        {
                            var newGroupProfile = new UserAndGroupModel()
                            {
                                UserName = groupName,
                                Description = string.Empty,
                                Type = (int)PackageObjectType.Group,
                            };

                            // The settings are fetched again for every new group. Their first
                            // entry is the maximum allowed name length: with a value of 20, a
                            // 21-character name is counted as failed.
                            var userSetting = await this._userAuth().GetUserSettings();
                            bool isValidD = newGroupProfile.UserName.Length <= userSetting[0];

                            if (isValidD)
                            {
                                // The name must also pass IsValidUser on the injected
                                // UserAuthentication, not on the caller's userAuth.
                                isValidD = await this._userAuth().IsValidUser(newGroupProfile.UserName);
                            }

                            if (!isValidD)
                            {
                                Log.Info($"Failed to import the group {groupName} because of invalid information.");
                                result.Failed++;
                                continue;
                            }

                            // Only a Success status is counted. Any other status leaves both
                            // SuccessGroup and Failed unchanged.
                            var importResult = await this._adminProfileFunc().AddUserGroup(newGroupProfile);
                            if (importResult.Status == ResultType.Success.ToString())
                            {
                                result.SuccessGroup++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception for one group is logged and counted, and the loop moves on.
                        // The outer catch further down only logs, so the counts gathered up to
                        // that point are still returned.
                        Log.Error("ImportGroupsAsync throws an exception: ", ex);
                        result.Failed++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("ImportGroupsAsync throws an exception: ", ex);
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Import User
        /// </summary>
        /// <param name="userProfile">a DtoUserProfile.</param>
        /// <param name="userAuth">Current user auth.</param>
        /// <returns>Flag for error message.</returns>
        public async Task<DmsFaultModel> ImportUser(UserAndGroupModel userProfile, UserAuthentication userAuth, bool isMultiTenancyMode, string multiTenancyDomain = "")
        {
            // Validates one row and inserts it as a new user, then attaches it to its groups.
            // Validation order is user name, tenant domain, email format, tenant email uniqueness,
            // then the category rules. Exceptions other than the known duplicate-name message end
            // in the outer catch as Failed.
            DmsFaultModel res = new DmsFaultModel();
            #region import user
            try
            {
                if (userProfile.Type.Value == (int)PackageObjectType.User)
                {
                    bool isValidProfile = true;

                    #region check username
                    if (isValidProfile)
                    {
                        // The name must be non-empty and must pass the caller's
                        // userAuth.IsValidUser check.
                        isValidProfile = !string.IsNullOrEmpty(userProfile.UserName);
                        res.Message = "Invalid Information: User Name";
                        if (isValidProfile)
                        {
                            isValidProfile = await userAuth.IsValidUser(userProfile.UserName);
                            res.Message = "Invalid Information: User Name";
                        }
                    }
                    #endregion
                    
                    #region mutitenancy
                    if (isValidProfile && isMultiTenancyMode)
                    {
                        // In multitenancy mode the row's domain must equal the configured tenant
                        // domain exactly.
                        isValidProfile = multiTenancyDomain.Equals(userProfile.Domain);
                        res.Message = "Invalid Information: Domain in Multi-Tenancy mode";
                    }
                    #endregion

                    #region check email
                    // Email is optional. When present, it must match the
                    // AppSetting.EmailValidation pattern.
                    if (isValidProfile && !string.IsNullOrEmpty(userProfile.Email))
                    {
                        isValidProfile = ValidateEmail(userProfile.Email);
                        res.Message = "Invalid Information: Email";
                    }
                    #endregion

                    if (!isValidProfile)
                    {
                        res.ErrorCode = (int)ImportResult.InvalidInformation;
                        return await Task.FromResult(res);
                    }

                    // In multitenancy mode, an email already held by any user blocks the insert as
                    // ExistedInformation.
                    if (isMultiTenancyMode)
                    {
                        if (this.VELVOVOUser.GetUserByEmail(userProfile.Email) != null)
                        {
                            res.Message = "Existed Information: Email in MultiTenancy mode";
                            res.ErrorCode = (int)ImportResult.ExistedInformation;
                            return await Task.FromResult(res);
                        }
                    }

                    // A new record comes from the factory. IsSystem is forced to 0, so an import
                    // never creates a system user.
                    var userDb = this.CreateTrsUser();
                    userDb.DataModel.IsSystem = 0;
                    switch ((UserType)userProfile.UserCategory.Value)
                    {
                        case UserType.Domain:
                            // Domain rows need a domain alias that is present in DomainDic.
                            if (string.IsNullOrEmpty(userProfile.Domain) || !this.DomainDic.Keys.Contains(userProfile.Domain))
                            {
                                res.Message = "Invalid Information: Domain";
                                res.ErrorCode = (int)ImportResult.InvalidInformation;
                                return await Task.FromResult(res);
                            }

                            userDb.UserType = UserType.Domain;
                            userDb.PasswordNeverExpires = true;
                            userDb.Domain = userProfile.Domain;

                            break;
                        case UserType.SSO:
                            // Every new SSO row needs a free SSO license, whether or not the row
                            // is activated. This differs from the update path, which checks only
                            // when activating.
                            if (!this.CreateGarvanexLicenseService().CanAddNewSsoUser())
                            {
                                res.Message = "Exceed the License: SSO License";
                                res.ErrorCode = (int)ImportResult.InvalidSSOLicense;
                                return await Task.FromResult(res);
                            }
                            
                            userDb.UserType = UserType.SSO;
                            userDb.PasswordNeverExpires = true;

                            // SSO profile resolution works as in the update path: the alias is
                            // tried first, then the Id, and the profile's Id must not be null.
                            bool isSsoProfileExisted = true;

                            if (string.IsNullOrEmpty(userProfile.SsoProfile)
                                || (!this.SSOProfileDic.Keys.Contains(userProfile.SsoProfile)
                                    && !this.SSOProfileDic
                                        .Values.Select(x => x.Id).Contains(userProfile.SsoProfile)))
                            {
                                isSsoProfileExisted = false;
                            }

                            var ssoProfile = isSsoProfileExisted ? (this.SSOProfileDic.Keys.Contains(userProfile.SsoProfile)
                                                                    ? this.SSOProfileDic[userProfile.SsoProfile]
                                                                    : this.SSOProfileDic.Values.FirstOrDefault(x => x.Id == userProfile.SsoProfile)) : null;

                            isSsoProfileExisted = (ssoProfile != null && ssoProfile.Id != null);
                            if (!isSsoProfileExisted)
                            {
                                res.Message = "Invalid Information: SSO Profile";
                                res.ErrorCode = (int)ImportResult.InvalidInformation;
                                return await Task.FromResult(res);
                            }

                            userDb.SsoProfile = ssoProfile.Id;
                            userDb.FederatedUser = userProfile.FederatedUser;
                            break;
                        case UserType.Standard:
                            // The password is prepared as in the update path.
                            // ValidateConfigPassword then receives true, so new users skip the
                            // password-history check.
                            AesEncode aesEncode = new AesEncode(userProfile.Password, true, userProfile.UserName);

                            if (aesEncode.CanDecode)
                            {
                                if (userProfile.Encrypted)
                                {
                                    userProfile.Password = aesEncode.DecryptValue;
                                }
                                else 
                                {
                                    var encodeString2 = new DesEncode(aesEncode.DecryptValue, false, userProfile.UserName);
                                    if (encodeString2?.EncryptValue != null)
                                    {
                                        userProfile.Password = encodeString2.EncryptValue;
                                    }
                                }
                            }
                            
                            if (!this.ValidateConfigPassword(userProfile, true))
                            {
                                res.Message = "Invalid Information: Password";
                                res.ErrorCode = (int)ImportResult.InvalidInformation;
                                return await Task.FromResult(res);
                            }

                            userDb.UserType = (UserType)userProfile.UserCategory.Value;
                            userDb.PasswordNeverExpires = userProfile.PasswordNeverExpires;
                            userDb.ChangePassword(new DesEncode(userProfile.Password, true, userDb.Name));
                            userDb.ForceChangePassword = userProfile.ForceChangePassword;
                            break;
                        // Anonymous rows pass only when GetUser already finds a user with this
                        // name. This branch sets nothing on the new record.
                        case UserType.Anonymous:
                            if (this.VELVOVOUser.GetUser(userProfile.UserName, false) == null)
                            {
                                res.Message = "Invalid Information: User Category";
                                res.ErrorCode = (int)ImportResult.InvalidInformation;
                                return await Task.FromResult(res);
                            }

                            break;
                        default:
                            res.Message = "Invalid Information: User Category";
                            res.ErrorCode = (int)ImportResult.InvalidInformation;
                            return await Task.FromResult(res);
                    }
                    
                    // The name and profile fields are copied as they are. An insert writes no
                    // audit-trail entries.
                    userDb.Name = userProfile.UserName;
                    userDb.Description = userProfile.Description;
                    userDb.DataModel.FirstName = userProfile.FirstName;
                    userDb.DataModel.MiddleInitial = userProfile.MiddleInitial;
                    userDb.DataModel.LastName = userProfile.LastName;
                    userDb.DataModel.Email = userProfile.Email;
                    userDb.IsActivated = userProfile.IsActivated;
                    try
                    {
                        userDb.InsertDb();
                        this._adminProfileFunc().ClearCacheUserProfile(userProfile.UserName);
                    }
                    catch (Exception ex)
                    {
                        // A duplicate name is recognised only by this exact exception message and
                        // becomes ExistedInformation. Any other exception is rethrown to the outer
                        // catch and becomes Failed.
                        if (ex.Message == string.Format("The user '{0}' already exists.", userDb.Name))
                        {
                            res.Message = "Existed Information: User";
                            res.ErrorCode = (int)ImportResult.ExistedInformation;
                            return await Task.FromResult(res);
                        }

                        throw;
                    }
                }
                else
                {
                    res.Message = "Invalid Information: User Type";
                    res.ErrorCode = (int)ImportResult.InvalidInformation;
                    return await Task.FromResult(res);
                }

                // Key 0 with isAdd set to true makes SaveListUseGroup load the new user by name,
                // because its key was not read back after the insert.
                return await Task.FromResult(this.SaveListUseGroup(userProfile.UserName, 0, userProfile.Type, userProfile.Member,true));
            }
            catch (Exception ex)
            {
                Log.Error("ImportUser throws an exception: ", ex);
                res.Message = "System error";
                res.ErrorCode = (int)ImportResult.Failed;
                return res;
            }
            #endregion
        }

        /// <summary>
        /// Adds or removes the user's group relations to match the member list, checking licenses
        /// after each change. It starts from a success result and overwrites it on an invalid
        /// group, a license breach or a non-user type.
        /// </summary>
        private DmsFaultModel SaveListUseGroup(string userName, long userkey, int? type, MemberModel[] member, bool isAdd = false)
        {
            DmsFaultModel res = new DmsFaultModel();
            res.ErrorCode = (int)ResultType.Success;
            res.Message = "Success";

            // With no members there is nothing to sync, so the user is not even loaded and the
            // success result is returned.
            if (member == null || member.Length == 0)
            {
                return res;
            }

            List<string> listProduct = new List<string>();
            try
            {
                // If reading the product list fails, an empty list is used, and the license check
                // further down falls back to IsValidAction.
                List<string> lstLicense = ProductPluginService.ListProductPlugin;

                listProduct = this._adminProfileFunc().GetListProduct(lstLicense);
            }
            catch
            {
                listProduct = new List<string>();
            }

            //Check duplicate group and add removed groups to go through update
            //Issue fix: when user has added a group and then remove in first url
            //It has to be removed from group by second url.
            if (type.Value == (int)PackageObjectType.User)
            {
                // New users are loaded by name and updated users by key. If no user is found, the
                // success result is returned without any group changes.
                IUser userDb = isAdd == true ? this.VELVOVOUser.GetUser(userName, false) : this.VELVOVOUser.GetUser(userkey, true);

                if (userDb != null)
                {
                    ICSCLicense garvanexLicenseService = this.CreateGarvanexLicenseService();
                    ArrayList userGroups = this.GetUserGroupService().GetUserGroups();

                    // The hashtable is used only as a set of the IDs of the groups the user
                    // currently belongs to.
                    Hashtable userGroupRelationship = new Hashtable();

                    foreach (IGroup userGroup in userDb.GetRelations(false))
                    {
                        userGroupRelationship[userGroup.ID] = null;
                    }

                    // Every active group the user belongs to but the row does not mention is
                    // appended with Value false, so it is removed below. For example, a user in A
                    // and B with a row listing only A:true ends with members [A:true, B:false].
                    // Inactive groups are never touched.
                    foreach (UserGroup groupInDatabase in userGroups)
                    {
                        if (groupInDatabase.IsActivated)
                        {
                            if (userGroupRelationship.ContainsKey(groupInDatabase.ID) && !member.Any(m => m.Key == (groupInDatabase.DataModel.UserName)))
                            {
                                var stableMembers = new MemberModel() { Key = groupInDatabase.DataModel.UserName, Value = false };
                                var lstMember = member.ToList();
                                lstMember.Add(stableMembers);
                                member = lstMember.ToArray();
                            }
                        }
                    }

                    // Members are handled in order. The first unknown group returns InvalidGroup
                    // at once, and the relation changes already made for earlier members stay as
                    // they are.
                    foreach (var memberProfile in member)
                    {
                        if (memberProfile != null && !string.IsNullOrEmpty(memberProfile.Key))
                        {
                            // BeforeAction and AfterAction bracket each relation change, so the
                            // license check that follows judges the state after this one change.
                            garvanexLicenseService.BeforeAction();
                            var group = this.GetUserGroupService().GetUserGroup(memberProfile.Key);
                            //Check Invalid Group if not exists
                            if(group == null)
                            {
                                res.Message = "Invalid Group: Group Name";
                                res.ErrorCode = (int)ImportResult.InvalidGroup;
                                return res;
                            }

                            if (memberProfile.Value)
                            {
                                userDb.AddRelation(group);
                            }
                            else
                            {
                                userDb.RemoveRelation(group);
                            }

                            garvanexLicenseService.AfterAction();
                            bool isValidActionProduct = false;
                            // When products are known, the license is checked against the fixed
                            // default product list and the licensed product list. Otherwise the
                            // general IsValidAction check is used.
                            if (listProduct.Count > 0)
                            {
                                isValidActionProduct = garvanexLicenseService.IsValidActionProduct(this.listDefautProduct, listProduct);
                            }
                            else
                            {
                                isValidActionProduct = garvanexLicenseService.IsValidAction();
                            }

                            if (!isValidActionProduct)
                            {
                                // A rejected change is undone by removing the relation. The loop
                                // then goes on, so later members are still processed while this
                                // result keeps the InvalidProductLicense code.
                                userDb.RemoveRelation(group);
                                res.Message = "Exceed the License: Group License";
                                res.ErrorCode = (int)ImportResult.InvalidProductLicense;
                            }
                        }
                    }
                }
            }
            else
            {
                // A non-user type returns InvalidInformation. A null type makes type.Value throw,
                // and the caller's catch handles that.
                res.Message = "Invalid Information: User Type";
                res.ErrorCode = (int)ImportResult.InvalidInformation;
            }
            return res;
        }

        /// <summary>
        /// Applies the configured password policy and returns false at the first rule that fails.
        /// The order is: decodable, non-empty, history (only when isAdd is false), minimum length,
        /// maximum length, complexity, name containment, then the common-password list.
        /// </summary>
        public bool ValidateConfigPassword(UserAndGroupModel userModel, bool isAdd)
        {
            bool isMatchConfig = true;
            
            // The rules check the decoded DecryptValue. The history check compares the
            // EncryptValue string.
            IEncodeString encodeString = new DesEncode(userModel.Password, true, userModel.UserName);

            if (!encodeString.CanDecode)
            {
                isMatchConfig = false;
                return isMatchConfig;
            }

            if (string.IsNullOrEmpty(encodeString.DecryptValue))
            {
                isMatchConfig = false;
                return isMatchConfig;
            }

            string password = encodeString.DecryptValue;

            if (!isAdd)
            {
                // History is checked only for an existing user with this name. Only the first
                // maxCount stored entries are compared: with maxCount 5 and 8 stored passwords,
                // entries 6 to 8 are ignored.
                IUser userDb = this.VELVOVOUser.GetUser(userModel.UserName, false);

                if (userDb != null) 
                {
                    // check with previous password
                    string pass = encodeString.EncryptValue;
                    for (int n = 0; n < userDb.Passwords.Count && n < maxCount; n++)
                    {
                        if (pass == userDb.Passwords[n].ToString())
                        {
                            isMatchConfig = false;
                            return isMatchConfig;
                        }
                    }
                }
            }
            
            // A bound of zero or less turns that bound off. With minLength 8, "ab1" (3 characters)
            // fails. With the default maxLength of 30, a 31-character password fails.
            if (minLength > 0 && minLength > password.Length)
            {
                isMatchConfig = false;
                return isMatchConfig;
            }
            
            if (maxLength > 0 && maxLength < password.Length)
            {
                isMatchConfig = false;
                return isMatchConfig;
            }

            // Complexity is enforced only when "Combine AlphaNumeric" is configured as "1".
            if (alphaNum) 
            {
                if(!ValidatePassword(password))
                {
                    isMatchConfig = false;
                    return isMatchConfig;
                }
            }

            // When enabled, the password fails if it contains the user name, first name or last
            // name, ignoring case. isNotContainFirstName and isNotContainLastName hold true when
            // the name is found. For example, first name "John" and password "Xjohn#9" fail.
            if (notContainUsername)
            {
                string userName = userModel.UserName;

                bool isNotContainUserName = !password.ToLower().Contains(userName.ToLower());
                bool isNotContainFirstName = false;
                bool isNotContainLastName = false;
                if (!string.IsNullOrEmpty(userModel.FirstName))
                {
                    isNotContainFirstName = password.ToLower().Contains(userModel.FirstName.ToLower());
                }

                if (!string.IsNullOrEmpty(userModel.LastName))
                {
                    isNotContainLastName = password.ToLower().Contains(userModel.LastName.ToLower());
                }

                if (!isNotContainUserName || isNotContainFirstName || isNotContainLastName)
                {
                    isMatchConfig = false;
                    return isMatchConfig;
                }
            }
            
            // The common-password check is an exact, case-sensitive match on the decoded password.
            if (IsCommonPassword(password))
            {
                isMatchConfig = false;
                return isMatchConfig;
            }

            return isMatchConfig;
        }

        /// <summary>
        /// The file name is relative, so it is read from the application's base directory.
        /// </summary>
        private const string COMMON_PASSWORD_FILE = "common_passwords.csv";
        private IDictionary<string, string> _commonPasswords;
        /// <summary>
        /// The list is loaded on first use and then cached. If it is still empty after a load, for
        /// instance because the file is missing, the next access tries again, and until then every
        /// password passes this check.
        /// </summary>
        private IDictionary<string, string> CommonPasswords
        {
            get
            {
                if (this._commonPasswords == null) 
                {
                    this._commonPasswords = new Dictionary<string, string>();
                }
                
                if (this._commonPasswords.Count > 0)
                {
                    return this._commonPasswords;
                }
                
                var filePath = string.Empty;
                if (!Path.IsPathRooted(COMMON_PASSWORD_FILE))
                {
                    filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, COMMON_PASSWORD_FILE);
                }

                try
                {
                    using (var streamReader = new StreamReader(filePath))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            // Only the text before the first ';' and then before the first ',' on
                            // each line is kept. A line like "secret;12" therefore stores
                            // "secret".
                            var password = streamReader.ReadLine()?.Split(';')[0].Split(',')[0];
                            if (!this._commonPasswords.Keys.Contains(password))
                            {
                                this._commonPasswords.Add(password, "");
                            }
                        }
                    }
                }
                catch
                {
                    // On any read error, the entries loaded so far are kept and returned. Once
                    // there is at least one, no reload is tried.
                    return this._commonPasswords;
                }


                return this._commonPasswords;
            }
        }
        // Validate Password
        private bool ValidatePassword(string passWord)
        {
            // Requires at least one lowercase letter, one uppercase letter, one digit and one of .
            // : = * ^ / $ # _ + @ & % -, and allows no other characters. "Abc1#" passes, while
            // "Abc1!" fails because '!' is not allowed.
            var regex = new Regex("^(?=.*[a-z])(?=.*[A-Z])(?=.*\\d)(?=.*[.:=*^/$#_+@&%-])[A-Za-z\\d.:=*^/$#_+@&%-]*$");
            return regex.IsMatch(passWord);
        }

        // Validate Email
        private bool ValidateEmail(string email)
        {
            // The pattern comes from application settings and is compiled on each call.
            var regex = new Regex(AppSetting.EmailValidation);
            return (regex.IsMatch(email));
        }
        
        /// <summary>
        /// Reading CommonPasswords triggers the lazy file load on the first call.
        /// </summary>
        public bool IsCommonPassword(string password)
        {
            if (this.CommonPasswords.Keys.Contains(password))
            {
                return true;
            }

            return false;
        }

        public Task<IList<object>> GetPasswordSecurityConfig()
        {
            // Reading these properties loads and caches each setting from configuration if that
            // has not happened yet.
            var lst = new List<object>()
            {
                new
                {
                    minLength = this.minLength,
                    maxCount = this.maxCount,
                    alphaNum = this.alphaNum,
                    notContainUsername = this.notContainUsername
                }
            };

            return System.Threading.Tasks.Task.FromResult<IList<object>>(lst);
        }

        #region config value

        /// <summary>
        /// -1 marks "not loaded yet". The value comes from "Password Settings"/"Minimum Password"
        /// with a default of 2, and any exception while reading it also gives 2.
        /// </summary>
        private int _minLength = -1;
        private int minLength
        {
            get
            {
                if (this._minLength != -1)
                {
                    return this._minLength;
                }
                
                try
                {
                    this._minLength = this.ConfigHelper.GetConfig("Password Settings", "Minimum Password").GetInt32(2);
                }
                catch
                {
                    this._minLength = 2;
                }

                return this._minLength;
            }
        }

        /// <summary>
        /// Same lazy pattern for the maximum length: it defaults to 30, and a value of zero or less
        /// disables the upper bound.
        /// </summary>
        private int _maxLength = -1;
        private int maxLength
        {
            get
            {
                if (this._maxLength != -1)
                {
                    return this._maxLength;
                }

                try
                {
                    this._maxLength = this.ConfigHelper.GetConfig("Password Settings", "Maximum Password").GetInt32(30);
                }
                catch
                {
                    this._maxLength = 30;
                }

                return this._maxLength;
            }
        }

        /// <summary>
        /// Same lazy pattern for the number of previous passwords compared, which defaults to 5.
        /// </summary>
        private int _maxCount = -1;
        private int maxCount
        {
            get
            {
                if (this._maxCount != -1)
                {
                    return this._maxCount;
                }
                
                try
                {
                    this._maxCount = this.ConfigHelper.GetConfig("Password Settings", "Previous Passwords").GetInt32(5);
                }
                catch
                {
                    this._maxCount = 5;
                }

                return this._maxCount;
            }
        }

        /// <summary>
        /// An empty string marks "not loaded yet", and only the text "1" means true. If the setting
        /// comes back empty or null, nothing sticks, so it is read again on the next access. A read
        /// error caches "0".
        /// </summary>
        private string _alphaNum = "";
        private bool alphaNum
        {
            get
            {
                if (!string.IsNullOrEmpty(this._alphaNum))
                {
                    if (this._alphaNum == "1")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                
                try
                {
                    this._alphaNum =
                        this.ConfigHelper.GetConfig("Password Settings", "Combine AlphaNumeric").StringValue;
                    if (this._alphaNum == "1")
                    {
                        return true;
                    }

                    return false;
                }
                catch
                {
                    this._alphaNum = "0";
                    return false;
                }
            }
        }

        /// <summary>
        /// Same pattern as alphaNum, for the "Cannot Contain Username" setting.
        /// </summary>
        private string _notContainUsername = "";
        private bool notContainUsername
        {
            get
            {
                if (!string.IsNullOrEmpty(this._notContainUsername))
                {
                    if (this._notContainUsername == "1")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                
                try
                {
                    this._notContainUsername = this.ConfigHelper.GetConfig("Password Settings", "Cannot Contain Username").StringValue;
                    if (this._notContainUsername == "1")
                    {
                        return true;
                    }

                    return false;
                }
                catch
                {
                    this._notContainUsername = "0";
                    return false;
                }
            }
        }

        #endregion

        #region 

        /// <summary>
        /// SSO profiles are keyed by alias, and the first profile with a given alias wins. If
        /// loading fails, an empty dictionary is stored, so this instance does not retry and
        /// rejects every SSO row.
        /// </summary>
        private IDictionary<string, SsoProfileModel> _ssoProfileDic;
        private IDictionary<string, SsoProfileModel> SSOProfileDic
        {
            get
            {
                try
                {
                    if (_ssoProfileDic == null)
                    {
                        _ssoProfileDic = new Dictionary<string, SsoProfileModel>();

                        AdminSSOProfileService.GetSsoProfiles().ForEach(ssoProfileModel =>
                        {
                            if (!_ssoProfileDic.Keys.Contains(ssoProfileModel.Alias))
                            {
                                _ssoProfileDic.Add(ssoProfileModel.Alias, ssoProfileModel);
                            }
                        });
                    }

                    return _ssoProfileDic;
                }
                catch (Exception ex)
                {
                    Log.Error("AdminImportUsersBusiness throws an exception when getting SSO Profile list: ", ex);
                    _ssoProfileDic = new Dictionary<string, SsoProfileModel>();
                    return _ssoProfileDic;
                }
            }
        }

        /// <summary>
        /// Only the domain aliases matter; the values are left empty. A load failure stores an
        /// empty dictionary, which makes every domain row invalid for this instance.
        /// </summary>
        private IDictionary<string, string> _domainDic;
        private IDictionary<string, string> DomainDic
        {
            get
            {
                try
                {
                    if (_domainDic == null)
                    {
                        _domainDic = new Dictionary<string, string>();

                        GetUserDomainService.Invoke().GetDomains().ForEach(domain =>
                        {
                            if (!_domainDic.Keys.Contains(domain.Alias))
                            {
                                _domainDic.Add(domain.Alias, string.Empty);
                            }
                        });
                    }

                    return _domainDic;
                }
                catch (Exception ex)
                {
                    Log.Error("AdminImportUsersBusiness throws an exception when getting Domain list: ", ex);
                    _domainDic = new Dictionary<string, string>();
                    return _domainDic;
                }
            }
        }

        /// <summary>
        /// The fixed default product list passed to IsValidActionProduct when the licensed product
        /// list is not empty.
        /// </summary>
        private List<string> listDefautProduct = new List<string>() { "eCTDXPress", "VELVOVOPublisher", "Viewer", "Validation", "RPS", "VLM" };
        #endregion

        #region Other functions

        public override void Dispose()
        {
        }

        #endregion

        #region Inject logics

        /// <summary>
        /// Injected by Unity. ProcessImport and ImportUser call this factory directly where they
        /// need their own object, while VELVOVOUser keeps a single one.
        /// </summary>
        [Dependency] public Func<TrsUser> CreateTrsUser { get; set; }

        private TrsUser _trsUser;

        /// <summary>
        /// Created on first access and reused for the lookups by name, key and email and for
        /// restoring users. It stays null when the factory was not injected.
        /// </summary>
        public TrsUser VELVOVOUser
        {
            get
            {
                if (_trsUser == null && CreateTrsUser != null)
                {
                    _trsUser = CreateTrsUser();
                }

                return _trsUser;
            }
        }

        /// <summary>
        /// Resolved from the container registration named "ISM". The factory is called again for
        /// each license check.
        /// </summary>
        [Dependency("ISM")] public Func<ICSCLicense> CreateGarvanexLicenseService { get; set; }

        [Dependency] public Func<UserGroup> GetUserGroupService { get; set; }
        
        [Dependency] public Func<IUserDomainService> GetUserDomainService { get; set; }       
        
        [Dependency] public Func<Common.Configuration.Interface.IConfig> GetConfig { get; set; }

        private Common.Configuration.Interface.IConfig _configHelper;

        /// <summary>
        /// Cached on first access. When it is null, the password settings throw inside their own
        /// try blocks and fall back to their defaults.
        /// </summary>
        public Common.Configuration.Interface.IConfig ConfigHelper
        {
            get
            {
                if (this._configHelper == null && this.GetConfig != null)
                {
                    this._configHelper = this.GetConfig();
                }

                return this._configHelper;
            }
        }

        [Dependency] public Func<ISsoProfileService> GetSSOProfileService { get; set; }

        private ISsoProfileService _adminSSOProfileService;

        /// <summary>
        /// Cached on first access. When it is null, loading SSOProfileDic throws, is logged, and
        /// leaves that dictionary empty.
        /// </summary>
        public ISsoProfileService AdminSSOProfileService
        {
            get
            {
                if (this._adminSSOProfileService == null && this.GetSSOProfileService != null)
                {
                    this._adminSSOProfileService = this.GetSSOProfileService();
                }

                return this._adminSSOProfileService;
            }
        }

        [Dependency] public Func<ICacheFactory> GetCacheFactory { get; set; }
        [Dependency] public Func<UsersAndGroups> _usersAndGroupsFunc { get; set; }
        /// <summary>
        /// This factory is called again for every audit entry, cache clear, product lookup and
        /// group creation.
        /// </summary>
        [Dependency] public Func<AdminProfile> _adminProfileFunc { get; set; }

        [Dependency] public Func<UserAuthentication> _userAuth { get; set; }

        #endregion

        /// <summary>
        /// Success is positive and every failure is negative. ProcessImport compares ErrorCode
        /// against these values to choose a counter.
        /// </summary>
        private enum ImportResult
        {
            Success = 1,
            Failed = -1,
            InvalidInformation = -2,
            InvalidGroup = -3,
            InvalidProductLicense = -4,
            InvalidSSOLicense = -5,
            ExistedInformation = -6
        }

        #region Logging
        /// <summary>
        /// One log4net logger, named after this class, shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        #endregion
    }
}
