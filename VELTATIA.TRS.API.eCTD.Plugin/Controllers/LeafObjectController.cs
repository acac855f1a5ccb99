/*
 * Exposes HTTP endpoints for eCTD leaf nodes (the document entries inside an application's folder
 * tree) under the route prefix api/ectd/LeafObject. Every action builds its business objects
 * lazily through factory delegates that resolve from PluginPackage.PluginContainer at call time,
 * uses them for one request, and mostly releases them with using blocks before the response is
 * sent. Leaf-returning actions call ToModel on the same LeafObject that loaded the entity, so the
 * conversion has to happen inside that object's using scope. Exceptions are caught per action and
 * logged, then turned into a 500 through StatusCode(500) or the base InternalServer helper.
 * Dispose clears the factory delegates, so the controller cannot resolve logic once it has been
 * disposed.
 */
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Integration.Core.Model;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using PropertyBusiness = VELTATIA.TRS.API.eCTD.Plugin.Business.PropertyBusiness;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token expands to the class name without the "Controller" suffix, so every
    /// relative route below hangs off api/ectd/LeafObject.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class LeafObjectController : EctdBaseController
    {
        /// <summary>
        /// Localization key for the generic "invalid value" error; callers format its text with the
        /// offending parameter name as the only argument.
        /// </summary>
        private const string MSG_INVALID = "Message.Error.Invalid";

        /// <summary>
        /// One static logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Factory delegates rather than resolved instances: nothing is resolved until an action
        /// calls Invoke, and each call goes back to the plugin container.
        /// </summary>
        private Func<LeafObject> _leafObjectLogic;
        private Func<FolderObject> _folderObjectLogic;
        private Func<Application> _applicationFunc;
        private Func<EctdDragDrop> _ectdDragDropFunc;
        private Func<FileBusiness> _fileLogicFunc;
        private Func<DocView> _getDocViewLogic;
        private Func<PropertyBusiness> _propertyFunc;

        /// <summary>
        /// Only wires the factories; no business object is created here, so constructing the
        /// controller stays cheap and has no side effects.
        /// </summary>
        public LeafObjectController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _leafObjectLogic = () => PluginPackage.PluginContainer.Resolve<LeafObject>();
            _folderObjectLogic = () => PluginPackage.PluginContainer.Resolve<FolderObject>();
            _getDocViewLogic = () => PluginPackage.PluginContainer.Resolve<DocView>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
            _ectdDragDropFunc = () => PluginPackage.PluginContainer.Resolve<EctdDragDrop>();
            _fileLogicFunc = () => PluginPackage.PluginContainer.Resolve<FileBusiness>();
            _propertyFunc = () => PluginPackage.PluginContainer.Resolve<PropertyBusiness>();
        }

        /// <summary>
        /// Loads a leaf by application and node key and returns its API model; a missing leaf
        /// produces an OK result with a null body, not 404, so clients must treat null as "not
        /// found".
        /// </summary>
        [HttpGet("{applicationKey}/{leafNodeKey}")]
        public async System.Threading.Tasks.Task<IActionResult> GetLeafObjectByKey(long applicationKey, long leafNodeKey)
        {
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.GetLeafObject(applicationKey, leafNodeKey);
                    if (result != null)
                    {
                        // ToModel runs on the same LeafObject that produced the entity and before
                        // the using block ends, because it may rely on that object's resources.
                        var model = await leafObjectLogic.ToModel(result);
                        return Ok(model);
                    }
                    else
                    {
                        return Ok(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("GetLeafObjectByKey throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Determines whether a user has permission to delete a specified leaf node within an application.
        /// </summary>
        [HttpGet("isHasDeleteAccessPrivilege")]
        public async System.Threading.Tasks.Task<IActionResult> IsHasDeleteAccessPrivilege([FromQuery] long applicationKey, [FromQuery] long leafNodeKey)
        {
            // Starts as false so the response carries an explicit boolean whenever the logic call
            // completes.
            bool hasDeleteAccessPrivilege = false;
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    hasDeleteAccessPrivilege = await leafObjectLogic.IsHasDeleteAccessPrivilege(applicationKey, leafNodeKey);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetLeafObjectByKey throws exception", ex);
                // Reports the failure through the base helper with the exception, unlike the
                // neighbouring actions that return a bare 500.
                return InternalServer(ex);
            }

            return Ok(hasDeleteAccessPrivilege);
        }

        /// <summary>
        /// Creates a leaf under the given application from the request body and returns the created
        /// leaf's model, or a null body when CreateLeaf yields nothing.
        /// </summary>
        [HttpPost("{applicationKey}")]
        public async System.Threading.Tasks.Task<IActionResult> AddLeaf(long applicationKey, [FromBody] EctdLeafNodeModel leafModel)
        {
            // Rejects an invalid body before any business object is resolved.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.CreateLeaf(applicationKey, leafModel);
                    if (result != null)
                    {
                        var model = await leafObjectLogic.ToModel(result);
                        return Ok(model);
                    }
                    else
                    {
                        return Ok(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("AddLeaf throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Updates an existing leaf; the result follows the same conventions as AddLeaf: model on
        /// success, null body when the update yields nothing.
        /// </summary>
        [HttpPut("{applicationKey}/{leafNodeKey}")]
        public async System.Threading.Tasks.Task<IActionResult> UpdateLeaf(long applicationKey, long leafNodeKey, [FromBody] EctdLeafNodeModel leafModel)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.UpdateLeaf(applicationKey, leafNodeKey, leafModel);
                    if (result != null)
                    {
                        var model = await leafObjectLogic.ToModel(result);
                        return Ok(model);
                    }
                    else
                    {
                        return Ok(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("UpdateLeaf throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Replaces the file behind a leaf and always returns the business result, with its
        /// messages rewritten into display text first.
        /// </summary>
        [HttpPut("ReplaceLeafFile/{applicationKey}/{leafNodeKey}")]
        public async System.Threading.Tasks.Task<IActionResult> ReplaceLeafFile(long applicationKey, long leafNodeKey, [FromBody] ReplaceLeafFile leafModel)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.ReplaceLeafFile(applicationKey, leafNodeKey, leafModel);
                    // Messages is read without a null check, so ReplaceLeafFile is expected to
                    // always return a populated Messages collection.
                    if (result.Messages.Count > 0)
                    {
                        foreach (var errMsg in result.Messages)
                        {
                            // MakeupMessage mutates each ErrorMessage in place, so the returned
                            // result carries localized text instead of raw keys.
                            MakeupMessage(errMsg);
                        }
                    }
                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"ReplaceLeafFile throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Applies the file naming convention to a name. Query values that are absent bind to their
        /// defaults: false for the booleans and 0 for fileNameMaxLengh.
        /// </summary>
        [HttpGet("file-name-convention")]
        public async System.Threading.Tasks.Task<IActionResult> GetFormatFileName([FromQuery] string fileName, [FromQuery] bool hasExtension,
                                                                                  [FromQuery] bool ignoreUnderscore, [FromQuery] bool enableNamingChecking,
                                                                                  [FromQuery] int fileNameMaxLengh, [FromQuery] bool fileNameTruncated = false)
        {
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.FormatFileName(fileName, hasExtension, ignoreUnderscore, enableNamingChecking, fileNameMaxLengh, fileNameTruncated);
                    // FormatFileName returns a pair whose key is a state and whose value is
                    // another pair of formatted name and length; it is flattened into JSON fields
                    // state, fileName and maxLengh.
                    return Ok(new { state = result.Key, fileName = result.Value.Key, maxLengh = result.Value.Value });
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("GetFormatFileName throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// fileName carries no binding attribute; as a simple type on a route without that segment
        /// it binds from the query string.
        /// </summary>
        [HttpGet("title-convention")]
        public async System.Threading.Tasks.Task<IActionResult> GetFormatTitle(string fileName)
        {
            try
            {
                string newFileName = string.Empty;
                using (LeafObject leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    // FormatTitle is synchronous; awaiting a completed task only gives the async
                    // method an await and adds no real asynchrony.
                    newFileName = leafObjectLogic.FormatTitle(fileName);
                }
                await System.Threading.Tasks.Task.CompletedTask;
                // The title is wrapped in a one-element array, the same response shape GetNewHref
                // uses.
                return Ok(new[] { newFileName });
            }
            catch (Exception ex)
            {
                Log.Error($"GetFormatTitle throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Builds the href a new leaf would get from its folder, leaf type, rendition and file
        /// name, and returns it as a one-element array.
        /// </summary>
        [HttpGet("new-href")]
        public async System.Threading.Tasks.Task<IActionResult> GetNewHref([FromQuery] long applicationKey, [FromQuery] long folderKey,
                                                                           [FromQuery] long leafType, [FromQuery] long renditionKey,
                                                                           [FromQuery] string fileName, [FromQuery] bool ignoreUnderscore,
                                                                           [FromQuery] bool enableNamingChecking)
        {
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var href = await leafObjectLogic.GetHref(applicationKey, folderKey, leafType, renditionKey, fileName, ignoreUnderscore, enableNamingChecking);
                    return Ok(new[] { href });
                }
            }
            catch (Exception ex)
            {
                Log.Fatal($"GetNewHref throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Computes sort order for newLeafsCount leaves inserted relative to a target node; nodeKey
        /// is a leaf key when isLeaf is true, otherwise a folder key.
        /// </summary>
        [HttpGet("sortorder/{applicationKey}/{submissionKey}/{nodeKey}/{isLeaf}/{newLeafsCount}/{insertCriteria}")]
        public async System.Threading.Tasks.Task<IActionResult> GetSortOrder(long applicationKey, long submissionKey,
                                                                              long nodeKey, bool isLeaf, int newLeafsCount,
                                                                              InsertCriteria insertCriteria, [FromQuery] string leafTitle)
        {
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    IEctdApplication? app = null;
                    ISubmission? submission = null;
                    INodeObject? targetNode = null;
                    IFolderObject? folder = null;
                    if (isLeaf)
                    {
                        // For a leaf target, the application is reached through
                        // ParentFolder.Submission.Application and the submission is picked from it
                        // by ID.
                        ILeafObject? leafNode = await leafObjectLogic.GetLeafObject(applicationKey, nodeKey);
                        if (leafNode != null)
                        {
                            targetNode = leafNode;
                            app = leafNode.ParentFolder.Submission.Application;
                            // FirstOrDefault leaves submission null when no submission of the
                            // application has submissionKey, and that null is passed on to
                            // GetLeafSortOrder as is.
                            submission = app.Submissions.Cast<ISubmission>()
                                                    .FirstOrDefault(sub => sub.ID == submissionKey);
                        }
                    }
                    else
                    {
                        // The folder logic is disposed before the sort order is computed, but the
                        // folder object fetched through it is still used as the target afterwards.
                        using (FolderObject folderLogic = _folderObjectLogic.Invoke())
                        {
                            folder = await folderLogic.GetFolderObjectByFolderKey(applicationKey, nodeKey);
                            if (folder != null)
                            {
                                targetNode = folder;
                                app = folder.Submission.Application;
                                submission = app.Submissions.Cast<ISubmission>()
                                                        .FirstOrDefault(sub => sub.ID == submissionKey);
                            }
                        }
                    }

                    // Only a missing target node yields 400; a missing submission does not.
                    if (targetNode is null)
                    {
                        return BadRequest();
                    }
                    // InsertCriteria becomes two flags: BEFORE sets isInsertBefore,
                    // AS_CHILD_FOLDER sets isInsertAsChild, and any other value leaves both false.
                    bool isInsertBefore = insertCriteria == InsertCriteria.BEFORE;
                    bool isInsertAsChild = insertCriteria == InsertCriteria.AS_CHILD_FOLDER;
                    var leafOrder = await leafObjectLogic.GetLeafSortOrder(submission, targetNode, isInsertAsChild, isInsertBefore, newLeafsCount, leafTitle);
                    return Ok(leafOrder);
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("GetSortOrder throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("getDocumentInfo/{applicationKey}/{leafKey}")]
        public async System.Threading.Tasks.Task<IActionResult> GetDocumentInfo(long applicationKey, long leafKey)
        {
            // Keys must be positive: 0 or a negative value returns 400 with a localized model
            // error naming the parameter, before any DocView is resolved.
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "applicationKey"));
                return BadRequest(ModelState);
            }

            if (leafKey <= 0)
            {
                Log.Debug("Leaf Key is invalid!");
                ModelState.AddModelError("leafKey", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "leafKey"));
                return BadRequest(ModelState);
            }

            try
            {
                // DocView is disposed explicitly once GetDocument has returned, not through a
                // using block.
                var docView = _getDocViewLogic.Invoke();
                var result = await docView.GetDocument(applicationKey, leafKey);
                docView.Dispose();

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Fatal("GetDocumentInfo throws exception", ex);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Unlike GetDocumentInfo, this action does not range-check the keys; they go straight to
        /// DocView.GetXmlDocument.
        /// </summary>
        [HttpGet]
        [Route("getXmlDocument/{applicationKey}/{leafKey}")]
        public async System.Threading.Tasks.Task<IActionResult> GetXmlDocument(long applicationKey, long leafKey)
        {
            try
            {
                // The three-part result is copied into the response object after DocView is
                // disposed.
                var docView = _getDocViewLogic.Invoke();
                var result = await docView.GetXmlDocument(applicationKey, leafKey);
                docView.Dispose();

                // Create an anonymous object to return as JSON
                var resultObject = new
                {
                    fileContent = result.Item1,
                    invalidFileNamesFlag = result.Item2,
                    invalidFileNames = result.Item3 // Directly use the IList<string>
                };

                return Ok(resultObject);
            }
            catch (Exception ex)
            {
                Log.Fatal("GetXmlDocument throws exception", ex);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// leafIds is a comma-separated list; for example "12, 34" yields [12, 34], since
        /// long.TryParse with default styles accepts surrounding whitespace.
        /// </summary>
        [HttpGet("DmsContents")]
        public async System.Threading.Tasks.Task<IActionResult> GetDmsContents([FromQuery] string leafIds)
        {
            try
            {
                List<long> DragAndDropleafsIDs = new List<long>();
                // A null or empty list is rejected as a whole with a localized model error.
                if (string.IsNullOrEmpty(leafIds))
                {
                    ModelState.AddModelError("leafIds", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "leafIds"));
                    return BadRequest(ModelState);
                }
                foreach (var id in leafIds.Split(','))
                {
                    // Any segment that is not a number, including an empty one as in "12,,34",
                    // rejects the whole request with 400 rather than skipping that segment.
                    if (long.TryParse(id, out long idValue))
                    {
                        DragAndDropleafsIDs.Add(idValue);
                    }
                    else
                    {
                        ModelState.AddModelError("leafIds", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "leafIds"));
                        return BadRequest(ModelState);
                    }
                }
                IEnumerable<DmsContent> dmsContents;
                using (var ectdDragDrop = _ectdDragDropFunc.Invoke())
                {
                    // The collection expression spreads the parsed IDs into the collection type
                    // GetDmsObjects takes.
                    dmsContents = ectdDragDrop.GetDmsObjects([.. DragAndDropleafsIDs]);
                }
                List<DmsContentModel> result = [];
                // A null from GetDmsObjects produces an empty list in the response, not an error.
                if (dmsContents != null)
                {
                    using (FileBusiness fileBusiness = _fileLogicFunc.Invoke())
                    {

                        // Contents are converted one at a time, awaiting each, so the output order
                        // matches the order GetDmsObjects returned.
                        foreach (var content in dmsContents)
                        {
                            var dmsContentModel = await fileBusiness.ToDmsContentModel(content);
                            result.Add(dmsContentModel);
                        }
                    }
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                // The exception object itself is passed as the log message.
                Log.Error(ex);
                return InternalServer(ex);
            }
        }
        /// <summary>
        /// Resolves a link or bookmark target to a leaf and returns the leaf ID, the bookmark info,
        /// and the document access details in one flat object.
        /// </summary>
        [HttpPost("getDocumentLeafInfo")]
        public async System.Threading.Tasks.Task<IActionResult> GetDocumentLeafInfo([FromBody] OpenLinkBookmarkInfo info)
        {
            if (!ModelState.IsValid)
            {
                // Invalid model state is logged through the base helper before the 400 is
                // returned.
                await LogErrorModelState("GetDocumentLeafInfo", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                object? result = null;
                using (var docView = _getDocViewLogic.Invoke())
                {
                    var openLinkInfo = await docView.GetDocumentLeafInfo(info);
                    // Item3's properties are lifted to the top level; InitialID is exposed under
                    // the name InitialId.
                    result = new
                    {
                        LeafId = openLinkInfo.Item1,
                        BookmarkInfo = openLinkInfo.Item2,
                        IsSuccessed = openLinkInfo.Item3.IsSuccessed,
                        AccessGranted = openLinkInfo.Item3.AccessGranted,
                        Messages = openLinkInfo.Item3.Messages,
                        Dms = openLinkInfo.Item3.Dms,
                        Volume = openLinkInfo.Item3.Volume,
                        Version = openLinkInfo.Item3.Version,
                        InitialId = openLinkInfo.Item3.InitialID,
                        ContentType = openLinkInfo.Item3.ContentType,
                        FullPath = openLinkInfo.Item3.FullPath
                    };
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetDocumentLeafInfo throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Turns a message key into display text in place. The first character after the key's last
        /// '.' is read as the expected parameter count, so "A.B.2" gives 2.
        /// </summary>
        private void MakeupMessage(ErrorMessage msg)
        {
            // A character that is not a digit leaves paramsCount at 0; a key without '.' reads its
            // first character (LastIndexOf returns -1), and a key ending in '.' makes Substring
            // throw.
            _ = int.TryParse(msg.Message.Substring(msg.Message.LastIndexOf('.') + 1, 1), out int paramsCount);
            LocalizedString localizedMsg = EctdLocalizer[msg.Message];
            // When the count of Params matches the digit, the localized text is formatted with
            // them; for example "A.B.2" with ["x","y"] fills {0} and {1}.
            if (msg.Params?.Count > 0 && msg.Params.Count == paramsCount)
            {
                msg.Message = string.Format(localizedMsg.Value, msg.Params.ToArray());
            }
            else if (msg.Params?.Count > 1)
            {
                // With zero params, or one param whose count does not match, neither branch runs
                // and Message keeps the raw key.
                string paramsContent = "";
                foreach (string param in msg.Params)
                {
                    paramsContent += "\r\n" + param;
                }
                msg.Message = string.Format(msg.Message, paramsContent);
            }
        }

        /// <summary>
        /// Returns the maximum href length for a submission found through the folder nodeKey and
        /// the submission ID.
        /// </summary>
        [HttpGet("max-href-length")]
        public async System.Threading.Tasks.Task<IActionResult> GetMaxHrefLength([FromQuery] long nodeKey,
                                                                                 [FromQuery] long applicationKey,
                                                                                 [FromQuery] long submissionKey)
        {
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    IEctdApplication? app = null;
                    ISubmission? submission = null;
                    using (FolderObject folderLogic = _folderObjectLogic.Invoke())
                    {
                        var folder = await folderLogic.GetFolderObjectByFolderKey(applicationKey, nodeKey);

                        // If the folder is not found, submission stays null and GetMaxHref
                        // receives null; this action never returns 400.
                        if (folder != null)
                        {
                            app = folder.Submission.Application;
                            submission = app.Submissions.Cast<ISubmission>()
                                                    .FirstOrDefault(sub => sub.ID == submissionKey);
                        }
                    }
                    var maxHref = await leafObjectLogic.GetMaxHref(submission);
                    return Ok(maxHref);
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("GetMaxHrefLength throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        ///  Office ribbon check document is belong to current application or not
        ///  in: dms_id, volume, version, initial_id, content_type, full_path
        ///  Out: any node, new document, another application, current application
        /// </summary>
        [HttpPost]
        [Route("isDocumentBelongToApplication/{applicationKey}/{leafNodeKey}")]
        public async System.Threading.Tasks.Task<IActionResult> IsDocumentBelongToApplication(long applicationKey, long leafNodeKey,
                                                                                              [FromBody] DmsVlmDoc dmsInfo)
        {
            try
            {
                // Starts at -1, but the value is always replaced by the logic call's code before
                // it is returned.
                long result = -1;
                // The two stacked using statements keep DocView alive for the whole call it is
                // passed into. They dispose it before the LeafObject.
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                using (DocView docView = _getDocViewLogic.Invoke())
                {
                    result = await leafObjectLogic.IsDocumentBelongToApplication(applicationKey, dmsInfo, docView, leafNodeKey);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Fatal("IsDocumentBelongToApplication throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Changes a leaf's language code taken from the route; this action has no model-state
        /// check, and a null result again yields a null body.
        /// </summary>
        [HttpPut("{applicationKey}/{leafNodeKey}/{langcode}")]
        public async System.Threading.Tasks.Task<IActionResult> UpdateLanguageLeaf(long applicationKey, long leafNodeKey, string langcode)
        {

            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.UpdateLanguageLeaf(applicationKey, leafNodeKey, langcode);
                    if (result != null)
                    {
                        var model = await leafObjectLogic.ToModel(result);
                        return Ok(model);
                    }
                    else
                    {
                        return Ok(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("UpdateLanguageLeaf throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Updates EAEU-specific leaf properties and returns the updated leaf's model, or a null
        /// body when the update yields nothing.
        /// </summary>
        [HttpPut("eaeu/{applicationKey}/{leafNodeKey}")]
        public async System.Threading.Tasks.Task<IActionResult> UpdateEAEULeaf(long applicationKey, long leafNodeKey, EAEUPropertyLeaf eaeuPropertyLeaf)
        {
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.UpdateEAEULeaf(applicationKey, leafNodeKey, eaeuPropertyLeaf);
                    if (result != null)
                    {
                        var model = await leafObjectLogic.ToModel(result);
                        return Ok(model);
                    }
                    else
                    {
                        return Ok(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("UpdateEAEULeaf throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns the business result for leaves referenced by the given leaf unchanged.
        /// </summary>
        [HttpGet("ReferenceLeaves/{applicationKey}/{leafNodeKey}")]
        public async System.Threading.Tasks.Task<IActionResult> GetReferenceLeaves(long applicationKey,
                                                                                    long leafNodeKey)
        {
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.GetReferenceLeaves(applicationKey, leafNodeKey);
                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("GetReferenceLeaves throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns the business result for the parent nodes referencing a leaf in the given
        /// submission unchanged.
        /// </summary>
        [HttpGet("ReferenceParentNodes/{applicationKey}/{submissionId}/{leafNodeKey}")]
        public async System.Threading.Tasks.Task<IActionResult> GetReferenceParentNodes(long applicationKey, long submissionId, long leafNodeKey)
        {
            try
            {
                using (var leafObjectLogic = _leafObjectLogic.Invoke())
                {
                    var result = await leafObjectLogic.GetReferencedParentNodes(applicationKey, submissionId, leafNodeKey);
                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("GetReferenceParentNodes throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Clears every factory so the resolved business objects can no longer be created through
        /// this controller. Instances created by actions were already disposed in their own using
        /// blocks or by explicit Dispose calls.
        /// </summary>
        public override void Dispose()
        {
            _leafObjectLogic = null;
            _folderObjectLogic = null;
            _applicationFunc = null;
            _ectdDragDropFunc = null;
            _fileLogicFunc = null;
            _getDocViewLogic = null;
            _propertyFunc = null;
            base.Dispose();
        }
    }
}
