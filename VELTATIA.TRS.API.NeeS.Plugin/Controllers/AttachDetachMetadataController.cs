/*
 * Exposes metadata load, attach, detach and add-node-then-attach operations for a publication
 * outline. Every action gets an AttachDetachMetadataLogic from the plugin container through a
 * factory, forwards route or body values and the cancellation token, and returns the logic's
 * result with 200. Any exception is logged and passed to the base controller's InternalServer
 * helper, so callers get no partial result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using System.Reflection;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using System.Threading;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class AttachDetachMetadataController : NeeSBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The factory resolves from the container on each call rather than once in the
        /// constructor, so the logic is obtained per action invocation.
        /// </summary>
        private Func<AttachDetachMetadataLogic> _attachDetachMetadataLogicFunc;

        public AttachDetachMetadataController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _attachDetachMetadataLogicFunc = () => PluginPackage.PluginContainer.Resolve<AttachDetachMetadataLogic>();
        }

        /// <summary>
        /// Loads the metadata collections for publication pubId filtered by the subset route
        /// segment and returns them as is.
        /// </summary>
        [HttpGet]
        [Route("{pubId}/{subset}")]
        public async Task<IActionResult> Get(long pubId, string subset)
        {
            IList<IMetadataCollection> loadMetadataCollection = null; ;

            var attachDetachMetadataLogic = _attachDetachMetadataLogicFunc();
            try
            {
                 loadMetadataCollection = await attachDetachMetadataLogic.LoadMetadataCollection(pubId, subset);

                return Ok(loadMetadataCollection);
            } 
            catch(Exception exception)
            {
                Log.Error("Get MetaData throws exception", exception);
                return InternalServer(exception);
            }

        }

        /// <summary>
        /// Attaches metadata using PubId, EntryKey, ParentEntryKey and SelectedNodeId from the body
        /// and returns the resulting ExportModel. A null body throws inside the try block and ends
        /// as an InternalServer response.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Post([FromBody]AttachDetachModel requestModel, CancellationToken cancellationToken)
        {
            ExportModel exportModel = null;

            var attachDetachMetadataLogic = _attachDetachMetadataLogicFunc();
            try
            {
                exportModel = await attachDetachMetadataLogic.AttachMetadata(requestModel.PubId,
                                                                              requestModel.EntryKey,
                                                                              requestModel.ParentEntryKey,
                                                                              requestModel.SelectedNodeId, cancellationToken);

                return Ok(exportModel);
            }
            catch (Exception exception)
            {
                Log.Error("Attach MetaData throws exception", exception);
                return InternalServer(exception);
            }
        }

        /// <summary>
        /// Detaches metadata from selectedNodeId in publication pubId, taking both from the route.
        /// </summary>
        [HttpDelete]
        [Route("{pubId}/{selectedNodeId}")]
        public async Task<IActionResult> Delete(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            ExportModel exportModel = null;

            var attachDetachMetadataLogic = _attachDetachMetadataLogicFunc();
            try
            {
                exportModel = await attachDetachMetadataLogic.DetachMetadata(pubId, selectedNodeId, cancellationToken);

                return Ok(exportModel);
            }
            catch (Exception exception)
            {
                Log.Error("Delete MetaData throws exception", exception);
                return InternalServer(exception);
            }
        }

        /// <summary>
        /// Takes the same four body fields as Post but calls AddOutlineNodeAndAttachMetadata. It
        /// writes the same log text as Post, so log entries from the two actions look identical.
        /// </summary>
        [HttpPost("add-metadata-node-as-child")]
        public async Task<IActionResult> AddMetataNodeAsChild([FromBody] AttachDetachModel requestModel, CancellationToken cancellationToken)
        {
            ExportModel exportModel = null;

            var attachDetachMetadataLogic = _attachDetachMetadataLogicFunc();
            try
            {
                exportModel = await attachDetachMetadataLogic.AddOutlineNodeAndAttachMetadata(requestModel.PubId,
                                                                              requestModel.EntryKey,
                                                                              requestModel.ParentEntryKey,
                                                                              requestModel.SelectedNodeId, cancellationToken);

                return Ok(exportModel);
            }
            catch (Exception exception)
            {
                Log.Error("Attach MetaData throws exception", exception);
                return InternalServer(exception);
            }
        }
    }
}
