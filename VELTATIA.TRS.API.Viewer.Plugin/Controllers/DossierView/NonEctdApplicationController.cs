/*
 * Serves the reference-model tree for non-eCTD dossiers: loading the top-level leaves and
 * expanding a chosen leaf. Both actions resolve a NonEctdApplication from the global DI container
 * with the current viewer user as its constructor argument, run its call on a task-pool thread,
 * and return the leaf list with 200, or status 502 on any error.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.DossierView
{
    [Route("api/viewer/[Controller]")]
    public class NonEctdApplicationController : ViewerBaseController
    {
        private readonly Lazy<IDmsMetaRepository> _dmsRepo;
        public NonEctdApplicationController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc)
            : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            // Lazy in thread-safe mode calls the factory only once, on first access to Value, even
            // when several threads ask at the same time.
            _dmsRepo = new Lazy<IDmsMetaRepository>(dmsMetaRepositoryFunc, true);
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(NonEctdApplicationController));

        /// <summary>
        /// The tree view node expand.
        /// </summary>
        /// <param name="currentNode">The current node.</param>
        /// <param name="dossierKey">The dossier key.</param>
        /// <param name="isChangeAppearance">if set to <c>true</c> [is change appearance].</param>
        /// <param name="isTitle">if set to <c>true</c> [is title].</param>
        /// <returns>IActionResult.</returns>
        [HttpPost]
        [Route("tree-view-node-expand/{dossierKey}/{isChangeAppearance}/{isTitle}")]
        public async Task<IActionResult> TreeViewNodeExpand([FromBody] NonEctdLeaf currentNode, long dossierKey, string isChangeAppearance, bool isTitle)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // A new NonEctdApplication is resolved per request so it is bound to this
                    // request's CurrentVwrUser; isChangeAppearance arrives as a route string and
                    // is passed through unparsed.
                    List<NonEctdLeaf> resultValue = DIContainerAccess.Instance.Resolve<NonEctdApplication>(new List<object> { CurrentVwrUser }).TreeViewNodeExpand(dossierKey, currentNode, isChangeAppearance, isTitle);
                    result = Ok(resultValue);
                });
                return result;
            }
            catch (Exception e)
            {
                _log.Error("Error when Expand the node in Reference Model view: " + e.Message, e);
                // Errors map to 502 rather than 500; the message is logged but not returned to the
                // caller.
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Loads the non ectd application.
        /// </summary>
        /// <param name="dossierKey">The dossier key.</param>
        /// <param name="isChangeAppearance">if set to <c>true</c> [is change appearance].</param>
        /// <param name="isTitle">if set to <c>true</c> [is title].</param>
        /// <returns>IActionResult.</returns>
        [HttpGet]
        [Route("load-non-ectd-application/{dossierKey}/{isChangeAppearance}/{isTitle}")]
        public async Task<IActionResult> LoadNonEctdApplication(long dossierKey, string isChangeAppearance, bool isTitle)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // dossierKey, isChangeAppearance and isTitle all come from the route, e.g.
                    // load-non-ectd-application/10/true/false loads dossier 10 with
                    // isChangeAppearance "true" and isTitle false.
                    List<NonEctdLeaf> resultValue = DIContainerAccess.Instance.Resolve<NonEctdApplication>(new List<object> { CurrentVwrUser }).LoadNonEctdApplication(dossierKey, isChangeAppearance, isTitle);
                    result = Ok(resultValue);
                });
                return result;
            }
            catch (Exception e)
            {
                _log.Error("Cannot Get List Dossiers.", e);
                return StatusCode(502);
            }
        }
    }
}
