/*
 * Imports a batch of group records, creating new groups and, when requested, updating existing
 * ones, then syncing each group's member list. ProcessImport splits the models into insert and
 * update lists, runs AddGroups or UpdateGroups on each group, and tallies the returned error codes
 * into an ImportGroupResultModel that holds one message per processed group. AddGroups and
 * UpdateGroups both check the name, save the group row and then hand off to SaveListUseGroup.
 * SaveListUseGroup adds and removes members between the license service's BeforeAction and
 * AfterAction calls, and takes back the additions if the license check fails. Services come from
 * Unity-injected factories, and the user and service helper objects are cached after first use.
 */
#region Using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Data.Interface;

using Unity;
using VELTATIA.TRS.Common.Security.Interface;

using log4net;
#endregion

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class AdminImportGroupsBusiness : ApiBaseLogic
    {
        /// <summary>
        /// Logger named after the declaring type and shared by all instances; every import outcome
        /// and caught exception is written through it.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Backing field for VELVOVOUser; it stays null until the getter first runs with a factory
        /// present.
        /// </summary>
        private TrsUser _trsUser;
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Its values match the ErrorCode integers set on DmsFaultModel, so the literals -1, -3 and
        /// -5 in the methods below are these same cases. ProcessImport switches on them to choose
        /// which counter to increase.
        /// </summary>
        private enum ImportResult
        {
            Success = 1,
            Failed = -1,
            InvalidUser = -2,
            InvalidInformation = -3,
            InvalidProductLicense = -4,
            ExistedInformation = -5
        }

        #region Ioc injected

        /// <summary>
        /// Unity fills these factory properties by property injection. The factories without a
        /// cache, such as GetUserGroupService and _userAuth, are called again at every use below.
        /// </summary>
        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        /// <summary>
        /// Lazily created from CreateTrsUser and then reused. If the factory was never injected, it
        /// stays null and member lookups in SaveListUseGroup would throw.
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

        [Dependency]
        public Func<UserGroup> GetUserGroupService { get; set; }

        [Dependency]
        public Func<UserAuthentication> _userAuth { get; set; }

        [Dependency]
        public Func<AdminProfile> _adminProfileFunc { get; set; }

        /// <summary>
        /// Resolved through the registration named "ISM". SaveListUseGroup calls it once per group
        /// whose members change.
        /// </summary>
        [Dependency("ISM")]
        public Func<ICSCLicense> CreateGarvanexLicenseService { get; set; }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        #endregion

        /// <summary>
        /// Created on first use from the injected factory, like VELVOVOUser.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }

                return _serviceHelper;
            }
        }
        /// <summary>
        /// Returns counts per outcome plus a Key/Value entry (group name, message) for each group
        /// that was processed. An empty input list gives an all-zero result with no entries.
        /// </summary>
        public async Task<ImportGroupResultModel> ProcessImport(IList<UserAndGroupModel> groupModels)
        {
            var result = new ImportGroupResultModel();
            // When no model asks for an update, every model is inserted, even one whose name
            // already exists; AddGroups then reports that case as ExistedInformation.
            IList<UserAndGroupModel> lstInsert = groupModels;
            List<UserAndGroupModel> lstUpdate = new List<UserAndGroupModel>();
            IEnumerable<UserGroup> groupDbs = null;
            //FlagImportUpsert: False => insert, True => update
            if (groupModels.FirstOrDefault(x => x.UpdateIfExist) != null)
            {
                // The database groups are loaded only in split mode. They are needed both for the
                // split and for finding the row to update later.
                groupDbs = GetUserGroupService().GetUserGroups().Cast<UserGroup>();
                lstInsert = new List<UserAndGroupModel>();
                // Names are matched case-insensitively. A name that repeats an earlier model in
                // the same batch is also sent to the update list, so only its first occurrence can
                // be inserted.
                foreach (UserAndGroupModel group in groupModels)
                {
                    //Check exist in DB
                    if (groupDbs.FirstOrDefault(u => u.Name.ToLower() == group.UserName.ToLower()) != null ||
                        lstInsert.FirstOrDefault(u => u.UserName.ToLower() == group.UserName.ToLower()) != null)
                    {
                        lstUpdate.Add(group);
                    }
                    else
                    {
                        lstInsert.Add(group);
                    }
                }
            }
            //Add
            foreach (UserAndGroupModel group in lstInsert)
            {
                // Groups are processed one at a time in input order. Each awaited call finishes
                // its database and license work before the next group starts.
                var response = await AddGroups(group);
                DomainConfigModel domainResult = new DomainConfigModel();
                domainResult.Key = group.UserName;
                domainResult.Value = response.Message;
                result.resultList.Add(domainResult);
                // Codes outside ImportResult still add a result entry but change no counter.
                switch (response.ErrorCode)
                {
                    case (int)ImportResult.Success:
                        Log.Info("Import the group " + group.UserName + " successfully.");
                        result.Success++;
                        break;
                    case (int)ImportResult.Failed:
                        Log.Info("Failed to import group " + group.UserName + ".");
                        result.Failed++;
                        break;
                    case (int)ImportResult.InvalidUser:
                        Log.Info("Failed to add invalid users to group " + group.UserName + ".");
                        result.InvalidUser++;
                        break;
                    case (int)ImportResult.InvalidInformation:
                        Log.Info("Failed to import the group " + group.UserName + " because the information is invalid.");
                        result.InvalidInformation++;
                        break;
                    case (int)ImportResult.ExistedInformation:
                        Log.Info("Failed to import the group " + group.UserName + " because the information already exists.");
                        result.ExistedInformation++;
                        break;
                    case (int)ImportResult.InvalidProductLicense:
                        Log.Info("Failed to add users to groups " + group.UserName + " because the maximum number of licenses has been reached.");
                        result.InvalidProductLicense++;
                        break;
                }
            }
            // Update
            foreach (UserAndGroupModel group in lstUpdate)
            {
                // Only database rows are searched here. A name sent to the update list only
                // because it repeated within the batch has no matching row, so it is skipped and
                // adds no result entry.
                var groupDb = groupDbs.FirstOrDefault(u => u.Name.ToLower() == group.UserName.ToLower());
                if (groupDb != null)
                {
                    // groupDb is the row that was loaded before the insert loop ran, so it
                    // reflects the state before this import.
                    var response = await UpdateGroups(group, groupDb);

                    DomainConfigModel domainResult = new DomainConfigModel();
                    domainResult.Key = group.UserName;
                    domainResult.Value = response.Message;
                    result.resultList.Add(domainResult);

                    switch (response.ErrorCode)
                    {
                        case (int)ImportResult.Success:
                            Log.Info("Import the group " + group.UserName + " successfully.");
                            result.Success++;
                            break;
                        case (int)ImportResult.Failed:
                            Log.Info("Failed to import group " + group.UserName + ".");
                            result.Failed++;
                            break;
                        case (int)ImportResult.InvalidUser:
                            Log.Info("Failed to add users to group " + group.UserName + ".");
                            result.InvalidUser++;
                            break;
                        case (int)ImportResult.InvalidInformation:
                            Log.Info("Failed to import the group " + group.UserName + " because the information is invalid.");
                            result.InvalidInformation++;
                            break;
                        case (int)ImportResult.ExistedInformation:
                            Log.Info("Failed to import the group " + group.UserName + " because the information already exists.");
                            result.ExistedInformation++;
                            break;
                        case (int)ImportResult.InvalidProductLicense:
                            Log.Info("Failed to add users to groups " + group.UserName + " because the maximum number of licenses has been reached.");
                            result.InvalidProductLicense++;
                            break;
                    }
                }
            }
            // result is already built, so this only returns it through the async signature.
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns code 1 for success or -1, -3, -5, or a code from SaveListUseGroup. Only Type 2
        /// is accepted; if Type is null, reading .Value throws, and the outer catch reports -1.
        /// </summary>
        private async Task<DmsFaultModel> AddGroups(UserAndGroupModel groupProfile)
        {
            DmsFaultModel res = new DmsFaultModel();
            try
            {
                //Check Groups is valid or not
                if (groupProfile.Type.Value == 2)
                {
                    //Check Groups is valid
                    List<int> minMaxUsername = await _userAuth().GetUserSettings();
                    // The first value from GetUserSettings is used as the upper bound on name
                    // length. For example, if it is 20, a 21-character name is rejected with -3
                    // before IsValidGroup is ever called.
                    if (groupProfile.UserName.Length > minMaxUsername[0] || !(await _userAuth().IsValidGroup(groupProfile.UserName)))
                    {
                        res.Message = "Invalid Information: Group Name";
                        res.ErrorCode = -3;
                        return await Task.FromResult(res);
                    }

                    // The insert exception is captured instead of rethrown so that it can be
                    // sorted below into a duplicate result (-5) or a general failure (-1).
                    int flag = 0;
                    Exception ex = null;
                    try
                    {
                        // The new group is built in memory, filled from the model and written with
                        // InsertDb. Only its name, description and activation state come from the
                        // import.
                        UserGroup userGroup = GetUserGroupService().CreateUserGroup1Parameter(false);
                        userGroup.Name = groupProfile.UserName;
                        userGroup.Description = groupProfile.Description;
                        userGroup.IsActivated = groupProfile.IsActivated;
                        userGroup.InsertDb();
                    }
                    catch (Exception insertEx)
                    {
                        ex = insertEx;
                        flag = 1;
                    }

                    // A duplicate group is recognised only by this exact exception text. Any other
                    // insert failure is reported as a failure, and no members are saved.
                    if (flag == 1 && ex.Message == string.Format("The group '{0}' already exists.", groupProfile.UserName))
                    {
                        res.Message = "Existed Information: Group";
                        res.ErrorCode = -5;
                        return await Task.FromResult(res);
                    }
                    if (flag == 1)
                    {
                        Log.Error("AddGroups throws an exception: ", ex);
                        res.Message = "System error";
                        res.ErrorCode = -1;
                        return res;
                    }
                }
                else
                {
                    // Any Type other than 2 ends here with -3, even though the message reads as a
                    // system error.
                    res.Message = "System error";
                    res.ErrorCode = -3;
                    return await Task.FromResult(res);
                }

                // A key of 0 is passed with isAdd set, so SaveListUseGroup finds the new group by
                // name, since its key is not known here.
                return await Task.FromResult(
                            SaveListUseGroup(groupProfile.UserName, 0, groupProfile.Type, groupProfile.Member, true)
                            );
            }
            catch (Exception ex)
            {
                Log.Error("AddGroups throws an exception: ", ex);
                res.Message = "System error";
                res.ErrorCode = -1;

                return res;
            }
        }
        /// <summary>
        /// Follows the same rules as AddGroups. The existing row keeps its name, and only
        /// Description and IsActivated are copied from the model before the members are synced.
        /// </summary>
        private async Task<DmsFaultModel> UpdateGroups(UserAndGroupModel groupProfile, UserGroup groupDb)
        {
            DmsFaultModel res = new DmsFaultModel();
            try
            {
                //Check Groups is valid or not
                if (groupProfile.Type.Value == 2)
                {
                    //Check Groups is valid
                    List<int> minMaxUsername = await _userAuth().GetUserSettings();
                    if (groupProfile.UserName.Length > minMaxUsername[0] || !(await _userAuth().IsValidGroup(groupProfile.UserName)))
                    {
                        res.Message = "Invalid Information: Group Name";
                        res.ErrorCode = -3;
                        return await Task.FromResult(res);
                    }
                    //Audit trail changes
                    if (groupDb.Description != groupProfile.Description)
                    {
                        groupDb.Description = groupProfile.Description;

                        //Audit trail
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(groupDb.ID, HistoryAction.Modified, "AuditTrail.Group.Modified.2", ServiceHelper.LoginService.User.Name, groupDb.Name));
                    }
                    // The activation change is audited with an Activated or Deactivated key chosen
                    // by the new value; an unchanged value records nothing.
                    if (groupDb.IsActivated != groupProfile.IsActivated)
                    {
                        groupDb.IsActivated = groupProfile.IsActivated;

                        //Audit trail
                        if (groupProfile.IsActivated)
                        {
                            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(groupDb.ID, HistoryAction.Modified, "AuditTrail.Group.Activated.2", ServiceHelper.LoginService.User.Name, groupDb.Name));
                        }
                        else
                        {
                            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(groupDb.ID, HistoryAction.Modified, "AuditTrail.Group.Deactivated.2", ServiceHelper.LoginService.User.Name, groupDb.Name));
                        }
                    }

                    //Update Description and IsActivated
                    int flag = 0;
                    Exception ex = null;
                    try
                    {
                        // UpdateDb runs even when neither field changed.
                        groupDb.UpdateDb();
                    }
                    catch (Exception updateEx)
                    {
                        ex = updateEx;
                        flag = 1;
                    }

                    // Same exact-text check as on insert. Other update failures are reported as a
                    // failure, and the member update is skipped.
                    if (flag == 1 && ex.Message == string.Format("The group '{0}' already exists.", groupProfile.UserName))
                    {
                        res.Message = "Existed Information: Group";
                        res.ErrorCode = -5;
                        return await Task.FromResult(res);
                    }
                    if (flag == 1)
                    {
                        Log.Error("UpdateGroups throws an exception: ", ex);
                        res.Message = "System error";
                        res.ErrorCode = -1;
                        return res;
                    }
                }
                else
                {
                    res.Message = "System error";
                    res.ErrorCode = -3;
                    return await Task.FromResult(res);
                }

                // Here the stored key is passed and isAdd stays false, so SaveListUseGroup looks
                // up the group by key instead of by name.
                return await Task.FromResult(
                            SaveListUseGroup(groupProfile.UserName, groupDb.DataModel.UserKey, groupProfile.Type, groupProfile.Member)
                            );
            }
            catch (Exception ex)
            {
                Log.Error("UpdateGroups throws an exception: ", ex);
                res.Message = "System error";
                res.ErrorCode = -1;

                return res;
            }

        }

        /// <summary>
        /// Starts out as Success and is only overwritten by later checks. A null or empty member
        /// array returns at once, leaving the group's current membership untouched.
        /// </summary>
        private DmsFaultModel SaveListUseGroup(string userName, long userkey, int? type, MemberModel[] member, bool isAdd = false)
        {
            DmsFaultModel res = new DmsFaultModel();
            res.ErrorCode = (int)ImportResult.Success;
            res.Message = "Success";
            if (member == null || member.Length == 0)
            {
                return res;
            }

            List<string> listCurrentProduct = new List<string>();
            // If the product list cannot be read, the list stays empty, and the license check
            // further down falls back to IsValidAction.
            try
            {
                List<string> listProduct = ProductPluginService.ListProductPlugin;
                listCurrentProduct = _adminProfileFunc().GetListProduct(listProduct);
            }
            catch
            {
                listCurrentProduct = new List<string>();
            }

            ArrayList listAddUser = new ArrayList();
            // A User-type object cannot carry group members, so it gets -3 and no membership is
            // changed.
            if (type.Value == (int)PackageObjectType.User)
            {
                res.Message = "System error";
                res.ErrorCode = -3;
            }
            else
            {
                // The lookup goes by key for updates and by name for newly inserted groups. If no
                // group is found, the method returns Success without making any change.
                var group = isAdd == false ? GetUserGroupService().GetUserGroup(userkey) : GetUserGroupService().GetUserGroup(userName);
                if (group != null)
                {
                    ICSCLicense csClicenseService = CreateGarvanexLicenseService();
                    // Each known user is loaded so that current members can be matched against the
                    // import by their user name.
                    var allUsers = CreateTrsUser().GetUsers(true);

                    // Active current members missing from the import are marked for removal
                    Hashtable htDbUsers = new Hashtable();
                    // The Hashtable works only as a set of the group's current member IDs; its
                    // values are never read.
                    foreach (IUser relUser in group.GetRelations())
                    {
                        htDbUsers[relUser.ID] = null;
                    }
                    foreach (var user in allUsers)
                    {
                        // The key comparison is exact. For example, a group with active members a
                        // and b, imported with only a, gets an extra entry for b with Value false,
                        // which removes b below. Inactive members are never added for removal.
                        if (user.IsActivated && htDbUsers.ContainsKey(user.ID) && !member.Any(m => m.Key == user.DataModel.UserName))
                        {
                            MemberModel memberModel = new MemberModel { Key = user.DataModel.UserName, Value = false };
                            var members = member.ToList();
                            members.Add(memberModel);
                            member = members.ToArray();
                        }
                    }

                    //before action
                    csClicenseService.BeforeAction();

                    foreach (MemberModel man in member)
                    {
                        if (man != null && !String.IsNullOrEmpty(man.Key))
                        {
                            // If a name cannot be resolved, the name is added to one
                            // comma-separated InvalidUser message, and the other members are still
                            // processed.
                            var user = VELVOVOUser.GetUser(man.Key, false);
                            if (user == null)
                            {
                                if (res.ErrorCode != (int)ImportResult.InvalidUser)
                                {
                                    res.Message = "Invalid User Name(s): " + man.Key;
                                    res.ErrorCode = (int)ImportResult.InvalidUser;
                                }
                                else
                                {
                                    res.Message = res.Message + ", " + man.Key;
                                }
                            }
                            else if (man.Value)
                            {
                                // Only additions are recorded, so that they can be taken back if
                                // the license check fails. Removals are never restored.
                                listAddUser.Add(user);
                                group.AddRelation(user);
                            }
                            else
                            {
                                group.RemoveRelation(user);
                            }
                        }
                    }

                    //after action
                    csClicenseService.AfterAction();

                    // Check exceeded license
                    bool isValidAction = false;
                    // A non-empty product list selects the per-product check against the fixed
                    // listDefautProduct; otherwise the general check is used.
                    if (listCurrentProduct.Count > 0)
                    {
                        isValidAction = csClicenseService.IsValidActionProduct(listDefautProduct, listCurrentProduct);
                    }
                    else
                    {
                        isValidAction = csClicenseService.IsValidAction();
                    }
                    if (!isValidAction)
                    {
                        // Every relation added in this call is removed again, and the result
                        // becomes InvalidProductLicense, replacing any earlier InvalidUser
                        // message. If nothing was added, the loop body never runs and the result
                        // is left as it was.
                        foreach (IUser item in listAddUser)
                        {
                            group.RemoveRelation(item);
                            res.Message = string.Format("Exceed the License: Group License");
                            res.ErrorCode = (int)ImportResult.InvalidProductLicense;
                        }
                    }
                }
            }   //end if

            return res;
        }

        /// <summary>
        /// The cached user and service helper are left in place; nothing is released here.
        /// </summary>
        public override void Dispose()
        {
        }
        #region Local Data


        /// <summary>
        /// This fixed product list is passed as the first argument to IsValidActionProduct whenever
        /// installed products are found.
        /// </summary>
        private List<string> listDefautProduct = new List<string>() { "eCTDXPress", "VELVOVOPublisher", "Viewer", "Validation", "RPS", "VLM" };

        #endregion
    }
}
