/*
 * Exposes two PUT endpoints scoped to a publication that pass the publication id and the nodes in
 * the request body to a section-merge logic object. One endpoint merges sections and the other
 * cancels a merge. The logic object is fetched from the plugin container on each call, its result
 * is returned with 200, and any exception is logged and turned into a 500.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class SectionMergeController : NeeSBaseController
    {
        #region Fields
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Factory set by the constructor, so the container is consulted only when an action runs,
        /// not when the controller is built.
        /// </summary>
        private Func<SectionMergeLogic> _sectionMergeFunc;
        #endregion Fields

        #region Ctor
        public SectionMergeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _sectionMergeFunc = () => { return PluginPackage.PluginContainer.Resolve<SectionMergeLogic>(); };
        }
        #endregion Ctor

        #region Methods
        [HttpPut]
        [Route("publication/{publicationId}/merge-section")]
        public async Task<IActionResult> MergePublicationNodes(long publicationId, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> request)
        {
            var sectionMergeLogic = _sectionMergeFunc.Invoke();
            try
            {
                // The merge runs synchronously inside this call; Task.FromResult only wraps its
                // return value so it can be awaited.
                return Ok(await Task.FromResult(sectionMergeLogic.MergePublicationNodes(publicationId, request.Data)));
            }
            catch (Exception ex)
            {
                Log.Error("MergePublicationNodes throws exception", ex);
                // Any failure, including bad input, is reported as a bare 500.
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("publication/{publicationId}/cancel-merge")]
        public async Task<IActionResult> CancelMerge(long publicationId, [FromBody] RequestPublicationBrowserModel<PublicationNodeModel> request)
        {
            var sectionMergeLogic = _sectionMergeFunc.Invoke();
            try
            {
                return Ok(await Task.FromResult(sectionMergeLogic.CancelMerge(publicationId, request.Data)));
            }
            catch (Exception ex)
            {
                Log.Error("CancelMerge throws exception", ex);
                return StatusCode(500);
            }
        }
        #endregion Methods
    }
}
