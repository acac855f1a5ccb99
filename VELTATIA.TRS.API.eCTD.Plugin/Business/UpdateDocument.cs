/*
 * Refreshes eCTD leaves against their documents in the DMS. For each selected leaf it can rebind
 * to another document version, switch the bound rendition to a PDF, and copy the DMS status onto
 * the leaf's rendition. UpdateLeafFiles loads the submission, reads configuration and runs
 * UpdateSingleLeaf for the leaves in parallel, then localizes every result text. UpdateSingleLeaf
 * fetches the leaf's DMS file, runs the version, rendition and status steps in that fixed order,
 * saves the leaf, writes audit-trail rows and collects the ids of changed leaves. The selected
 * submission, the manual-validation setting and the changed-leaf id list are instance state set by
 * UpdateLeafFiles and shared by all parallel workers, so per-leaf calls see the values from the
 * last UpdateLeafFiles call.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Framework;
using VELTATIA.TRS.eCTD.Main;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.eCTD.Region.Core.Base;
using VELTATIA.TRS.Common.Core.Interface.Enums;



namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Holds injected factories filled in through Unity property injection, and each method calls a
    /// factory to get its collaborator at the moment of use. Disposal clears those factories, so
    /// any later method that invokes one throws a NullReferenceException.
    /// </summary>
    public class UpdateDocument : IDisposable
    {
        /// <summary>
        /// Get a logger instance of the current class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region "Constructor(s)"

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateDocument"/> class.
        /// </summary>
        public UpdateDocument()
        {
        }

        #endregion "Constructor(s)"

        #region "Properties"

        /// <summary>
        /// Factory for the application loader, which UpdateLeafFiles uses to find the submission
        /// for the key it receives.
        /// </summary>
        [Dependency()]
        public Func<Application> GetApplicationFunc { get; set; }

        /// <summary>
        /// Factory for explorer logic, used to resolve tree nodes from leaf ids and to build new
        /// DMS rendition objects after a version or rendition change.
        /// </summary>
        [Dependency()]
        public Func<ApplicationExplorer> GetApplicationExplorerFunc { get; set; }

        /// <summary>
        /// Gets or sets the service helper func.
        /// </summary>
        /// <value>The service helper.</value>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Factory for leaf property logic, used to save the manually-validated mark and to update
        /// virtual links after a rendition change.
        /// </summary>
        [Dependency()]
        public Func<LeafPropertiesLogic> GetLeafPropertiesLogic { get; set; }
        /// <summary>
        /// Submission matched by UpdateLeafFiles, or null when the application or submission key is
        /// not found. It is passed along when the manually-validated mark is saved.
        /// </summary>
        ISubmission selectSub;
        [Dependency()]
        public Func<IStringLocalizerFactory> LocalizerFactory { get; set; }
        /// <summary>
        /// Parsed from the UpdatedManuallyValidated app setting on each UpdateLeafFiles call, and
        /// stays false when the setting is missing or is not a valid boolean.
        /// </summary>
        bool configUpdatedManuallyValidated = false;
        IStringLocalizer _ectdLocalizer;
        /// <summary>
        /// Ids of leaves whose version, rendition or status changed in the current run, kept free
        /// of duplicates. It is reset at the start of every UpdateLeafFiles call and written under
        /// a lock because workers run in parallel.
        /// </summary>
        List<long> listParentLeavesId = new List<long>();

        /// <summary>
        /// Localizer for the plugin's resource strings, built from the injected factory the first
        /// time it is read and reused afterward.
        /// </summary>
        public IStringLocalizer EctdLocalizer
        {
            get
            {
                if (_ectdLocalizer == null)
                {
                    _ectdLocalizer = LocalizerFactory().Create(typeof(Resources.EctdPluginResource));
                }
                return _ectdLocalizer;
            }
        }
        #endregion

        #region "IDisposable support"

        /// <summary>
        /// Drops the injected factories so the container-provided objects are no longer referenced,
        /// which leaves the instance unusable.
        /// </summary>
        public void Dispose()
        {
            GetApplicationFunc = null;
            GetApplicationExplorerFunc = null;
            GetServiceHelper = null;
            GetLeafPropertiesLogic = null;
        }

        #endregion "IDisposable support"

        /// <summary>
        /// Updates the given leaves of one submission and returns, boxed as an object, a tuple of
        /// the ApiResult (one result list per leaf) and the ids of changed leaves. Each flag turns
        /// one step on; with all three false, no step runs and a leaf yields a result only when its
        /// DMS file can't be found. The lists in the result follow completion order, not the order
        /// of selectedLeaves.
        /// </summary>
        public async Task<Object> UpdateLeafFiles(long applicationKey, long submissionKey, bool isUpdateVersion, bool isUpdateRendition, bool isUpdateStatus, long[] selectedLeaves)
        {
            // GetApplication is awaited, but all the remaining work runs synchronously inside the
            // parallel loop.
            var app = await GetApplicationFunc().GetApplication(applicationKey);
            // A missing application leaves selectSub null. Leaves are still processed, and that
            // null is passed on to the manually-validated save.
            selectSub = app == null ? null : app.GetSubmissionBySubmissionKey(submissionKey);
            // bool.TryParse writes false into the field when parsing fails, so an absent setting
            // turns off the manually-validated save.
            bool.TryParse(ConfigurationManager.AppSettings["UpdatedManuallyValidated"], out configUpdatedManuallyValidated);
            var explorerLogic = GetApplicationExplorerFunc();
            var result = new ApiResult();
            // A fresh list is made on each call, so ids from an earlier run don't leak into this
            // result.
            listParentLeavesId = new List<long>();
            try
            {
                // Leaves are processed concurrently, and the shared objects below (result and
                // listParentLeavesId) are guarded by locks. An exception in any worker surfaces
                // here wrapped in an AggregateException.
                Parallel.ForEach(selectedLeaves, (leafID) =>
                {
                    // Resolves the tree node for the leaf id in this application and submission;
                    // the node's LeafObject is the object the update steps change and save.
                    EctdTreeNode node = explorerLogic.GetEctdNode(applicationKey, submissionKey, leafID, false);
                    // UpdateSingleLeaf builds its task with Task.FromResult, so the task is
                    // already complete and GetResult returns at once. Exceptions it throws surface
                    // directly rather than through the task.
                    var list = UpdateSingleLeaf(node.LeafObject, isUpdateVersion, isUpdateRendition, isUpdateStatus).GetAwaiter().GetResult();

                    // At this point Description and ErrorMessage.Message hold resource keys. They
                    // are replaced in place by localized text, formatted with their parameters
                    // when there are any. For example, a result with key
                    // UpdateDocument.Version.Success and params [old, new] gets the resource text
                    // with both labels filled in.
                    foreach (var item in list)
                    {
                        var description = item.Description;
                        var descriptionParams = item.DescriptionParams?.ToArray();
                        if (descriptionParams != null && descriptionParams.Length > 0)
                        {
                            item.Description = EctdLocalizer[description, descriptionParams];
                        }
                        else
                        {
                            item.Description = EctdLocalizer[description];
                        }
                        // Within these methods only the rendition step's virtual-link warning sets
                        // ErrorMessage, so most items skip this branch.
                        if (item.ErrorMessage != null)
                        {
                            var message = item.ErrorMessage.Message;
                            var messageParams = item.ErrorMessage.Params?.ToArray();
                            if (messageParams != null && messageParams.Length > 0)
                            {
                                item.ErrorMessage.Message = EctdLocalizer[message, messageParams];
                            }
                            else
                            {
                                item.ErrorMessage.Message = EctdLocalizer[message];
                            }
                        }
                    }

                    // ApiResult is shared by all workers, so adding to it is serialized on the
                    // object itself.
                    lock (result)
                    {
                        result.Result.Add(list);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error("UpdateLeafFiles throw exception", ex);
                throw ex;
            }

            // Task.FromResult wraps the tuple in a completed task, and awaiting it just yields the
            // tuple, which is returned as the object result.
            return await Task.FromResult((result, listParentLeavesId));
        }


        /// <summary>
        /// Runs the requested steps for one leaf and returns their results, at most one per step,
        /// in a task that is already complete. A leaf with no DMS file yields no results when it is
        /// a placeholder and a single CannotGetDMSFile result otherwise.
        /// </summary>
        public Task<List<UpdateDocumentResult>> UpdateSingleLeaf(ILeafObject leaf, bool isUpdateVersion, bool isUpdateRendition, bool isUpdateStatus)
        {
            var result = new List<UpdateDocumentResult>();

            var explorerLogic = GetApplicationExplorerFunc();
            var serviceHelper = GetServiceHelper();
            var leafPropertiesLogic = GetLeafPropertiesLogic();

            try
            {
                DmsVolume dmsVolume = null;
                // GetDmsFile also hands back the volume, which the version and status steps need
                // for their own DMS lookups.
                DmsFile dmsFile = GetDmsFile(leaf, out dmsVolume);
                // Placeholders never get a file from GetDmsFile, so every placeholder ends up in
                // the silent return below.
                if (dmsFile == null)
                {
                    if (leaf.LeafType == Common.Data.Interface.Enums.LeafType.Placeholder)
                    {
                        return Task.FromResult(result);
                    }
                    UpdateDocumentResult noFileResult = new UpdateDocumentResult
                    {
                        LeafID = leaf.LeafID,
                        LeafName = leaf.Name,
                        FolderTitle = leaf.ParentFolder.Title,
                        UpdateMessage = string.Empty,
                        Description = "UpdateDocument.CannotGetDMSFile"
                    };
                    result.Add(noFileResult);
                 
                    return Task.FromResult(result);
                }

                // These values are captured before any step changes the leaf, so the audit rows
                // can record old and new values side by side.
                var orgBindVersion = leaf.BindVersion;
                var orgDmsRenditionKey = leaf.DmsRenditionKey;
                var orgContentType = leaf.DmsRendition.ContentType;
                var orgStatus = leaf?.DmsRendition?.Status;


                UpdateDocumentResult updateVersionResult = null;
                UpdateDocumentResult updateRenditionResult = null;
                UpdateDocumentResult updateStatusResult = null;
                var success = false;

                // The version step runs first and may replace dmsFile through ref, so the
                // rendition step below sees the content types of the newly bound version rather
                // than the old one.
                if (isUpdateVersion)
                {
                    updateVersionResult = UpdateVersion(leaf, isUpdateVersion, isUpdateRendition, dmsVolume, ref dmsFile, ref success);
                }

                var pdf = false;
                if (isUpdateRendition)
                {
                    // pdf becomes true only when the leaf was actually switched to a PDF
                    // rendition.
                    updateRenditionResult = UpdateRendition(leaf, dmsFile, ref pdf);
                }

                var isDraft = false;
                if (isUpdateStatus)
                {
                    // The status step looks up the file by leaf.BindVersion, which the version
                    // step may already have changed, so the status copied belongs to the new
                    // version.
                    updateStatusResult = UpdateStatus(leaf, dmsVolume, dmsFile, ref isDraft);
                }

                // Each step returns a non-null result whenever it ran, whether it changed anything
                // or skipped. So the leaf and its file object are saved whenever at least one flag
                // was set.
                if (updateVersionResult != null || 
                    updateRenditionResult != null || 
                    updateStatusResult != null)
                {

                    leaf.UpdateDb();
                    leaf.FileObject.UpdateDb();

                    // Only a step that really changed something marks the leaf. Its id joins the
                    // changed list once, and when the manual-validation setting is on, the leaf
                    // and each referenced leaf get the manually-validated mark and their ids are
                    // added too.
                    if ((success || pdf || isDraft))
                    {
                        lock (listParentLeavesId)
                        {
                            // FindIndex returns -1 when the id is absent, so the id is added only
                            // once even if several steps or workers touch the same leaf.
                            if (listParentLeavesId.FindIndex(x => x == leaf.ID) < 0)
                            {
                                listParentLeavesId.Add(leaf.ID);
                            }
                        }
                        if (configUpdatedManuallyValidated)
                        {
                            leafPropertiesLogic.SaveManuallyValidatedByActionContext(leaf, selectSub);
                            if (leaf.ReferencedLeafs.Count > 0)
                            {
                                foreach (ILeafObject refLeaf in leaf.ReferencedLeafs)
                                {
                                    leafPropertiesLogic.SaveManuallyValidatedByActionContext(refLeaf, selectSub);
                                    lock (listParentLeavesId)
                                    {
                                        if (listParentLeavesId.FindIndex(x => x == refLeaf.ID) < 0)
                                        {
                                            listParentLeavesId.Add(refLeaf.ID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // A version step records two audit rows, bind version and status, using the values
                // captured before the steps ran. When the version step ran, the rendition step's
                // virtual-link update is not done.
                if (updateVersionResult != null)
                {
                    result.Add(updateVersionResult);
                    serviceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.Modified.3", new[] { "Bind Version", orgBindVersion, leaf.BindVersion }));
                    serviceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.Modified.3", new[] { "Status", orgStatus ?? "None", leaf.DmsRendition?.Status ?? "Unknown" }));
                }
                else if(updateRenditionResult != null)
                {
                    // Passes the rendition key captured before the rendition step, so links can be
                    // moved from the old rendition to the new one. A non-empty message comes back
                    // as a warning on the rendition result.
                    var msg = leafPropertiesLogic.UpdateVlmForRenditionChange(leaf, orgDmsRenditionKey);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        var errorMessage = new ErrorMessage
                        {
                            MessageSubject = "Virtual Link/Bookmark Updated",
                            Message = msg,
                            Type = MessageType.Warning
                        };
                        updateRenditionResult.ErrorMessage = errorMessage;
                    }
                }
                // The rendition result is added after the version result, so each leaf's list
                // keeps the order version, rendition, status.
                if (updateRenditionResult != null)
                {
                    result.Add(updateRenditionResult);
                    serviceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.Modified.3", new[] { "Rendition", orgContentType, leaf.DmsRendition.ContentType }));
                }

                if (updateStatusResult != null)
                {
                    result.Add(updateStatusResult);
                    serviceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.Modified.3", new[] { "Status", orgStatus ?? "None", leaf.DmsRendition?.Status ?? "Unknown" }));
                }
                return Task.FromResult(result);
            }
            catch (Exception ex)
            {
                // Logs with a leaf-level message and rethrows, so the parallel loop in
                // UpdateLeafFiles fails too.
                Log.Error("UpdateSingleLeaf throw exception", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Finds the DMS file the leaf is bound to, at its current BindVersion label. It returns
        /// null whenever that can't be done: no leaf, an attributes-only leaf, a placeholder, no
        /// file object, an unknown volume, a failed login, or any exception (which is logged).
        /// dmsVolume may already be set when the file is null, for example after a failed login.
        /// </summary>
        private DmsFile GetDmsFile(ILeafObject leaf, out DmsVolume dmsVolume)
        {
            var serviceHelper = GetServiceHelper();

            DmsFile dmsFile = null;
            dmsVolume = null;

            if (leaf == null || leaf.LeafNodeStatus == Common.Data.Interface.Enums.LeafStatus.Attributes || leaf.LeafType == Common.Data.Interface.Enums.LeafType.Placeholder)
            {
                return dmsFile;
            }

            var fileObject = leaf.FileObject;
            if (fileObject == null)
            {
                return dmsFile;
            }

            try
            {
                var dmsName = fileObject.DataModel.Dms;
                // The DMS name stored in the file object's data model selects the driver endpoint,
                // and the file object's volume name picks the volume on that endpoint.
                var endPoint = serviceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);

                dmsVolume = serviceHelper.DmsManager.GetVolume(endPoint, fileObject.Volume);
                if (dmsVolume == null)
                {
                    return dmsFile;
                }

                // Login must succeed before the meta repository reads the volume; when it fails,
                // this method returns null.
                if (!serviceHelper.DmsManager.LoginProcedure(dmsVolume, null))
                {
                    return dmsFile;
                }

                // The timer wraps the lookup so its duration is written to the DMS timing log, and
                // the repository is disposed right after the single lookup.
                using (LogTimerFactory.DMSTimer(Log, "GetDmsFile"))
                {
                    using (var metaRepository = serviceHelper.GetDmsMetaRepository())
                    {
                        // The as-cast yields null when the object under that label is not a
                        // DmsFile, and the caller treats that like a missing file.
                        dmsFile = metaRepository.VolumeGetDmsObjectFromLabel(dmsVolume, fileObject.InitialID, leaf.BindVersion) as DmsFile;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get DMS file of the leaf.", ex);
                return dmsFile;
            }

            return dmsFile;
        }

        /// <summary>
        /// Rebinds the leaf to the version named by the UpdateDocumentBindVersion setting (CURRENT
        /// when the setting is empty) and returns one result that explains the outcome. On success
        /// it replaces dmsFile through ref with the new version's file, sets isVersion true,
        /// rebinds and saves the referenced leaves, and builds a new rendition on the leaf. Every
        /// skip leaves the leaf untouched.
        /// </summary>
        private UpdateDocumentResult UpdateVersion(ILeafObject leaf, bool isUpdateVersion, bool isUpdateRendition, DmsVolume dmsVolume, ref DmsFile dmsFile, ref bool isVersion)
        {
            var resultItem = new UpdateDocumentResult();

            var serviceHelper = GetServiceHelper();
            var explorerLogic = GetApplicationExplorerFunc();

            try
            {
                using (LogTimerFactory.DMSTimer(Log, "UpdateVersion"))
                {
                    using (var metaRepository = serviceHelper.GetDmsMetaRepository())
                    {

                        var leafID = leaf.LeafID;
                        var leafName = leaf.Name;

                        var folderTitle = string.Empty;

                        // When the parent title contains $, the grandparent's title is reported,
                        // but only if the parent has an extended title; otherwise the folder title
                        // stays empty. A plain parent title is used as it is.
                        if (leaf.ParentFolder.Title.IndexOf("$") != -1)
                        {
                            if (leaf.ParentFolder.ExtendedTitle != null)
                            {
                                folderTitle = leaf.ParentFolder.ParentFolder.Title;
                            }
                        }
                        else
                        {
                            folderTitle = leaf.ParentFolder.Title;
                        }
                        // The setting's value is the label passed to the DMS lookup below and also
                        // picks the skip rule in the switch: CURRENT, LATEST, or any other text,
                        // which is treated as a specific version label.
                        var updateBindVerion = ConfigurationManager.AppSettings["UpdateDocumentBindVersion"];
                        if (StringHelper.IsNullOrEmpty(updateBindVerion, true))
                            updateBindVerion = "CURRENT";
                        var orgBindVersion = leaf.BindVersion;
                        var orgContentType = leaf.DmsRendition.ContentType;

                        DmsFile latestDmsFile = null;

                        try
                        {
                            // A lookup that throws is handled the same as one that returns
                            // nothing: the step is cancelled with DMSFileNotFound.
                            latestDmsFile = metaRepository.VolumeGetDmsObjectFromLabel(dmsVolume, leaf.FileObject.InitialID, updateBindVerion) as DmsFile;
                            if (latestDmsFile == null)
                            {
                                resultItem = new UpdateDocumentResult
                                {
                                    LeafID = leafID,
                                    LeafName = leafName,
                                    FolderTitle = folderTitle,
                                    UpdateMessage = string.Empty,
                                    Description = "UpdateDocument.Version.Canceled.DMSFileNotFound",
                                    IsSuccess = false
                                };
                                return resultItem;
                            }
                        }
                        catch
                        {
                            resultItem = new UpdateDocumentResult
                            {
                                LeafID = leafID,
                                LeafName = leafName,
                                FolderTitle = folderTitle,
                                UpdateMessage = string.Empty,
                                Description = "UpdateDocument.Version.Canceled.DMSFileNotFound",
                                IsSuccess = false
                            };
                            return resultItem;
                        }

                        // latestDmsFile is non-null from here on, because both lookup failures
                        // returned above.
                        var latestVersion = latestDmsFile.VersionLabel;
                        // Each case skips when the leaf is already where the setting points. For
                        // example, with LATEST, a leaf bound to 2.0 whose latest label is 2.0 is
                        // skipped; with the specific label 1.1, a leaf already bound to 1.1 is
                        // skipped.
                        switch (updateBindVerion.ToUpper())
                        {
                            case "CURRENT":
                                // For CURRENT the check uses the file the leaf is bound to now,
                                // not the looked-up one, so nothing changes when that file is
                                // flagged current.
                                if (dmsFile != null && dmsFile.IsCurrent)
                                {
                                    resultItem = new UpdateDocumentResult
                                    {
                                        LeafID = leafID,
                                        LeafName = leafName,
                                        FolderTitle = folderTitle,
                                        UpdateMessage = string.Empty,
                                        Description = "UpdateDocument.Version.Skipped.BindVersionIsAlreadyCurrent",
                                        IsSuccess = false
                                    };
                                    return resultItem;
                                }
                                break;
                            case "LATEST":
                                if (StringHelper.Equals(orgBindVersion, latestVersion, true, true, true))
                                {
                                    resultItem = new UpdateDocumentResult
                                    {
                                        LeafID = leafID,
                                        LeafName = leafName,
                                        FolderTitle = folderTitle,
                                        UpdateMessage = string.Empty,
                                        Description = "UpdateDocument.Version.Skipped.BindVersionIsAlreadyLatest",
                                        IsSuccess = false
                                    };
                                    return resultItem;
                                }
                                break;
                            default:
                                if (StringHelper.Equals(orgBindVersion, updateBindVerion, true, true, true))
                                {
                                    resultItem = new UpdateDocumentResult
                                    {
                                        LeafID = leafID,
                                        LeafName = leafName,
                                        FolderTitle = folderTitle,
                                        UpdateMessage = string.Empty,
                                        Description = "UpdateDocument.Version.Skipped.BinVersionIsSpecificVersionAlready",
                                        IsSuccess = false
                                    };
                                    return resultItem;
                                }
                                break;
                        }

                        // dmsFile is non-null here, because UpdateSingleLeaf returns early when
                        // GetDmsFile finds no file.
                        var latestContentTypes = latestDmsFile.ContentTypes;
                        var contentTypes = dmsFile.ContentTypes;

                        // Keeps a PDF binding from being lost when a rendition update is also
                        // requested: if the bound version has a PDF but the new one doesn't, the
                        // version change is skipped. For example, current types [docx, pdf] and
                        // new types [docx] skip here.
                        if (isUpdateRendition && !HasPdfRendition(latestContentTypes) && HasPdfRendition(contentTypes))
                        {
                            resultItem = new UpdateDocumentResult
                            {
                                LeafID = leafID,
                                LeafName = leafName,
                                FolderTitle = folderTitle,
                                UpdateMessage = string.Empty,
                                Description = "UpdateDocument.Version.Skipped.PDFRenditionIsNotAvailableInTheNewVersion",
                                IsSuccess = false
                            };
                            return resultItem;
                        }

                        // A PDF-bound leaf stays on PDF: its content type is swapped for the
                        // matching PDF type of the new version, as picked by GetPdfContentType.
                        if (orgContentType.ToLower().IndexOf("pdf") > -1)
                        {
                            orgContentType = GetPdfContentType(latestContentTypes, orgContentType);
                        }

                        // Not checked when a rendition update follows and the new version has a
                        // PDF, since the rendition step then picks the content type instead.
                        if ((!isUpdateRendition || !HasPdfRendition(latestContentTypes)) && !HasRendition(latestContentTypes, orgContentType))
                        {
                            // Example: with the rendition update off, an original type of docx and
                            // new types of [pdf], HasRendition fails, and the result names docx as
                            // unavailable.
                            resultItem = new UpdateDocumentResult
                            {
                                LeafID = leafID,
                                LeafName = leafName,
                                FolderTitle = folderTitle,
                                UpdateMessage = string.Empty,
                                Description = "UpdateDocument.Version.Skipped.RenditionIsNotAvailable",
                                DescriptionParams = new List<string>() { orgContentType },
                                IsSuccess = false
                            };
                            return resultItem;
                        }

                        //update leaf with latest version
                        dmsFile = latestDmsFile;
                        // Referenced leaves follow the same label and are saved here, while the
                        // leaf itself is saved later by UpdateSingleLeaf.
                        leaf.BindVersion = latestDmsFile.VersionLabel;

                        foreach (ILeafObject item in leaf.ReferencedLeafs)
                        {
                            item.BindVersion = latestDmsFile.VersionLabel;
                            item.UpdateDb();
                        }

                        // The new rendition is built from the new file and the original content
                        // type (mapped to a PDF type above where that applied), using the
                        // submission's region and version.
                        var latestContent = new DmsContent(dmsFile, orgContentType);
                        leaf.DmsRendition = explorerLogic.CreateDmsRendition(latestContent, leaf.BindVersion, latestContent.ContentType, leaf.Submission.Region, leaf.Submission.Version);


                        var res = new UpdateDocumentResult
                        {
                            LeafID = leafID,
                            LeafName = leafName,
                            FolderTitle = folderTitle,
                            UpdateMessage = "Version",
                            Description = "UpdateDocument.Version.Success",
                            DescriptionParams = new List<string>() { orgBindVersion, leaf.BindVersion },
                            IsSuccess = true
                        };
                        // Set only on success; UpdateSingleLeaf uses it to decide whether the leaf
                        // counts as changed.
                        isVersion = true;
                        return res;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("UpdateVersion threw exception: ", ex);
                }

                throw ex;
            }
            finally
            {
                serviceHelper = null;
                explorerLogic = null;
            }
        }

        /// <summary>
        /// Copies the DMS status label of the file at the leaf's current bind label onto the leaf's
        /// rendition and the renditions of its referenced leaves, and saves it by rendition key. It
        /// skips when the stored status already equals the DMS label, and cancels when the file
        /// can't be found or the leaf has no rendition. isDraft is set true only on success.
        /// </summary>
        private UpdateDocumentResult UpdateStatus(ILeafObject leaf, DmsVolume dmsVolume, DmsFile dmsFile, ref bool isDraft)
        {
            var resultItem = new UpdateDocumentResult();

            var serviceHelper = GetServiceHelper();
            var explorerLogic = GetApplicationExplorerFunc();
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "UpdateStatus"))
                {
                    using (var metaRepository = serviceHelper.GetDmsMetaRepository())
                    {
                        var leafID = leaf.LeafID;
                        var leafName = leaf.Name;

                        var folderTitle = string.Empty;

                        if (leaf.ParentFolder.Title.IndexOf("$") != -1)
                        {
                            if (leaf.ParentFolder.ExtendedTitle != null)
                            {
                                folderTitle = leaf.ParentFolder.ParentFolder.Title;
                            }
                        }
                        else
                        {
                            folderTitle = leaf.ParentFolder.Title;
                        }

                        // The stored status comes from the rendition's data model; a null anywhere
                        // along that chain leaves it null, which the success message reports as
                        // None.
                        var orgStatusLabel = leaf?.DmsRendition?.DataModel?.Status;
                        DmsFile latestDmsFile = null;

                        try
                        {
                            // The lookup uses the leaf's current bind label, so after a successful
                            // version step this is the newly bound version.
                            latestDmsFile = metaRepository.VolumeGetDmsObjectFromLabel(dmsVolume, leaf.FileObject.InitialID, leaf.BindVersion) as DmsFile;
                            if (latestDmsFile == null)
                            {
                                return new UpdateDocumentResult
                                {
                                    LeafID = leafID,
                                    LeafName = leafName,
                                    FolderTitle = folderTitle,
                                    UpdateMessage = string.Empty,
                                    Description = "UpdateDocument.Status.Canceled.DMSFileNotFound",
                                    IsSuccess = false
                                };
                            }
                        }
                        catch
                        {
                            return new UpdateDocumentResult
                            {
                                LeafID = leafID,
                                LeafName = leafName,
                                FolderTitle = folderTitle,
                                UpdateMessage = string.Empty,
                                Description = "UpdateDocument.Status.Canceled.DMSFileNotFound",
                                IsSuccess = false
                            };
                        }

                        // Example: a stored status of Draft and a DMS label of Draft give a
                        // StatusIsAlreadyUpToDate skip naming Draft, while Draft against Final
                        // updates the leaf and reports Draft to Final.
                        var latestDmsStatusLabel = latestDmsFile.TrsStatusLabel;
                        if (StringHelper.Equals(orgStatusLabel, latestDmsStatusLabel, true, true, true))
                        {
                            return new UpdateDocumentResult
                            {
                                LeafID = leafID,
                                LeafName = leafName,
                                FolderTitle = folderTitle,
                                UpdateMessage = string.Empty,
                                Description = "UpdateDocument.Status.Skipped.StatusIsAlreadyUpToDate",
                                DescriptionParams = new List<string>() { latestDmsStatusLabel },
                                IsSuccess = false
                            };
                        }

                        // Without a rendition there is nothing to hold the status, so the step
                        // cancels with RenditionNotFound.
                        if (leaf.DmsRendition != null)
                        {
                            leaf.DmsRendition.Status = latestDmsStatusLabel;
                            foreach (ILeafObject item in leaf.ReferencedLeafs)
                            {
                                if (item.DmsRendition != null)
                                {
                                    item.DmsRendition.Status = latestDmsStatusLabel;
                                }
                            }

                            // Writes the new label for the leaf's rendition key; the Status
                            // assignments above keep the loaded objects in step with it.
                            leaf.DmsRendition.UpdateStatusByRenditionKey(leaf.DmsRenditionKey, latestDmsStatusLabel);
                            var res = new UpdateDocumentResult
                            {
                                LeafID = leafID,
                                LeafName = leafName,
                                FolderTitle = folderTitle,
                                UpdateMessage = "Status",
                                Description = "UpdateDocument.Status.Success",
                                DescriptionParams = new List<string>() { orgStatusLabel ?? "None", latestDmsStatusLabel },
                                IsSuccess = true
                            };
                            isDraft = true;
                            return res;
                        }
                        return new UpdateDocumentResult
                        {
                            LeafID = leafID,
                            LeafName = leafName,
                            FolderTitle = folderTitle,
                            UpdateMessage = string.Empty,
                            Description = "UpdateDocument.Status.Canceled.RenditionNotFound",
                            IsSuccess = false
                        };
                    }
                }
            }
            catch (Exception ex)
            {

                if (Log.IsErrorEnabled)
                {
                    Log.Error("UpdateStatus threw exception: ", ex);
                }

                throw ex;
            }
            finally
            {
                serviceHelper = null;
            }
        }

        /// <summary>
        /// Returns true when any content type contains pdf after lower-casing, so both pdf and
        /// application/pdf count; an empty list returns false.
        /// </summary>
        public bool HasPdfRendition(IList<string> contentTypes)
        {
            foreach (var contentType in contentTypes)
            {
                if (contentType.ToLower().IndexOf("pdf") != -1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether sourceContentType appears in the list, as judged by StringHelper.Equals;
        /// a source type that StringHelper.IsNullOrEmpty reports as empty returns false without
        /// scanning.
        /// </summary>
        public bool HasRendition(IList<string> contentTypes, string sourceContentType)
        {
            if (StringHelper.IsNullOrEmpty(sourceContentType, true))
            {
                return false;
            }
            foreach (var contentType in contentTypes)
            {
                if (StringHelper.Equals(contentType, sourceContentType, true, true, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the PDF content type to bind from a file's types. An exact match of a PDF-type
        /// orgContentType wins at once. Otherwise the plain pdf type is preferred over the first
        /// other type that contains pdf, and orgContentType is returned when no type contains pdf.
        /// </summary>
        public string GetPdfContentType(IList<string> contentTypes, string orgContentType)
        {
            var isPdf = orgContentType.ToLower().IndexOf("pdf") > -1;
            string cntType = null;
            foreach (var contentType in contentTypes)
            {
                // Example: org pdfa with types [pdf, pdfa] returns pdfa on the second item. Org
                // docx with types [pdfa, pdf] first sets pdfa, then overrides it with pdf, and
                // returns pdf.
                if (isPdf && StringHelper.Equals(orgContentType, contentType, true, true, true))
                {
                    return contentType;
                }
                if (StringHelper.Equals(contentType, "pdf", true, true, true))
                {
                    // The literal lower-case pdf is stored rather than the list entry itself.
                    cntType = "pdf";
                }
                else if (cntType == null && contentType.ToLower().IndexOf("pdf") > -1)
                {
                    cntType = contentType;
                }
            }

            if (cntType == null)
            {
                return orgContentType;
            }
            return cntType;
        }

        /// <summary>
        /// Switches a non-PDF leaf to the PDF rendition of dmsFile, which is the newly bound file
        /// when the version step succeeded. It skips when the leaf is already bound to a PDF type
        /// or the file has no PDF type; isRendition is set true only when the switch happens.
        /// </summary>
        private UpdateDocumentResult UpdateRendition(ILeafObject leaf, DmsFile dmsFile, ref bool isRendition)
        {
            var serviceHelper = GetServiceHelper();

            var explorerLogic = GetApplicationExplorerFunc();
            var resultItem = new UpdateDocumentResult();
            var contentType = leaf.DmsRendition.ContentType;

            var folderTitle = string.Empty;

            if (leaf.ParentFolder.Title.IndexOf("$") != -1)
            {
                if (leaf.ParentFolder.ExtendedTitle != null)
                {
                    folderTitle = leaf.ParentFolder.ParentFolder.Title;
                }
            }
            else
            {
                folderTitle = leaf.ParentFolder.Title;
            }

            // A content type with pdf anywhere in it, such as application/pdf, counts as already
            // PDF.
            if (contentType.ToLower().IndexOf("pdf") > -1)
            {
                return new UpdateDocumentResult
                {
                    LeafID = leaf.LeafID,
                    LeafName = leaf.Name,
                    FolderTitle = folderTitle,
                    UpdateMessage = string.Empty,
                    Description = "UpdateDocument.Rendition.Skipped.LeafIsAlreadyBoundToPDF",
                    IsSuccess = false
                };
            }
            using (var metaRepository = serviceHelper.GetDmsMetaRepository())
            {
                var contentTypes = dmsFile.ContentTypes;

                // Update leaf with latest PDF content
                if (HasPdfRendition(contentTypes))
                {
                    // contentType is not a PDF type here, so GetPdfContentType returns the plain
                    // pdf entry when present, or else the first type that contains pdf.
                    contentType = GetPdfContentType(contentTypes, contentType);
                    var filePath = leaf.HRef;

                    var latestPdf = new DmsContent(dmsFile, contentType);
                    leaf.DmsRendition = explorerLogic.CreateDmsRendition(latestPdf, leaf.BindVersion, latestPdf.ContentType,
                        leaf.Submission.Region, leaf.Submission.Version);

                    ((ILeaf)leaf).HRef = filePath.Substring(0, filePath.LastIndexOf(".") + 1) +  "pdf";
                    // The href set above keeps everything up to and including the last dot and
                    // appends pdf, so m1/doc.docx becomes m1/doc.pdf, while a name with no dot
                    // becomes just pdf. Referenced leaves then take over the new rendition and
                    // href.
                    leaf.UpdateDmsRenditionOfReferenceLeafs();
                    leaf.UpdateHrefOfReferenceLeafs();
                    var res = new UpdateDocumentResult
                    {
                        LeafID = leaf.LeafID,
                        LeafName = leaf.Name,
                        FolderTitle = folderTitle,
                        UpdateMessage = "Rendition",
                        Description = "UpdateDocument.Rendition.Success",
                        IsSuccess = true
                    };
                    isRendition = true;
                    return res;
                }

                return new UpdateDocumentResult
                {
                    LeafID = leaf.LeafID,
                    LeafName = leaf.Name,
                    FolderTitle = folderTitle,
                    UpdateMessage = string.Empty,
                    Description = "UpdateDocument.Rendition.Skipped.NoPDFRenditionIsAvailable",
                    IsSuccess = false
                };
            }
        }
    }
}
