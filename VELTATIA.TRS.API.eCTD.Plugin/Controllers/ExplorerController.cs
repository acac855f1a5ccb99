/*
 * Serves the eCTD explorer HTTP endpoints under api/ectd/explorer. These endpoints build a
 * submission's tree, read and update extended access privileges, check folders and files, remove
 * or move leaves, and look up DMS and language data. Most actions follow one path: load the
 * IEctdApplication through an Application or loader object taken from the plugin container, find
 * the submission whose ID matches the route key, then pass the work to an ApplicationExplorer
 * instance. The factory delegates set in the constructor are the only state the actions share. Bad
 * keys become 400 responses with ModelState errors, failed privilege checks become 401, and any
 * other exception is logged and returned as a 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Exceptions;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ExplorerController : EctdBaseController
    {
        /// <summary>
        /// One logger for every instance, named after the controller type found through reflection
        /// on the static initializer.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IConfiguration _config;
        /// <summary>
        /// Resource key for a localized format string with one placeholder, filled with the name of
        /// the key that failed. If the localizer returns null for it, string.Format throws, and the
        /// enclosing catch turns that into a 500.
        /// </summary>
        private const string MSG_INVALID = "Message.Error.Invalid";
        /// <summary>
        /// Each business-object factory resolves from PluginPackage.PluginContainer only when it is
        /// invoked, not when the controller is built, so every action gets whatever the container
        /// hands out at that moment.
        /// </summary>
        private Func<VELTATIA.TRS.API.eCTD.Plugin.Business.Application> _applicationFunc;
        private Func<VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationExplorer> _applicationExplorerFunc;
        /// <summary>
        /// Returns the IPropertyService injected into the constructor. CheckExistingSourceDocument
        /// uses it to record per-user settings.
        /// </summary>
        protected Func<IPropertyService> GetProperty;
        private Func<ApplicationLoaderBusiness> _applicationLoaderFunc;
        private Func<RecentDossier> _recentDossierFunc;
        /// <summary>
        /// Returns the injected preference settings. The tree endpoint reads its two indicator
        /// flags from it on every call.
        /// </summary>
        public Func<IPreferenceSettings> GetPreferenceSettings;

        /// <summary>
        /// Created on first access only, so actions that never format an error message never
        /// resolve the helper from the container.
        /// </summary>
        private Lazy<ErrorMessageHelper> _messageHelper { get; set; }

        // Constructor
        public ExplorerController(IHttpContextAccessor httpContextAccessor, IPropertyService propertyService,
            IConfiguration configuration, IPreferenceSettings preferenceSetting) : base(httpContextAccessor)
        {
            // The delegates close over the constructor arguments or the plugin container. Dispose
            // later clears only the explorer factory.
            _applicationFunc =
                () => PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.eCTD.Plugin.Business.Application>();
            _applicationExplorerFunc = () =>
                PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationExplorer>();
            _messageHelper =
                new Lazy<ErrorMessageHelper>(() => PluginPackage.PluginContainer.Resolve<ErrorMessageHelper>());
            GetProperty = () => propertyService;
            _applicationLoaderFunc = () =>
                PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLoaderBusiness>();
            _recentDossierFunc =
                () => PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.eCTD.Plugin.Business.RecentDossier>();
            _config = configuration;
            GetPreferenceSettings = () => preferenceSetting;
        }
        // GET api/ectd/explorer
        [HttpGet]
        public IEnumerable<string> Get()
        {
            // Returns a one-element array holding the localized "ectd_Message_1" text, read
            // through the base controller's EctdLocalizer.
            var message = this.EctdLocalizer["ectd_Message_1"].Value;
            return new string[] { message };
        }

        /// <summary>
        /// Get Application Root Tree of Selected Submission
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <param name="showSelectedSequenceOnly"></param>
        /// <param name="showCustomFolder"></param>
        /// <param name="option"></param>
        /// <param name="saveCache"></param>
        /// <param name="useCache"></param>
        /// <returns></returns>
        [HttpGet(
            "treenodes/{applicationId}/{submissionId}/{showSelectedSequenceOnly}/{showCustomFolder}/{option}/{saveCache}/{useCache}")]
        public async Task<IActionResult> Get(long applicationId, long submissionId, bool showSelectedSequenceOnly,
            bool showCustomFolder, OpenApplicationOption option, CancellationToken token, bool saveCache = true,
            bool useCache = false)
        {
            // The finally block runs after every return and after the catch, so the forced
            // collections happen on success and on failure alike.
            try
            {
                // Full access is considered only when the request comes from the open button. It
                // is kept only if the users-and-groups command also grants the privilege.
                var isFullAccess = option == OpenApplicationOption.FromOpenButton;
                if (isFullAccess)
                {
                    // The command is resolved by its registration name, so the name must match the
                    // name registered in the plugin container.
                    var accessCommand = PluginPackage.PluginContainer.Resolve<ICommand>("UsersAndGroupsAccessCommandService");   
                    var privilege = await accessCommand.HasPrivilege();
                    if(!privilege)
                        isFullAccess = false;
                }

                // This explorer instance only performs the privilege check. The tree is built
                // later by a separate instance that is disposed.
                var privilegeExplorerLogic = _applicationExplorerFunc.Invoke();
                
                // A caller without full access must hold a privilege on the application's
                // submissions. The second element of the returned tuple is discarded.
                if (!isFullAccess)
                {
                    var (hasPrivilege, _) = await privilegeExplorerLogic.HasSubmissionPrivilege(applicationId, true);
                    if(!hasPrivilege)
                        return Unauthorized();
                }

                IEctdApplication ectdApplication = null;
                // The single-application view loads through ApplicationLoaderBusiness. Every other
                // option loads through Application. That path restricts the load to the requested
                // submission only for FromOpenButton and passes null (no restriction) for the
                // rest.
                if (option == OpenApplicationOption.ShowOpenSingleApplication)
                {
                    using var applicationLoaderLogic = _applicationLoaderFunc.Invoke();
                    ectdApplication = await applicationLoaderLogic.GetApplication(applicationId, useCache, true, true);
                }
                else
                {
                    using var applicationLogic = _applicationFunc.Invoke();
                    ectdApplication = await applicationLogic.GetApplication(applicationId, useCache, 
                        option == OpenApplicationOption.FromOpenButton ? new[] { submissionId } : null, true, false, isFullAccess);
                }

                using var explorerLogic = _applicationExplorerFunc.Invoke();
                // The two indicator preferences are read once here and passed on into tree
                // building.
                var showNewVersionIndicator = GetPreferenceSettings().EctdShowNewVersionIndicator;
                var showPdfRenditionIndicator = GetPreferenceSettings().EctdShowPdfRenditionIndicator;
                // The flag is set on the explorer instance before GetSubmissionRootTree runs, so
                // that call sees it.
                explorerLogic.isFilterDetach = true;
                
                IList<ModelBase> treeNodes = new List<ModelBase>();

                // In the single-application branch the last two arguments are fixed at true and
                // false. The caller's useCache and the computed isFullAccess are used only in the
                // other branch.
                if (option == OpenApplicationOption.ShowOpenSingleApplication)
                    treeNodes = await explorerLogic.GetSubmissionRootTree(ectdApplication, submissionId, showSelectedSequenceOnly, showCustomFolder, 
                        token, saveCache, showNewVersionIndicator, showPdfRenditionIndicator, (int)OpenApplicationOption.ShowOpenSingleApplication, true, false);
                else
                    treeNodes = await explorerLogic.GetSubmissionRootTree(ectdApplication, submissionId, showSelectedSequenceOnly, showCustomFolder, 
                        token, saveCache, showNewVersionIndicator, showPdfRenditionIndicator, explorerLogic.isApplyOpenOptimizedApplication((int)option) ? (int)OpenApplicationOption.OpenSelectedSubmission : (int)option, useCache, isFullAccess);
                
                return Ok(treeNodes);
            }
            catch (Exception ex)
            {
                // Any exception thrown by the privilege checks, the load or the tree build is
                // logged, and the client receives a bare 500 with no body.
                Log.Error("Get throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                // Forces a full collection, waits for finalizers to finish, then collects again so
                // objects released by those finalizers are also reclaimed before the request ends.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Edit information about extended access privilege of leaf or folder
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPut("extended-access")]
        public async Task<IActionResult> ExtendedAccessPrivilege([FromBody] UpdateExtendedAccessPrivilegesRequestModel request)
        {
            // The privilege check runs before input validation, so a caller without the privilege
            // gets 401 even for a malformed body.
            var command = PluginPackage.PluginContainer.Resolve<ICommand>("UsersAndGroupsAccessCommandService");   
            var privilege = await command.HasPrivilege();
            if(!privilege)
                return Unauthorized();
            
            // && binds tighter than ||, so the request is rejected when it is null, when Data is
            // null, when both LeafMember and FolderMember are null or empty, or when either ID is
            // zero or negative or SecurityKey is null or empty. For example, Data with one leaf
            // and no folders, IDs 5 and 7, and key "k" passes.
            if (request == null || request.Data == null ||
                (request.Data.LeafMember == null || request.Data.LeafMember.Length == 0) &&
                (request.Data.FolderMember == null || request.Data.FolderMember.Length == 0)
                || (request.SubmissionId <= 0 || request.ApplicationId <= 0 || string.IsNullOrEmpty(request.SecurityKey)))
            {
                await LogErrorModelState(nameof(ExtendedAccessPrivilege), Log, ModelState);
                return BadRequest(ModelState);
            }
            IEctdApplication ectdApplication = null;
            // Loading happens before the try block, so an exception thrown while getting the
            // application is not turned into a 500 here. The load always reads through the cache
            // and is restricted to the requested submission with full access.
            using (var applicationLogic = _applicationFunc.Invoke())
            {
                var isFullAccess = true;
                ectdApplication = await applicationLogic.GetApplication(request.ApplicationId, true, new[] { request.SubmissionId }, true, false, isFullAccess);
            }
            
            var explorerLogic = _applicationExplorerFunc.Invoke();

            try
            {
                // SecurityType and SecurityKey are passed as received. Only the key's presence was
                // checked above.
                var status = await explorerLogic.UpdateExtendedAccessPrivileges(request.SecurityType, request.SecurityKey,
                    ectdApplication, request.SubmissionId, request.Data);
                return Ok(status);
            }
            catch (Exception ex)
            {
                Log.Error("ExtendedAccessPrivilege throws exception", ex);
                return StatusCode(500);
            }
        }
        
        /// <summary>
        /// Get application from cache and remove all nodes of all extended access privilege
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <returns></returns>
        [HttpPut("extended-access/{applicationKey}")]
        public async Task<IActionResult> CleanCacheExtendedAccess(string applicationKey)
        {
            // Only a null or empty key is rejected. Any other string goes straight to the cache
            // cleanup.
            if (string.IsNullOrEmpty(applicationKey))
            {
                await LogErrorModelState(nameof(CleanCacheExtendedAccess), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                using var applicationLogic = _applicationFunc.Invoke();

                // Returns whatever CleanCacheExtendedAccess reports, wrapped in a 200 response.
                var isCleaned =  await applicationLogic.CleanCacheExtendedAccess(applicationKey);
                    
                return Ok(isCleaned);
            }
            catch (Exception ex)
            {
                Log.Error("ExtendedAccessPrivilege throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get group and user of extended access privilege
        /// </summary>
        /// <param name="submissionKey"></param>
        /// <param name="securityKey"></param>
        /// <param name="isCombined"></param>
        /// <returns></returns>
        [HttpGet("extended-access/{submissionKey}/{securityKey}/{isCombined}")]
        public async Task<IActionResult> GetExtendedAccessPrivilege(long submissionKey, long securityKey, bool isCombined)
        {
            // Same privilege gate as the update endpoint: no privilege means 401 before the keys
            // are looked at.
            var command = PluginPackage.PluginContainer.Resolve<ICommand>("UsersAndGroupsAccessCommandService");   
            var privilege = await command.HasPrivilege();
            if(!privilege)
                return Unauthorized();
            
            // Only the submission key is range-checked. securityKey may be zero or negative and is
            // passed on unchanged.
            if (submissionKey <= 0)
            {
                await LogErrorModelState(nameof(GetExtendedAccessPrivilege), Log, ModelState);
                return BadRequest(ModelState);
            }

            var explorerLogic = _applicationExplorerFunc.Invoke();

            try
            {
                // Synchronous call. isCombined is handed through to GetExtendedAccessPrivilege as
                // is.
                var data = explorerLogic.GetExtendedAccessPrivilege(submissionKey, securityKey, isCombined);
                
                return Ok(data);
            }
            catch (Exception ex)
            {
                Log.Error("GetExtendedAccessPrivilege throws exception", ex);
                return StatusCode(500);
            }
        }
        
        /// <summary>
        /// Looks up a folder by its node key within the given application and submission, and
        /// returns it as a folder node model.
        /// </summary>
        [HttpGet("targetfolder/{applicationKey}/{submissionKey}/{folderNodeKey}")]
        public async Task<IActionResult> GetTargetFolderObject(long applicationKey, long submissionKey,
            long folderNodeKey)
        {
            try
            {
                using var explorerLogic = _applicationExplorerFunc.Invoke();
                var folderObject =
                    await explorerLogic.GetTargetFolderObjectByFolderKey(applicationKey, submissionKey, folderNodeKey);
                // A missing folder still returns 200 with a null value. ASP.NET Core's default
                // formatters send a null result as 204 No Content.
                if (folderObject != null)
                {
                    var folderNode = explorerLogic.Convert2FolderNodeModel(folderObject);
                    return Ok(folderNode);
                }

                return Ok(null);
            }
            catch (Exception ex)
            {
                Log.Fatal("GetTargetFolderObject throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Resolves the folder that matches a set of name/value attribute mappings within one
        /// submission.
        /// </summary>
        [HttpPost("mapping-attribute-folder/{applicationKey}/{submissionKey}")]
        public async Task<IActionResult> GetFolderFromAttributeMapping(long applicationKey, long submissionKey,
            [FromBody] IEnumerable<NameValueModel> ectdMappings)
        {
            try
            {
                // A null or empty mapping list returns at once, before the application is loaded.
                if (ectdMappings == null || !ectdMappings.Any())
                    return Ok(null);
                using var explorerLogic = _applicationExplorerFunc.Invoke();
                var application = await explorerLogic.GetApplicationFunc().GetApplication(applicationKey, true);
                // An unknown application or submission key leaves submission null. That null is
                // passed to GetFolderFromAttributeMapping rather than being rejected here.
                var submission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == submissionKey);

                // Task.Run moves the synchronous mapping lookup onto a thread-pool thread and
                // awaits its result.
                var folderObject = await Task.Run(() => explorerLogic.GetFolderFromAttributeMapping(ectdMappings, submission));
                return Ok(explorerLogic.Convert2FolderNodeModel(folderObject));
            }
            catch (Exception ex)
            {
                Log.Fatal("GetTargetFolderObject throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Validation relies only on model binding and the request model's own attributes. An
        /// invalid body returns 400 before any business object is resolved.
        /// </summary>
        [HttpPost("metadata-folder")]
        public async Task<IActionResult> CreateMetadataFolders([FromBody] CreateMetadataFolderRequestModel model)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                using var explorerLogic = _applicationExplorerFunc.Invoke();
                var result = await explorerLogic.CreateMetadataFolders(model);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Fatal("CreateMetadataFolders throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns a one-element array with the name to use when the file already exists in the
        /// target folder, or an empty array when it does not.
        /// </summary>
        [HttpGet("checkFileExists/{applicationKey}/{targetFolderId}/{maxLength}")]
        public async Task<IActionResult> VerifyFileExistInFolder(long applicationKey, long targetFolderId,
            int maxLength, [FromQuery] string fileName)
        {
            try
            {
                IEctdApplication application = null;
                using (var applicationLogic = _applicationFunc.Invoke())
                {
                    // The application is loaded through the cache. Its using block ends before the
                    // folder lookup, so the returned application is used after the loader is
                    // disposed.
                    application = await applicationLogic.GetApplication(applicationKey, true);
                }

                if (application == null)
                {
                    ModelState.AddModelError("applicationKey",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "applicationKey"));
                    return BadRequest(ModelState);
                }

                // GetFolderObject receives the application twice, as the object called and as its
                // first argument.
                var targetFolder = application.GetFolderObject(application, targetFolderId);
                if (targetFolder == null)
                {
                    ModelState.AddModelError("targetFolderId",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "targetFolderId"));
                    return BadRequest(ModelState);
                }

                using (var explorerLogic = _applicationExplorerFunc.Invoke())
                {
                    if (explorerLogic.FileExistsInFolder(targetFolder, fileName))
                    {
                        // The name is shortened or suffixed only when the file exists and its
                        // length reaches maxLength. For example, a 40-character existing name with
                        // maxLength 40 goes through AddSuffixToFileName, while a 39-character one
                        // is returned unchanged.
                        if (fileName.Length >= maxLength)
                            fileName = explorerLogic.AddSuffixToFileName(targetFolder, fileName, maxLength);
                        return Ok(new[] { fileName });
                    }
                }
                return Ok(new string[0]);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Removes a leaf in three validated steps, checking the application, the submission and
        /// then the leaf, each failure producing a 400 with the key's name.
        /// continueIfUnableToMoveFile may be null and is passed through unchanged.
        /// </summary>
        [HttpDelete("RemoveLeaf")]
        public async Task<IActionResult> RemoveLeaf([FromQuery] long applicationKey, [FromQuery] long submissionKey,
            [FromQuery] long nodeKey, [FromQuery] bool? continueIfUnableToMoveFile = null)
        {
            try
            {
                IEctdApplication application = null;
                using (var applicationLogic = _applicationFunc.Invoke())
                {
                    application = await applicationLogic.GetApplication(applicationKey, true);
                }

                if (application == null)
                {
                    ModelState.AddModelError("applicationKey",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "applicationKey"));
                    return BadRequest(ModelState);
                }

                var submission =
                    application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError("submissionKey",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "submissionKey"));
                    return BadRequest(ModelState);
                }

                var selectedNode = application.GetLeaf(nodeKey);
                if (selectedNode == null)
                {
                    ModelState.AddModelError("nodeKey",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "nodeKey"));
                    return BadRequest(ModelState);
                }

                // Starts as a failure, so a node missing from the explorer tree returns IsSuccess
                // false with 200 rather than an error status.
                var removeNodeResult = new RemoveNodeResult() { IsSuccess = false };
                using (var appExplorerLogic = _applicationExplorerFunc.Invoke())
                {
                    var rootNode = appExplorerLogic.GetEctdNode(applicationKey, submissionKey,
                        nodeKey);
                    if (rootNode == null)
                    {
                        return Ok(removeNodeResult);
                    }

                    // Lets RemoveSelectedNode look up any other node by key within the same
                    // application and submission, using the same GetEctdNode call that found the
                    // root node.
                    Func<long, EctdTreeNode> checkForSelectedNodeandSetParent =
                            (key) =>  appExplorerLogic.GetEctdNode(applicationKey, submissionKey,
                        key);

                    removeNodeResult = appExplorerLogic.GetFrameworkCommon().RemoveSelectedNode(submission,
                        rootNode, checkForSelectedNodeandSetParent, continueIfUnableToMoveFile);

                    if (removeNodeResult.ErrorMessage != null)
                    {
                        // Passes an error message from the framework through the helper with both
                        // localizers before the result is returned.
                        _messageHelper.Value.FormatMessage(removeNodeResult.ErrorMessage, EctdLocalizer, CommonLocalizer);
                    }
                }

                // The leaf is removed from its parent folder in the loaded application model only
                // after the framework reports success. A failed removal leaves the model as it
                // was.
                if (removeNodeResult.IsSuccess)
                    selectedNode.ParentFolder.RemoveLeaf(selectedNode);

                return Ok(removeNodeResult);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Reports whether the selected leaves can be removed from one submission. Business-rule
        /// failures come back as a 200 with an error message instead of an error status.
        /// </summary>
        [HttpPost("CanRemoveLeafs")]
        public async Task<IActionResult> IsLeafsValidToRemove([FromBody] EctdCanRemovLeafsModel model)
        {
            try
            {
                IEctdApplication application = null;
                using (var applicationLogic = _applicationFunc.Invoke())
                {
                    // A null model makes this access throw. The outer catch turns that into a 500.
                    application = await applicationLogic.GetApplication(model.ApplicationKey, true);
                }

                if (application == null)
                {
                    ModelState.AddModelError(nameof(model.ApplicationKey),
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.ApplicationKey)));
                    return BadRequest(ModelState);
                }

                var submission = application.Submissions.Cast<ISubmission>()
                    .FirstOrDefault(sub => sub.ID == model.SubmissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(model.SubmissionKey),
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.SubmissionKey)));
                    return BadRequest(ModelState);
                }

                var selectedNodeKeys = Enumerable.Empty<long>();
                try
                {
                    // SelectedNodes is one string of keys separated by ';' or '#'. For example,
                    // "12;34#56" becomes 12, 34 and 56. An empty segment such as the one in "12;"
                    // fails Convert.ToInt64, and a null string throws on Split. Both land in the
                    // catch below and return 400.
                    selectedNodeKeys = model.SelectedNodes.Split(';', '#').Select(x => Convert.ToInt64(x)).ToList();
                }
                catch (Exception)
                {
                    ModelState.AddModelError(nameof(model.SelectedNodes),
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.SelectedNodes)));
                    return BadRequest(ModelState);
                }

                using (var appExplorerLogic = _applicationExplorerFunc.Invoke())
                {
                    try
                    {
                        // CheckConcurrent and ReturnError come from the request model and are
                        // passed to AreNodesValidToRemove unchanged.
                        var result = await appExplorerLogic.AreNodesValidToRemove(submission, selectedNodeKeys,
                            model.CheckConcurrent, model.ReturnError);
                        return Ok(result);
                    }
                    catch (ErrorMessageException ex)
                    {
                        var errorMessage = ex.ErrorMessage;
                        _messageHelper.Value.FormatMessage(errorMessage, EctdLocalizer, CommonLocalizer);
                        return Ok(errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Finds source documents already present for the posted DMS content in one submission,
        /// filtered by the selected binding version.
        /// </summary>
        [HttpPost("CheckExistingSourceDocument/{checkAt}/{selectedBindingVersion}/{applicationKey}/{submissionKey}")]
        public async Task<IActionResult> CheckExistingSourceDocument(string checkAt, string selectedBindingVersion,
            long applicationKey, long submissionKey, [FromBody] DmsContent dmsContent)
        {
            try
            {
                // Records checkAt as a property keyed by the current user's name. This happens
                // first, so the value is stored even when the later key checks return 400.
                GetProperty().SetProperty($"CheckForSourceContent.At.{CurrentUser.UserName}" ,checkAt);
                IEctdApplication application = null;
                using (var applicationLogic = _applicationFunc.Invoke())
                {
                    application = await applicationLogic.GetApplication(applicationKey, true);
                }

                if (application == null)
                {
                    ModelState.AddModelError("applicationKey",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "applicationKey"));
                    return BadRequest(ModelState);
                }

                var submission =
                    application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError("submissionKey",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "submissionKey"));
                    return BadRequest(ModelState);
                }

                using (var appExplorerLogic = _applicationExplorerFunc.Invoke())
                {
                    var result =
                        appExplorerLogic.GetExistingSourceDocuments(dmsContent, selectedBindingVersion, submission);
                    // The lookup is synchronous. Task.FromResult only wraps its result so it can
                    // be awaited.
                    return await Task.FromResult(Ok(result));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Unlike several other actions here, failures go through the base controller's
                // InternalServer with the exception instead of a bare 500 status.
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Moves a leaf within the given submission according to the posted request model, after
        /// the same application and submission key checks as the other leaf actions.
        /// </summary>
        [HttpPost("MoveLeaf/{applicationKey}/{submissionKey}")]
        public async Task<IActionResult> MoveLeaf(long applicationKey, long submissionKey,
            [FromBody] MoveLeafRequestModel model)
        {
            // Model-state validation runs before any loading. The route keys are checked only
            // after the application is loaded.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                IEctdApplication application = null;
                using (var applicationLogic = _applicationFunc.Invoke())
                {
                    application = await applicationLogic.GetApplication(applicationKey, true);
                }

                if (application == null)
                {
                    ModelState.AddModelError("applicationKey",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "applicationKey"));
                    return BadRequest(ModelState);
                }

                var submission =
                    application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError("submissionKey",
                        string.Format(EctdLocalizer[MSG_INVALID]?.Value, "submissionKey"));
                    return BadRequest(ModelState);
                }

                using (var appExplorerLogic = _applicationExplorerFunc.Invoke())
                {
                    var result = await appExplorerLogic.MoveLeaf(submission, model);
                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Reports whether lifecycle leaves may be moved for the given region string, which is
        /// passed through without validation.
        /// </summary>
        [HttpGet("AllowMoveLifecycleLeaf")]
        public async Task<IActionResult> AllowMoveLifecycleLeaf([FromQuery] string region)
        {
            try
            {
                using (var appExplorerLogic = _applicationExplorerFunc.Invoke())
                {
                    var allowMoveLifecycleLeaf =
                        appExplorerLogic.GetFrameworkCommon().CanMoveLifeCycleLeaf(region);
                    // Awaiting a completed task does nothing. The action's result is computed
                    // synchronously above.
                    await Task.CompletedTask;
                    return Ok(allowMoveLifecycleLeaf);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Returns, in a one-element array, the element name to use when copying the given folder.
        /// </summary>
        [HttpGet("FolderElementName/{applicationKey}/{folderNodeKey}")]
        public async Task<IActionResult> GetFolderElementName(long applicationKey, long folderNodeKey)
        {
            try
            {
                IEctdApplication application = null;
                using (var applicationLogic = _applicationFunc.Invoke())
                {
                    application = await applicationLogic.GetApplication(applicationKey, true);
                }

                // An unknown application or folder key is logged and answered with a null 200
                // value, not a 400. Callers must handle an empty response.
                if (application == null)
                {
                    Log.Error(string.Format(EctdLocalizer[MSG_INVALID]?.Value, "applicationKey"));
                    return Ok(null);
                }

                var targetFolder = application.GetFolderObject(application, folderNodeKey);
                if (targetFolder == null)
                {
                    Log.Error(string.Format(EctdLocalizer[MSG_INVALID]?.Value, "folderNodeKey"));
                    return Ok(null);
                }

                using (var appExplorerLogic = _applicationExplorerFunc.Invoke())
                {
                    var elementName = appExplorerLogic.GetFolderElementNameToCopy(targetFolder);
                    await Task.CompletedTask;
                    return Ok(new[] { elementName });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Fetches DMS content information for the given URL and driver name. Both query values are
        /// passed to the explorer unchecked.
        /// </summary>
        [HttpGet("dmsinfowebtop")]
        public async Task<IActionResult> GetDmsInfFromSharePoint([FromQuery] string txtUrl,
            [FromQuery] string driverName)
        {
            try
            {
                using (var appExplorerLogic = _applicationExplorerFunc.Invoke())
                {
                    var dmsContent = await appExplorerLogic.GetDmsInfFromSharePoint(txtUrl, driverName);

                    // Awaiting a completed task adds nothing. The result is already available from
                    // the awaited call above.
                    await Task.CompletedTask;
                    return Ok(dmsContent);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetDmsInfFromSharePoint throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get Display Language List By Configuration For Uploading
        /// </summary>
        [HttpGet("getkey/{applicationId}/{submissionId}/{valueCheck}/{targetNodeId}")]
        public async Task<IActionResult> GetConfigurationByRegion(long applicationId, long submissionId,bool valueCheck,long targetNodeId = 0)
        {
            try
            {
                using (var appExplorerLogic = _applicationExplorerFunc.Invoke())
                {
                    var dmsContent = await appExplorerLogic.GetLanguages(applicationId, submissionId, valueCheck, targetNodeId);

                    await Task.CompletedTask;
                    return Ok(dmsContent);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Fatal level and returned as a bare 500 with no body.
                Log.Fatal("GetConfigurationByRegion throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Only the explorer factory is cleared before the base controller disposes. The other
        /// factories and delegates keep their references until the controller itself is collected.
        /// </summary>
        public override void Dispose()
        {
            _applicationExplorerFunc = null;
            base.Dispose();
        }
}
}
