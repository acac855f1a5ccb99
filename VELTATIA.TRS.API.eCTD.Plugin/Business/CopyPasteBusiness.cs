/*
 * Checks and carries out copying leaves into submission folders: it tests paste permission per
 * target folder, asks whether any folder needs an alphabetical sort-order confirmation, and copies
 * the leaves. Commands and business objects come from factory delegates that Unity injects. The
 * last two methods load the application and submission first, then hand them to an explorer object
 * that is disposed afterwards. Every public method logs an exception and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;
using Newtonsoft.Json;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business;

public class CopyPasteBusiness
{
    /// <summary>
    /// Named registrations choose which command implementation each factory returns.
    /// </summary>
    [Dependency("CopyCommandService")]
    public Func<ICommand> CopyCommand { get; set; }

    [Dependency("PasteCommandService")]
    public Func<ICommand> PasteCommand { get; set; }

    [Dependency]
    public Func<ApplicationExplorer> applicationExplorerBusiness { get; set; }

    [Dependency] public Func<Application> applicationBusiness { get; set; }

    private static readonly ILog Log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    
    public async Task<CopyPasteValResponseModel> CheckAllowCopyPasteToTargetNodes(long applicationKey, long submissionId,
        CheckSortOrderModel model)
    {
        try
        {
            var allowedFolders = new List<long>();
            var tasks = new List<Task>();

            foreach (var folderId in model.TargetFolderIds )
            {
                // One task per folder runs in parallel, and each gets its own command from the
                // factory, so Initialize state is never shared between folders.
                tasks.Add(Task.Run(async () =>
                {
                    // The command receives, in order, the key, the submission id, the serialized
                    // copied leaves and a JSON object naming the target folder.
                    var arg = new string[]
                    {
                        applicationKey.ToString(),
                        submissionId.ToString(),
                        JsonConvert.SerializeObject(model.CopiedLeaves),
                        JsonConvert.SerializeObject(new { applicationKey, submissionId, folderId })
                    };
                    var command = PasteCommand();
                    command.Initialize(arg);
                    var isPasteAllowed = await command.HasPrivilege();
                    if (isPasteAllowed)
                    {
                        // List is not thread-safe, and the tasks may add to it at the same time.
                        lock (allowedFolders)
                        {
                            allowedFolders.Add(folderId);
                        }
                    }
                    
                }));
            }

            await Task.WhenAll(tasks);
            
            
            // IsAllowed is set to true whatever the checks return; the caller must read
            // AllowedFolders, whose order follows task completion rather than the input order.
            return new CopyPasteValResponseModel
            {
                Name = "PasteCommandService",
                IsAllowed = true,
                AllowedFolders = allowedFolders,
            };
        }
        catch (Exception ex)
        {
            Log.Error("CheckAllowCopyPasteToTargetNodes throws exception", ex);
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }

    public async Task<bool> CopyLeavesToTargetFolders(long applicationKey, long submissionId,
        CopyInfoObject copiedLeavesObj)
    {
        try
        {
            var application = await applicationBusiness().GetApplication(applicationKey, true);
            // If Submissions is not a SubmissionCollection, the submission is null and is passed
            // on as null.
            var selectedSubmission = (application.Submissions as SubmissionCollection)?.GetSubmission(submissionId);
            using (var appExplorerBusiness = applicationExplorerBusiness())
            {
                foreach (var targetFolder in copiedLeavesObj.TargetFolderIds)
                {
                    // Folders are copied one after another, so the first failure stops the
                    // remaining folders, and earlier copies stay in place.
                    await appExplorerBusiness.CopyLeaves(application, selectedSubmission, copiedLeavesObj,
                        targetFolder, true);
                }
            }

            // True means every folder was copied; any failure surfaces as an exception instead of
            // false.
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("CopyLeavesToTargetFolders throws exception", ex);
            throw;
        }
    }

    public async Task<bool> IsShowConfirmOfSortOrder(long applicationKey, long submissionId, CheckSortOrderModel model)
    {
        try
        {
            bool isShowConfirmation = false;
            var application = await applicationBusiness().GetApplication(applicationKey, true);
            var selectedSubmission = (application.Submissions as SubmissionCollection)?.GetSubmission(submissionId);
            using (var appExplorerBusiness = applicationExplorerBusiness())
            {
                foreach (var targetFolder in model.TargetFolderIds)
                {
                    isShowConfirmation = appExplorerBusiness.IsShowConfirmationOfSortOrderByAlphabetical(application,
                        selectedSubmission, targetFolder, model.CopiedLeaves);
                    // Returns on the first folder that needs confirmation; with no target folders
                    // the result is false.
                    if (isShowConfirmation)
                    {
                        return isShowConfirmation;
                    }
                }
            }

            return isShowConfirmation;
        }
        catch (Exception ex)
        {
            Log.Error("IsShowConfirmOfSortOrder throws exception", ex);
            throw;
        }
    }
}
