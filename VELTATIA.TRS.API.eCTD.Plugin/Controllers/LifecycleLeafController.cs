/*
 * Exposes HTTP endpoints that apply, check and inherit lifecycle operations on leaves and folders
 * of an eCTD submission tree. Each action resolves the Application, ApplicationExplorer and
 * LifecycleLeafLogic instances it needs through the factory delegates, so every request works on
 * fresh objects from the plugin container. The usual path loads the IEctdApplication, finds the
 * submission and then the tree node, hands them to the logic object or to a lifecycle command, and
 * returns refreshed node models, node ids or a flag. Unhandled exceptions are logged and turned
 * into a bare 500.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// [controller] resolves to LifecycleLeaf, so every action route below is appended to
    /// api/ectd/LifecycleLeaf.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class LifecycleLeafController : EctdBaseController
    {
        #region Initialization
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The three fields hold factories rather than instances, so each call produces a new
        /// object; Dispose sets them to null, so no action can run on this controller after
        /// Dispose.
        /// </summary>
        private Func<ApplicationExplorer> _applicationExplorerFunc;
        private Func<Application> _applicationFunc;
        private Func<LifecycleLeafLogic> _lifecycleLeafLogicFunc;
        public LifecycleLeafController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Resolution is deferred into lambdas, so nothing is taken from the container when the
            // controller is built, only when an action invokes a factory.
            _applicationExplorerFunc = () => PluginPackage.PluginContainer.Resolve<ApplicationExplorer>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
            _lifecycleLeafLogicFunc = () => PluginPackage.PluginContainer.Resolve<LifecycleLeafLogic>();
        }
        #endregion Initialization

        #region Public Method

        /// <summary>
        ///     Creates the node extension for the selected leaf.
        /// </summary>
        /// <param name="lifecycleFilter"></param>
        /// <returns></returns>
        /// <response code="200">True or False stating whether the operation was successful or not</response>
        [HttpPost("nodeextension")]
        public async Task<IActionResult> PostNodeExtension([FromBody] CommandFilter lifecycleFilter)
        {
            // An invalid body is logged and answered with 400 carrying the ModelState errors,
            // before any logic object is resolved.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(Post), Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                Application applicationLogic = _applicationFunc();
                var explorerLogic = _applicationExplorerFunc();
                LifecycleLeafLogic lifecycleLeafLogic = _lifecycleLeafLogicFunc();
                IEctdApplication ectdApplication = 
                    await applicationLogic.GetApplication(lifecycleFilter.ApplicationId, true);
                // If Submissions is not a SubmissionCollection, the null-conditional call yields
                // null, and the request ends exactly as it would for an unknown submission id.
                ISubmission selectedSubmission =
                    (ectdApplication.Submissions as SubmissionCollection)?.GetSubmission(lifecycleFilter.SubmissionId);
                if (selectedSubmission == null)
                {
                    // A missing submission is answered with 200 and false rather than an error
                    // status, so the client has to read the body to detect failure.
                    return Ok(false);
                }
                // CreateNodeExtension reads both SelectedSubmission and SelectedNode, so both must
                // be set on the logic object before it is called.
                lifecycleLeafLogic.SelectedSubmission = selectedSubmission;
                EctdTreeNode nodeToRefresh = explorerLogic.GetEctdNode(
                    lifecycleFilter.ApplicationId,
                    lifecycleFilter.SubmissionId,
                    lifecycleFilter.LeafId);

                // Only leaf nodes get a node extension; a folder id also produces 200 with false.
                if (!nodeToRefresh.IsLeaf)
                {
                    return Ok(false);
                }
                lifecycleLeafLogic.SelectedNode = nodeToRefresh;
                // Whatever CreateNodeExtension returns is sent unchanged as the 200 body.
                var data = lifecycleLeafLogic.CreateNodeExtension();
                explorerLogic.Dispose();
                applicationLogic.Dispose();
                lifecycleLeafLogic.Dispose();
                return Ok(data);
            }
            catch (Exception ex)
            {
                // Any exception, including one from a failed lookup, is logged at Fatal level and
                // answered with an empty 500.
                Log.Fatal($"{nameof(Post)} throws exception", ex);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Lifecycles the common method.
        /// </summary>
        /// <param name="lifecycleFilter">The lifecycle command filter.</param>
        /// <param name="token">The cancellation token.</param>
        /// <response code="200">The refreshed nodes</response> 
        [HttpPost]
        public async Task<IActionResult> Post([FromBody] CommandFilter lifecycleFilter, CancellationToken token)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(Post), Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                // This list is returned empty on every early exit, so a request that cannot apply
                // a lifecycle gets 200 with [] instead of an error.
                var folderNodes = new List<ModelBase>();
                Application applicationLogic = _applicationFunc();
                var explorerLogic = _applicationExplorerFunc();
                LifecycleLeafLogic lifecycleLeafLogic = _lifecycleLeafLogicFunc();
                IEctdApplication application =
                    await applicationLogic.GetApplication(lifecycleFilter.ApplicationId, true);
                // A lifecycle operation needs an earlier submission to act against; for example,
                // an application with a single submission returns [] at once.
                if (
                    application.Submissions.Count < 2
                )
                {
                    return Ok(folderNodes);
                }

                ISubmission selectedSubmission =
                    (application.Submissions as SubmissionCollection)?.GetSubmission(lifecycleFilter.SubmissionId);
                if (selectedSubmission == null)
                {
                    return Ok(folderNodes);
                }
                EctdTreeNode selectedSubmissionNode = explorerLogic.GetEctdNode(
                    lifecycleFilter.ApplicationId,
                    lifecycleFilter.SubmissionId,
                    lifecycleFilter.LeafId);
                // Lifecycle commands act only on leaves; a folder node id ends with the empty
                // list.
                if (!selectedSubmissionNode.IsLeaf)
                {
                    return Ok(folderNodes);
                }
                // The parent folder is looked up inside the selected submission by the folder
                // object id of the leaf's tree parent, so a leaf node is expected to have a parent
                // node.
                IFolderObject parentFolder = application.GetFolderObject(
                    selectedSubmission, selectedSubmissionNode.ParentNode.FolderObject.ID);
                // The Command string is used as the container registration name and the result is
                // cast to LifeCycleCommand; an unregistered name or a command of another type
                // throws and ends in the 500 handler.
                var lifecycleOperationCommand = (LifeCycleCommand)PluginPackage.PluginContainer.Resolve<ICommand>(lifecycleFilter.Command); 

                lifecycleOperationCommand.SelectedNode = selectedSubmissionNode;
                lifecycleOperationCommand.SelectedSubmission = selectedSubmission;
                lifecycleOperationCommand.ParentFolder = parentFolder;
                lifecycleOperationCommand.EAEUProperties = lifecycleFilter.EAEUProperties;
                lifecycleOperationCommand.IsValidMetadataFolder = lifecycleFilter.IsValidMetadataFolder;
                lifecycleOperationCommand.NewSortOrder = lifecycleFilter.NewSortOrder;
                // InheritList is copied only when supplied, so a null list leaves the command's
                // own InheritLifeCycleList untouched.
                if(lifecycleFilter.InheritList != null) 
                {
                    lifecycleOperationCommand.InheritLifeCycleList = lifecycleFilter.InheritList;
                }
                // The command carries all the context gathered above; DoLifecycle runs it and
                // returns the tree nodes whose display must be refreshed.
                lifecycleLeafLogic.Command = lifecycleOperationCommand;

                List<EctdTreeNode> alRefreshNodes = lifecycleLeafLogic.DoLifecycle();

                // The submission root tree is rebuilt after the lifecycle change, using the
                // ExplorerFilter view options, so the models picked below reflect the new state.
                IList<ModelBase> modelNodes = await explorerLogic.GetSubmissionRootTree(
                    application,
                    lifecycleFilter.ExplorerFilter.SubmissionId,
                    lifecycleFilter.ExplorerFilter.ShowSelectedSequenceOnly,
                    lifecycleFilter.ExplorerFilter.ShowCustomFolder, token, true);

                // Each refreshed node is matched to its model in the rebuilt tree by folder object
                // id; the response keeps the order of alRefreshNodes.
                foreach (var item in alRefreshNodes)
                {
                    var model = explorerLogic.GetModelBaseNode(modelNodes, item.FolderObject.ID);
                    folderNodes.Add(model);
                }
                explorerLogic.Dispose();
                applicationLogic.Dispose();
                lifecycleLeafLogic.Dispose();
                return Ok(folderNodes);
            }
            catch (Exception ex)
            {
                Log.Fatal($"{nameof(Post)} throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        ///     Checks if a particular leaf lifecycle operation is valid
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="selectedSubmissionId"></param>
        /// <param name="leafId"></param>
        /// <param name="operation"></param>
        /// <returns>Whether lifecycle multiple leaf is OK or not</returns>
        /// <response code="200">The validation message</response>
        [HttpGet]
        [Route("isLifeCycleValidWithMultipleLeafs/{applicationId}/{selectedSubmissionId}/{leafId}/{operation}")]
        public async Task<IActionResult> IsLifeCycleValidWithMultipleLeafs(long applicationId,
            long selectedSubmissionId, long leafId, string operation)
        {
            // The logic objects are resolved before the try block so the finally block can dispose
            // them on every path, including each 400 return.
            Application applicationLogic = _applicationFunc();
            var explorerLogic = _applicationExplorerFunc();
            LifecycleLeafLogic lifecycleLeafLogic = _lifecycleLeafLogicFunc();
            try 
            {
                IEctdApplication application =
                    await applicationLogic.GetApplication(applicationId, true);
                // Every failed lookup below adds a RequiredField error keyed by the offending
                // parameter and returns 400 with ModelState.
                if (application == null)
                {
                    ModelState.AddModelError("ApplicationId",
                        string.Format(EctdLocalizer[nameof(Resources.ErrorMessage.RequiredField)], nameof(applicationId)));
                    return BadRequest(ModelState);
                }

                ISubmission selectedSubmission =
                    (application.Submissions as SubmissionCollection)?.GetSubmission(selectedSubmissionId);
                if (selectedSubmission == null)
                {
                    ModelState.AddModelError("SelectedSubmissionId",
                        string.Format(EctdLocalizer[nameof(Resources.ErrorMessage.RequiredField)], nameof(selectedSubmissionId)));
                    return BadRequest(ModelState);
                }

                lifecycleLeafLogic.SelectedSubmission = selectedSubmission;
                EctdTreeNode selectedNode = explorerLogic.GetEctdNode(
                    applicationId,
                    selectedSubmissionId,
                    leafId);
                if (!selectedNode.IsLeaf)
                {
                    ModelState.AddModelError("LeafId",
                        string.Format(EctdLocalizer[nameof(Resources.ErrorMessage.RequiredField)], nameof(leafId)));
                    return BadRequest(ModelState);
                }

                // The parse is case-sensitive, so the operation must match an Operation member
                // name exactly; Enum.TryParse also accepts a numeric string, even one equal to no
                // member.
                if (!Enum.TryParse(operation, false, out Operation operationParse))
                {
                    ModelState.AddModelError("Operation",
                        string.Format(EctdLocalizer[nameof(Resources.ErrorMessage.RequiredField)], nameof(operation)));
                    return BadRequest(ModelState);
                }

                lifecycleLeafLogic.SelectedNode = selectedNode;
                // The logic needs SelectedSubmission and SelectedNode set before it can check the
                // operation against the leaf.
                OperationErrorMessage message = lifecycleLeafLogic.IsLifeCycleValidWithMultipleLeafs(operationParse);
                // Message arrives as a resource key and is replaced by its localized text; Params,
                // when present, then fill that text's placeholders in order, so two params fill
                // {0} and {1}.
                message.Message = EctdLocalizer[message.Message].Value;
                // The null-conditional makes a null Params list count as zero, so the localized
                // text is used without formatting.
                if (message.Params?.Count > 0)
                {
                    message.Message = string.Format(message.Message, message.Params.ToArray());
                }

                return Ok(explorerLogic.ToModel(message));
            }
            catch (Exception ex)
            {
                Log.Fatal($"{nameof(IsLifeCycleValidWithMultipleLeafs)} throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                explorerLogic.Dispose();
                applicationLogic.Dispose();
                lifecycleLeafLogic.Dispose();
            }
        }

        /// <summary>
        /// Does the life cycle append for ELNEREN.
        /// </summary> 
        /// <returns></returns>
        [HttpPost]
        [Route("DoLifeCycleAppendForElneren/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> DoLifeCycleAppendForElneren(long applicationKey, long submissionKey,
              long leafNodeKey)
        {
            try
            {
                // The inner handler covers failures of the lifecycle call and the outer handler
                // anything else; both return a bare 500.
                var canDoLifeCycle = false;
                // The logic object is resolved outside the inner try so its finally block can
                // dispose it whether or not the lifecycle call throws.
                LifecycleLeafLogic lifecyc = _lifecycleLeafLogicFunc();
                // Do LifeCycle
                try
                {
                    canDoLifeCycle = await lifecyc.DoLifeCycleAppendForElneren(applicationKey,
                            submissionKey, leafNodeKey);
                }
                catch (Exception ex)
                {
                    Log.Error("DoLifeCycleAppendForElneren throw exception", ex);
                    return StatusCode(500);
                }
                finally
                {
                    lifecyc.Dispose();
                }
                // The flag returned by the logic is sent unchanged as the 200 body.
                return Ok(canDoLifeCycle);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Inherit LifeCycle to descendant folders and leaves
        /// </summary>
        /// <param name="applicationKey">The application identifier.</param>
        /// <param name="submissionKey">The submission identifier.</param>
        /// <param name="folderNodeKey">The folder node to inherit lifecycle from</param>
        /// <param name="inheritLifeCycleList">The lifecycle settings to inherit</param>
        /// <returns>OK</returns>
        /// <response code="200">OK</response>
        /// <response code="400">Bad request</response>
        /// <response code="500">Internal server error</response>
        /// <example>POST /api/ectd/LifecycleLeaf/inheritlifecycle/{applicationKey}/{submissionKey}/{folderNodeKey}</example>
        [HttpPost]
        [Route("inheritlifecycle/{applicationKey}/{submissionKey}/{folderNodeKey}")]
        public async Task<IActionResult> InheritLifeCycle(long applicationKey, long submissionKey,
            long folderNodeKey, [FromBody] List<InheritLifeCycleModel> inheritLifeCycleList)
        {
            // An invalid body returns 400 without logging, unlike the Post actions.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Both objects are resolved before the try so the finally block disposes them on
            // success and on failure.
            Application applicationLogic = _applicationFunc();
            var explorerLogic = _applicationExplorerFunc();
            try
            {
                List<EctdTreeNode> alRefreshNodes = new List<EctdTreeNode>(); 
                List<InheritLifeCycleModel> folderNodes = new List<InheritLifeCycleModel>();

                IEctdApplication application = await applicationLogic.GetApplication(applicationKey, true);
                ISubmission selectedSub = (application.Submissions as SubmissionCollection)?.GetSubmission(submissionKey);
                // The folder node key is resolved through GetLeaf with a null second argument, and
                // the result is used as the folder whose lifecycle is inherited.
                ILeafObject folderObject = application.GetLeaf(folderNodeKey, null);

                // The out parameter replaces alRefreshNodes, so the list created above is never
                // used; the explorer decides which nodes changed.
                explorerLogic.InheritLifeCycle(
                                                  folderObject,
                                                  inheritLifeCycleList,
                                                  selectedSub,
                                                  out alRefreshNodes); 

                foreach (var item in alRefreshNodes)
                {
                    // Each changed node is reported only by its folder object id, reusing
                    // InheritLifeCycleModel as a carrier.
                    InheritLifeCycleModel folderNode = new InheritLifeCycleModel() { Id = item.FolderObject.ID };
                    folderNodes.Add(folderNode);
                }
                // The explorer cache for the submission is refreshed before responding, so later
                // tree reads include the inherited lifecycle.
                explorerLogic.RefreshLifeCycleApplicationExplorerCache(application, submissionKey);
                return Ok(folderNodes);
            }
            catch (Exception ex)
            {
                Log.Fatal("InheritLifeCycle throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                explorerLogic.Dispose();
                applicationLogic.Dispose();
            }
        }

        /// <summary>
        ///     Inherit LifeCycle to the referenced leaves
        /// </summary>
        /// <param name="applicationKey">The application identifier.</param>
        /// <param name="submissionKey">The submission identifier.</param>
        /// <param name="inheritLifeCycleList">The lifecycle settings to inherit per referenced leaf</param>
        /// <returns>OK</returns>
        /// <response code="200">OK</response>
        /// <response code="400">Bad request</response>
        /// <response code="500">Internal server error</response>
        /// <example>POST /api/ectd/LifecycleLeaf/inheritLifeCycleReferencesLeaves?applicationKey={applicationKey}&amp;submissionKey={submissionKey}</example>
        [HttpPost]
        [Route("inheritLifeCycleReferencesLeaves")]
        public async Task<IActionResult> InheritLifeCycleReferencesLeaves([FromQuery] long applicationKey, [FromQuery] long submissionKey, [FromBody] List<InheritLifeCycleModel> inheritLifeCycleList)
        {
                 
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Application applicationLogic = _applicationFunc();
            var explorerLogic = _applicationExplorerFunc();
            try
            {
                List<EctdTreeNode> alRefreshNodes = new List<EctdTreeNode>();
                List<InheritLifeCycleModel> folderNodes = new List<InheritLifeCycleModel>();

                IEctdApplication application = await applicationLogic.GetApplication(applicationKey, true);
                ISubmission selectedSub = (application.Submissions as SubmissionCollection)?.GetSubmission(submissionKey);
                // Each entry names its target leaf through OriginalIdOfReferencesLeaf; an empty
                // list makes no calls and still refreshes the cache and returns [].
                foreach (var inheritLifecycleInput in inheritLifeCycleList)
                {
                    ILeafObject leafObj = application.GetLeaf(inheritLifecycleInput.OriginalIdOfReferencesLeaf, null);
                    // A separate explorer is resolved per entry and disposed in finally even when
                    // that entry throws, which then ends the whole request in the 500 handler.
                    var entryExplorer = _applicationExplorerFunc();
                    try
                    {
                        // alRefreshNodes is passed by ref, so every call works on the same list
                        // and the nodes changed by all entries are collected in one place.
                        entryExplorer.InheritLifeCycleSingleLeaf(leafObj, inheritLifecycleInput, selectedSub, ref alRefreshNodes);
                    }
                    finally
                    {
                        entryExplorer.Dispose();
                    }
                }
                foreach (var item in alRefreshNodes)
                {
                    InheritLifeCycleModel folderNode = new InheritLifeCycleModel() { Id = item.FolderObject.ID };
                    folderNodes.Add(folderNode);
                }
                // The cache is refreshed once with the outer explorer after all entries, not once
                // per entry.
                explorerLogic.RefreshLifeCycleApplicationExplorerCache(application, submissionKey);
                return Ok(folderNodes);
            }
            catch (Exception ex)
            {
                Log.Fatal("InheritLifeCycleReferencesLeaves throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                explorerLogic.Dispose();
                applicationLogic.Dispose();
            }
        }

        #endregion Public Method

        #region Dispose
        /// <summary>
        /// Clearing the factories releases the container lambdas before the base class disposes its
        /// own state.
        /// </summary>
        public override void Dispose()
        {
            _lifecycleLeafLogicFunc = null;
            _applicationExplorerFunc = null;
            _applicationFunc = null;
            base.Dispose();
        }
        #endregion
    }
}
