/*
 * Lists the sequences of an eCTD application with per-user permission flags, and applies edits
 * made to that list: attach or detach, delete, status change and restore.
 * GetSequencesFormApplication loads a light copy of the application and turns each submission into
 * a SequenceManagementModel. ApplySequenceManagement opens the full application, handles the given
 * models in order, and reports a result per submission plus whether the whole application was
 * removed. Deleting and restoring also rename the sequence folder through the DMS folder service,
 * if the DeleteSequence_RenameFolder setting allows it. Both public methods set
 * GetEctdApplicationFunc to null when they finish, so it must be injected again before the next
 * call.
 */
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using Unity;
using Unity.Resolution;
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Configuration;
using VELTATIA.TRS.Common.Configuration;
using Newtonsoft.Json;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Dependencies come in through Unity property injection. PluginContainer has no [Dependency]
    /// attribute, so the caller must set it before any status change, because EditSubmissionStatus
    /// resolves Submission from it.
    /// </summary>
    public class SequenceManagementBusiness : BaseLogic
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public IUnityContainer PluginContainer { get; set; }

        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplication { get; set; }

        [Dependency]
        public Lazy<RecentDossier> GetRecentDossier { get; set; }

        /// <summary>
        /// Factory for the eCTD application logic. It is called once at the start of each public
        /// method and then cleared in that method's finally block.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationFunc { get; set; }

        /// <summary>
        /// Used only to read the "Copy Folder" configuration, whose path is one of the two roots
        /// where sequence folders get renamed.
        /// </summary>
        [Dependency]
        public Func<IConfig> configBusiness { get; set; }
        
        [Dependency]
        public Func<FolderBusiness> GetDmsFolderBusiness { get; set; }

        /// <summary>
        /// Builds one model per submission and sets the attach/detach, status change and delete
        /// flags from the submission's privileges. The list is sorted before it is returned. If the
        /// application does not load, the list is empty. Any exception is logged and also gives an
        /// empty list.
        /// </summary>
        public async Task<List<SequenceManagementModel>> GetSequencesFormApplication(long applicationKey)
        {
            var submissionList = new List<SequenceManagementModel>();
            // This instance serves only as a converter. Each Data2Model call builds the model that
            // is added to the list.
            var data2model = new SequenceManagementModel();

            var eCtdApplication = GetEctdApplicationFunc();
            try
            {
                // The cast goes to the concrete EctdApplication. If the factory returns another
                // IEctdApplication type, eCtdApp is null and the method returns an empty list.
                var eCtdApp = (eCtdApplication as VELTATIA.TRS.eCTD.Region.Core.Base.Logic.EctdApplication)?.LoadSimpleApp(applicationKey, true);
                if (eCtdApp != null)
                {
                    var subs = eCtdApp.AllSubmissions;
                    var completedSubs = (from sub in subs.Cast<ISubmission>() select sub).Where(e => e.IsBelongToGroupSubmission);
                    completedSubs?.ToList();
                    foreach (ISubmission sub in subs)
                    {
                        if (!sub.IsBelongToGroupSubmission || sub.IsDeleted != 1 || sub.PrimaryApplicationKey <= -1)
                        {
                            var pluginMefPackage = GetRegionMefPackage(sub.Region, sub.Version);
                            var canAttachDetach = true;
                            var canChangeStatus = true;
                            var isOpenRelatedSequence = false;
                            var canDelete = true;
                            IPrivileges privileges = sub.Privileges;
                            // With no privilege object, the user may not delete, change status or
                            // attach/detach.
                            if (privileges == null)
                            {
                                canDelete = canChangeStatus = canAttachDetach = false;
                            }
                            else
                            {
                                // Attach/detach needs the DeleteSubmission privilege alone.
                                // Ownership access is not enough.
                                if (!privileges.GetPrivilege(AccessPrivileges.DeleteSubmission))
                                {
                                    canAttachDetach = false;
                                }
                                if (canChangeStatus)
                                {
                                    // Either ownership access or the DeleteSubmission privilege
                                    // allows a status change. The same rule applies to delete
                                    // below.
                                    canChangeStatus = (privileges.GetPrivilege(AccessPrivileges.OwnershipAccess) || privileges.GetPrivilege(AccessPrivileges.DeleteSubmission)) == true;
                                }
                                if (canDelete)
                                {
                                    canDelete = (privileges.GetPrivilege(AccessPrivileges.OwnershipAccess) || privileges.GetPrivilege(AccessPrivileges.DeleteSubmission)) == true;
                                }
                            }
                            // If the region package has no IgnoreOpenRelatedSequence setting, or
                            // its value does not parse as a boolean, the flag stays false.
                            if (bool.TryParse(pluginMefPackage.Configuration.AppSettings.Settings["IgnoreOpenRelatedSequence"]?.Value, out var ignoreOpenRelatedSequence))
                            {
                                isOpenRelatedSequence = ignoreOpenRelatedSequence;
                            }
                            submissionList.Add(data2model.Data2Model(sub, canAttachDetach, canChangeStatus, canDelete, isOpenRelatedSequence));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetSequencesFormApplication throw expcetion", ex);
                // The caller cannot tell this failure apart from an application that has no
                // sequences. Both give an empty list.
                return await Task.FromResult(new List<SequenceManagementModel>());
            }
            finally
            {
                // This runs on success and on failure alike, so the factory is gone after every
                // call.
                GetEctdApplicationFunc = null;
            }

            // Sequences are ordered from highest to lowest. Within a sequence, models with
            // IsDeleted false come before deleted ones, and deleted ones run from newest to
            // oldest. Example: 0003, then 0002 (active), 0002 (deleted later), 0002 (deleted
            // earlier).
            return await Task.FromResult(submissionList.OrderByDescending(x => x.Sequence).ThenBy(x => x.IsDeleted).ThenByDescending(x => x.DeletedDate).ToList());
        }

        /// <summary>
        /// Returns a tuple of (finished without exception, application removed, per-submission
        /// results). For each model it applies, in this order: attach/detach, delete, status
        /// change, read-access reset, restore. If an exception occurs, the results gathered so far
        /// come back with both flags false.
        /// </summary>
        public async Task<(bool, bool, List<ApplySequenceManagementModel>)> ApplySequenceManagement(IEnumerable<SequenceManagementModel> seqManageModel, long applicationID)
        {
            var isRemoveApplication = false;
            var fullApplication = GetEctdApplicationFunc();
            var trsApplicationLogic = GetTrsApplication.Value;
            var applySequenceManagementModels = new List<ApplySequenceManagementModel>();
            try
            {
                var openedApp = fullApplication.Open(applicationID, null, false, true, false);
                //Edit each Submission
                foreach (SequenceManagementModel subManage in seqManageModel)
                {
                    var submission = openedApp.GetSubmissionBySubmissionKey(subManage.ID);
                    // Collects the problems for this submission only. If it stays empty, the
                    // submission's result is marked successful.
                    ArrayList detailErrorMessages = new ArrayList();
                    // A model whose ID matches no submission is skipped and gets no entry in the
                    // results.
                    if (submission != null)
                    {
                        var isDetachedSubmission = submission.IsDetached == 1;

                        // Change attach/detach
                        if (subManage.IsDetached != isDetachedSubmission)
                        {
                            long isDetached = subManage.IsDetached ? 1 : 0;
                            submission.AttachDetachSubmision(subManage.ID, isDetached);
                        }
                        var applicationName = openedApp.Name;
                        // The folder name is the sequence number padded to four digits. Example:
                        // sequence 5 with ID 42 gives "0005" and, once deleted, "0005_deleted_42".
                        // The ID suffix lets several deleted copies of one sequence number exist
                        // side by side.
                        var sequenceName = submission.SequenceNumber.ToString("0000");
                        var deletedSequenceName = $"{sequenceName}_deleted_{submission.ID}";
                        // Read once per submission and used for both the delete rename and the
                        // restore rename. DefaultCopyFolder is passed as the second argument.
                        var copyFolderConfig = configBusiness().GetConfig("Copy Folder", submission.DefaultCopyFolder);

                        // Change delete 
                        if (subManage.IsDeleted != Convert.ToBoolean(submission.IsDeleted) && subManage.IsDeleted == true)
                        {
                            var mefPackage = trsApplicationLogic?.FindRegionMefPackage(submission.Region, submission.RegionVersion) as IClientMefPackage;
                            var primarySubLogic = mefPackage.EctdPrimarySubmissionLogic;
                            // A submission in a group can be deleted only when it is the group's
                            // primary submission. Otherwise an error is recorded and nothing is
                            // removed.
                            if (submission.IsBelongToGroupSubmission && !primarySubLogic.IsPrimarySubmission(submission))
                            {
                                detailErrorMessages.Add("Cannot deleted non-primary submission '" + submission.SequenceNumber.ToString("0000") + "'");
                            }
                            else
                            {
                                // The submission is first removed through the region package, then
                                // from the database. After that, its folders under the copy folder
                                // and the destination are renamed to the deleted name.
                                mefPackage.RemoveApplication.RemoveSubmission(submission);
                                submission.DeleteDb();
                                //Rename folder after delete sequence
                                if(copyFolderConfig != null)
                                {
                                    RenameFolder(copyFolderConfig.StringValue, applicationName, sequenceName, deletedSequenceName, detailErrorMessages);
                                }
                                if (!string.IsNullOrEmpty(submission.Destination))
                                {
                                    RenameFolder(submission.Destination, applicationName, sequenceName, deletedSequenceName, detailErrorMessages);
                                }

                            }

                        }

                        // Change status
                        if (subManage.Status != submission.Status)
                        {
                            // Only the error messages from the status edit are kept. Its success
                            // flag does not affect this submission's result.
                            var result = await EditSubmissionStatus(submission, subManage.Status, submission.Status, openedApp);
                            detailErrorMessages.AddRange(result.errorMessages);
                        }

                        //Reset read access for submissions set to these statuses
                        if (subManage.Status == 107 || subManage.Status == 102 || subManage.Status == 106)
                        {
                            submission.SetAllUsersReadAccessForSubmission();
                        }

                        //Restore sequence after delete
                        if (subManage.IsDeleted != Convert.ToBoolean(submission.IsDeleted) && subManage.IsDeleted != true)
                        {
                            submission.RetoreDb(subManage.ID);
                            if (copyFolderConfig != null)
                            {
                                RenameFolder(copyFolderConfig.StringValue, applicationName, deletedSequenceName, sequenceName, detailErrorMessages);
                            }
                            if (!string.IsNullOrEmpty(submission.Destination))
                            {
                                RenameFolder(submission.Destination, applicationName, deletedSequenceName, sequenceName, detailErrorMessages);
                            }
                        }

                        bool TriggerResult = detailErrorMessages.Count == 0 ? true : false;
                        applySequenceManagementModels.Add(new ApplySequenceManagementModel().Data2Model(subManage, TriggerResult, detailErrorMessages));
                    }
                }
                //Remove application if all sequences are deleted.
                var allSubmissionList = openedApp.AllSubmissions.Cast<ISubmission>().Select(s =>
                {
                    // Each submission is matched to a model by comparing Sequence with the
                    // submission Name. The requested delete flag wins over the stored one; without
                    // a match the stored IsDeleted == 1 is used.
                    var subsManageModels = seqManageModel.FirstOrDefault(m => m.Sequence == s.Name);
                    return new
                    {
                        Sequence = s.Name,
                        IsDelete = subsManageModels?.IsDeleted ?? s.IsDeleted == 1
                    };
                }).ToList();
                // If no submission is left undeleted, the application itself is deleted and
                // removed from the recent dossier list. An application with no submissions also
                // passes this test.
                if (allSubmissionList.Where(x => !x.IsDelete).Count() == 0)
                {
                    isRemoveApplication = true;
                    openedApp.DeleteDb();
                    await GetRecentDossier.Value.RemoveRecentDossier(applicationID);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ApplySequenceManagement throw expcetion", ex);
                return await Task.FromResult((false, false, applySequenceManagementModels));
            }
            finally
            {
                GetEctdApplicationFunc = null;
            }

            return await Task.FromResult((true, isRemoveApplication, applySequenceManagementModels));
        }

        /// <summary>
        /// Function check config "DeleteSequence_RenameFolder" exist or not
        /// </summary>
        /// <returns>
        /// <para>
        /// If the setting does not exist it returns true, so rename folder can be run.
        /// If value is true it returns true, so rename folder can be run.
        /// If value is false or cannot be parsed it returns false, so rename folder can't be run.
        /// </para>
        /// </returns>
        public bool DeleteSequence_RenameFolder()
        {
            bool isTrueConf = true;
            var returnVal = true;
            var strConfig = ConfigurationManager.AppSettings["DeleteSequence_RenameFolder"];
            if (strConfig is not null)
            {
                if (bool.TryParse(strConfig, out isTrueConf))
                {
                    returnVal = isTrueConf;
                }
                else
                {
                    returnVal = false;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Renames the folder rootFolderPath\applicationName\oldSeqName to newSeqName in the DMS.
        /// It does nothing if the setting forbids renaming or if any argument is null or empty.
        /// Errors are only logged; just the "target exists" case is reported through errorMessages.
        /// </summary>
        public void RenameFolder(string rootFolderPath, string applicationName, string oldSeqName, string newSeqName, ArrayList errorMessages)
        {
            if (!DeleteSequence_RenameFolder())
            {
                return;
            }
            if (String.IsNullOrEmpty(rootFolderPath) || String.IsNullOrEmpty(applicationName) || String.IsNullOrEmpty(oldSeqName) || String.IsNullOrEmpty(newSeqName))
            {
                return;
            }
            // Trailing backslashes on the root are trimmed so the path has no doubled separator.
            // Example: "Root\\" with "App" and "0005" becomes "Root\App\0005\".
            var oldPath = $"{rootFolderPath.TrimEnd('\\')}\\{applicationName}\\{oldSeqName}\\";
            var newPath = $"{rootFolderPath.TrimEnd('\\')}\\{applicationName}\\{newSeqName}\\";
            try
            {
                var oldFolder = GetDmsFolderBusiness().GetFolder(oldPath, false)?.Result;
                // A missing source folder is only logged and not added to errorMessages, so the
                // submission can still count as successful.
                if (oldFolder is null)
                {
                    string infoMssg = $" - '{oldPath}' not exist. Can not Rename folder '{oldSeqName}' to '{newSeqName}'.";
                    Log.Debug(infoMssg);
                }
                var newFolder = GetDmsFolderBusiness().GetFolder(newPath, false)?.Result;
                // If the target name is already taken, an error is reported and the rename is
                // skipped, so the existing folder is never overwritten.
                if (newFolder is not null)
                {
                    string existingMssg = $"' - {newPath}' existed. Can not Rename folder '{oldSeqName}' to '{newSeqName}'.";
                    errorMessages.Add(existingMssg);
                    Log.Debug(existingMssg);
                }
                // The rename happens only when the source exists and the target does not.
                if (oldFolder != null && newFolder is null)
                {
                    // The repository is disposed right after the single rename call.
                    using (IDmsMetaRepository dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        dmsMetaRepository.FolderRename(oldFolder, newSeqName);
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions stop here and are logged at Debug level. Nothing is added to
                // errorMessages.
                Log.Debug($"RenameFolder from '{oldPath}' to '{newPath}' throw exception", ex);
            }
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if the package found does not implement
        /// IClientMefPackage.
        /// </summary>
        public IClientMefPackage GetRegionMefPackage(string regionType, string regionDTDVersion)
        {
            return (IClientMefPackage)GetTrsApplication.Value.FindRegionMefPackage(regionType, regionDTDVersion);
        }

        /// <summary>
        /// Looks up the old and new status by key in the "Submission Status" custom status
        /// collection. Leaving a system read-only status, or moving from system Finalized to system
        /// read-only, first calls SetSubmissionStatusToReadOnly. Then the status edit itself runs.
        /// </summary>
        private async Task<(bool success, ArrayList errorMessages)> EditSubmissionStatus(ISubmission selectedSubmission, long newSubmissionStatusKey, long oldSubmissionStatusKey, IEctdApplication openedApp)
        {
            // Each call of this lambda does a separate Resolve on PluginContainer.
            var submission = () => { return PluginContainer.Resolve<Submission>(); };
            var submissionStatusCollection = submission().GetCustomStatusFunc().GetCustomStatusCollection("Submission Status").Cast<ICustomStatus>().ToList();

            var newSubmissionStatus = submissionStatusCollection.Where(x => x.StatusKey == newSubmissionStatusKey).FirstOrDefault();
            var oldSubmissionStatus = submissionStatusCollection.Where(x => x.StatusKey == oldSubmissionStatusKey).FirstOrDefault();

            var errorMessages = new ArrayList();

            // Leaving a system status whose name contains "ReadOnly" calls
            // SetSubmissionStatusToReadOnly with false, and its error list replaces the empty one.
            if(oldSubmissionStatus.Name.Contains("ReadOnly") && oldSubmissionStatus.IsSystem)
            {
                (_, errorMessages) = await submission().SetSubmissionStatusToReadOnly(false, openedApp.Name, selectedSubmission, true);
            }

            // Only the move from a system "Finalized" status to a system "ReadOnly" status calls
            // SetSubmissionStatusToReadOnly with true.
            if(oldSubmissionStatus.Name.Contains("Finalized") && oldSubmissionStatus.IsSystem && newSubmissionStatus.Name.Contains("ReadOnly") && newSubmissionStatus.IsSystem)
            {
                (_, errorMessages) = await submission().SetSubmissionStatusToReadOnly(true, openedApp.Name, selectedSubmission, true);
            }

            return await Task.FromResult((await submission().EditSubmissionStatus(selectedSubmission, newSubmissionStatusKey, oldSubmissionStatusKey), errorMessages));
        }
    }
}
