/*
 * Serves HTTP endpoints for reading and changing attributes of nodes in a publication, and hands
 * each operation to a NeeSNodeAttributeLogic instance obtained from the plugin container. The read
 * endpoints call the logic directly. Each write endpoint first resolves a privilege command, sets
 * the publication id and the DmsChangeProperties privilege on it, and answers 401 when
 * HasPrivilege returns false. An exception thrown inside an action's try block is logged through
 * the shared static logger and turned into a 500. The request's cancellation token is passed to
 * every logic call, but not to the privilege check.
 */
using System;
using System.Reflection;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.API.NeeS.Plugin.Resources;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using System.Collections.Generic;
using VELTATIA.TRS.API.NeeS.Plugin.Attributes;
using System.Threading;
using System.Threading.Tasks;
using Unity.Resolution;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token becomes NeeSNodeAttribute, because ASP.NET Core drops the Controller
    /// suffix. Every action route below is appended to api/nees/NeeSNodeAttribute.
    /// </summary>
    [Route("api/nees/[controller]")]
    public class NeeSNodeAttributeController : NeeSBaseController
    {
        /// <summary>
        /// The logic is held as a delegate, so the constructor never touches the container. A null
        /// PluginPackage only shows up when an action invokes this delegate.
        /// </summary>
        private Func<NeeSNodeAttributeLogic> _neeSAttributeFunc;

        public NeeSNodeAttributeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Resolved per call, as in the other plugin controllers.
            _neeSAttributeFunc = () =>
            {
                // PluginPackage is read when the delegate runs, which is after the base
                // constructor has set it.
                return PluginPackage.PluginContainer.Resolve<NeeSNodeAttributeLogic>();
            };
        }

        /// <summary>
        /// Both ids come from the route template, while securityKey is taken from the query string.
        /// No privilege command is checked here, only the class-level authorization attribute.
        /// </summary>
        [HttpGet]
        [Route("getBookmarkNode/{publicationId}/{selectedNodeId}")]
        public async Task<IActionResult> GetBookmarkNode(string securityKey, long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            // The logic is resolved before the try block, so a failed resolve is not caught or
            // logged by this action and reaches the framework's own error handling.
            var neesAttributeService = _neeSAttributeFunc();
            try
            {
                var result = await neesAttributeService.ShowBookMarks(publicationId, selectedNodeId, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error($"GetBookmarkNode throws exception", e);
                // A bare 500 is answered, not InternalServer as in MetaDataController.
                return StatusCode(500);
            }
        }

        /// <summary>
        /// All three values are route segments, so a client must always send the flag, for example
        /// /5/attribute/12/true. The flag is passed unchanged to the logic call.
        /// </summary>
        [HttpGet("{publicationId}/attribute/{selectedNodeId}/{isEnablePageCount}")]
        public async Task<IActionResult> GetNodeAttribute(long publicationId, long selectedNodeId, bool isEnablePageCount, CancellationToken cancellationToken)
        {
            var neesAttributeService = _neeSAttributeFunc();
            try
            {
                // A request that is already cancelled gets a 200 with no body rather than an
                // error, so clients must treat null as "no data".
                if (cancellationToken.IsCancellationRequested)
                {
                    return Ok(null);
                }

                var node = await neesAttributeService.GetNodeAttribute(publicationId, selectedNodeId, isEnablePageCount, cancellationToken);
                return Ok(node);
            }
            catch (Exception e)
            {
                // The exception is passed as log4net's second argument, so its stack trace is
                // recorded along with the fixed message.
                Log.Error($"GetNodeAttribute throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Unlike the write endpoints, reading document versions requires no publication privilege.
        /// </summary>
        [HttpGet("{publicationId}/document-node/{selectedNodeId}/versions")]
        public async Task<IActionResult> GetDmsFileVersions(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var service = _neeSAttributeFunc();
            try
            {
                var nodes = await service.GetDmsFileVersions(publicationId, selectedNodeId, cancellationToken);
                return Ok(nodes);
            }
            catch (Exception e)
            {
                Log.Error($"GetDmsFileVersions throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Only requestModel.Data is passed on. No other member of the wrapper model is read by
        /// this action.
        /// </summary>
        [HttpPut("{publicationId}/attribute")]
        public async Task<IActionResult> SaveNodeAttribute(long publicationId, [FromBody]RequestPublicationBrowserModel<PublicationNodeModel> requestModel, CancellationToken cancellationToken)
        {
            var neeSAttributeService = _neeSAttributeFunc();
            // The privilege command is resolved by name and cast. A different registration yields
            // null, and the property setters below then throw outside the try block, so the error
            // is not logged here.
            var checkPublicationAccessPrivilegeCommandService = PluginPackage.PluginContainer.Resolve<ICommand>(nameof(CheckPublicationAccessPrivilegeCommandService)) as CheckPublicationAccessPrivilegeCommandService;
            // The command takes its inputs through properties, so both must be set before
            // HasPrivilege is awaited, because HasPrivilege takes no arguments. A reused command
            // instance would carry the previous values until they are overwritten here.
            checkPublicationAccessPrivilegeCommandService.PublicationId = publicationId;
            checkPublicationAccessPrivilegeCommandService.Privileges = new AccessPrivileges[] { AccessPrivileges.DmsChangeProperties };

            try
            {
                // The privilege is checked before any write. The null body makes a 401 carry no
                // details.
                if (!await checkPublicationAccessPrivilegeCommandService.HasPrivilege())
                {
                    return Unauthorized(null);
                }
                // A missing body makes requestModel null, which throws inside the try and returns
                // 500 rather than 400.
                var result = await neeSAttributeService.SaveNodeAttribute(publicationId, requestModel.Data, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error($"SaveNodeAttribute throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The node id comes from the route and the replacement values from the body. Unlike
        /// SaveNodeAttribute, the body model is passed whole rather than unwrapped.
        /// </summary>
        [HttpPatch("savereplace/{publicationId}/{selectedNodeId}")]
        public async Task<IActionResult> SaveReplaceNodeAttribute(long publicationId, long selectedNodeId, [FromBody]ReplaceNodeAttributeModel replaceModel, CancellationToken cancellationToken)
        {
            var neeSAttributeService = _neeSAttributeFunc();

            var checkPublicationAccessPrivilegeCommandService = PluginPackage.PluginContainer.Resolve<ICommand>(nameof(CheckPublicationAccessPrivilegeCommandService)) as CheckPublicationAccessPrivilegeCommandService;
            checkPublicationAccessPrivilegeCommandService.PublicationId = publicationId;
            checkPublicationAccessPrivilegeCommandService.Privileges = new AccessPrivileges[] { AccessPrivileges.DmsChangeProperties };

            try
            {
                if (!await checkPublicationAccessPrivilegeCommandService.HasPrivilege())
                {
                    return Unauthorized(null);
                }
                // A null body is not checked here, so how a missing replaceModel is handled
                // depends on SaveReplacedNode.
                var result = await neeSAttributeService.SaveReplacedNode(publicationId, selectedNodeId, replaceModel, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                // Logged under the SaveNodeAttribute name, so log entries do not distinguish the
                // single-replace path.
                Log.Error($"SaveNodeAttribute throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The body tuple carries a long and a bool, and dataType decides which of them are used.
        /// The privilege check is the same as in the other write endpoints.
        /// </summary>
        [HttpPut("{publicationId}/document-attribute/{dataType}")]
        public async Task<IActionResult> UpdateDocumentAttribute(long publicationId,
            DataTypeDocumentAttribute dataType, [FromBody]RequestPublicationBrowserModel<Tuple<long, bool>> requestModel, CancellationToken cancellationToken)
        {
            var neeSAttributeService = _neeSAttributeFunc();
            var checkPublicationAccessPrivilegeCommandService = PluginPackage.PluginContainer.Resolve<ICommand>(nameof(CheckPublicationAccessPrivilegeCommandService)) as CheckPublicationAccessPrivilegeCommandService;
            checkPublicationAccessPrivilegeCommandService.PublicationId = publicationId;
            checkPublicationAccessPrivilegeCommandService.Privileges = new[] { AccessPrivileges.DmsChangeProperties };
            try
            {
                var hasPrivilege = await checkPublicationAccessPrivilegeCommandService.HasPrivilege();
                if (!hasPrivilege)
                {
                    return Unauthorized(null);
                }

                (bool, string) result = (false, string.Empty);
                // A dataType that matches no case leaves result at (false, "") and still answers
                // 200. For example, an enum value outside these three returns Ok((false, "")), so
                // a caller cannot tell it apart from a failed update by its status code.
                switch (dataType)
                {
                    case DataTypeDocumentAttribute.DocumentTSandP:
                        // Only Item1 is used for page counts, and Item2 is ignored. For versions,
                        // both the id and the flag are forwarded.
                        var updatedPageCount = await neeSAttributeService.UpdatePageCount(publicationId, requestModel.Data.Item1, cancellationToken);
                        // The page-count result is widened to the shared (bool, string) shape, so
                        // all three branches produce the same response type.
                        result = (updatedPageCount, string.Empty);
                        break;
                    case DataTypeDocumentAttribute.DocumentVersion:
                        var updatedVersion = await neeSAttributeService.UpdateDocVersion(publicationId,
                            requestModel.Data.Item1, requestModel.Data.Item2, cancellationToken);
                        result = (updatedVersion, string.Empty);
                        break;
                    case DataTypeDocumentAttribute.DocumentMetaData:
                        // The metadata update supplies its own message, while the other branches
                        // always return an empty string.
                        result = await neeSAttributeService.UpdateMetaData(publicationId, requestModel.Data.Item1, cancellationToken);
                        break;
                }

                // The value tuple becomes the response body, so clients receive whatever the
                // configured serializer writes for its two fields.
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error($"UpdateDocumentAttribute throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// An empty list still passes through the privilege check and is handed to the logic.
        /// Nothing in this action rejects it.
        /// </summary>
        [HttpPost("save-replace-all/{publicationId}")]
        public async Task<IActionResult> SaveReplaceAllNode(long publicationId, [FromBody] List<ReplaceNodeAttributeModel> replaceModel, CancellationToken cancellationToken)
        {
            var neeSAttributeService = _neeSAttributeFunc();

            var checkPublicationAccessPrivilegeCommandService = PluginPackage.PluginContainer.Resolve<ICommand>(nameof(CheckPublicationAccessPrivilegeCommandService)) as CheckPublicationAccessPrivilegeCommandService;
            checkPublicationAccessPrivilegeCommandService.PublicationId = publicationId;
            checkPublicationAccessPrivilegeCommandService.Privileges = new AccessPrivileges[] { AccessPrivileges.DmsChangeProperties };

            try
            {
                if (!await checkPublicationAccessPrivilegeCommandService.HasPrivilege())
                {
                    return Unauthorized(null);
                }
                // The whole list goes in one call after a single privilege check for the
                // publication. Whether partial failures roll back is up to SaveReplacedNodes.
                var result = await neeSAttributeService.SaveReplacedNodes(publicationId, replaceModel, cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error($"SaveNodeAttribute throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The logger is static and named after the declaring type, because GetCurrentMethod runs
        /// inside the type initializer. Every instance and every action shares it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
