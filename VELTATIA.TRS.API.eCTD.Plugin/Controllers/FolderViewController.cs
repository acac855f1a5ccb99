/*
 * Exposes eCTD folder-view operations over HTTP: editing a leaf's title and href, sorting and
 * drag-and-drop reordering of folder contents, privilege and delete-status checks, leaf deletion,
 * and reading folder rows and folder metadata. Most actions follow one path: resolve a logic
 * object from the plugin container through a factory delegate, load the application with
 * GetApplication(applicationId, true), find the submission, folder or leaf by id, then pass that
 * object to FolderView or another logic class and wrap the outcome in Ok. CheckDeletePermission is
 * the one action that skips loading the application. Each action catches its own exceptions, logs
 * them through the shared static logger and returns InternalServer. Nothing is kept between
 * requests, so each action loads what it needs again.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so every
    /// route below starts with api/ectd/FolderView.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class FolderViewController : EctdBaseController
    {
        /// <summary>
        /// One logger per type, shared by every controller instance and named after the declaring
        /// class.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The business classes are held as factories, not instances, so nothing is resolved until
        /// an action invokes a delegate; the container registration then decides whether repeated
        /// calls return the same object.
        /// </summary>
        private readonly Func<FolderView> _folderViewLogic;
        private Func<Application> _applicationFunc;
        private Func<ApplicationExplorer> _applicationExplorerFunc;
        /// <summary>
        /// Unlike the private delegates, these two are public settable properties, so code outside
        /// the class can replace the factory after the constructor has set it.
        /// </summary>
        public Func<LeafPropertiesLogic> _leafPropertiesLogic { get; set; }
        public Func<LockSectionBusiness> _lockSectionBusiness { get; set; }

        /// <summary>
        /// The constructor only passes the accessor to the base class and wires the factories; the
        /// plugin container is not touched until an action runs.
        /// </summary>
        public FolderViewController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            //Initialize logic classes
            _applicationFunc = () => { return PluginPackage.PluginContainer.Resolve<Application>(); };
            _folderViewLogic = () => { return PluginPackage.PluginContainer.Resolve<FolderView>(); };
            _leafPropertiesLogic = () => { return PluginPackage.PluginContainer.Resolve<LeafPropertiesLogic>(); };
            _applicationExplorerFunc = () => { return PluginPackage.PluginContainer.Resolve<ApplicationExplorer>(); };
            _lockSectionBusiness = () => { return PluginPackage.PluginContainer.Resolve<LockSectionBusiness>(); };
        }

        /// <summary>
        /// Update leaf name and href for other region submission
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="leafId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPut("update-leaf/{applicationId}/{leafId}")]
        public async Task<IActionResult> UpdateLeafNameLeafHref(long applicationId, long leafId, [FromBody] CustomLeafProperties model)
        {
            try
            {
                // Only this action checks its ids; a zero or negative id returns 400 with a
                // localized message naming the parameter, before any data is loaded.
                if (applicationId <= 0)
                {
                    ModelState.AddModelError("applicationId", string.Format(EctdLocalizer["Message.Error.Invalid"].Value, "applicationId"));
                    return BadRequest(ModelState);
                }
                if (leafId <= 0)
                {
                    ModelState.AddModelError("leafId", string.Format(EctdLocalizer["Message.Error.Invalid"].Value, "leafId"));
                    return BadRequest(ModelState);
                }

                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                // Every leaf lookup in this controller passes null as the second argument, as
                // here.
                ILeafObject selectedLeaf = ectdApp.GetLeaf(leafId, null);

                // Save receives the new title and href from the request body; the messages in the
                // returned ApiResult are localization keys, not display text.
                ApiResult res = await _folderViewLogic().Save(selectedLeaf, model.LeafTitle, model.XlinkHref);
                // Each message key is replaced in place with its localized text, and the result is
                // still returned with 200, so any errors Save reports reach the client in the
                // body, not as an error status.
                if (res.Messages != null)
                {
                    foreach (ErrorMessage msg in res.Messages)
                    {
                        msg.Message = EctdLocalizer[msg.Message];
                    }
                }
                return Ok(res);
            }
            catch (Exception e)
            {
                // Failures in loading or saving are logged with the action name and mapped to the
                // base class's InternalServer result.
                Log.Error("UpdateLeafNameLeafHref throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Get max length of href
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <returns>max length</returns>
        [HttpGet("max-href-length/{applicationId}/{submissionId}")]
        public async Task<IActionResult> GetMaxLengthOfHref(long applicationId, long submissionId)
        {
            try
            {
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                // The as cast gives null if Submissions is not a SubmissionCollection, and the ?.
                // on the next line then makes the selected submission null instead of throwing.
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission selectedSub = subs?.GetSubmission(submissionId);
                var leafPropertiesLogic = _leafPropertiesLogic();
                // The submission is set on the logic object's SelectedSubmission property and also
                // passed as the argument to the length query.
                leafPropertiesLogic.SelectedSubmission = selectedSub;
                int maxHrefLength = leafPropertiesLogic.GetMaxHrefLength(selectedSub);
                // The body is the bare integer, not wrapped in a response object.
                return Ok(maxHrefLength);
            }
            catch (Exception ex)
            {
                Log.Error("GetMaxLengthOfHref throw error: ", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Update sort order of the folder
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <param name="folderId"></param>
        /// <param name="title"></param>
        /// <param name="templateNodeId"></param>
        /// <returns></returns>
        [HttpPut("update-sort-order/{applicationId}/{submissionId}/{folderId}/{title}/{templateNodeId}")]
        public async Task<IActionResult> UpdateSortOrder(long applicationId, long submissionId, long folderId, string title, string templateNodeId)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission selectedSub = subs?.GetSubmission(submissionId);
                // The folder is looked up inside the selected submission by folder id; a null
                // submission from the previous step is passed on unchanged.
                IFolderObject selectedFolder = ectdApp.GetFolderObject(selectedSub, folderId);

                // The sort order is recomputed only from the folder object; its messages are
                // localized in the same way as in UpdateLeafNameLeafHref.
                ApiResult res = await folderView.UpdateSortOrder(selectedFolder);
                if (res.Messages != null)
                {
                    foreach (ErrorMessage msg in res.Messages)
                    {
                        msg.Message = EctdLocalizer[msg.Message];
                    }
                }
                return Ok(res);
            }
            catch (Exception e)
            {
                Log.Error("UpdateSortOrder throw error: ", e);
                return InternalServer(e);
            }
        }


        /// <summary>
        /// Sort by column
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <param name="folderId"></param>
        /// <param name="columnIndex"></param>
        /// <param name="isAsc"></param>
        /// <returns></returns>
        [HttpPut("sort-by-column/{applicationId}/{submissionId}/{folderId}/{columnIndex}/{isAsc}")]
        public async Task<IActionResult> SortByColumn(long applicationId, long submissionId, long folderId, int columnIndex, bool isAsc)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission selectedSub = subs?.GetSubmission(submissionId);
                IFolderObject selectedFolder = ectdApp.GetFolderObject(selectedSub, folderId);

                // The column index and direction are forwarded unchanged; no range check is made
                // here, and the body is the bare boolean.
                bool res = await folderView.SortByColumn(selectedFolder, selectedSub, columnIndex, isAsc);
                return Ok(res);
            }
            catch (Exception e)
            {
                Log.Error("SortByColumn throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Check folder granted priv
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        [HttpGet("is-privileged/{applicationId}/{submissionId}/{folderId}")]
        public async Task<IActionResult> IsPrivileged(long applicationId, long submissionId, long folderId)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                // Same lookup chain as UpdateSortOrder: application, then submission, then folder
                // within that submission.
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission selectedSub = subs?.GetSubmission(submissionId);
                IFolderObject selectedFolder = ectdApp.GetFolderObject(selectedSub, folderId);

                //Check granted priv
                bool result = await folderView.IsPrivileged(selectedFolder, selectedSub);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("IsPrivileged throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Validate Delete Status of the selected node/Sequence Number
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="leafId"></param>
        /// <returns></returns>
        [HttpGet("validate-delete-status/{applicationId}/{leafId}")]
        public async Task<IActionResult> ValidateDeleteStatus(long applicationId, long leafId)
        {
            try
            {
                FolderView folderView = _folderViewLogic();

                //Get application and selected leaf
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                ILeafObject selectedLeaf = ectdApp.GetLeaf(leafId, null);

                // The status comes back as a string and is wrapped in ValueResponse, so the body
                // is an object holding the value instead of a bare string.
                string result = await folderView.ValidateDeleteStatus(selectedLeaf);

                return Ok(new ValueResponse<string>(result));
            }
            catch (Exception e)
            {
                Log.Error("ValidateDeleteStatus throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// To check whether we can move file to configured location
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="leafId"></param>
        /// <returns></returns>
        [HttpGet("check-move-file-to-configured-location/{applicationId}/{leafId}")]
        public async Task<IActionResult> CheckMoveFileToConfiguredLocation(long applicationId, long leafId)
        {
            try
            {
                FolderView folderView = _folderViewLogic();

                //Get application and selected leaf
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                ILeafObject selectedLeaf = ectdApp.GetLeaf(leafId, null);

                // Unlike ValidateDeleteStatus, this string result is returned as it is, without a
                // ValueResponse wrapper.
                string result = await folderView.CheckMoveFileToConfiguredLocation(selectedLeaf);

                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("CheckMoveFileToConfiguredLocation throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Delete leaf
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="leafId"></param>
        /// <returns></returns>
        [HttpDelete("leaf/{applicationId}/{leafId}")]
        public async Task<IActionResult> DeleteLeaf(long applicationId, long leafId)
        {
            try
            {
                //Get application and selected leaf
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                ILeafObject selectedLeaf = ectdApp.GetLeaf(leafId, null);
                // The FolderView instance is resolved inline, because this action needs it for
                // only one call.
                bool result = await _folderViewLogic().DeleteLeaf(selectedLeaf);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteLeaf throw error: ", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Delete study leaf
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="leafId"></param>
        /// <returns></returns>
        [HttpDelete("study-leaf/{applicationId}/{leafId}")]
        public async Task<IActionResult> DeleteStudyLeaf(long applicationId, long leafId)
        {
            try
            {
                //Get application and selected leaf
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                ILeafObject selectedLeaf = ectdApp.GetLeaf(leafId, null);
                // Same lookup as DeleteLeaf, but the leaf goes to the separate DeleteStudyLeaf
                // routine.
                bool result = await _folderViewLogic().DeleteStudyLeaf(selectedLeaf);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteStudyLeaf throw error: ", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Check delete permission
        /// </summary>
        /// <param name="submissionId"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        [HttpGet("check-delete-sub-priv/{submissionId}/{module}")]
        public async Task<IActionResult> CheckDeletePermission(long submissionId, string module)
        {
            try
            {
                // The check works from the submission id and module name alone, so no application
                // is loaded for this action.
                bool result = await _folderViewLogic().CheckDeletePermission(submissionId, module);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("CheckDeletePermission throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// is href valid
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="leafId"></param>
        /// <returns></returns>
        [HttpPost("is-href-valid/{applicationId}/{leafId}")]
        public async Task<IActionResult> IsHrefValid(long applicationId, long leafId, [FromBody] IsHrefValidModel model)
        {
            try
            {
                //Get application and selected leaf
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                ILeafObject selectedLeaf = ectdApp.GetLeaf(leafId, null);
                // The ?. means a leaf id that finds nothing gives a null result instead of false,
                // and IsValidHref is not called.
                bool? isHrefValid = selectedLeaf?.IsValidHref(model.TxtHyperlink, model.EnableNamingCheck);
                return Ok(isHrefValid);
            }
            catch (Exception e)
            {
                Log.Error("IsHrefValid throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Sort leaves
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPut("sort-leaves")]
        public async Task<IActionResult> SortLeavesInFolder(SortLeavesRequestModel model)
        {
            try
            {
                // One FolderView instance serves every item in the loop below.
                FolderView folderView = _folderViewLogic();

                //Get application
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(model.ApplicationId, true);
                // The result holds one boolean per entry in LeafIds, in request order; LeafIds and
                // NewIndexes are read by the same index i, so NewIndexes needs at least as many
                // entries as LeafIds, or indexing throws and the whole request returns
                // InternalServer.
                List<bool> result = new List<bool>();
                for (int i = 0; i < model.LeafIds.Count; i++)
                {
                    // These are reset on each pass so that a node found for one id is never
                    // carried over to the next.
                    object folder = null, toSortLeaf = null;
                    bool isGetLeafFromIndex = false;

                    //Get leaf
                    try
                    {
                        // Each id is first treated as a leaf; the containing folder is then looked
                        // up by model.FolderId within that leaf's own submission.
                        var selLeaf = ectdApp.GetLeaf(model.LeafIds[i], null);
                        if (selLeaf != null)
                        {
                            toSortLeaf = selLeaf;
                            folder = ectdApp.GetFolderObject(selLeaf.Submission, model.FolderId);
                            isGetLeafFromIndex = true;
                        }
                    }
                    catch
                    {
                        // Any exception from the leaf lookup is swallowed here and only sends the
                        // id down the folder path below.
                        isGetLeafFromIndex = false;
                    }
                    //Get folder and leaf
                    if (!isGetLeafFromIndex)
                    {
                        // An id that is not a leaf is looked up as a folder, with the application
                        // itself as the lookup context. For example, with LeafIds [10, 20] and
                        // NewIndexes [0, 3]: if 10 is a leaf it goes to position 0, and if 20 is a
                        // folder it goes to position 3.
                        var selFolder = ectdApp.GetFolderObject(ectdApp, model.LeafIds[i]);
                        if (selFolder != null)
                        {
                            toSortLeaf = selFolder;
                            folder = ectdApp.GetFolderObject(selFolder.Submission, model.FolderId);
                        }
                    }
                    // If an id matches neither a leaf nor a folder, both toSortLeaf and folder
                    // stay null and are still passed on, and whatever SortLeavesinFolder returns
                    // for them is added to the result.
                    result.Add(await folderView.SortLeavesinFolder(toSortLeaf, model.NewIndexes[i], folder as IFolderObject));
                }
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("SortLeavesInFolder throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Change sort order of the folder view using drag and drop
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="folderId"></param>
        /// <param name="submissionId"></param>
        /// <param name="moveToNodeId"></param>
        /// <param name="isInsertAfter"></param>
        /// <param name="nodeIsLeaf"></param>
        /// <param name="selectedLeafIds"></param>
        /// <returns></returns>
        [HttpPut("drag-drop/{applicationId}/{folderId}/{submissionId}/{moveToNodeId}/{isInsertAfter}/{nodeIsLeaf}")]
        public async Task<IActionResult> ChangeSortOrderByDragDrop(long applicationId, long folderId, long submissionId, long moveToNodeId, bool isInsertAfter, bool nodeIsLeaf, [FromBody] long[] selectedLeafIds)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission subToMove = subs?.GetSubmission(submissionId);
                // The folder whose children are reordered is found within the given submission;
                // the dragged leaf ids come from the request body.
                IFolderObject folderToMove = ectdApp.GetFolderObject(subToMove, folderId);

                // The drop target id, the flag for inserting after it and the flag for whether the
                // target is a leaf are all forwarded unchanged for FolderView to interpret.
                bool result = await folderView.ChangeSortOrderByDragDrop(folderToMove, moveToNodeId, selectedLeafIds, isInsertAfter, nodeIsLeaf);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("ChangeSortOrderByDragDrop throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Verify drag drop
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="folderId"></param>
        /// <param name="submissionId"></param>
        /// <returns></returns>
        [HttpGet("verify-drag-drop/{applicationId}/{folderId}/{submissionId}")]
        public async Task<IActionResult> VerifyDragDrop(long applicationId, long folderId, long submissionId)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission subToMove = subs?.GetSubmission(submissionId);
                IFolderObject folderToMove = ectdApp.GetFolderObject(subToMove, folderId);
                // The default is false, so a folder that cannot be found answers false without
                // calling VerifyDragDrop.
                bool result = false;
                if (folderToMove != null)
                {
                    result = await folderView.VerifyDragDrop(folderToMove);
                }

                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("VerifyDragDrop throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Check node privileges of the module
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        [HttpGet("node-priv/{applicationId}/{submissionId}/{module}")]
        public async Task<IActionResult> CheckNodePriv(long applicationId, long submissionId, string module)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                //Get application
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission selectedSub = subs?.GetSubmission(submissionId);

                // The privileges come back as a FolderViewPriv object; a submission that was not
                // found is passed on as null.
                FolderViewPriv result = await folderView.CheckNodePriv(selectedSub, module);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("CheckNodePriv throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Check node properties changed
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost("check-node-change")]
        public async Task<IActionResult> CheckNodePropertiesChanged([FromBody] CheckNodeChangeModel model)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                //Get application
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(model.ApplicationId, true);

                object selectedNode = null;
                // IsLeaf chooses the lookup; a folder is looked up with the application as
                // context, not within a submission as the other folder actions do.
                if (model.IsLeaf)
                {
                    selectedNode = ectdApp.GetLeaf(model.NodeId, null);
                }
                else
                {
                    selectedNode = ectdApp.GetFolderObject(ectdApp, model.NodeId);
                }

                //Check properties of the selected node
                bool result = await folderView.NodePropertiesChanged(selectedNode, model.Status, model.XlinkHref, model.Title, model.BindVersion);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("CheckNodePropertiesChanged throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Get list of nodes by folder id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        [HttpGet("nodes/{applicationId}/{submissionId}/{folderId}")]
        public async Task<IActionResult> GetNodesByFolderId(long applicationId, long submissionId, long folderId)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                //Get application
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission selectedSub = subs?.GetSubmission(submissionId);
                IFolderObject selectedFolder = ectdApp.GetFolderObject(selectedSub, folderId);
                // A folder that is not found returns an empty list; GetNodeExtensionByFolderId
                // returns null in the same case.
                List<FolderViewGridModel> result = new List<FolderViewGridModel>();
                if (selectedFolder == null)
                {
                    return Ok(result);
                }
                //Get list of nodes belong to the folder
                result = await folderView.PopulateList(selectedFolder, selectedSub);
                // Each row's Tag holds the object behind it: leaf rows get a file-type image
                // worked out from that object, and then every row's Tag is cleared so the object
                // is not serialized into the response.
                foreach (FolderViewGridModel item in result)
                {
                    if (item.Tag is ILeafObject)
                    {
                        // The ApplicationExplorer factory is invoked again for every leaf row, not
                        // once for the whole loop.
                        item.FileTypeImage = _applicationExplorerFunc().GetFileTypeImage(item.Tag as ILeafObject);
                    }
                    item.Tag = null;
                }
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetNodesByFolderId throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Get node extension by folder id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        [HttpGet("node-extension/{applicationId}/{submissionId}/{folderId}")]
        public async Task<IActionResult> GetNodeExtensionByFolderId(long applicationId, long submissionId, long folderId)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                //Get application
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission selectedSub = subs?.GetSubmission(submissionId);
                IFolderObject selectedFolder = ectdApp.GetFolderObject(selectedSub, folderId);
                // This stays null when the folder is missing, so the response value is null, not
                // an empty list.
                List<FolderViewGridModel> result = null;
                if (selectedFolder != null)
                {
                    //Get list of nodes belong to the folder
                    result = await folderView.PopulateNodeExtensions(selectedFolder);
                    foreach (FolderViewGridModel item in result)
                    {
                        // Tags are cleared here for the same reason as in GetNodesByFolderId, but
                        // no file-type image is set.
                        item.Tag = null;
                    }
                }
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetNodeExtensionByFolderId throw error: ", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Get folder by folder key
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="currentSubmissionId"></param>
        /// <param name="previousSubmissionId"></param>
        /// <param name="folderNodeKey"></param>
        /// <returns></returns>
        [HttpGet("folder/{applicationId}/{currentSubmissionId}/{previousSubmissionId}/{folderNodeKey}")]
        public async Task<IActionResult> GetFolderByFolderKey(long applicationId, long currentSubmissionId, long previousSubmissionId, long folderNodeKey)
        {
            try
            {
                FolderView folderView = _folderViewLogic();
                //Get application
                IEctdApplication ectdApp = await _applicationFunc().GetApplication(applicationId, true);
                SubmissionCollection subs = ectdApp.Submissions as SubmissionCollection;
                ISubmission currentSub = subs?.GetSubmission(currentSubmissionId);
                // The tree node is looked up by key within the previous submission; the folder
                // returned is the one that corresponds to it in the current submission.
                EctdTreeNode folderNode = _applicationExplorerFunc().GetEctdNode(applicationId, previousSubmissionId, folderNodeKey);

                // When the node or its current-submission folder is not found, this default model
                // is returned with 200, not as an error.
                FolderViewModel result = new FolderViewModel();
                if (folderNode != null)
                {
                    // The node's Tag must hold an IFolderObject; any other value gives null from
                    // the cast, the call then throws, and the action returns InternalServer.
                    // GetCurrentFolder maps the folder to the given current submission.
                    IFolderObject currentSubFolder = (folderNode.Tag as IFolderObject).GetCurrentFolder(currentSub);
                    if (currentSubFolder != null)
                    {
                        // The status and module enum values are sent as their string names, and
                        // SubmissionKey is taken from the folder's own submission.
                        result = new FolderViewModel
                        {
                            FolderNodeStatus = currentSubFolder.FolderNodeStatus.ToString(),
                            Id = currentSubFolder.ID,
                            Module = currentSubFolder.Module.ToString(),
                            TemplateNodeId = currentSubFolder.TemplateNodeID,
                            Title = currentSubFolder.Title,
                            FullTitle = currentSubFolder.FullTitle,
                            FolderPath = currentSubFolder.LeafPath,
                            SubmissionKey = currentSubFolder.Submission.ID
                        };
                        // The lock lookup uses both the folder id and the folder object, and only
                        // IsLocked and IsOwner are exposed to the client.
                        LockSection lockSection = _lockSectionBusiness().GetLockSection(currentSubFolder.ID, currentSubFolder);
                        if (lockSection != null)
                        {
                            result.LockSection = new LockSectionModel
                            {
                                IsLocked = lockSection.IsLocked,
                                IsOwner = lockSection.IsOwner,
                            };
                        }
                        else
                        {
                            // Setting null explicitly means that when no lock record exists, the
                            // client sees a null LockSection instead of a lock object with default
                            // values.
                            result.LockSection = null;
                        }
                    }
                }

                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetFolderByFolderKey throw error: ", e);
                return InternalServer(e);
            }
        }
    }
}
