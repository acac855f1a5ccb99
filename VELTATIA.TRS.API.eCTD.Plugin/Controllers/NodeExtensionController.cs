/*
 * Manages node extensions in a submission's folder tree: adding one under or beside a folder,
 * editing, reading, deleting and inheriting. Helper endpoints clean a title of characters invalid
 * in XML, format a folder name, check for a duplicate folder and report whether an extension is
 * required. Every action resolves a NodeExtension from the plugin container, awaits one call on
 * it, and logs any exception before answering with an error status. NodeExtension is disposable;
 * some actions dispose it through a finally block or a using statement, while others only clear
 * the local reference.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// Summary: To create Node Extension.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class NodeExtensionController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each call resolves a NodeExtension from the container, and each action works only on the
        /// instance it obtained.
        /// </summary>
        private Func<NodeExtension> _getNodeExtensionFunc;

        #region Constructor
        public NodeExtensionController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _getNodeExtensionFunc = () => PluginPackage.PluginContainer.Resolve<NodeExtension>();
        }
        #endregion

        [HttpPost]
        [Route("addNodeExtension")]
        public async Task<IActionResult> AddNodeExtension([FromBody] NodeExtensionViewModel model)
        {
            // The value starts as false, but the Ok below is reached only when the call finished
            // without throwing, because the catch returns 500 first.
            bool result = false;
            NodeExtension nodeExtensionLogic = _getNodeExtensionFunc();
            try
            {
                result = await nodeExtensionLogic.AddNodeExtension(model);
            }
            catch (Exception ex)
            {
                Log.Error("AddNodeExtension throw exception", ex);
                return StatusCode(500);
            }
            finally
            {
                // This runs on both paths, after the successful call and after the catch has built
                // the 500, so the logic object is disposed before the response leaves.
                nodeExtensionLogic.Dispose();
            }
            return Ok(result);
        }

        [HttpPost]
        [Route("removeInvalidXMLCharacters")]
        public async Task<IActionResult> RemoveInvalidXMLCharacters([FromBody] NodeExtensionViewModel model)
        {
            try
            {
                var nodeExtViewModel = new NodeExtensionViewModel();
                // The response is a new view model carrying only the cleaned Title; no other
                // request field is echoed back.
                nodeExtViewModel.Title = await _getNodeExtensionFunc().RemoveInvalidXMLCharacters(model);
                return Ok(nodeExtViewModel);
            }
            catch (Exception ex)
            {
                Log.Error("RemoveInvalidXMLCharacters throw exception", ex);
                return StatusCode(500);
            }
        }
        [HttpPost]
        [Route("formatFolderName")]
        public async Task<IActionResult> FormatFolderName([FromBody] NodeExtensionViewModel model)
        {
            try
            {
                var nodeExtViewModel = new NodeExtensionViewModel();
                // As above, only FolderName is set on the returned model.
                nodeExtViewModel.FolderName = await _getNodeExtensionFunc().FormatFolderName(model);
                return Ok(nodeExtViewModel);
            }
            catch (Exception ex)
            {
                Log.Error("FormatFolderName throw exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("isFolderAlreadyExisted")]
        public async Task<IActionResult> IsFolderAlreadyExisted([FromBody] NodeExtensionViewModel model)
        {
            try
            {
                var result = false;
                // The folder is identified by the application, submission and selected folder ids
                // together with the proposed name. A missing body fails on member access and ends
                // up as 500.
                result = await _getNodeExtensionFunc().IsFolderAlreadyExisted(model.ApplicationID, model.SubmissionID, model.SelectedFolderID, model.FolderName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("IsFolderAlreadyExisted throw exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("addNodeExtensionAsSibling")]
        public async Task<IActionResult> AddNodeExtensionAsSibling([FromBody] NodeExtensionViewModel model)
        {           
            NodeExtension nodeExtensionLogic = _getNodeExtensionFunc();
            try
            {
                var returnResult = await nodeExtensionLogic.AddNodeExtensionAsSibling(model);
                // The business call returns a success flag and a resource key. The key is
                // localized so the client gets readable text along with the flag.
                var result = new { Result = returnResult.Item1, Message = EctdLocalizer[returnResult.Item2].Value };
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("AddNodeExtensionAsSibling throw exception", ex);
                return StatusCode(500);
            }
            finally
            {
                nodeExtensionLogic.Dispose();
            }            
        }

        [HttpPost]
        [Route("editNodeExtension")]
        public async Task<IActionResult> EditNodeExtension([FromBody] NodeExtensionViewModel model)
        {            
            NodeExtension nodeExtensionLogic = _getNodeExtensionFunc();
            try
            {
                var returnResult = await nodeExtensionLogic.EditNodeExtension(model);
                var result = new { Result = returnResult.Item1, Message = EctdLocalizer[returnResult.Item2].Value };
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("EditNodeExtension throw exception", ex);
                return StatusCode(500);
            }
            finally
            {
                nodeExtensionLogic = null;
            }
        }

        /// <summary>
        /// All three ids come from the path, and whatever GetNodeExtensionInfo returns for that
        /// folder is sent back with 200.
        /// </summary>
        [HttpGet("{appID}/{subID}/{selectedFolderID}")]
        public async Task<IActionResult> Get(long appID, long subID, long selectedFolderID)
        {           
            NodeExtension nodeExtensionLogic = _getNodeExtensionFunc();
            try
            {
                var result = await nodeExtensionLogic.GetNodeExtensionInfo(appID, subID, selectedFolderID);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Get throw exception", ex);
                return StatusCode(500);
            }
            finally
            {
                nodeExtensionLogic = null;
            }
        }

        [HttpPost]
        [Route("deleteNodeExtension")]
        public async Task<IActionResult> DeleteNodeExtension([FromBody] NodeExtensionViewModel model)
        {
            NodeExtension nodeExtensionLogic = _getNodeExtensionFunc();
            try
            {
                // Deletion reports a flag and an optional resource key.
                var (isDeleted, message) = await nodeExtensionLogic.DeleteNodeExtension(model);
                // Only a refused deletion that comes with a message becomes 400. A refusal with an
                // empty message is returned as 200 with false.
                if (!isDeleted && !string.IsNullOrEmpty(message))
                {
                    var messageResult = EctdLocalizer[message].Value;
                    return BadRequest(messageResult);
                }
                return Ok(isDeleted);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteNodeExtension throw exception", ex);
                return StatusCode(500);
            }
            finally
            {
                nodeExtensionLogic = null;
            }
        }

        [HttpGet("CheckNodeExtensionIsRequired/{applicationKey}/{submissionKey}")]
        public async Task<IActionResult> CheckNodeExtensionIsRequired(long applicationKey, long submissionKey)
        {
            bool result = false;
            NodeExtension nodeExtensionLogic = _getNodeExtensionFunc();
            try
            {
                result = await nodeExtensionLogic.CheckNodeExtensionIsRequired(applicationKey, submissionKey);
            }
            catch (Exception ex)
            {
                Log.Error("CheckNodeExtensionIsRequired throw exception", ex);
                return StatusCode(500);
            }
            finally
            {
                nodeExtensionLogic.Dispose();
            }
            return Ok(result);
        }

        [HttpPost]
        [Route("inheritNodeExtension")]
        public async Task<IActionResult> InheritNodeExtension(long appKey, long currentSubKey, long parentFolderId, long targetNodeKey, bool isLeaf)
        {
            try
            {
                bool result = false;
                // The using block disposes the logic object as soon as the call completes, even if
                // it throws.
                using (var neLogic = _getNodeExtensionFunc())
                {
                    result = await neLogic.InheritNodeExtension(appKey, currentSubKey, parentFolderId, targetNodeKey, isLeaf);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("InheritNodeExtension throw exception", ex);
                // Unlike the other actions here, a failure goes through the base InternalServer
                // helper instead of a bare 500.
                return InternalServer(ex);
            }
        }

        public override void Dispose()
        {
            // The base controller is disposed first, and then the factory is dropped.
            base.Dispose();
            _getNodeExtensionFunc = null;
        }
    }
}
