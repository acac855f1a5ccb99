/*
 * Serves the publication-browser HTTP API of the plugin. Each action first resolves one
 * business-logic object from the plugin container. Where it does so, it then checks the caller's
 * rights on the publication, forwards the route, query and body values to that object, and wraps
 * the result in an HTTP response. The six factory fields are the only instance state: the
 * constructor sets them, and each action calls a factory once. A privilege check always runs
 * before the delegated call when an action has one. Any exception inside an action's try block is
 * logged and answered with a bare 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Enums;
using TypeFilter = VELTATIA.TRS.Common.Core.Logic.Enums.TypeFilter;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Logic;
using PublicationBrowserLogic = VELTATIA.TRS.API.NeeS.Plugin.Business.PublicationBrowserLogic;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic.Objects;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using System.IO;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    /// <summary>
    /// Attribute route prefix: [controller] becomes PublicationBrowser, so every action template
    /// below is appended to api/nees/PublicationBrowser. For example, a PUT to
    /// api/nees/PublicationBrowser/publication/42/promote reaches PromoteNodes with publicationId
    /// 42. Actions that share a template, such as publication, are told apart by their HTTP verb.
    /// </summary>
    [Route("api/nees/[controller]")]
    public class PublicationBrowserController : NeeSBaseController
    {
        /// <summary>
        /// One logger serves the whole type. It is named after the declaring class, found by
        /// reflection when the type is initialised, and every catch block below writes through it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each Func field defers container resolution until an action runs, instead of resolving
        /// in the constructor. The action calls the factory once and keeps the returned object for
        /// the rest of that request.
        /// </summary>
        private Func<PublicationBrowserLogic> _publicationBrowserLogicFunc;
        private Func<PublicationLogic> _publicationLogicFunc;
        /// <summary>
        /// Used only by actions that demand modify rights on a publication; the other actions never
        /// call this factory.
        /// </summary>
        private Func<PublicationPrivilegeLogic> _publicationPrivilegeLogicFunc;
        /// <summary>
        /// Factory for the PDF and rendition check logic, used only by CheckHasPdfNoContent.
        /// </summary>
        private Func<CheckForPdfAndRenditionLogic> _checkForPdfAndRenditionFunc;
        /// <summary>
        /// Factory for the split-document logic. It is used by the split popups, the page-number
        /// helpers and the save action.
        /// </summary>
        private Func<SplitDocumentLogic> _splitDocumentLogicFunc;
        /// <summary>
        /// This field holds a factory like the others. CheckUpdateDocument and
        /// ClearCachedUpdateDocument invoke it with () to get the update-logic object.
        /// </summary>
        private Func<NeeSDocumentUpdateLogic> _neeSDocumentUpdateLogic;
        /// <summary>
        /// Only the HTTP context accessor goes to the base class. The logic objects come from
        /// PluginPackage.PluginContainer rather than constructor injection, so they must be
        /// registered in that container for the factories to succeed.
        /// </summary>
        public PublicationBrowserController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The lambdas only capture the static container, and nothing is resolved here. A
            // missing registration shows up on the first call of a matching action. Each action
            // calls its factory before its try block, so that action's handler does not turn such
            // a failure into a logged 500.
            _publicationBrowserLogicFunc = () => { return PluginPackage.PluginContainer.Resolve<PublicationBrowserLogic>(); };
            _publicationLogicFunc = () => { return PluginPackage.PluginContainer.Resolve<PublicationLogic>(); };
            _publicationPrivilegeLogicFunc = () => { return PluginPackage.PluginContainer.Resolve<PublicationPrivilegeLogic>(); };
            _checkForPdfAndRenditionFunc = () => { return PluginPackage.PluginContainer.Resolve<CheckForPdfAndRenditionLogic>(); };
            _splitDocumentLogicFunc = () => { return PluginPackage.PluginContainer.Resolve<SplitDocumentLogic>(); };
            _neeSDocumentUpdateLogic = () => { return PluginPackage.PluginContainer.Resolve<NeeSDocumentUpdateLogic>(); };
        }

        /// <summary>
        /// Route defaults apply here. publication/42 binds viewMode 0 and useCache false, while
        /// publication/42/1/true supplies both values. viewMode binds to the ViewMode enum from its
        /// numeric or named route text.
        /// </summary>
        [HttpGet]
        [Route("publication/{publicationId}/{viewMode=0}/{useCache=false}")]
        public async Task<IActionResult> GetPublicationNodes(long publicationId, ViewMode viewMode, bool useCache, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                // Read access is tested against the publication id with AccessPrivileges.Browse
                // through PublicationBrowserLogic. The editing actions below go through
                // PublicationPrivilegeLogic.HasPublicationModifyPrivilege instead.
                var isHavePrivilege = await publicationBrowserLogicFunc.HasAccessPrivileges(publicationId, AccessPrivileges.Browse);
                //check user has privilege to access
                if (!isHavePrivilege)
                {
                    // A false privilege result ends the request with 401 before any node data is
                    // loaded.
                    return Unauthorized();
                }
                // ASP.NET Core binds the cancellation token to the request abort signal, so a
                // client disconnect can stop the load. useCache is passed through unchanged for
                // the logic layer to act on.
                var publicationNodes = await publicationBrowserLogicFunc.GetPublicationNodes(publicationId, viewMode, useCache, cancellationToken);
                return Ok(publicationNodes);
            }
            catch (Exception e)
            {
                // Any failure inside the try, including one from the privilege check, is logged
                // with its exception and answered with a status-only 500. The exception text never
                // reaches the client.
                Log.Error("GetPublicationNodes throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// connectionId is taken verbatim from the route and handed on together with the
        /// publication id. The response itself carries no body, so no per-document outcome comes
        /// back in it.
        /// </summary>
        [HttpGet]
        [Route("publication/sync-new-version/{connectionId}/{publicationId}")]
        public async Task<IActionResult> SyncNewVersionNodes(string connectionId, long publicationId, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var isHavePrivilege = await publicationBrowserLogicFunc.HasAccessPrivileges(publicationId, AccessPrivileges.Browse);
                //check user has privilege to access
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }

                // The action awaits this call to completion before responding, so the HTTP request
                // stays open for the whole check across all documents.
                await publicationBrowserLogicFunc.CheckNewVersionForAllDocuments(connectionId, publicationId, cancellationToken);

                return Ok();
            }
            catch (Exception e)
            {
                Log.Error("GetPublicationNodes throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The body's Data is the list of node ids to promote. The route's publication id is the
        /// one used for the modify-privilege check and for the logic call.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/promote")]
        public async Task<IActionResult> PromoteNodes(long publicationId, [FromBody] RequestPublicationBrowserModel<IList<long>> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                // Editing actions ask PublicationPrivilegeLogic for modify rights on the route's
                // publication. GetPublicationNodes and DeletePublication use
                // PublicationBrowserLogic's own checks instead.
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }

                // requestModel.Data is read only after the privilege check. With a missing body,
                // an unprivileged caller gets 401, while a privileged one hits a null reference
                // that the catch turns into 500. The boolean from PromoteNodes becomes the 200
                // body, so a false result still arrives with status 200.
                var isSuccess = await publicationBrowserLogicFunc.PromoteNodes(publicationId, requestModel.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("PromoteNodes throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("publication/{publicationId}/demote")]
        public async Task<IActionResult> DemoteNodes(long publicationId, [FromBody] RequestPublicationBrowserModel<IList<long>> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                // Mirrors PromoteNodes: same body shape and same modify check. The logic's boolean
                // is sent back in a 200 even when it is false.
                var isSuccess = await publicationBrowserLogicFunc.DemoteNodes(publicationId, requestModel.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("DemoteNodes throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("publication/{publicationId}/move-up")]
        public async Task<IActionResult> MoveUpNodes(long publicationId, [FromBody] RequestPublicationBrowserModel<IList<long>> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                // The id list is passed on as received. Any ordering or duplicate handling among
                // the selected ids belongs to MoveUpNodes, not to this action.
                var isSuccess = await publicationBrowserLogicFunc.MoveUpNodes(publicationId, requestModel.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("MoveUpNodes throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("publication/{publicationId}/move-down")]
        public async Task<IActionResult> MoveDownNodes(long publicationId, [FromBody] RequestPublicationBrowserModel<IList<long>> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                // Same contract as MoveUpNodes, dispatched to MoveDownNodes. The body's ViewMode
                // is not forwarded to either move call, only the publication id, the id list and
                // the token.
                var isSuccess = await publicationBrowserLogicFunc.MoveDownNodes(publicationId, requestModel.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("MoveDownNodes throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The only editing action here that accepts either of two different rights. It also takes
        /// no cancellation token.
        /// </summary>
        [HttpDelete]
        [Route("publication/{publicationId}")]
        public async Task<IActionResult> DeletePublication(long publicationId)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                // Both checks are always awaited, even when the first one already grants access,
                // so every call makes two privilege lookups.
                var hasAdminPriv = await publicationBrowserLogicFunc.HasAdminPrivileges(AdminPrivileges.ModifyOwnership);
                var isHavePrivilege = await publicationBrowserLogicFunc.HasAccessPrivileges(publicationId, AccessPrivileges.Delete);
                //check user has privilege to delete
                if (!hasAdminPriv && !isHavePrivilege)
                {
                    // The request is refused only when both checks fail. An owner-modifying admin
                    // without Delete on this publication proceeds, and so does a user with Delete
                    // but no admin right. Only the false and false combination yields 401.
                    return Unauthorized();
                }
                // No token is passed, so the deletion runs to completion even if the client
                // disconnects meanwhile.
                var isSuccess = await publicationBrowserLogicFunc.DeletePublication(publicationId);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("DeletePublication throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// publication/42/add-outline-node binds isSibling false, and
        /// publication/42/add-outline-node/true binds true. The flag is forwarded unchanged to
        /// AddOutlineNode.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/add-outline-node/{isSibling=false}")]
        public async Task<IActionResult> AddOutlineNode(long publicationId, bool isSibling, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                // The argument order differs from the document variant: the cancellation token
                // comes before isSibling and the body's TitleNode. Keep positions aligned if the
                // logic signature changes.
                var isSuccess = await publicationBrowserLogicFunc.AddOutlineNode(publicationId, requestModel.ViewMode, requestModel.Data, cancellationToken, isSibling, requestModel.TitleNode);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("AddOutlineNode throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("publication/{publicationId}/add-document-node/{isSibling=false}")]
        public async Task<IActionResult> AddDocumentNode(long publicationId, bool isSibling, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                // Unlike the outline and placeholder variants, this call passes the body's
                // DmsFiles and no TitleNode. The token sits before isSibling here as well.
                var isSuccess = await publicationBrowserLogicFunc.AddDocumentNode(publicationId, requestModel.ViewMode, requestModel.Data, requestModel.DmsFiles, cancellationToken, isSibling);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("MoveDownNodes throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("publication/{publicationId}/add-placeholder-node/{isSibling=false}")]
        public async Task<IActionResult> AddPlaceholderNode(long publicationId, bool isSibling, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                // Same arguments as AddOutlineNode, including TitleNode, but dispatched to
                // AddPlaceholderNode.
                var isSuccess = await publicationBrowserLogicFunc.AddPlaceholderNode(publicationId, requestModel.ViewMode, requestModel.Data, cancellationToken, isSibling, requestModel.TitleNode);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("MoveDownNodes throws exception", e);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Takes whole PublicationNodeModel objects rather than bare ids, together with the body's
        /// ViewMode. The logic's boolean is returned in a 200.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/delete-nodes")]
        public async Task<IActionResult> DeleteNodes(long publicationId, [FromBody] RequestPublicationBrowserModel<IList<PublicationNodeModel>> request, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.DeleteNodes(publicationId, request.ViewMode, request.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("DeleteNodes throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// This route has no isSibling segment. Only ViewMode, Data and TitleNode from the body
        /// reach InsertIndividualTabNode, along with the token.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/insert-tab-node")]
        public async Task<IActionResult> InsertIndividualTabNode(long publicationId, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.InsertIndividualTabNode(publicationId, requestModel.ViewMode, requestModel.Data, cancellationToken, requestModel.TitleNode);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("InsertIndividualTabNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same shape and checks as the tab insertion, dispatched to InsertIndividualSlipNode.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/insert-slip-node")]
        public async Task<IActionResult> InsertIndividualSlipNode(long publicationId, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.InsertIndividualSlipNode(publicationId, requestModel.ViewMode, requestModel.Data, cancellationToken, requestModel.TitleNode);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("InsertIndividualSlipNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Bulk variant: only the body's Level and Color are read. The request's cancellation token
        /// is accepted but not forwarded to InsertMultipleSlipNode.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/insert-multiple-slip-node")]
        public async Task<IActionResult> InsertMultipleSlipNode(long publicationId, [FromBody] RequestMultiSlipSheetModel requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            // The title handed to the logic is always this literal, because no title field is read
            // from the body.
            string title = "Slip node";
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.InsertMultipleSlipNode(publicationId, requestModel.Level, requestModel.Color, title);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("InsertMultipleSlipNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// This action takes no cancellation token, and the logic receives only the publication id
        /// and a level.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/delete-multi-slip-node")]
        public async Task<IActionResult> DeleteMultiSlipNode(long publicationId, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> requestModel)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                // A body without Data throws on Data.Level, but only after the privilege check,
                // and the catch reports it as 500.
                var isSuccess = await publicationBrowserLogicFunc.DeleteMultiSlipNode(publicationId, requestModel.Data.Level);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("DeleteMultiSlipNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Single cover-node insertion: the body's ViewMode and node are forwarded with the route's
        /// publication id.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/insert-node-cover-node")]
        public async Task<IActionResult> InsertNodeCoverNode(long publicationId, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.InsertNodeCoverNode(publicationId, requestModel.ViewMode, requestModel.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("InsertNodeCoverNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The template has a publicationId segment, but the method declares no parameter for it.
        /// The privilege check reads PubId from the body, and the logic receives the whole body
        /// model.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/insert-multiple-node-cover")]
        public async Task<IActionResult> InsertMultipleNodeCoverNode([FromBody] MultipleNodeCoverModel requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(requestModel.PubId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                // The entire request model is passed on, so every option it carries is interpreted
                // by InsertMultipleNodeCoverNode itself.
                var isSuccess = await publicationBrowserLogicFunc.InsertMultipleNodeCoverNode(requestModel, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("InsertMultipleNodeCoverNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Only the body's Level is forwarded, together with the route's publication id and the
        /// token.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/delete-multiple-node-cover-node")]
        public async Task<IActionResult> DeleteMultipleNodeCoverNode(long publicationId, [FromBody] RequestDeleteMultipleNodeCoverPageModel requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.DeleteMultiNodeCoverNode(publicationId, requestModel.Level, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("DeleteMultipleNodeCoverNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The body supplies Level and Label. This action neither accepts nor forwards a
        /// cancellation token.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/insert-multiple-tabs")]
        public async Task<IActionResult> InsertMultipleTabs(long publicationId, [FromBody] RequestMultipleTabsModel requestModel)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.InsertMultipleTabs(publicationId, requestModel.Level, requestModel.Label);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("InsertMultipleTabs throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Levels and IsIncludeAllChildLevels come from the body alongside ViewMode and Data. They
        /// are passed to InsertTabsForDocuments in that order, followed by the token.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/insert-tabs-for-documents-node")]
        public async Task<IActionResult> InsertTabsForDocumentsNode(long publicationId, [FromBody] RequestTabsForDocumentsModel requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.InsertTabsForDocuments(publicationId, requestModel.ViewMode, requestModel.Data, requestModel.Levels, requestModel.IsIncludeAllChildLevels, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("InsertTabsForDocumentsNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Only the body's Level is forwarded, with the route's publication id and the token, to
        /// DeleteMultipleTabs.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/delete-multiple-tab-node")]
        public async Task<IActionResult> DeleteMultipleTabNodes(long publicationId, [FromBody] RequestDeleteMultipleTabNodeModel requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.DeleteMultipleTabs(publicationId, requestModel.Level, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("DeleteMultipleTabNodes throw exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Uses the PUT verb and hands only the route's publication id to CheckMissingVersions.
        /// Whatever it yields becomes the 200 body, and no cancellation token is passed on.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/checkMissingVersions")]
        public async Task<IActionResult> CheckMissingVersions(long publicationId)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var result = await publicationBrowserLogicFunc.CheckMissingVersions(publicationId);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("CheckMissingVersions throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// All three flags and the cluster name are required route segments. The two bool segments
        /// bind from text such as true or false.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/queue-pdf-rendition/{skipIfPdfRenditionExists}/{allDocuments}/{cluster}")]
        public async Task<IActionResult> QueuePdfRendition(long publicationId, bool skipIfPdfRenditionExists, bool allDocuments, string cluster,
                                                           [FromBody] RequestPublicationBrowserModel<IList<PublicationNodeModel>> request, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();

            try
            {
                var clusterNodeName = cluster;
                // The literal text undefined in the cluster segment becomes an empty cluster name.
                // For example, .../true/false/undefined queues with an empty name, while
                // .../true/false/node1 passes node1 unchanged.
                if (cluster == "undefined")
                {
                    clusterNodeName = "";
                }
                // The node list, both flags and the cluster name are forwarded together.
                // QueuePdfRendition decides how allDocuments and the list relate.
                var isSuccess = await publicationBrowserLogicFunc.QueuePdfRendition(publicationId, request.Data, skipIfPdfRenditionExists, allDocuments, clusterNodeName, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("QueuePdfRendition throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// POST on the publication template. It adds documents described by the body and answers
        /// with only the bound version of the resulting node.
        /// </summary>
        [HttpPost]
        [Route("publication")]
        public async Task<IActionResult> GetDocumentNode([FromBody] AddDocumentModel data, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                // FileInfor is passed whole and is also dereferenced for KeyPressState. A body
                // without FileInfor therefore throws before the logic runs, which ends as 500.
                var outline = await publicationBrowserLogicFunc.AddDocuments(data.SecurityKey, data.PubId, data.SelectedNodeId, data.FileInfor, data.FileInfor.KeyPressState,  cancellationToken, data.IsSibling);
                // The anonymous object gets a single BindVersion member. A result whose Document
                // is null throws here and is turned into 500 as well.
                return Ok(new
                {
                    outline.Document.BindVersion
                });
            }
            catch (Exception e)
            {
                Log.Error("GetDocumentNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Shares the publication template with the POST above; the GET verb selects this action.
        /// contentType comes from the query string and is null when absent.
        /// </summary>
        [HttpGet]
        [Route("publication")]
        public async Task<IActionResult> GetContentTypeDisAllowed([FromQuery] string contentType)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var isContentTypeDisAllowed = await publicationBrowserLogicFunc.IsContentTypeDisAllowed(contentType);
                return Ok(isContentTypeDisAllowed);
            }
            catch (Exception e)
            {
                Log.Error("GetDocumentNode throws exception", e);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// The content type name is wrapped in an object with one contentTypeName member, so the
        /// client receives an object rather than a bare string.
        /// </summary>
        [HttpPost]
        [Route("publication/volumecontenttype")]
        public async Task<IActionResult> GetVolumeDosExt2ContentType([FromBody] FileInforModel fileInforModel)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var contentTypeName = await publicationBrowserLogicFunc.GetVolumeDosExt2ContentType(fileInforModel);
                return Ok(new
                {
                    contentTypeName
                });
            }
            catch (Exception e)
            {
                Log.Error("GetDocumentNode throws exception", e);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Only SecurityKey and PubId of the posted model are used. The logic's result is returned
        /// unwrapped.
        /// </summary>
        [HttpPut]
        [Route("publication/compress")]
        public async Task<IActionResult> CompressVolume([FromBody] AddDocumentModel data)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var outline = await publicationBrowserLogicFunc.CompressVolume(data.SecurityKey, data.PubId);
                return Ok(outline);
            }
            catch (Exception e)
            {
                Log.Error("QueuePdfRendition throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Takes the selected ids plus the body's ViewMode and returns the logic's boolean in a
        /// 200.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/omit-from-table")]
        public async Task<IActionResult> OmitFromTable(long publicationId, [FromBody] RequestPublicationBrowserModel<IList<long>> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.OmitFromTable(publicationId, requestModel.ViewMode, requestModel.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("OmitFromTable throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Whatever OpenPublicationNode yields for the route's publication and node becomes the 200
        /// body.
        /// </summary>
        [HttpGet]
        [Route("publication/{publicationId}/open-pub-node/{selectedNodeId}")]
        public async Task<IActionResult> OpenPublicationNode(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationLogicFunc = _publicationLogicFunc();
            try
            {
                var result = await publicationBrowserLogicFunc.OpenPublicationNode(publicationId, selectedNodeId, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("OpenPublicationNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same route shape as open-pub-node, but it asks GetVolumeInfo about the selected node.
        /// </summary>
        [HttpGet]
        [Route("publication/{publicationId}/volume-pub-node/{selectedNodeId}")]
        public async Task<IActionResult> GetVolumeInfomation(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationLogicFunc = _publicationLogicFunc();
            try
            {
                var result = await publicationBrowserLogicFunc.GetVolumeInfo(publicationId, selectedNodeId, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("OpenPublicationNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Two actions share this method name. They differ by route and body type, so attribute
        /// routing selects between them and the shared name has no effect on dispatch.
        /// </summary>
        [HttpPut]
        [Route("publication/addflatnodecompound")]
        public async Task<IActionResult> AddFlatNodeCompound([FromBody] AddFlatNodeModel flatNodeObject, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                // All inputs, including SecurityKey and PubId, come from the body. The success
                // value is returned as it is.
                var checkSuccess = await publicationBrowserLogicFunc.AddFlatNodeCompound(flatNodeObject.SecurityKey, flatNodeObject.PubId, flatNodeObject.SelectedNodeId, flatNodeObject.IsSibling, flatNodeObject.FileInfor, cancellationToken);
                return Ok(checkSuccess);
            }
            catch (Exception e)
            {
                Log.Error("AddFlatNodeCompound throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// useCache has no default here, unlike the main publication route, so all four segments
        /// must be present.
        /// </summary>
        [HttpGet]
        [Route("publication/{publicationId}/refresh-pub-node/{selectedNodeId}/{useCache}")]
        public async Task<IActionResult> RefreshPublicationNode(long publicationId, long selectedNodeId, bool useCache, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var result = await publicationBrowserLogicFunc.RefreshPublicationNode(publicationId, selectedNodeId, useCache, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("RefreshPublicationNode throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The logic hands back the bound version directly, and the response wraps it in the same
        /// one-member shape as the document-adding POST.
        /// </summary>
        [HttpPost]
        [Route("publication/attachfile")]
        public async Task<IActionResult> AttachFile([FromBody] AddDocumentModel data, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var outline = await publicationBrowserLogicFunc.AttachFile(data.SecurityKey, data.PubId, data.SelectedNodeId, data.FileInfor, cancellationToken);
                // The member name must be written out. The value is a local variable, so the
                // anonymous member would otherwise be named outline.
                return Ok(new
                {
                  BindVersion = outline
                });
            }
            catch (Exception e)
            {
                Log.Error("AttachFile throws exception", e);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Second AddFlatNodeCompound: calls AddOutline with the body's title and file information,
        /// then returns a summary of the created node.
        /// </summary>
        [HttpPut]
        [Route("publication/addoutlinemaintainstructure")]
        public async Task<IActionResult> AddFlatNodeCompound([FromBody] AddDocumentModel data, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var createdNode = await publicationBrowserLogicFunc.AddOutline(data.SecurityKey, data.PubId, data.SelectedNodeId, data.IsSibling, data.NodeTitle, data.FileInfor, cancellationToken);
                // Document?. yields a null BindVersion for a node without a document instead of
                // throwing, so such nodes still answer 200. ID, IsRootNode and Name are copied
                // straight from the node.
                return Ok(new
                {
                    createdNode.Document?.BindVersion,
                    createdNode.ID,
                    createdNode.IsRootNode,
                    createdNode.Name
                });
            }
            catch (Exception e)
            {
                Log.Error("AddFlatNodeCompound throws exception", e);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Makes the same AddDocuments call as the POST on publication, so it adds documents too.
        /// It returns more of the new node: BindVersion, ID, IsRootNode and Name.
        /// </summary>
        [HttpPost]
        [Route("publication/nodeid")]
        public async Task<IActionResult> GetNodeId([FromBody] AddDocumentModel data, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var outline = await publicationBrowserLogicFunc.AddDocuments(data.SecurityKey, data.PubId, data.SelectedNodeId, data.FileInfor, data.FileInfor.KeyPressState, cancellationToken, data.IsSibling);
                // Document is dereferenced here without ?., so a node returned without a document
                // makes this action answer 500.
                return Ok(new
                {
                    outline.Document.BindVersion,
                    outline.ID,
                    outline.IsRootNode,
                    outline.Name
                });
            }
            catch (Exception e)
            {
                Log.Error("GetNodeId throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Uses only SecurityKey, PubId and SelectedNodeId from the body and returns the logic's
        /// result unchanged.
        /// </summary>
        [HttpPost]
        [Route("publication/transform")]
        public async Task<IActionResult> TransformToPlaceholder([FromBody] AddDocumentModel data, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var outline = await publicationBrowserLogicFunc.TransformToPlaceholder(data.SecurityKey, data.PubId, data.SelectedNodeId, cancellationToken);
                return Ok(outline);
            }
            catch (Exception e)
            {
                Log.Error("TransformToPlaceholder throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The parameter named selectedNodeIds holds the whole move model. The privilege check
        /// reads its PubId, and the logic receives SecurityKey, TargetNodeId and the
        /// SelectedNodeIds list.
        /// </summary>
        [HttpPut]
        [Route("publication/movetreenodes")]
        public async Task<IActionResult> MoveTreeNodes([FromBody] MoveNodeModel selectedNodeIds, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();

            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(selectedNodeIds.PubId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }

                var result = await publicationBrowserLogicFunc.MoveTreeNodes(selectedNodeIds.SecurityKey, selectedNodeIds.PubId, selectedNodeIds.TargetNodeId, selectedNodeIds.SelectedNodeIds, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("MoveTreeNodes throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Forwards the folder details to AddOutlineFolder, together with the selected node and the
        /// sibling flag. Its result, held in folderId, is returned.
        /// </summary>
        [HttpPut]
        [Route("publication/addoutlinefolder")]
        public async Task<IActionResult> AddOutlineFolder([FromBody] OutlineFolderModel data, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {

                var folderId = await publicationBrowserLogicFunc.AddOutlineFolder(data.SecurityKey, data.PubId, data.SelectedNodeId, data.IsSibling, data.FolderInfor, cancellationToken);
                return Ok(folderId);
            }
            catch (Exception e)
            {
                Log.Error("AddOutlineFolder throws exception", e);
                return StatusCode(500);
            }

        }

        /// <summary>
        /// Only FolderInfor reaches the logic. The security key, publication and node in the same
        /// body are not read by this action.
        /// </summary>
        [HttpPut]
        [Route("publication/childrenfolder")]
        public async Task<IActionResult> Getchildrenfolder([FromBody] OutlineFolderModel data, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {

                var folderId = await publicationBrowserLogicFunc.Getchildrenfolder(data.FolderInfor, cancellationToken);
                return Ok(folderId);
            }
            catch (Exception e)
            {
                Log.Error("Getchildrenfolder throws exception", e);
                return StatusCode(500);
            }

        }

        /// <summary>
        /// Moves the selected ids using the body's ViewMode. The boolean result is returned in a
        /// 200 whether it is true or false.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/move-to-next-vol")]
        public async Task<IActionResult> MoveToNextVol(long publicationId, [FromBody] RequestPublicationBrowserModel<IList<long>> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.MoveToNextVol(publicationId, requestModel.ViewMode, requestModel.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("MoveToNextVol throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Counterpart of MoveToNextVol, with the same body shape, the same modify check and the
        /// same argument order.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/move-to-prev-vol")]
        public async Task<IActionResult> MoveToPrevVol(long publicationId, [FromBody] RequestPublicationBrowserModel<IList<long>> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.MoveToPrevVol(publicationId
                                                                          , requestModel.ViewMode
                                                                          , requestModel.Data
                                                                          , cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("MoveToPrevVol throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Here Data is a single long rather than a list. For a body whose Data is 7, the value 7
        /// is passed together with the route's publication id.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/merge-vols")]
        public async Task<IActionResult> MergeVolumes(long publicationId, [FromBody] RequestPublicationBrowserModel<long> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var isSuccess = await publicationBrowserLogicFunc.MergeVolumes(publicationId, requestModel.Data, cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("MergeVolumes throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Forwards the node and the body's DmsFiles, then reports only the first message from the
        /// result.
        /// </summary>
        [HttpPut]
        [Route("publication/{publicationId}/attach-document")]
        public async Task<IActionResult> AttachDocument(long publicationId, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> requestModel, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var isSuccess = await publicationBrowserLogicFunc.AttachDocument(publicationId, requestModel.Data, requestModel.DmsFiles, cancellationToken);
                // FirstOrDefault leaves Status null when the result has no messages. A null
                // Messages collection throws instead and ends as 500.
                return Ok(new
                {
                    Status = isSuccess.Messages.FirstOrDefault()
                });
            }
            catch (Exception e)
            {
                Log.Error("AttachDocument throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Synchronous action: CheckHasPdfNoContent is called without await, so the request thread
        /// is held until it returns.
        /// </summary>
        [HttpPost]
        [Route("publication/checkPdfAndRendition")]
        public IActionResult CheckHasPdfNoContent(CheckPdfForRenditionModel request, CancellationToken cancellationToken)
        {
            var checkForPdfAndRenditionFunc = _checkForPdfAndRenditionFunc();
            try
            {
                var isSuccess = checkForPdfAndRenditionFunc.CheckHasPdfNoContent(request, cancellationToken);
                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("CheckHasPdfNoContent throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Hands the worker model and the token to CheckForDocument and returns its result.
        /// </summary>
        [HttpPost]
        [Route("publication/checkUpdateDocument")]
        public async Task<IActionResult> CheckUpdateDocument(UpdateDocumentWorkerModel request, CancellationToken cancellationToken)
        {
            var neeSDocumentUpdateLogic = _neeSDocumentUpdateLogic();
            try
            {
                var result = await neeSDocumentUpdateLogic.CheckForDocument(request, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("CheckUpdateDocument throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("publication/clearCachedUpdateDocument")]
        public IActionResult ClearCachedUpdateDocument(UpdateDocumentWorkerModel request, CancellationToken cancellationToken)
        {
            var neeSDocumentUpdateLogic = _neeSDocumentUpdateLogic();
            try
            {
                // RemoveCachedUpdatingNodes runs once per entry in selectedNodes, each time with
                // the same request.cachedKey. For example, three entries mean three calls with one
                // key. An empty list makes no call, and a null list throws into the 500 path.
                foreach (var selectedNode in request.selectedNodes)
                {
                    neeSDocumentUpdateLogic.RemoveCachedUpdatingNodes(request.cachedKey);
                }
                // The body's own node list is echoed back, not anything read from the cache.
                return Ok(request.selectedNodes);
            }
            catch (Exception e)
            {
                Log.Error("CheckUpdateDocument throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// After the modify check, loads the page-number split data for the selected node through
        /// LoadSplitDocumentByPageNumber.
        /// </summary>
        [HttpGet]
        [Route("publication/loadsplitdocumentpopup/{publicationId}/{selectedNodeId}")]
        public async Task<IActionResult> LoadSplitDocumentPopup(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var splitDocumentLogicFunc = _splitDocumentLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var result = await splitDocumentLogicFunc.LoadSplitDocumentByPageNumber(publicationId, selectedNodeId, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("LoadSplitDocumentPopup throws exception", e);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Same modify check as the page-number popup, but the split data is loaded through
        /// LoadSplitDocumentByBookmark.
        /// </summary>
        [HttpGet]
        [Route("publication/loadsplitdocumentbybookmarkpopup/{publicationId}/{selectedNodeId}")]
        public async Task<IActionResult> LoadSplitDocumentByBookmarkPopup(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var splitDocumentLogicFunc = _splitDocumentLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var result = await splitDocumentLogicFunc.LoadSplitDocumentByBookmark(publicationId, selectedNodeId, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("LoadSplitDocumentPopup throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// PATCH with every option in the route. For .../42/7/10/true/false/false, numPages is 10
        /// and isClosest is true, while the other two flags are false. All values are forwarded in
        /// that order.
        /// </summary>
        [HttpPatch]
        [Route("publication/getPageNumbersToSplitAutoBookmark/{publicationId}/{selectedNodeId}/{numPages}/{isClosest}/{isClosestUnder}/{isClosestUnderThreshold}")]
        public async Task<IActionResult> GetPageNumbersToSplitAutoBookmark(long publicationId, long selectedNodeId, int numPages, bool isClosest, bool isClosestUnder, bool isClosestUnderThreshold, CancellationToken cancellationToken)
        {
            var splitDocumentLogicFunc = _splitDocumentLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }
                var result = await splitDocumentLogicFunc.GetPageNumbersToSplitAutoBookmark(publicationId, selectedNodeId, numPages, isClosest, isClosestUnder, isClosestUnderThreshold, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("LoadSplitDocumentPopup throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The page bounds and text stay strings, so any parsing of them happens inside
        /// AddSplitPageNumber. The route has no publication id, and the call runs synchronously.
        /// </summary>
        [HttpPatch]
        [Route("publication/addSplitPageNumber/{fromPages}/{toPages}/{pageText}")]
        public IActionResult AddSplitPageNumber(string fromPages, string toPages, string pageText, [FromBody] List<SplitPageNumberModel> listPageNumber, CancellationToken cancellationToken)
        {
            var splitDocumentLogicFunc = _splitDocumentLogicFunc();
            try
            {
                var result = splitDocumentLogicFunc.AddSplitPageNumber(fromPages, toPages, pageText, listPageNumber, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AddSplitPageNumber throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// After the modify check, the three route flags and the posted page list go to
        /// SaveSplitDocument in route order.
        /// </summary>
        [HttpPost]
        [Route("publication/saveSplitPageNumber/{publicationId}/{selectedNodeId}/{isByPages}/{isCheckNodeNumber}/{isUseBookmarkName}")]
        public async Task<IActionResult> SaveSplitPageNumber(long publicationId, long selectedNodeId, bool isByPages, bool isCheckNodeNumber, bool isUseBookmarkName, [FromBody] List<SplitPageNumberModel> listPageNumber, CancellationToken cancellationToken)
        {
            var splitDocumentLogicFunc = _splitDocumentLogicFunc();
            var publicationPrivilegeLogicFunc = _publicationPrivilegeLogicFunc();
            try
            {
                var isHavePrivilege = await publicationPrivilegeLogicFunc.HasPublicationModifyPrivilege(publicationId);
                //check user has privilege to modify
                if (!isHavePrivilege)
                {
                    return Unauthorized();
                }

                var result = await splitDocumentLogicFunc.SaveSplitDocument(publicationId, selectedNodeId, isByPages, isCheckNodeNumber, isUseBookmarkName, listPageNumber, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AddSplitPageNumber throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Both ids come from the route, and the logic's result is returned as the 200 body.
        /// </summary>
        [HttpPost]
        [Route("publication/{publicationId}/deattached-document/{selectedNodeId}")]
        public async Task<IActionResult> DeAttachedDocument(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var checkSuccess = await publicationBrowserLogicFunc.DeAttachedDocument(publicationId, selectedNodeId, cancellationToken);
                return Ok(checkSuccess);
            }
            catch (Exception e)
            {
                Log.Error("DeAttachedDocument throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("publication/{publicationId}/reattach-document/{selectedNodeId}")]
        public async Task<IActionResult> ReAttachDocument(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                // The value held in isLogin is whatever ReAttachDocument returns; it is sent back
                // unchanged.
                var isLogin = await publicationBrowserLogicFunc.ReAttachDocument(publicationId, selectedNodeId, cancellationToken);
                return Ok(isLogin);
            }
            catch (Exception e)
            {
                Log.Error("ReAttachDocument throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Passes the folder details to CheckUserFileSystemCredentials and returns its answer. No
        /// cancellation token is involved.
        /// </summary>
        [HttpPut]
        [Route("publication/checkuserfilecystemcredentials")]
        public async Task<IActionResult> IsCheckUserFileSystemCredentials([FromBody] FolderInforModel folderInfor)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var result = await publicationBrowserLogicFunc.CheckUserFileSystemCredentials(folderInfor);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("IsCheckUserFileSystemCredentials throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// dmsfileinfo does not start with a slash, so it is still appended to the controller
        /// prefix. txtUrl and driverName are read from the query string and are null when missing.
        /// </summary>
        [HttpGet]
        [Route("dmsfileinfo")]
        public async Task<IActionResult> GetDmsInfFromSharePoint([FromQuery] string txtUrl, [FromQuery] string driverName)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var dmsContent = await publicationBrowserLogicFunc.GetDmsInfFromSharePoint(txtUrl, driverName);
                // Awaiting an already-completed task returns at once and leaves the result
                // unchanged.
                await Task.CompletedTask;
                return Ok(dmsContent);
            }
            catch (Exception e)
            {
                Log.Error("GetDmsInfFromSharePoint throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// All inputs are route segments. typeFilter arrives as an int and is cast to TypeFilter
        /// below.
        /// </summary>
        [HttpPost]
        [Route("publication/isValidForExternalLinkSelection/{publicationId}/{selectedNodeId}/{writable}/{multiSelect}/{typeFilter}")]
        public async Task<IActionResult> IsValidForExternalLinkSelection(long publicationId, long selectedNodeId, bool writable, bool multiSelect, int typeFilter, CancellationToken cancellationToken)
        {
            // Starts at false and is overwritten only by a successful logic call.
            var result = false;
            // A request that was already cancelled before any work starts answers 200 with false
            // rather than an error.
            if (cancellationToken.IsCancellationRequested)
            {
                return Ok(false);
            }

            // Model-state errors, such as a non-numeric publicationId segment, are logged through
            // the base-class helper. They are then returned as 400 with the error dictionary.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("IsValidForExternalLinkSelection", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // The cast accepts any int, because C# enum casts do not check range. For example,
                // 3 becomes (TypeFilter)3 whether or not a member has that value.
                result = await _publicationBrowserLogicFunc().IsValidForExternalLinkSelection(publicationId, selectedNodeId, writable, multiSelect, (TypeFilter)typeFilter, cancellationToken);
            }
            catch (Exception e)
            {
                // Only the message is logged here, not the exception object, so no stack trace is
                // written for this action.
                Log.Error("IsValidForExternalLinkSelection throws exception: " + e.Message);
                return StatusCode(500);
            }

            // Reached only after the logic call succeeds; the cancellation and model-state exits
            // have already returned.
            return Ok(result);
        }

        /// <summary>
        /// The document identity fields come from the query string as text. leafNodeKey binds as a
        /// long and is 0 when absent.
        /// </summary>
        [HttpGet]
        [Route("getDocumentLeafNodeKey/{publicationId}")]
        public async Task<IActionResult> GetDocumentLeafNodeKey(long publicationId, [FromQuery] string dms, [FromQuery] string volume,
                                                                [FromQuery] string initialId, [FromQuery] string version, [FromQuery] string contentType,
                                                                [FromQuery]long leafNodeKey, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var result = await publicationBrowserLogicFunc.GetDocumentLeafNodeKey(publicationId, dms, volume, initialId, version, contentType, leafNodeKey, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetDocumentLeafNodeKey throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetEnableLocalTocConfig")]
        public async Task<IActionResult> GetEnableLocalTocConfig()
        {
            try
            {
                // Reads the EnableLocalToc plugin setting on every call; this controller caches
                // nothing.
                var configValue = PluginConfig.GetConfigValue("EnableLocalToc");
                // Default used when the helper reports the setting as empty: local TOC enabled.
                var result = true;
                if (!StringHelper.IsNullOrEmpty(configValue, true))
                {
                    // Convert.ToBoolean accepts true or false in any letter case, with surrounding
                    // spaces. A value such as 1 or yes throws FormatException, which the catch
                    // turns into 500 rather than falling back to true.
                    result = Convert.ToBoolean(configValue);
                }

                // The method contains no await, so it runs synchronously and returns an
                // already-completed task.
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetEnableLocalTocConfig throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// uploadFileStream is appended to the controller prefix. The posted DmsInfo and the
        /// request token go to UploadFileStreamToWordDocument, and its result becomes the 200 body.
        /// </summary>
        [HttpPost]
        [Route("uploadFileStream")]
        public async Task<IActionResult> UploadFileStream([FromBody] DmsInfo dmsInfo, CancellationToken cancellationToken)
        {
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();
            try
            {
                var isSuccess = await publicationBrowserLogicFunc.UploadFileStreamToWordDocument(dmsInfo,cancellationToken);

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                Log.Error("ReAttachDocument throws exception", e);
                return StatusCode(500);
            }
        }
    }
}
