/*
 * Serves two POST endpoints under api/vlm/destination that return a document's named destinations
 * and the details of a destination document, using Destination, LeafObject and DocView objects
 * resolved per call from the plugin container. GetDestinationDmsInfo fills in a missing FilePath,
 * fetches the destination info, and, when both route keys are positive, asks LeafObject which leaf
 * node the document really belongs to, overwriting LeafNodeKey only on a positive answer. Both
 * actions run under a log timer and turn exceptions into a logged InternalServer(ex).
 */
using System;
using log4net;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using VELTATIA.TRS.API.VLM.Plugin.Business;
using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using System.IO;
using System.Reflection;
using Unity;

// ReSharper disable InconsistentNaming

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    [Route("api/vlm/[controller]")]
    public class DestinationController : VlmBaseController
    {
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "[DMS-679]")]
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This factory is invoked once per action, so each request gets its own Destination, which
        /// is disposed by the action's using block.
        /// </summary>
        private Func<Destination> _getDestinationFunc;

        public DestinationController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
            : base(httpContextAccessor, configuration)
        {
            this._getDestinationFunc = () => PluginPackage.PluginContainer.Resolve<Destination>();
            // The LeafObject and DocView factories are set here, before any action runs; they are
            // stored in private properties declared below the constructor.
            this._leafObjectLogic = () => PluginPackage.PluginContainer.Resolve<LeafObject>();
            this._getDocViewLogic = () => PluginPackage.PluginContainer.Resolve<DocView>();
        }

        private Func<LeafObject> _leafObjectLogic { get; set; }

        private Func<DocView> _getDocViewLogic { get; set; }

        /// <summary>
        /// Get the named destinations define in a DocView to support navigate.
        /// </summary>
        /// <param name="dmsInfo">The info of DMS</param>
        /// <returns>
        /// - IActionResult result:
        /// OK = 200; N/A
        /// BadRequest = 400;
        /// InternalServerError = 500;
        /// </returns>
        [HttpPost]
        [Route("getNamedDestinations")]
        public async Task<IActionResult> GetNamedDestinations([FromBody] DmsVlmInfo dmsInfo)
        {
            using (LogTimerFactory.DMSTimer(Log, $"GetNamedDestinations"))
            {
                try
                {
                    using (var destination = this._getDestinationFunc())
                    {
                        // Whatever GetNamedDestinations returns is sent back unchanged as the 200
                        // body.
                        var namedDests = await destination.GetNamedDestinations(dmsInfo);
                        return this.Ok(namedDests);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetNamedDestinations throw exception", ex);
                    return this.InternalServer(ex);
                }
            }
        }

        /// <summary>
        /// Get the detail information of a destination DMS doc.
        /// </summary>
        /// <param name="applicationKey">The phase of the doc belong to.</param>
        /// <param name="leafNodeKey">Key of the leaf node</param>
        /// <param name="model">The info of DMS</param>
        /// <returns>
        /// - IActionResult result:
        /// OK = 200; N/A
        /// BadRequest = 400;
        /// InternalServerError = 500;
        /// </returns>
        [HttpPost]
        [Route("getDestinationDmsInfo/{applicationKey}/{leafNodeKey}")]
        public async Task<IActionResult> GetDestinationDmsInfo(long applicationKey, long leafNodeKey, [FromBody] RetrieveDmsDestinationModel model)
        {
            using (LogTimerFactory.DMSTimer(Log, $"GetDestinationDmsInfo"))
            {
                try
                {
                    using (var destination = this._getDestinationFunc())
                    {
                        // This changes the incoming model: a null FilePath becomes the directory
                        // part of ReferencePath. For example, "docs/a/file.pdf" gives "docs/a",
                        // and a null ReferencePath leaves FilePath null.
                        if (model.DmsInfo.FilePath == null)
                        {
                            model.DmsInfo.FilePath = Path.GetDirectoryName(model.DmsInfo.ReferencePath);
                        }

                        // FullDestFile from the request is passed along with the DmsInfo that may
                        // have been adjusted above.
                        var listDests = await destination.GetDestinationDmsInfo(model.DmsInfo, model.FullDestFile);
                        // If this destination DMS doc belong to another leaf node in TOC, we need to reset the leaf node key again
                        if (leafNodeKey > 0 && applicationKey > 0)
                        {
                            using (var leafObjectLogic = this._leafObjectLogic())
                            {
                                using (var docView = this._getDocViewLogic())
                                {
                                    // Only these five fields from the fetched result are copied
                                    // into a temporary document, which is used just for the
                                    // membership check.
                                    var tmpDmsVlmDoc = new DmsVlmDoc
                                    {
                                        Dms = listDests.Dms,
                                        Volume = listDests.Volume,
                                        ContentType = listDests.ContentType,
                                        Version = listDests.Version,
                                        InitialID = listDests.InitialId,
                                    };
                                    // The existing DocView is passed into the check so it can be
                                    // used there; both objects are disposed when their using
                                    // blocks end.
                                    var realLeafNodeKey = await leafObjectLogic.IsDocumentBelongToApplication(applicationKey, tmpDmsVlmDoc, docView, leafNodeKey);
                                    // A zero or negative answer keeps the LeafNodeKey from
                                    // GetDestinationDmsInfo; for example, 0 leaves it unchanged,
                                    // while 57 replaces it with 57.
                                    if (realLeafNodeKey > 0)
                                    {
                                        listDests.LeafNodeKey = realLeafNodeKey;
                                    }
                                }
                            }
                        }

                        // The response is the fetched destination info, possibly with its
                        // LeafNodeKey replaced by the check above.
                        return this.Ok(listDests);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetDestinationDmsInfo throw exception", ex);
                    return this.InternalServer(ex);
                }
            }
        }
    }
}
