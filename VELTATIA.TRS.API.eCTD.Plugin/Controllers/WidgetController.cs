/*
 * Serves dashboard widget data under api/ectd/widget. Each action gets its business object from
 * the plugin's Unity container through a factory delegate at call time, makes one call, and wraps
 * the result in Ok. Errors are handled differently per action: most log and return 500, Get and
 * Post log and still return 200 with default data, and three actions log and rethrow. The
 * top-application-types action also fills a description into each row from region-specific
 * metadata in a named child container, then hands the list back to the business layer.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.NumberOfFilesInSequenceWidget;
using VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.AutomationJobTimeTaken;
using System.Threading;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class WidgetController : EctdBaseController
    {
        /// <summary>
        /// One logger, named after this controller's type, is shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IConfiguration _config;
        /// <summary>
        /// Each delegate call goes back to PluginPackage.PluginContainer, so which instance comes
        /// back depends on how the container registers the type.
        /// </summary>
        private Func<WidgetsBusiness> _widgetBusinessFunc;
        private Func<AnalyticWidgetBusiness> _widgetAnalyticBusinessFunc;
        private Func<SearchApplication> _searchApplicationFunc;
        private Func<RecentDossier> _recentDossierFunc;
        private Func<ITrsApplication> TrsApplication { get; }

        /// <summary>
        /// Only stores delegates; nothing is resolved until an action runs, so the plugin container
        /// must be populated by the first request.
        /// </summary>
        public WidgetController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : base(httpContextAccessor)
        {
            _searchApplicationFunc = () => PluginPackage.PluginContainer.Resolve<SearchApplication>();
            _widgetBusinessFunc = () => PluginPackage.PluginContainer.Resolve<WidgetsBusiness>();
            _widgetAnalyticBusinessFunc = () => PluginPackage.PluginContainer.Resolve<AnalyticWidgetBusiness>();
            _recentDossierFunc = () => PluginPackage.PluginContainer.Resolve<RecentDossier>();

            _config = configuration;
            TrsApplication = () => PluginPackage.PluginContainer.Resolve<ITrsApplication>();
        }

        /// <summary>
        /// tabName is forwarded unchanged; any exception is logged at Fatal level, unlike the Error
        /// level used elsewhere, and becomes 500.
        /// </summary>
        [HttpGet("my-review")]
        public async Task<IActionResult> GetMyReviewResource(string tabName, System.Threading.CancellationToken token)
        {
            try
            {
                var response = await _widgetBusinessFunc().GetMyReviewResource(tabName, token);

                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Fatal("GetMyReviewResource throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("application-regions")]
        public async Task<IActionResult> GetApplicationRegions(System.Threading.CancellationToken token)
        {
            // The search uses a fixed name value; which applications it returns depends on how
            // SearchApplicationsByName treats that value.
            var searchCriteria = new SearchCriteriaModel { Name = "[ select ]" };

            try
            {
                var searchAppLogic = _searchApplicationFunc();
                var response = await searchAppLogic.SearchApplicationsByName(searchCriteria, token);
                searchAppLogic.Dispose();

                // Counts applications per region and sorts by region name, e.g. regions EU, US, EU
                // give [{EU, 2}, {US, 1}].
                var result = response.GroupBy(item=> item.Region)
                        .Select(item=> new ApplicationRegions()
                        {
                            Count = item.Count(), 
                            RegionName = item.Key
                        }).OrderBy(r => r.RegionName)
                          .ToList();

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetApplicationRegions throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("submission-status")]
        public async Task<IActionResult> GetSubmissionStatus(System.Threading.CancellationToken token)
        {
            IEnumerable<SubmissionStatusModel> submissionStatus;
            try
            {
                submissionStatus = await _widgetBusinessFunc().GetSubmissionStatusWidget(token);

                // OrderBy is lazy: the loop below and later the serializer each enumerate it, so
                // the sorted Regions lists only appear in the response if the source yields the
                // same objects each time.
                submissionStatus = submissionStatus.OrderBy(i => i.StatusName);

                foreach (var status in submissionStatus)
                {
                    status.Regions = status.Regions.OrderBy(r => r.RegionName).ToList();
                }

                return Ok(submissionStatus);
                
            }
            catch (Exception ex)
            {
                Log.Error("GetSubmissionStatus throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                // Ok already holds the reference, so clearing the local here does not change the
                // response.
                submissionStatus = null;
            }
        }


        /// <summary>
        /// Cancellation gives 204; any other error is logged and the empty DossiersWidgetModel
        /// created below is returned with 200.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Get([FromQuery] string tabName, System.Threading.CancellationToken cancelToken)
        {
            var dossierObject = new DossiersWidgetModel();
            try
            {
                dossierObject = await _recentDossierFunc().LoadDossiesWidget(tabName,cancelToken);
            }
            catch (TaskCanceledException)
            {
                return NoContent();
            }
            catch (Exception ex)
            {
                Log.Error("Get thrown error", ex);
            }

            return Ok(dossierObject);
        }

        /// <summary>
        /// A null body returns Ok(false) without calling the business layer, and an exception also
        /// ends in Ok(false), so the client cannot tell a failure from an update that returned
        /// false.
        /// </summary>
        [HttpPost("updatedossiers")]
        public async Task<IActionResult> Post([FromBody] DossiersWidgetModel dossierClient,System.Threading.CancellationToken cancelToken)
        {
            var result = false;
            if (dossierClient == null)
            {
                return Ok(result);
            }

            try
            {
                // The using block disposes the resolved RecentDossier after the update, whether or
                // not it throws.
                using (var dossiersBussiness = _recentDossierFunc())
                {
                    result = await dossiersBussiness.UpdateDossiers(dossierClient, cancelToken);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Post thrown error", ex);
            }

            return Ok(result);
        }

        /// <summary>
        /// Takes no cancellation token, so the query cannot be cancelled by the client; errors give
        /// 500.
        /// </summary>
        [HttpGet("time-process-jobqueue-byregion")]
        public async Task<IActionResult> GetTimeProcessJobQueueByRegion()
        {
            try
            {
                var response = await _widgetBusinessFunc().GetTimeProcessJobQueueByRegion();

                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error("GetTimeProcessJobQueueByRegion throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("dossiers-processed-by-region")]
        public async Task<IActionResult> GetDossiersProcessedByRegion()
        {
            try
            {
                var response = await _widgetBusinessFunc().GetDossiersProcessedByRegion();

                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error("GetDossiersProcessedByRegion throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Cancellation gives 204; other exceptions are logged and rethrown, so the framework's
        /// exception handling decides the response.
        /// </summary>
        [HttpGet, Route("get-widget-my-review")]
        public async Task<IActionResult> GetWidgetMyReviewData()
        {
            try
            {
                var widget = await _widgetBusinessFunc().GetWidgetMyReviewData();
                return Ok(widget);
            }
            catch (TaskCanceledException)
            {
                return NoContent();
            }
            catch (Exception ex)
            {
                Log.Error("Get thrown error", ex);
                throw;
            } 
        }

        [HttpGet("top-application-types-take-long-time")]
        public async Task<IActionResult> GetTopApplicationTypesThatTakeLongTime(System.Threading.CancellationToken token)
        {
            // Stays as the returned value when the business layer finds no rows.
            var results = new TopApplicationTypesThatTakeLongTimeModel();

            try
            {
                var listTopApplicationTypes = await _widgetBusinessFunc().GetListTopApplicationTypesDB(token);
                if (listTopApplicationTypes.Count > 0)
                {
                    foreach (var item in listTopApplicationTypes)
                    {
                        // Resolved again for each row; a null application ends the whole action
                        // with a null result, skipping the remaining rows and the final business
                        // call.
                        var trsApp = TrsApplication();
                        if (trsApp == null) return null;

                        // The region package lookup runs on this instance before its
                        // RegionDtdInfos list is read below.
                        trsApp.FindRegionMefPackage(item.Region, item.RegionVersion);                        
                        var listRegionDTD = trsApp.RegionDtdInfos;                       

                        // Version must match exactly after trimming the row's value; region names
                        // compare case-insensitively, so a row region " eu " matches a DTD entry
                        // "EU".
                        var regionDTDInfo = listRegionDTD
                            .Where(r => r.RegionDTDVersion == item.RegionVersion.Trim() && String.Compare(r.RegionName.ToUpper(), item.Region.Trim().ToUpper(), StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();

                        if (regionDTDInfo != null)
                        {
                            // The DTD entry's FullName picks a named container registration, and
                            // the metadata service is resolved from that container.
                            var container = PluginPackage.PluginContainer.Resolve<IUnityContainer>(regionDTDInfo.FullName);
                            var metaData = container.Resolve<IMetaData>();

                            if (metaData != null)
                            {
                                var file = metaData.GetMetaDataFile(item.Region, item.RegionVersion);
                                // Only ZA with DTD version 3.1 passes false as the last argument;
                                // every other region and version passes true.
                                var listDescriptiveObject = regionDTDInfo.RegionDTDVersion == "3.1" && regionDTDInfo.RegionName.ToUpper() == "ZA" ?
                                    metaData.GetDescriptiveMetaData(item.MetaDataName, file, false) : metaData.GetDescriptiveMetaData(item.MetaDataName, file, true); ;

                                if (listDescriptiveObject != null)
                                {
                                    // Every element is cast to DescriptiveObject, so any other
                                    // element type throws and the action returns 500; the first
                                    // entry whose Name equals the row's MetaDataValue wins.
                                    var itemDescriptiveMetaData = listDescriptiveObject.Cast<VELTATIA.TRS.WCF.DB.Objects.DescriptiveObject>().Where(x => x.Name == item.MetaDataValue).FirstOrDefault();
                                    if (itemDescriptiveMetaData != null)
                                    {
                                        // Writes onto the row itself, so the enriched list is what
                                        // gets passed to the business call below.
                                        item.DescriptiveMetaData = itemDescriptiveMetaData.Description.ToString();
                                    }
                                }
                            }
                        }
                    }

                    // The business layer receives the rows with descriptions filled in wherever a
                    // match was found.
                    results = await _widgetBusinessFunc().GetTopApplicationTypesThatTakeLongTime(listTopApplicationTypes, token);
                }

                return Ok(results);
            }
            catch (Exception ex)
            {
                Log.Error("GetTopApplicationTypesThatTakeLongTime throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Runs synchronously; the token is passed down, a TaskCanceledException gives 204, and
        /// other exceptions are logged and rethrown.
        /// </summary>
        [HttpGet, Route("get-submission-by-month")]
        public IActionResult GetDataSubmissionByMonthWidget(System.Threading.CancellationToken cancelToken)
        {
            try
            {
                var data = _widgetAnalyticBusinessFunc().GetDataSubmissionByMonthReport(cancelToken);
                return Ok(data);
            }
            catch (TaskCanceledException)
            {
                return NoContent();
            }
            catch (Exception ex)
            {
                Log.Error("GetDataSubmissionByMonthWidget thrown error", ex);
                throw;
            }
        }


        /// <summary>
        /// The body model is forwarded without a null check, so an empty body reaches the business
        /// method as null.
        /// </summary>
        [HttpPost, Route("get-number-of-files-in-sequence")]
        public async Task<IActionResult> GetNumberOfFilesInSequence([FromBody] NumberOfFilesInSequenceRequest model)
        {
            try
            {
                // Gọi service lấy dữ liệu
                var response = await _widgetAnalyticBusinessFunc().GetNumberOfFilesInSequence(model);

                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error("GetNumberOfFilesInSequence throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// applicationKey is bound from the route segment as a long and passed straight through.
        /// </summary>
        [HttpGet, Route("get-sequence-of-application/{applicationKey}")]
        public async Task<IActionResult> GetSequencesFormApplication([FromRoute] long applicationKey)
        {
            try
            {
                // Gọi service lấy dữ liệu
                var response = await _widgetAnalyticBusinessFunc().GetSequencesFormApplication(applicationKey);

                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error("GetSequencesFormApplication throws exception", ex);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Synchronous call with the request token; any exception is logged and becomes 500.
        /// </summary>
        [HttpGet("submission-by-owner")]
        public IActionResult GetSubmissionByOwner(System.Threading.CancellationToken cancelToken)
        {
            try
            {
                var data = _widgetAnalyticBusinessFunc().GetSubmissionByOwner(cancelToken);
                return Ok(data);
            }
            catch (Exception ex)
            {
                Log.Error("GetSubmissionByOwner thrown error", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same pattern as the owner widget: synchronous call, token forwarded, exceptions give
        /// 500.
        /// </summary>
        [HttpGet("year-over-year-dashboard")]
        public IActionResult GetYearOverYearDashboard(System.Threading.CancellationToken cancelToken)
        {
            try
            {
                var yearOverYearDashboardWidget = _widgetAnalyticBusinessFunc().GetYearOverYearDashboardWidget(cancelToken);
                return Ok(yearOverYearDashboardWidget);
            }
            catch (Exception ex)
            {
                Log.Error("GetYearOverYearDashboard thrown error", ex);
                return StatusCode(500);
            }
        }


        [HttpGet, Route("get-automation-job-time-taken")]
        public async Task<IActionResult> GetAutomationJobTimeTakenWidgetAsync(System.Threading.CancellationToken cancelToken)
        {
            try
            {
                // Cancellation is checked only once, before the work starts.
                if (cancelToken.IsCancellationRequested)
                    return NoContent();

                // Task.Run moves the synchronous business call to the thread pool; no token
                // reaches it, so a request cancelled after this point still runs to completion.
                var result = await Task.Run(() => _widgetAnalyticBusinessFunc().GetAutomationJobTimeTaken());
                return Ok(result);
            }
            catch (Exception ex)
            {
                // Logged and rethrown, leaving the response to the framework's exception handling.
                Log.Error("GetAutomationJobTimeTakenWidgetAsync thrown error", ex);
                throw;
            }
        }

    }
}
