/*
 * Serves the dashboard widgets under api/viewer/WidgetViewer: recent dossiers, my review items, a
 * dossier status report, advanced search data, colour grouping, export and active tasks. Each
 * action forwards to one of five business objects and turns any exception into a logged 500 with
 * no body. The constructor pulls these business objects from the global DIContainerAccess. The
 * advanced search actions run their synchronous business calls on the thread pool through Task.Run
 * or Task.Factory.StartNew, and pass the live HttpContext along.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets;

using log4net;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    public class WidgetViewerController : ViewerBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WidgetViewerController));
        private DossierListBusiness _dossierListBusiness;
        private AdvanceSearchWidgetBusiness _advanceSearchWidgetBusiness;
        private RecentDossierBusiness _recentDossierBusiness;
        private MyReviewWidgetBusiness _myReviewWidgetBusiness;
        private MyActiveTasksWidgetBusiness _myActiveTasksWidgetBusiness;


        private Microsoft.Extensions.Localization.IStringLocalizer _stringLocalizer;

        public WidgetViewerController(IHttpContextAccessor context)
            : base(context)
        {
            // All five business objects come from the global container rather than through
            // constructor parameters, so their lifetime depends on how that container registers
            // them.
            this._dossierListBusiness = DIContainerAccess.Instance.Resolve<DossierListBusiness >();
            this._advanceSearchWidgetBusiness = DIContainerAccess.Instance.Resolve<AdvanceSearchWidgetBusiness>();
            this._recentDossierBusiness = DIContainerAccess.Instance.Resolve<RecentDossierBusiness>();
            this._myReviewWidgetBusiness = DIContainerAccess.Instance.Resolve<MyReviewWidgetBusiness>();
            this._myActiveTasksWidgetBusiness = DIContainerAccess.Instance.Resolve<MyActiveTasksWidgetBusiness>();

            // LocalizerFactory reads IStringLocalizerFactory from the current request's services.
            // The constructor therefore needs a live HttpContext with that factory registered, or
            // the Create call on the next line has no factory to call.
            this.LocalizerFactory = () => (context.HttpContext?.RequestServices.GetService(typeof(Microsoft.Extensions.Localization.IStringLocalizerFactory)) as Microsoft.Extensions.Localization.IStringLocalizerFactory);
            // The localizer is bound to the ViewerPluginResource resource set.
            this._stringLocalizer = this.LocalizerFactory().Create(typeof(Resources.ViewerPluginResource));
        }

        /// <summary>
        /// Get dossiers widget
        /// </summary>
        /// <param name="tabName">requested tab name</param>
        [HttpGet]

        public async Task<IActionResult> Get([FromQuery]string tabName)
        {
            try
            {
                // tabName comes from the query string and is null when omitted; it is passed to
                // the business layer without a check.
                DossiersWidgetModel dossierClient = await this._recentDossierBusiness.LoadDossiesWidget (tabName);
                return Ok(dossierClient);
            }
            catch (Exception exception)
            {
                // The exception object is logged, so the stack trace is kept, while the caller
                // sees only status 500.
                WidgetViewerController.Log.Error("Get thrown error", exception);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Update list of dossiers in widget
        /// </summary>
        /// <param name="dossierClient">The Dossiers widget model</param>
        /// <returns>no content</returns>
        [HttpPost("updatedossiers")]
        public async Task<IActionResult> Post([FromBody] DossiersWidgetModel dossierClient)
        {
            try
            {
                // A successful update answers 204 with no body, because the update returns nothing
                // for the client to read.
                await _recentDossierBusiness.UpdateDossiers(dossierClient);
                return NoContent();
            }
            catch (Exception exception)
            {
                WidgetViewerController.Log.Error("Post thrown error", exception);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get widget my review
        /// </summary>
        /// <returns>ok</returns>
        [HttpGet]
        [Route("get-widget-my-review")]
        public async Task<IActionResult> GetWidgetMyReviewData()
        {
            try
            {
                List<MyReviewViewModel> data = await this._myReviewWidgetBusiness.GetWidgetMyReviewData();
                return Ok(data);
            }
            catch (Exception exception)
            {
                WidgetViewerController.Log.Error("Get thrown error", exception);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get report of dossiers by status
        /// </summary>
        /// <returns>ok</returns>
        [Route("get-report-dossier-by-status"), HttpGet]
        public async Task<IActionResult> GetReportDossierByStatus()
        {
            try
            {
                var data = await this._dossierListBusiness.GetReportDossierByStatus();
                return Ok(data);
            }
            catch (Exception exception)
            {
                // Only exception.Message is logged here and in the advanced search handlers below,
                // so their stack traces are not written to the log.
                WidgetViewerController.Log.Error("GetReportDossierByStatus at " + exception.Message);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get advance search widget data
        /// </summary>
        /// <returns>ok</returns>
        [Route("get-advance-search-widget-data"),HttpPost]
        public async Task<IActionResult> GetAdvanceSearchWidgetData([FromBody]AdvanceSearchViewModel advanceSearchViewModel, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // The business call is synchronous, so it runs inside Task.Run. It receives the
                // HttpContext and the request's cancellation token. An exception thrown inside the
                // lambda resurfaces at the await and lands in the catch.
                return await Task.Run(() => Ok(_advanceSearchWidgetBusiness.GetWidgetData(HttpContext, cancellationToken,advanceSearchViewModel)));
            }
            catch (Exception exception)
            {
                WidgetViewerController.Log.Error("GetReportDossierByStatus at " + exception.Message);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get data by donut chart
        /// </summary>
        [Route("get-data-for-creating-color-widget"), HttpPost]
        public async Task<IActionResult> GetDataByFieldForCreatingColor([FromBody] DossierFieldByColorModel dossierFieldByColorModel)
        {
            try
            {
                // StartNew with a lambda that returns Ok gives a Task of OkObjectResult, so the
                // await yields the action result directly. A failure in the grouping call rethrows
                // at the await and becomes a 500.
                return await Task.Factory.StartNew(() => Ok(this._advanceSearchWidgetBusiness.GetGroupDataByFieldFromDossierList(HttpContext, dossierFieldByColorModel)));
            }
            catch (Exception exception)
            {
                WidgetViewerController.Log.Error("GetReportDossierByStatus at " + exception.Message);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// GetAdvanceSearchUsedKey
        /// </summary>
        [Route("get-advanced-search-used-keys"), HttpGet]
        public async Task<IActionResult> GetAdvanceSearchUsedKey()
        {
            try
            {
                // This action takes no input and returns the used keys that the business layer
                // reports, wrapped in Ok.
                return await Task.Run(() => Ok(_advanceSearchWidgetBusiness.GetAdvanceSearchUsedKey()));
            }
            catch (Exception exception)
            {
                WidgetViewerController.Log.Error("GetAdvanceSearchUsedKey at " + exception.Message);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// ExportAdvanceSearchWidget
        /// </summary>
        [Route("export-advance-search-widget"), HttpPost]
        public async Task<IActionResult> ExportAdvanceSearchWidget([FromBody] Models.AdvanceSearch.ExportAdvanceSearchRequest request)
        {
            try
            {
                // The column labels are localized on the request thread before the background work
                // starts. Each key is also the resource name it is looked up by. Dictionary.Add
                // throws on a repeated key, so every one of the seven keys must stay distinct.
                var resources = new Dictionary<string, string>();
                resources.Add("region", this.ViewerLocalizer["region"].Value);
                resources.Add("dossier-name", this.ViewerLocalizer["dossier-name"].Value);
                resources.Add("dossier-type", this.ViewerLocalizer["dossier-type"].Value);
                resources.Add("sequence", this.ViewerLocalizer["sequence"].Value);
                resources.Add("repository-name", this.ViewerLocalizer["repository-name"].Value);
                resources.Add("status", this.ViewerLocalizer["status"].Value);
                resources.Add("dossier-url", this.ViewerLocalizer["dossier-url"].Value);
                // The export is built with the request, the labels and the HttpContext, and its
                // result is returned inside Ok.
                return await Task.Run(() => Ok(_advanceSearchWidgetBusiness.ExportAdvanceSearchWidget(HttpContext, request, resources)));
            }
            catch (Exception exception)
            {
                WidgetViewerController.Log.Error("ExportAdvanceSearchWidget at " + exception.Message);
                return StatusCode(500);
            }
        }


        #region ORR - 699 My Active Tasks Widget
        /// <summary>
        /// Get my active tasks
        /// </summary>
        /// <returns>ok</returns>
        [HttpGet("my-active-tasks")]
        public async Task<IActionResult> GetMyActiveTasks()
        {
            try
            {
                // This business call is already asynchronous, so it is awaited directly with no
                // thread pool wrapper.
                var data = await this._myActiveTasksWidgetBusiness.GetMyActiveTasks();
                return Ok(data);
            }
            catch (Exception exception)
            {
                WidgetViewerController.Log.Error("GetMyActiveTasks thrown error", exception);
                return StatusCode(500);
            }
        }
        #endregion
    }
}
