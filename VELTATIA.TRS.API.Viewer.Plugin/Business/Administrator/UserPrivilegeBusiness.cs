/*
 * Reads, license-checks, saves, audits and broadcasts a user's or group's viewer admin privilege
 * flags, and answers per-feature license questions for the signed-in user. Saving follows a fixed
 * order in SaveViewerAdminPrivileges: a license gate for users that are not deactivated, a skip
 * for missing or system users, forcing the base Viewer flag on, a before snapshot, the database
 * write, an audit entry and a SignalR push. Seat checks all funnel into IsValidLicenseHandle,
 * which compares a feature's license count with the user keys already holding it and, for groups,
 * with the members that would newly need a seat. Privilege flags travel as one long that is
 * purified and loaded into a Privileges object keyed by the ViewerAdminPrivileges enum.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;
using VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Util;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using DIContainerAccessPlugin = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess;
using Privileges = VELTATIA.TRS.Common.Security.Base.Privileges;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    /// <summary>
    /// Collaborators come from the plugin container in the constructor and from Unity property
    /// injection, so the Func properties are only filled when the container builds the instance.
    /// </summary>
    public class UserPrivilegeBusiness : ViewerBaseBusiness
    {
        /// <summary>
        /// Resolved without arguments, unlike the one built inside UserPrivilegesBusiness; used
        /// only for the final write in SaveUserViewerAdminPrivileges.
        /// </summary>
        private readonly IAclEntryDBAccess _dbAccess;
        /// <summary>
        /// Supplies per-feature license counts by LicenseInfoCategory name for VLM, validation,
        /// workflow, task assignment and the other features; the base Viewer count comes from
        /// ProductLicenseFunc instead.
        /// </summary>
        private readonly LicenseBusiness _licenseBusiness;
        /// <summary>
        /// Used by NotifyPrivilegesChange to push privilege-change messages to clients connected to
        /// MessageHub.
        /// </summary>
        private readonly IHubContext<MessageHub> _hubContext;

        private static ILog _log = LogManager.GetLogger(typeof(UserPrivilegeBusiness));

        /// <summary>
        /// Named registration "ISM"; invoked anew at each use to reach license counters,
        /// per-product user privilege DataSets and active user lists.
        /// </summary>
        [Dependency("ISM")]
        public Func<ICSCLicense> ProductLicenseFunc { get; set; }
        /// <summary>
        /// Gives access to the audit trail service and to the logged-in user through LoginService.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency]
        public Func<IDBObjectTreeRepository> GetDBObjectTreeRepository { get; set; }

        /// <summary>
        /// Used only by GetUserUsedLicense to look up the viewer product by its category name.
        /// </summary>
        [Dependency]
        public Func<IProducts> GetProductsService { get; set; }

        public UserPrivilegeBusiness()
        {
            // All three collaborators are resolved once per instance from the plugin container
            // singleton and kept for its lifetime.
            _dbAccess = DIContainerAccessPlugin.Instance.Resolve<IAclEntryDBAccess>();
            _licenseBusiness = DIContainerAccessPlugin.Instance.Resolve<LicenseBusiness>();
            _hubContext = DIContainerAccessPlugin.Instance.Resolve<IHubContext<MessageHub>>();
        }

        /// <summary>
        /// Resolves a user group DB access with isTransaction as its resolver argument, then a user
        /// group business wrapping it; SendNotification uses the default false and gets a fresh
        /// pair on each call.
        /// </summary>
        protected IUserGroupBusiness CreateUserGroupBusiness(bool isTransaction = false)
        {
            var userGroupDbAccess = DIContainerAccessPlugin.Instance.Resolve<IUserGroupDBAccess>(new List<object>
            {
                isTransaction
            });

            return DIContainerAccessPlugin.Instance.Resolve<IUserGroupBusiness>(new List<object>
            {
                userGroupDbAccess
            });
        }

        /// <summary>
        /// Built afresh on every read: an ACL entry DB access resolved with the argument false,
        /// wrapped in an IUserPrivilegesBusiness, so two reads in one method may use separate
        /// instances.
        /// </summary>
        private IUserPrivilegesBusiness UserPrivilegesBusiness
        {
            get
            {
                var rolePrivilegeDbAccess = DIContainerAccessPlugin.Instance.Resolve<IAclEntryDBAccess>(new List<object>{ false});
                var userPrivilegesBusiness = DIContainerAccessPlugin.Instance.Resolve<IUserPrivilegesBusiness>(new List<object> { rolePrivilegeDbAccess });

                return userPrivilegesBusiness;
            }
        }
        
        /// <summary>
        /// Returns one entry per listed ViewerAdminPrivileges member, keyed by its enum name, from
        /// the stored flag read with isCombined passed through. A member not listed below is absent
        /// from the result; to appear it must be added here and, to be audited, in
        /// LoggingAuditTrail.
        /// </summary>
        public IDictionary<string, bool> GetUserViewerAdminPrivileges(long userId,bool isCombined)
        {
            // The raw long flag is purified before loading; every read in this class does the same
            // except the before snapshot in SaveViewerAdminPrivileges.
            long userVELVOVOAdminPrivileges = PrivilegeHelper.PurifyVELVOVOAdminPrivilege(UserPrivilegesBusiness.GetUserViewerAdminPrivileges(userId, ProductDataAccess.ViewerProductId, isCombined));

            Privileges userPrivilege = PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges), userVELVOVOAdminPrivileges);

            // Dictionary.Add throws on a repeated key, so each enum name may appear only once in
            // the list below.
            Dictionary<string, bool> viewerPrivileges = new Dictionary<string, bool>();

            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerDmaManage.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerDmaManage));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerPublish.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerPublish));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerAnnotationAdd.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdd));
            viewerPrivileges.Add(ViewerAdminPrivileges.Viewer.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.Viewer));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerAnnotationAdminUpdate.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdminUpdate));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerTocEdit.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerTocEdit));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerTranslationAnnotationRemove.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerTranslationAnnotationRemove));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerRemove.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerRemove));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerCreateSubmit.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerCreateSubmit));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerUpdateSmsAuditTrailStatus.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerUpdateSmsAuditTrailStatus));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerRemoveAuditTrailEntry.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerRemoveAuditTrailEntry));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerValidation.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerValidation));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerVLM.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerVLM));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerDossierPermanenetlyDelete.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerDossierPermanenetlyDelete));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerDossierRestore.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerDossierRestore));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerAnnotationGroupManage.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationGroupManage));
            viewerPrivileges.Add(ViewerAdminPrivileges.ConfigWorkflow.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ConfigWorkflow));
            viewerPrivileges.Add(ViewerAdminPrivileges.ReviewWorkflow.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ReviewWorkflow));
            viewerPrivileges.Add(ViewerAdminPrivileges.AdjustEstarFlag.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.AdjustEstarFlag));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerECopy.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerECopy));
            viewerPrivileges.Add(ViewerAdminPrivileges.ESGNextGen.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ESGNextGen));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewerDownloadRenditionFile.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerDownloadRenditionFile));
            viewerPrivileges.Add(ViewerAdminPrivileges.ViewTaskAssignmentDashboard.ToString(), userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewTaskAssignmentDashboard));
            return viewerPrivileges;
        }

        /// <summary>
        /// Applies the model's privilege map to a user or group. When the license gate fails
        /// (logged only) or the target is missing or a system TrsVwrUser, it returns without
        /// throwing, so the caller sees the same completion as a save. Exceptions from snapshot,
        /// save, audit or notification are logged and rethrown.
        /// </summary>
        public async Task SaveViewerAdminPrivileges(ViewerAdministratorPrivileges model)
        {
            // Both lookups go through the user management service; the deactivated flag decides
            // whether the license gate runs at all.
            var userGroup = DIContainerAccessPlugin.Instance.ResolveFunc<IUserManagementService, IUserGroup>(t => t.GetUserGroup(model.UserId));
            var userManagementService = DIContainerAccessPlugin.Instance.ResolveFunc<IUserManagementService, bool>(t => t.IsDeActiveUser(model.UserId));

            // Deactivated users skip the gate; their flags are still saved below, and
            // IsValidNumberOfLicenses also passes them during the save.
            if (!userManagementService)
            {
                if (!IsValidPrivilegeLicenseSaving(model, userGroup))
                {
                    _log.Error("Invalid license");
                    return;
                }
            }

            // A missing target or a system user is left untouched; groups are not excluded by the
            // IsSystem test.
            if (userGroup == null || (userGroup.IsSystem && userGroup is TrsVwrUser))
            {
                return;
            }

            // Any granted flag forces the base Viewer flag on, and the caller's model is changed
            // in place. Remove before Add keeps Add from throwing when the key is already present.
            // Example: {ViewerPublish: true, Viewer: false} becomes {ViewerPublish: true, Viewer:
            // true}. For active users the gate already checked the base Viewer seat on the same
            // any-true condition.
            if (model.ViewerPrivileges.Values.Any(x => x))
            {
                model.ViewerPrivileges.Remove((long)ViewerAdminPrivileges.Viewer);
                model.ViewerPrivileges.Add((long)ViewerAdminPrivileges.Viewer, true);
            }
            try
            {
                // Before snapshot read with isCombined false and without the purify step, so the
                // audit compares this raw stored flag with what is saved.
                var viewerPrivilegesBeforeChanging = PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges), DIContainerAccessPlugin.Instance.ResolveFunc<IUserManagementService, long>(t => t.GetUserVELVOVOAdminPrivileges(model.UserId, ProductDataAccess.ViewerProductId, false)));
                // Returns null when the DB write reports failure; LoggingAuditTrail then throws
                // inside its own try and only logs, and the notification still goes out.
                var viewerAdminPrivileges = SaveUserViewerAdminPrivileges(model.UserId, model.ViewerPrivileges);
                LoggingAuditTrail(viewerPrivilegesBeforeChanging, viewerAdminPrivileges, model.UserId);
                // Awaited inside the try, so a SignalR failure is logged and rethrown after the
                // flags are already stored and audited.
                await SendNotification(model.UserId);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to save Viewer Admin Privileges:", ex);
                throw;
            }
        }

        /// <summary>
        /// For an active user, checks that each requested seat-counted privilege has a license
        /// left: base Viewer when anything is granted, plus VLM and validation when granted. The
        /// privilege DataSet is fetched once and shared by every check; returns false at the first
        /// failure.
        /// </summary>
        private bool IsValidPrivilegeLicenseSaving(ViewerAdministratorPrivileges model, IUserGroup userGroup)
        {
            DataSet viewerUserPrivilegesDS = ProductLicenseFunc().GetUserPrivilegesByProductKey((int)ProductDataAccess.ViewerProductId);
            if (model.ViewerPrivileges.Any(x => x.Value))
            {
                // Base Viewer count comes from the license info counters, not from
                // LicenseBusiness.
                var viewerNumberOfLicenses = ProductLicenseFunc().LicenseInfo[LicenseInfoCategory.LICENSECOUNTER_VIEWER];
                if (!IsValidLicenseHandle(model.UserId, viewerNumberOfLicenses, ViewerAdminPrivileges.Viewer,
                    viewerUserPrivilegesDS, userGroup))
                {
                    return false;
                }
            }

            foreach (var modelViewerPrivilege in model.ViewerPrivileges)
            {
                // eVLM license is in consideration, It is not suitable to remove privilege with VLM license.
                if (modelViewerPrivilege.Key == Convert.ToInt32(ViewerAdminPrivileges.ViewerVLM))
                {
                    // A VLM entry set to false needs no seat and is skipped.
                    if (modelViewerPrivilege.Value == false)
                    {
                        continue;
                    }
                    var userVlmLicenseNumber = _licenseBusiness.GetNumberOfLicenseViewerByFeature(LicenseInfoCategory.LICENSECOUNTER_VIEWERVLM);
                    if (!IsValidLicenseHandle(model.UserId, userVlmLicenseNumber, ViewerAdminPrivileges.ViewerVLM,
                        viewerUserPrivilegesDS, userGroup))
                    {
                        return false;
                    }
                }

                // Validation is checked only when granted; a false entry falls through with
                // nothing to check.
                if (modelViewerPrivilege.Key == Convert.ToInt32(ViewerAdminPrivileges.ViewerValidation)
                    && modelViewerPrivilege.Value == true)
                {
                    var userVlmLicenseNumber = _licenseBusiness.GetNumberOfLicenseViewerByFeature(LicenseInfoCategory.LICENSECOUNTER_VIEWERVALIDATION);
                    if (!IsValidLicenseHandle(model.UserId, userVlmLicenseNumber, ViewerAdminPrivileges.ViewerValidation,
                        viewerUserPrivilegesDS, userGroup))
                    {
                        return false;
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// Builds a Privileges object from the map and persists its flag. VLM and validation are
        /// rechecked with IsValidNumberOfLicenses and stored as false when no seat is left, even
        /// after the gate in SaveViewerAdminPrivileges passed. Returns the saved object, or null
        /// when the DB write returns false; exceptions are logged and rethrown.
        /// </summary>
        private Privileges SaveUserViewerAdminPrivileges(long userId, IDictionary<long, bool> privileges)
        {
            try
            {
                // Keys missing from the map keep whatever a new Privileges starts with.
                Privileges viewerAdminPrivileges = new Privileges(typeof(ViewerAdminPrivileges));

                foreach (var privilege in privileges)
                {
                    // Example: VLM requested true with no VLM seat left for this user yields
                    // SetPrivilege(VLM, false); VLM requested false never triggers a license
                    // lookup because of the short-circuit.
                    if (privilege.Key == Convert.ToInt32(ViewerAdminPrivileges.ViewerVLM))
                    {
                        bool isValidVlmPrivileges = privilege.Value && IsValidNumberOfLicenses(userId, LicenseInfoCategory.LICENSECOUNTER_VIEWERVLM, ViewerAdminPrivileges.ViewerVLM);
                        viewerAdminPrivileges.SetPrivilege(privilege.Key, isValidVlmPrivileges);
                    }
                    else if (privilege.Key == Convert.ToInt32(ViewerAdminPrivileges.ViewerValidation))
                    {
                        bool isValidVlmPrivileges = privilege.Value && IsValidNumberOfLicenses(userId, LicenseInfoCategory.LICENSECOUNTER_VIEWERVALIDATION, ViewerAdminPrivileges.ViewerValidation);
                        viewerAdminPrivileges.SetPrivilege(privilege.Key, isValidVlmPrivileges);
                    }
                    else
                    {
                        viewerAdminPrivileges.SetPrivilege(privilege.Key, privilege.Value);
                    }
                        
                }
                // GetPrivilegeFlag folds the set privileges back into one long for this user or
                // group's viewer product row.
                if (_dbAccess.SaveUserViewerAdminPrivileges(userId, ProductDataAccess.ViewerProductId, viewerAdminPrivileges.GetPrivilegeFlag(typeof(ViewerAdminPrivileges))))
                {
                    return viewerAdminPrivileges;
                }
                return null;
            }
            catch(Exception ex)
            {
                _log.Error("Can't save Viewer Admin Privileges:", ex);
                throw;
            }
        }

        /// <summary>
        /// Checks the base Viewer seat for userKey using the license info counter rather than
        /// LicenseBusiness. Deactivated users pass, and any exception is logged and reported as
        /// false. It differs from IsValidNumberOfLicenses by letter case and parameters.
        /// </summary>
        public bool IsValidNumberofLicenses(long userKey)
        {
            bool isValid = false;
            try
            {
                var userManagementService = DIContainerAccessPlugin.Instance.ResolveFunc<IUserManagementService, bool>(t => t.IsDeActiveUser(userKey));

                if (userManagementService)
                {
                    return true;
                }

                // The counter, DataSet and target are gathered here and handed to the shared seat
                // rule in IsValidLicenseHandle.
                var viewerNumberOfLicenses = ProductLicenseFunc().LicenseInfo[LicenseInfoCategory.LICENSECOUNTER_VIEWER];
                DataSet viewerUserPrivilegesDS = ProductLicenseFunc().GetUserPrivilegesByProductKey((int)ProductDataAccess.ViewerProductId);
                var privilegeProduct = ViewerAdminPrivileges.Viewer;
                var userGroup = DIContainerAccessPlugin.Instance.ResolveFunc<IUserManagementService, IUserGroup>(t => t.GetUserGroup(userKey));
                return IsValidLicenseHandle(userKey, viewerNumberOfLicenses, privilegeProduct, viewerUserPrivilegesDS, userGroup);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot check the valid number of licenses", ex);
            }
            return isValid;
        }

        /// <summary>
        /// True only when the VLM feature count is non-zero and the current user's combined,
        /// purified flags include ViewerVLM; no signed-in user gives false.
        /// </summary>
        public bool CheckVlmLicenseOfUser()
        {
            var currentUser = CurrentUser;
            if (currentUser == null) return false;
            var estarLicenseCount = _licenseBusiness.GetNumberOfLicenseViewerByFeature(LicenseInfoCategory.LICENSECOUNTER_VIEWERVLM);
            var viewerPrivilegeOfUser = PrivilegeHelper.PurifyVELVOVOAdminPrivilege(UserPrivilegesBusiness.GetUserViewerAdminPrivileges(currentUser.ID, (long)ProductDataAccess.ViewerProductId, true));
            var userPrivilege = PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges), viewerPrivilegeOfUser);
            if(estarLicenseCount != 0 && userPrivilege.GetPrivilege(ViewerAdminPrivileges.ViewerVLM))
                return true;
            return false;
        }

        /// <summary>
        /// Maps the four supported feature names, compared ignoring case, to their privileges, then
        /// requires a non-zero count for the feature and that privilege in the current user's
        /// combined flags. Any exception is logged and gives false.
        /// </summary>
        public bool CheckFeatureLicenseOfUser(string feature)
        {
            try
            {
                var currentUser = CurrentUser;
                if (currentUser == null) return false;

                var licenceCount = _licenseBusiness.GetNumberOfLicenseViewerByFeature(feature);
                var viewerPrivilegeOfUser = PrivilegeHelper.PurifyVELVOVOAdminPrivilege(UserPrivilegesBusiness.GetUserViewerAdminPrivileges(currentUser.ID, (long)ProductDataAccess.ViewerProductId, true));

                // Stays null for a feature name not matched below; the result then rests on how
                // GetPrivilege treats null, and any throw lands in the catch.
                Enum privileges = null;
                if (feature.Equals(LicenseInfoCategory.LICENSECOUNTER_ESTAR, StringComparison.OrdinalIgnoreCase))
                {
                    privileges = ViewerAdminPrivileges.AdjustEstarFlag;
                }

                if (feature.Equals(LicenseInfoCategory.LICENSECOUNTER_ECOPY, StringComparison.OrdinalIgnoreCase))
                {
                    privileges = ViewerAdminPrivileges.ViewerECopy;
                }

                if (feature.Equals(LicenseInfoCategory.LICENSECOUNTER_ESGNEXTGEN, StringComparison.OrdinalIgnoreCase))
                {
                    privileges = ViewerAdminPrivileges.ESGNextGen;
                }

                if (feature.Equals(LicenseInfoCategory.LICENSECOUNTER_TASKASSIGNMENT, StringComparison.OrdinalIgnoreCase))
                {
                    privileges = ViewerAdminPrivileges.ViewTaskAssignmentDashboard;
                }

                var userPrivilege = PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges), viewerPrivilegeOfUser);

                if (licenceCount != 0 && userPrivilege.GetPrivilege(privileges))
                {
                    return true;
                }
            }
            catch(Exception ex)
            {
                _log.Error("Fail to get license in method CheckEstarLicenseOfUser(): ", ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Seat check for any feature-counted privilege using LicenseBusiness counts; deactivated
        /// users pass. Unlike the single-parameter overload, exceptions propagate to the caller.
        /// </summary>
        public bool IsValidNumberOfLicenses(long userKey, string productLicense, ViewerAdminPrivileges privilegeProduct)
        {
            var userManagementService = DIContainerAccessPlugin.Instance.ResolveFunc<IUserManagementService, bool>(t => t.IsDeActiveUser(userKey));
            if (userManagementService)
            {
                return true;
            }
            DataSet viewerUserPrivilegesDS = ProductLicenseFunc().GetUserPrivilegesByProductKey((int)ProductDataAccess.ViewerProductId);
            var userGroup = DIContainerAccessPlugin.Instance.ResolveFunc<IUserManagementService, IUserGroup>(t => t.GetUserGroup(userKey));
            var numberOfLicense = _licenseBusiness.GetNumberOfLicenseViewerByFeature(productLicense);
            return IsValidLicenseHandle(userKey, numberOfLicense, privilegeProduct, viewerUserPrivilegesDS, userGroup);
        }

        /// <summary>
        /// Core seat rule. A target whose combined flags already hold the privilege passes, since
        /// it already occupies a seat. Otherwise licenseRemain is the count minus users already
        /// holding it; a single user fails when none remain, and everything else goes to
        /// CheckGroupPrivilegeLicense. Example: 10 licenses and 10 holders leave 0, so a TrsVwrUser
        /// is refused.
        /// </summary>
        private bool IsValidLicenseHandle(long userKey, int numberOfLicense, ViewerAdminPrivileges privilegeProduct, DataSet viewerUserPrivilegesDS, IUserGroup userGroup)
        {
            // Current flags are read by userGroup.ID with isCombined true, while userKey is what
            // the group check uses to list members.
            long userPrivilegesBeforeChange =
                PrivilegeHelper.PurifyVELVOVOAdminPrivilege(UserPrivilegesBusiness.GetUserViewerAdminPrivileges(userGroup.ID,
                    ProductDataAccess.ViewerProductId, true));

            
            var privileges = PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges), userPrivilegesBeforeChange);

            if (privileges.GetPrivilege(privilegeProduct) == true)
            {
                return true;
            }

            List<long> userUsedLicense = GetUserUsedLicense(privilegeProduct, viewerUserPrivilegesDS);
            // Holders can outnumber licenses, making this negative; a user is then refused here
            // and a group fails the comparison in CheckGroupPrivilegeLicense.
            int licenseRemain = numberOfLicense - userUsedLicense.Count();
            // Only a TrsVwrUser is refused at this point; a group goes on to the member count.
            if (licenseRemain <= 0 && userGroup != null && userGroup is TrsVwrUser)
            {
                return false;
            }
            return CheckGroupPrivilegeLicense(userKey, licenseRemain, userUsedLicense, userGroup);
        }

        /// <summary>
        /// For a group, requires seats for every activated, non-system member not already holding
        /// one. Example: 3 left and 5 such members, 1 already holding it, gives countPlus 4 and 3
        /// &gt;= 4 fails. A user, reaching here with at least one seat left, only needs
        /// licenseRemain &gt;= 0.
        /// </summary>
        private bool CheckGroupPrivilegeLicense(long userKey, int licenseRemain,List<long> userUsedLicense, IUserGroup userGroup)
        {
            var countPlus = 0;
            if (userGroup == null)
            {
                return licenseRemain >= 0;
            }
            if (userGroup is TrsVwrGroup)
            {
                var group = (TrsVwrGroup)userGroup;
                // A group with Status 256 skips the member count and passes on any non-negative
                // remainder.
                if (group.Status == 256)
                    return licenseRemain >= 0;
                // Members come from GetUserofGroup(userKey); those already in the holder list need
                // no new seat and are left out of the count.
                var countUser = DIContainerAccessPlugin.Instance
                        .ResolveFunc<IUserManagementService, List<TrsVwrUser>>(t =>
                            t.GetUserofGroup(userKey).Where(x => x.IsActivated && x.IsSystem == false).ToList())
                        .Where(x => userUsedLicense.Contains(x.ID) == false).Count();
                countPlus += countUser;
            }
            return licenseRemain >= countPlus;
        }

        /// <summary>
        /// Get user has used license
        /// </summary>
        /// <param name="privilegeProduct"></param>
        /// <param name="viewerUserPrivilegesDS"></param>
        /// <returns></returns>
        public List<long> GetUserUsedLicense(ViewerAdminPrivileges privilegeProduct, DataSet viewerUserPrivilegesDS)
        {
            // Starts empty, so an unknown viewer product yields no holders. The base Viewer
            // privilege is matched by enum name and counted from the product's active user list;
            // other privileges are read from the DataSet by the enum's numeric value. Only the
            // user keys are returned.
            IDictionary<long, string> userList = new Dictionary<long, string>();
            if (privilegeProduct.ToString().Equals(ViewerAdminPrivileges.Viewer.ToString())) //viewer base license
            {
                IProducts viewer = GetProductsService.Invoke().GetProductByName(LicenseInfoCategory.VIEWERCATEGORY);
                if (viewer != null)
                {
                    userList = ProductLicenseFunc().GetActiveUserList(viewer.ID);
                }
            }
            else
            {
                userList = ProductLicenseFunc().DataSetUserPrivilegesHandle((long)privilegeProduct, viewerUserPrivilegesDS);
            }
            return userList.Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Record access privileges audit trail
        /// </summary>
        /// <param name="preViewerAdminPrivileges"></param>
        /// <param name="updateViewerAdminPrivileges"></param>
        /// <param name="userGroupKey"></param>
        private void LoggingAuditTrail(Privileges preViewerAdminPrivileges, Privileges updateViewerAdminPrivileges, long userGroupKey)
        {
            // Audit failures are logged and swallowed, so this step never undoes or fails a save
            // that already happened.
            try
            {
                // Reloads the target to choose the user or group template; a target that is
                // neither a TrsVwrUser nor a TrsVwrGroup writes nothing.
                var userGroup = DIContainerAccessPlugin.Instance.ResolveFunc<IUserManagementService, IUserGroup>(t => t.GetUserGroup(userGroupKey));

                if (userGroup != null)
                {
                    string privilegeChangedString = string.Empty;
                    if (userGroup is TrsVwrUser)
                    {
                        var user = (TrsVwrUser)userGroup;

                        // The configured template must follow this argument order: {0}-{8} are
                        // nine before values, {9}-{12} user type and three names, {13}-{21} the
                        // nine matching after values, then before/after pairs from {22} on for the
                        // remaining fourteen privileges, 50 arguments in all.
                        string trailMessageFormatter = AuditTrailConfiguration.Instance.GetValueByName("user-administration-modify");
                        privilegeChangedString = string.Format(trailMessageFormatter,
                            preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.Viewer), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdminUpdate), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdd), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerPublish), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerCreateSubmit), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerRemoveAuditTrailEntry), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerUpdateSmsAuditTrailStatus), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDmaManage), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerRemove), user.UserType, user.FullName, user.FirstName, user.LastName, updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.Viewer), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdminUpdate), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdd), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerPublish), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerCreateSubmit), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerRemoveAuditTrailEntry), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerUpdateSmsAuditTrailStatus), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDmaManage), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerRemove), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerTranslationAnnotationRemove), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerTranslationAnnotationRemove), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerTocEdit), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerTocEdit), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerValidation), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerValidation), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerVLM), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerVLM), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDossierPermanenetlyDelete), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDossierPermanenetlyDelete), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDossierRestore), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDossierRestore), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationGroupManage), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationGroupManage), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ConfigWorkflow), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ConfigWorkflow), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ReviewWorkflow), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ReviewWorkflow), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.AdjustEstarFlag), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.AdjustEstarFlag), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerECopy), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerECopy), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ESGNextGen), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ESGNextGen), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDownloadRenditionFile), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDownloadRenditionFile), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewTaskAssignmentDashboard), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewTaskAssignmentDashboard));

                        // log to AuditTrail
                        if (!string.IsNullOrEmpty(privilegeChangedString))
                        {
                            // The entry is filed under the user's ID and full name, with the
                            // formatted change text as its detail.
                            GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(user.ID, (int)TrsHistoryType.Modification, AuditTrailConstant.UserAdministrationMessage.AuditTrailMessageUserAdminPrivilegeModifiedFormatter, user.FullName, UserDataAccess.TrsViewer, privilegeChangedString));
                        }
                    }
                    else
                    {
                        var group = userGroup as TrsVwrGroup;

                        if (group != null)
                        {
                            // The group template layout differs: {9} is the group name, so the
                            // after values sit at {10}-{18} and the pairs start at {19}, 47
                            // arguments in all.
                            string trailMessageFormatter = AuditTrailConfiguration.Instance.GetValueByName("group-administration-modify");
                            privilegeChangedString = string.Format(trailMessageFormatter,
                                preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.Viewer), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdminUpdate), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdd), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerPublish), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerCreateSubmit), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerRemoveAuditTrailEntry), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerUpdateSmsAuditTrailStatus), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDmaManage), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerRemove), group.Name, updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.Viewer), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdminUpdate), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationAdd), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerPublish), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerCreateSubmit), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerRemoveAuditTrailEntry), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerUpdateSmsAuditTrailStatus), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDmaManage), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerRemove), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerTranslationAnnotationRemove), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerTranslationAnnotationRemove), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerTocEdit), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerTocEdit), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerValidation), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerValidation), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerVLM), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerVLM), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDossierPermanenetlyDelete), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDossierPermanenetlyDelete), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDossierRestore), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDossierRestore), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationGroupManage), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerAnnotationGroupManage), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ConfigWorkflow), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ConfigWorkflow), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ReviewWorkflow), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ReviewWorkflow), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.AdjustEstarFlag), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.AdjustEstarFlag), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerECopy), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerECopy), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ESGNextGen), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ESGNextGen), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDownloadRenditionFile), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewerDownloadRenditionFile), preViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewTaskAssignmentDashboard), updateViewerAdminPrivileges.GetPrivilege(ViewerAdminPrivileges.ViewTaskAssignmentDashboard));
                        }

                        // This sits in the branch where the string is filled only for a non-null
                        // group, so group.ID below is reached only with a group.
                        if (!string.IsNullOrEmpty(privilegeChangedString))
                        {
                            GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(group.ID, (int)TrsHistoryType.Modification, AuditTrailConstant.UserAdministrationMessage.AuditTrailMessageUserAdminPrivilegeModifiedFormatter, group.Name, UserDataAccess.TrsViewer, privilegeChangedString));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail for Privileges of user. Error message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Reads the logged-in user's combined privileges with fixed arguments and checks the
        /// download flag from the AdminPrivileges enum, not ViewerAdminPrivileges. A result that is
        /// not a Privileges gives false. It completes synchronously despite returning a Task.
        /// </summary>
        public async Task<bool> CheckPriviledgeDownloadFile() 
        {
            var result = false;
            var userPrivilege = GetServiceHelper.Invoke().LoginService.User.GetCombinedPrivileges("DEFAULT", "", 4L) as Privileges;
            if (userPrivilege != null)
            {
                result = userPrivilege.GetPrivilege(AdminPrivileges.ViewerDownloadRenditionFile);
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Sends "PrivilegesChanges" to every connection SignalR maps to username, with a payload
        /// of the product ID and IsUpdatePrivilege true, plus the changing user's name as a second
        /// argument; client handlers must accept both.
        /// </summary>
        public async Task NotifyPrivilegesChange(string username, long productId)
        {
            var currentUser = GetServiceHelper.Invoke().LoginService.User;
            var data = new
            {
                ProductId = productId,
                IsUpdatePrivilege = true
            };
            await _hubContext.Clients.User(username).SendAsync("PrivilegesChanges", data, currentUser.Name);
        }

        /// <summary>
        /// A user gets one message; a group fans out to each member in turn, awaited one by one, so
        /// a failed send stops the remaining ones. Anything else, including null, sends nothing.
        /// </summary>
        public async Task SendNotification(long userId)
        {
            var usergroup = CreateUserGroupBusiness().GetUserGroup(userId);
            if (usergroup is TrsVwrUser && usergroup != null)
            {
                await NotifyPrivilegesChange(usergroup.Name, ProductDataAccess.ViewerProductId);
            }
            else if (usergroup is TrsVwrGroup && usergroup != null)
            {
                // Members are fetched by the group's key through a second, separately resolved
                // user group business.
                var lstUser = CreateUserGroupBusiness().GetUserofGroup(userId);
                foreach (var user in lstUser)
                {
                    await NotifyPrivilegesChange(user.Name, ProductDataAccess.ViewerProductId);
                }
            }
        }

        /// <summary>
        /// Picks the workflow mode for the current user: None when neither workflow feature has
        /// licenses; Edit when ConfigWorkflow is held and edit licenses exist, which wins over
        /// Review; otherwise Review when ReviewWorkflow is held with review licenses. Example: edit
        /// 0, review 5 and both privileges held gives Review.
        /// </summary>
        public ReviewAndEditWorkflow GetReviewAndEditWorkflow()
        {
            bool hasWorkEditPermission = false;
            bool hasReviewPermission = false;

            int editWorkflowNumberLicense = _licenseBusiness.GetNumberOfLicenseViewerByFeature(LicenseInfoCategory.LICENSECOUNTER_WORKFLOW_EDIT);
            int reviewWorkflowNumberLicense = _licenseBusiness.GetNumberOfLicenseViewerByFeature(LicenseInfoCategory.LICENSECOUNTER_WORKFLOW_REVIEW);

            if(editWorkflowNumberLicense == 0 && reviewWorkflowNumberLicense == 0)
            {
                return ReviewAndEditWorkflow.None;
            }

            // Combined flags of the current user, purified like the other reads, decide both
            // permissions below.
            var viewerPrivilegeOfUser = PrivilegeHelper.PurifyVELVOVOAdminPrivilege(
                UserPrivilegesBusiness.GetUserViewerAdminPrivileges(CurrentUser.ID, ProductDataAccess.ViewerProductId, true));

            var userPrivilege = PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges), viewerPrivilegeOfUser);
            if (userPrivilege != null)
            {
                hasWorkEditPermission = userPrivilege.GetPrivilege(ViewerAdminPrivileges.ConfigWorkflow);
                hasReviewPermission = userPrivilege.GetPrivilege(ViewerAdminPrivileges.ReviewWorkflow);
            }
            if (hasWorkEditPermission && editWorkflowNumberLicense > 0)
            {
                return ReviewAndEditWorkflow.Edit;
            }
            else if (hasReviewPermission && reviewWorkflowNumberLicense > 0)
            {
                return ReviewAndEditWorkflow.Review;

            }

            return ReviewAndEditWorkflow.None;
        }
        /// <summary>
        /// Requires a positive task assignment license count, then asks UserPrivilegesBusiness
        /// whether the current user's combined privileges include the dashboard privilege. It
        /// completes synchronously despite returning a Task.
        /// </summary>
        public async Task<bool> CheckPriviledgeTaskAssignment()
        {
            var numberOfLicense = _licenseBusiness.GetNumberOfLicenseViewerByFeature(LicenseInfoCategory.LICENSECOUNTER_TASKASSIGNMENT);
            if (numberOfLicense <= 0)
            {
                return await Task.FromResult(false);
            }
            var hasTaskDashboard = UserPrivilegesBusiness.HasAdminPrivilege(CurrentUser.ID,ProductDataAccess.ViewerProductId, true, ViewerAdminPrivileges.ViewTaskAssignmentDashboard);
            
            return await Task.FromResult(hasTaskDashboard);
        }
    }
}
