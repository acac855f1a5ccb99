/*
 * Exposes HTTP endpoints that read, add, update, delete and check regional metadata for eCTD
 * submissions, forwarding most requests to a plugin package chosen by region and version. Most
 * actions follow one path. They load the application through the Business.Application service and
 * pick a submission by ID where one is needed. They then find the package from the route's region
 * and version or from the submission's own values, open its IClientRegionalMetadata service in a
 * using block, await one call and return the result with Ok. Services are not held as fields; they
 * are fetched from PluginPackage.PluginContainer through the Func accessors each time an action
 * needs one. Errors raised inside the try blocks are logged with log4net and turned into a server
 * error response, most through the base controller's InternalServer and a few as a bare 500. The
 * three move-leaf actions also pass an EctdFrameworkCommon method to the metadata service as a
 * callback.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.WebObjects;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token becomes the class name without its Controller suffix, so every route
    /// below is relative to api/ectd/RegionalMetaData. For example, GET
    /// api/ectd/RegionalMetaData/12/34/forms reaches Get with appId 12, subId 34 and subset
    /// "forms".
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class RegionalMetaDataController : EctdBaseController
    {
        /// <summary>
        /// One static logger is shared by all instances. Inside the static initializer
        /// GetCurrentMethod reports the type initializer, whose DeclaringType is this controller,
        /// so log entries carry its name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These are accessors, not stored services: each call runs the lambda set in the
        /// constructor and asks the plugin container again. Whether two calls share one instance
        /// depends on how the container registered the type.
        /// </summary>
        private Func<ITrsApplication> TrsApplication { get; set; }
        private Func<Business.Application> ApplicationService { get; set; }
        /// <summary>
        /// Invoked only by GetCountries.
        /// </summary>
        private Func<Business.ApplicationExplorer> ApplicationExplorerService { get; set; }
        /// <summary>
        /// Invoked only by the three move-leaf actions, and only to pass one of its methods as a
        /// callback into the metadata service.
        /// </summary>
        private Func<Business.EctdFrameworkCommon> EctdFrameworkCommonService { get; set; }

        /// <summary>
        /// ASP.NET Core injects only the HTTP context accessor, which goes to the base. The four
        /// accessors are wired here, so nothing is resolved from the container until an action
        /// invokes one.
        /// </summary>
        public RegionalMetaDataController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            TrsApplication = () =>
            {
                // The resolved object supplies FindRegionMefPackage, which every package-based
                // action below uses to map a region and version to a plugin package.
                return PluginPackage.PluginContainer.Resolve<ITrsApplication>();
            };
            ApplicationService = () =>
            {
                return PluginPackage.PluginContainer.Resolve<Business.Application>();
            };
            ApplicationExplorerService = () =>
            {
                return PluginPackage.PluginContainer.Resolve<Business.ApplicationExplorer>();
            };
            EctdFrameworkCommonService = () =>
            {
                return PluginPackage.PluginContainer.Resolve<Business.EctdFrameworkCommon>();
            };
        }

        /// <summary>
        /// Retrieve custom metadata in JSON format
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="subId"></param>
        /// <param name="subset"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{appId}/{subId}/{subset}")]
        public async Task<IActionResult> Get(long appId, long subId, string subset)
        {
            // The application is loaded and the service disposed before the try block, so an
            // exception from GetApplication does not pass through this action's logging and
            // InternalServer response.
            Business.Application appService = ApplicationService();
            IEctdApplication application = await appService.GetApplication(appId);
            appService.Dispose();

            try
            {
                // FirstOrDefault returns null when no submission of the application has ID subId.
                // Reading Region on the next line then throws inside the try, and the request ends
                // in the catch.
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);
                // Region and version are taken from the stored submission rather than from the
                // request, so the package matches the submission being read.
                string region = submission.Region;
                string version = submission.RegionVersion;

                // The as cast yields null when the found package is not an IClientMefPackage.
                // Calling RegionalMetadata on null then throws into the catch.
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;
                // The metadata service is disposed when the using block ends. That happens after
                // the awaited call and before the response is written, so only the value already
                // returned reaches Ok.
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // subset is handed over unchanged; what it selects is decided by the region
                    // package.
                    metaData = await mdService.Retrieve(submission, subset);
                }
                return Ok(metaData);
            }
            catch (Exception ex)
            {
                // The logged name differs from the action name, so search the logs for
                // GetRegionalJsonMetaData when tracing this endpoint.
                Log.Error($"GetRegionalJsonMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        /// <summary>
        /// Retrieve descriptive objects metadata from regional
        /// </summary>
        /// <param name="region"></param>
        /// <param name="version"></param>
        /// <param name="metadataname"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetDescriptiveObjectsMetadata/{region}/{version}/{metadataname}")]
        public async Task<IActionResult> GetDescriptiveObjectsMetadata(string region, string version, string metadataname)
        {
            try
            {
                object metaData;

                // Region and version come straight from the route, since no application or
                // submission is involved in this lookup.
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // The same region and version that picked the package are passed again to
                    // GetDescriptiveObjects.
                    metaData = await mdService.GetDescriptiveObjects(region, version);
                }
                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"GetDescriptiveObjectsMetadata throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        /// <summary>
        /// Unlike Get, this action picks the package from the region and version in the route,
        /// while the submission still comes from the loaded application. fdFilePath is read from
        /// the query string, as in ?fdFilePath=..., and is passed through unchanged.
        /// </summary>
        [HttpGet]
        [Route("HandleJPFDApplication/{region}/{version}/{appId}/{subId}")]
        public async Task<IActionResult> HandleJPFDApplication(string region, string version, long appId, long subId, [FromQuery] string fdFilePath)
        {
            Business.Application appService = ApplicationService();
            IEctdApplication application = await appService.GetApplication(appId);
            appService.Dispose();

            try
            {
                // When subId matches no submission, null is handed to HandleJPFDApplication as is;
                // nothing here reads the submission first.
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    metaData = await mdService.HandleJPFDApplication(submission, fdFilePath);
                }
                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"HandleJPFDApplication throw exception", ex);
                return base.InternalServer(ex);
            }
        }

        /// <summary>
        /// Get List of countries from the content of M1 leaf
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("country/{applicationId}/{submissionId}")]
        public async Task<IActionResult> GetCountries(long applicationId, long submissionId)
        {
            try
            {
                IEctdApplication applicationSession;
                // The using block disposes the application service as soon as the load completes,
                // before any validation runs.
                using (Business.Application appService = ApplicationService())
                {
                    applicationSession = await appService.GetApplication(applicationId);
                }
                // A missing application counts as a client error. The localized text is formatted
                // with the ID as its first argument, stored in ModelState under
                // InvalidApplicationId, and the whole ModelState becomes the 400 body.
                if (applicationSession == null)
                {
                    string msg = EctdLocalizer["LeafPropertyPad.InvalidApplicationId.1"];
                    ModelState.AddModelError("InvalidApplicationId", string.Format(msg, applicationId));
                    return BadRequest(ModelState);
                }
                var submission = applicationSession.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == submissionId);
                // A missing submission also returns 400, but under the key NoSelectedSubmission,
                // so callers can tell it apart from an unknown application.
                if (submission == null)
                {
                    ModelState.AddModelError("NoSelectedSubmission", EctdLocalizer["LeafPropertyPad.NoSelectedSubmission"]);
                    return BadRequest(ModelState);
                }

                // Countries come from the ApplicationExplorer service, not from a region package,
                // so region and version play no part here.
                using (ApplicationExplorer explorer = ApplicationExplorerService())
                {
                    var countries = explorer.GetCountries(submission);
                    // Ok is created inside the using block, and the explorer is disposed as the
                    // return leaves the block, before the response is serialized.
                    return Ok(countries);
                }
            }
            catch (Exception ex)
            {
                // nameof keeps the logged method name in step with the action if it is renamed.
                Log.Error($"RegionalMetadataController.{nameof(GetCountries)}() throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        /// <summary>
        /// Retrieve custom metadata with parameters
        /// </summary>
        /// <param name="region"></param>
        /// <param name="information"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{region}/{version}/custom/{information}")]
        public async Task<IActionResult> Post(string region, string version, string information, [FromBody]string[] parameters)
        {
            try
            {
                // No application is loaded here: the request names the region and version
                // directly. The body is a JSON array of strings, such as ["a","b"]. The literal
                // custom segment keeps this route apart from the five-segment Post below.
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // This Retrieve overload takes a name and string parameters; Get above uses
                    // the overload that takes a submission.
                    metaData = await mdService.Retrieve(information, parameters);
                }
                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"GetCustomMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("{region}/{version}/{appId}/{subId}/{regionalInformation}")]
        public async Task<IActionResult> Post(string region, string version, long appId, long subId, string regionalInformation, [FromBody]WebMetaDataNodeGroup value)
        {
            // ModelState also records route binding errors. A non-numeric appId or subId, or a
            // body that fails to bind to WebMetaDataNodeGroup, returns 400 before anything is
            // loaded.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                // Only the application is loaded; finding the submission by subId is left to the
                // package's Add.
                IEctdApplication application = await ApplicationService().GetApplication(appId);

                // Region and version come from the route, so the caller chooses the package rather
                // than the submission's stored values.
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // Add receives the whole application, the submission ID and the
                    // regionalInformation segment together with the node group body.
                    metaData = await mdService.Add(application, subId, regionalInformation, value);
                }
                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"AddRegionalMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("{region}/{version}/{appId}/{subId}/{regionalInformation}/movemetadataleaf")]
        public async Task<IActionResult> SaveMetadataAndMoveLeaf(string region, string version, long appId, long subId, string regionalInformation, [FromBody]WebMetaDataNodeGroup value)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("SaveMetadataAndMoveLeaf", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                // Same steps as the Add endpoint above; only the extra callback argument differs.
                IEctdApplication application = await ApplicationService().GetApplication(appId);

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // EctdFrameworkCommonService() is resolved once when this argument is
                    // evaluated, and the method group becomes a delegate bound to that instance.
                    // Whether and when MoveMetadataLeaf runs is decided inside Add.
                    metaData = await mdService.Add(application, subId, regionalInformation, value, EctdFrameworkCommonService().MoveMetadataLeaf);
                }
                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"SaveMetadataAndMoveLeaf throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPut]
        [Route("{region}/{version}/{appId}/{subId}/{regionalInformation}")]
        public async Task<IActionResult> Put(string region, string version, long appId, long subId, string regionalInformation, [FromBody]WebMetaDataNodeGroup value)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }
            // The application is loaded before the try block, so a failing GetApplication is not
            // logged or converted by this action's catch.
            var session = await ApplicationService().GetApplication(appId);
            try
            {

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // The static type of value, WebMetaDataNodeGroup, selects this Update
                    // overload. UpdateMetadata below reaches a different overload through its
                    // WebMetaData body.
                    metaData = await mdService.Update(session, subId, regionalInformation, value);
                }

                return Ok(metaData);

            }
            catch (Exception ex)
            {
                Log.Error($"UpdateRegionalMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPut]
        [Route("updateMetadata/{region}/{version}/{appId}/{subId}/{regionalInformation}")]
        public async Task<IActionResult> UpdateMetadata(string region, string version, long appId, long subId, string regionalInformation, [FromBody]WebMetaData value)
        {
            // Loaded outside the try, as in Put.
            IEctdApplication session = await ApplicationService().GetApplication(appId);

            try
            {

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // Called with a single WebMetaData, so the WebMetaData overload of Update runs
                    // instead of the node-group one.
                    metaData = await mdService.Update(session, subId, regionalInformation, value);
                }

                return Ok(metaData);

            }
            catch (Exception ex)
            {
                Log.Error($"UpdateRegionalMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpDelete]
        [Route("{region}/{version}/{appId}/{subId}/{regionalInformation}/{id}")]
        public async Task<IActionResult> Delete(string region, string version, long appId, long subId, string regionalInformation, long id)
        {
            // This action has no body, so ModelState reflects only the route values; for example,
            // an id that does not parse as a number fails here.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            IEctdApplication session = await ApplicationService().GetApplication(appId);
            try
            {
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // This Delete overload takes no callback;
                    // DeleteRegionalMetadataMoveMetadataLeaves uses the overload that does.
                    metaData = await mdService.Delete(session, subId, regionalInformation, id);
                }

                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"DeleteRegionalMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("{region}/{version}/{appId}/{subId}/{regionalInformation}/updateregionalmetadata")]
        public async Task<IActionResult> UpdateRegionalMetadata(string region, string version, long appId, long subId, string regionalInformation, [FromBody]WebMetaDataNodeGroup value)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            // This POST runs the same node-group Update as Put; the difference lies in how its
            // catch reports domain errors.
            IEctdApplication session = await ApplicationService().GetApplication(appId);
            try
            {

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;
                object metaData;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    metaData = await mdService.Update(session, subId, regionalInformation, value);
                }
                             
                return Ok(metaData);
            }
            catch (Exception ex)
            {
                // The exception type is not known here, so its MessageKey and MessageParams
                // properties are looked up by reflection. GetProperty returns null when the type
                // has no such property, and the null-conditional chain then leaves the value null.
                var messageKey = ex?.GetType().GetProperty("MessageKey")?.GetValue(ex);
                var messageParams = ex?.GetType().GetProperty("MessageParams")?.GetValue(ex);

                // The exception is replaced only when both properties are present. The key is
                // looked up in EctdLocalizer and the text is formatted with the parameters. For
                // example, the text "Sequence {0} already exists" with params ["0004"] becomes
                // "Sequence 0004 already exists".
                if(messageKey != null && messageParams != null)
                {
                    var message = EctdLocalizer[Convert.ToString(messageKey)].Value;
                    var param = (messageParams as string[]);
                    // The new Exception carries only that message, so the log entry and
                    // InternalServer receive the localized text in place of the original
                    // exception.
                    ex = new Exception(string.Format(message, param));
                }

                Log.Error($"UpdateRegionalMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("{region}/{version}/checkexistedsequencenumbers")]
        public async Task<IActionResult> CheckExistedSequenceNumbers(string region, string version, [FromBody]WebMetaDataNodeGroup value)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                // No application or submission is involved; the package checks the node group body
                // against its own data for this region and version.
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    metaData = await mdService.CheckExistedSequenceNumber(value);
                }

                return Ok(metaData);

            }
            catch (Exception ex)
            {
                Log.Error($"CheckExistedSequenceNumbers throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("{appId}/{subId}/{nodeGroupKey}/{metadataName}/confirmmodify-inherit-metadata")]
        public async Task<IActionResult> isAllowShowWarningMessageWhenInheritMetadata(long appId, long subId, long nodeGroupKey, string metadataName)
        {
            // Only negative IDs are rejected, so zero passes. The checks run in the order
            // submission, application, node group, so when several IDs are negative the response
            // names the first one in that order.
            if (subId < 0)
            {
                return BadRequest(string.Format(base.CommonLocalizer["RequiredField"], "Submission Id"));
            }
            if (appId < 0)
            {
                return BadRequest(string.Format(base.CommonLocalizer["RequiredField"], "Application Id"));
            }
            if (nodeGroupKey < 0)
            {
                return BadRequest(string.Format(base.CommonLocalizer["RequiredField"], "Node group Id"));
            }

            // result stays null when no application is found, so the response is Ok with a null
            // body rather than an error.
            object result = null;
            IEctdApplication application = null;
            try
            {
                using (Business.Application appService = ApplicationService())
                {
                    application = await appService.GetApplication(appId);
                }
                if (application != null)
                {
                    var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);
                    // Region and version come from the submission, as in Get. A subId with no
                    // match leaves submission null, and this line then throws into the catch.
                    string region = submission.Region;
                    string version = submission.RegionVersion;
                    IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                    using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                    {
                        bool res = await mdService.isAllowShowWarningMessageWhenInheritMetadata(submission, nodeGroupKey, metadataName);
                        // The bool is boxed into result so the found case and the not-found case
                        // share a single Ok call.
                        result = res;
                    }
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"isAllowShowWarningMessageWhenInheritMetadata API throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPut]
        [Route("{region}/{version}/{appId}/{subId}/{regionalInformation}/updatemovemetadataleaf")]
        public async Task<IActionResult> UpdateRegionalMetadataMoveMetadataLeaf(string region, string version, long appId, long subId, string regionalInformation, [FromBody]WebMetaDataNodeGroup value)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // Here the load sits inside the try, so a failing GetApplication is logged and
                // converted like the other errors.
                var session = await ApplicationService().GetApplication(appId);
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;
                object metaData;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // This is the PUT counterpart of SaveMetadataAndMoveLeaf: the node-group
                    // Update receives MoveMetadataLeaf as a delegate bound to the
                    // EctdFrameworkCommon resolved at this call.
                    metaData = await mdService.Update(session, subId, regionalInformation, value, EctdFrameworkCommonService().MoveMetadataLeaf);
                }
                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateRegionalMetadataMoveMetadataLeaf throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpDelete]
        [Route("{region}/{version}/{appId}/{subId}/{regionalInformation}/{id}/deletemovemetadataleaves")]
        public async Task<IActionResult> DeleteRegionalMetadataMoveMetadataLeaves(string region, string version, long appId, long subId, string regionalInformation, long id)
        {
            try
            {
                IEctdApplication session = await ApplicationService().GetApplication(appId);

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // Passes MoveMetadataLeavesFromCompiledOutput as the callback to this Delete
                    // overload; the package decides when it runs.
                    metaData = await mdService.Delete(session, subId, regionalInformation, id, EctdFrameworkCommonService().MoveMetadataLeavesFromCompiledOutput);
                }

                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"DeleteRegionalMetadataMoveMetadataLeaves throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("{region}/{version}/configadjustsequencenumber")]
        public bool GetDisplayValidationReport(string region, string version)
        {
            // The value read is the package setting AdjustSequenceNumberEnabled, although the
            // route calls it configadjustsequencenumber. This action returns a bare bool rather
            // than an IActionResult and has no try block.
            bool result = false;
            // Every step is null-conditional, so a missing package, configuration, appSettings
            // section or key hands TryParse a null, which fails and leaves false. bool.TryParse
            // accepts True or false in any letter case and trims surrounding spaces, so " true "
            // gives true, while "1" or "yes" give false.
            if (!bool.TryParse((TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage)?.Configuration?.AppSettings?.Settings?["AdjustSequenceNumberEnabled"]?.Value, out result))
            {
                result = false;
            }
            return result;
        }

        [HttpPost]
        [Route("deleteMetadata/{region}/{version}/{appId}/{subId}/{regionalInformation}")]
        public async Task<IActionResult> DeleteMetadata(string region, string version, long appId, long subId, string regionalInformation, [FromBody]WebMetaData value)
        {
            try
            {
                // The body is a single WebMetaData, so the WebMetaData overload of Delete is used;
                // the log entry names this endpoint DeleteByNameAndValue.
                var session = await ApplicationService().GetApplication(appId);
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    metaData = await mdService.Delete(session, subId, regionalInformation, value);
                }

                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"DeleteByNameAndValue throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("createContentBlocks/{region}/{version}/{appId}/{subId}")]
        public async Task<IActionResult> CreateContentBlocks(string region, string version, long appId, long subId)
        {
            try
            {
                // No body is read: the application and subId are all the package receives to build
                // the content blocks, and its result is returned unchanged.
                IEctdApplication session = await ApplicationService().GetApplication(appId);
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object contentBlocks;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    contentBlocks = await mdService.CreateContentBlocks(session, subId);
                }

                return Ok(contentBlocks);
            }
            catch (Exception ex)
            {
                Log.Error($"CreateContentBlocks throw exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("getChangedDocumentContentTitle/{region}/{version}/{appId}/{subId}")]
        public async Task<IActionResult> GetChangedDocumentContentTitle(string region, string version, long appId, long subId)
        {
            try
            {
                // This read-only action pairs with UpdateDocumentContentTitle below. Both pass the
                // loaded application and subId, and both return whatever the package produces.
                IEctdApplication session = await ApplicationService().GetApplication(appId);
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    result = await mdService.GetChangedDocumentContentTitle(session, subId);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetChangedDocumentContentTitle throw exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("updateDocumentContentTitle/{region}/{version}/{appId}/{subId}")]
        public async Task<IActionResult> UpdateDocumentContentTitle(string region, string version, long appId, long subId)
        {
            try
            {
                // Takes no body; which titles change is decided inside the package from the
                // application and submission alone.
                IEctdApplication session = await ApplicationService().GetApplication(appId);
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    result = await mdService.UpdateDocumentContentTitle(session, subId);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateDocumentContentTitle throw exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("getAllChangedContentBlockTitle/{region}/{version}/{appId}/{subId}")]
        public async Task<IActionResult> GetAllChangedContentBlockTitle(string region, string version, long appId, long subId)
        {
            try
            {
                // Same pattern as GetChangedDocumentContentTitle, but it asks for content block
                // titles.
                IEctdApplication session = await ApplicationService().GetApplication(appId);
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    result = await mdService.GetAllChangedContentBlockTitle(session, subId);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetAllChangedContentBlockTitle throw exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("updateContentBlockTitle/{region}/{version}/{appId}/{subId}/{nodeGroupKey}/{titleName}/{nTitle}")]
        public async Task<IActionResult> UpdateContentBlockTitle(string region, string version, long appId, long subId, long nodeGroupKey, string titleName, string nTitle)
        {
            try
            {
                // Every input, including the new title nTitle, is a route segment, so a caller
                // must URL-encode a title. titleName and nTitle reach the package as bound.
                IEctdApplication session = await ApplicationService().GetApplication(appId);
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    result = await mdService.UpdateContentBlockTitle(session, subId, nodeGroupKey, titleName, nTitle);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateContentBlockTitle throw exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPut]
        [Route("{region}/{version}/{appId}/{subId}/{regionalInformation}/{id}/deletelang")]
        public async Task<IActionResult> Delete(string region, string version, long appId, long subId, string regionalInformation, long id, [FromBody] DescriptiveObject value)
        {
            // Although the verb is PUT, this action removes an entry through the Delete overload
            // that takes id and a DescriptiveObject body. Its route ends in deletelang.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            // Loaded outside the try, so errors from GetApplication bypass the catch below.
            IEctdApplication session = await ApplicationService().GetApplication(appId);

            try
            {
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object metaData;

                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    metaData = await mdService.Delete(session, subId, regionalInformation, id, value);
                }

                return Ok(metaData);
            }
            catch (Exception ex)
            {
                Log.Error($"DeleteLangageRegionalMetaData throws exception", ex);
                // Unlike most actions, a failure here returns a bare 500 through StatusCode, so no
                // exception detail goes to InternalServer.
                return StatusCode(500);
            }
        }

        public override void Dispose()
        {
            // Clears the service accessors before the base disposal; after this, TrsApplication,
            // ApplicationService and ApplicationExplorerService are null on this instance.
            TrsApplication = null;
            ApplicationService = null;
            ApplicationExplorerService = null;
            base.Dispose();
        }

        [HttpGet]
        [Route("{region}/{version}/{currentApplicationKey}/{currentSubmisionKey}/{nonPrimaryKey}/isallowremovenonprimaryapp")]
        public async Task<IActionResult> IsAllowRemoveNonPrimaryApp(string region, string version, long currentApplicationKey, long currentSubmisionKey, long nonPrimaryKey)
        {
            try
            {
                // Both the load and the lookup run inside the try, so an unknown application or
                // submission ends in the catch or reaches the package as null.
                IEctdApplication application = await ApplicationService().GetApplication(currentApplicationKey);
                // currentSubmission is null when no submission has that key; it is passed on
                // without a check.
                var currentSubmission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == currentSubmisionKey);
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // nonPrimaryKey is passed unchanged with the application and the current
                    // submission; the package answers with the bool that ends up in res.
                    var res = await mdService.IsAllowForRemoveNonPrimaryFromGroupSubmission(application, nonPrimaryKey, currentSubmission);
                    // The bool is wrapped as { data = res }, so the body is an object with a data
                    // property rather than a bare true or false.
                    result = new { data = res };
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"IsAllowRemoveNonPrimaryApp throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("{appId}/{subId}/check-applcation-level")]
        public async Task<IActionResult> CheckApplcationLevel(long appId, long subId, [FromBody] WebMetaDataNodeGroup envelope)
        {
            // Negative submission or application IDs are rejected with the localized RequiredField
            // text; zero passes through.
            if (subId < 0)
            {
                return BadRequest(string.Format(base.CommonLocalizer["RequiredField"], "Submission Id"));
            }
            if (appId < 0)
            {
                return BadRequest(string.Format(base.CommonLocalizer["RequiredField"], "Application Id"));
            }

            // Defaults to false, which is also the response when no application with appId exists.
            bool result = false;
            IEctdApplication application = null;
            try
            {
                using (Business.Application appService = ApplicationService())
                {
                    application = await appService.GetApplication(appId);
                }
                if (application != null)
                {
                    var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);
                    string region = submission.Region;
                    string version = submission.RegionVersion;
                    IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;
                    using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                    {
                        // The envelope body goes to the package together with the submission found
                        // by subId; region and version are taken from that submission.
                        result = await mdService.CheckApplcationLevel(submission, envelope);
                    }
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"CheckApplcationLevel API throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("{appId}/{subId}/{oldValue}/check-regulatory-activity-level")]
        public async Task<IActionResult> CheckRegulatoryActivityLevel(long appId, long subId, string oldValue, [FromBody] WebMetaData meatdata)
        {
            if (subId < 0)
            {
                return BadRequest(string.Format(base.CommonLocalizer["RequiredField"], "Submission Id"));
            }
            if (appId < 0)
            {
                return BadRequest(string.Format(base.CommonLocalizer["RequiredField"], "Application Id"));
            }

            // Starts as null, so an unknown application yields Ok with a null body, while
            // CheckApplcationLevel answers false in that case.
            object result = null;
            IEctdApplication application = null;
            try
            {
                using (Business.Application appService = ApplicationService())
                {
                    application = await appService.GetApplication(appId);
                }
                if (application != null)
                {
                    var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);
                    string region = submission.Region;
                    string version = submission.RegionVersion;
                    IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;
                    using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                    {
                        // oldValue comes from the route and the metadata from the body; the
                        // package receives both along with the submission.
                        result = await mdService.CheckRegulatoryActivityLevel(submission, meatdata, oldValue);
                    }
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"CheckRegulatoryActivityLevel API throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        /// <summary>
        /// Post application form request to regional in order to validatation application is exists
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="subId"></param>
        /// <param name="applicationNumber"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("CheckApplicationContainLeafs/{appId}/{subId}/{applicationNumber}")]
        public async Task<IActionResult> CheckApplicationContainLeafs(long appId, long subId, string applicationNumber)
        {
            // As in Get, the application is loaded and its service disposed before the try block.
            Business.Application appService = ApplicationService();
            IEctdApplication application = await appService.GetApplication(appId);
            appService.Dispose();
            try
            {
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);
                string region = submission.Region;
                string version = submission.RegionVersion;

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // applicationNumber arrives as a route segment and is passed to the package
                    // unchanged.
                    result = await mdService.CheckApplicationContainLeafs(submission, applicationNumber);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"CheckApplicationContainLeafs throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        /// <summary>
        /// Post application form request to regional in order to validatation application is exists
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="subId"></param>
        /// <param name="nodeGroupKey"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("CheckM11FormContainsLeafs/{appId}/{subId}/{nodeGroupKey}")]
        public async Task<IActionResult> CheckM11FormContainsLeafs(long appId, long subId, long nodeGroupKey)
        {
            Business.Application appService = ApplicationService();
            IEctdApplication application = await appService.GetApplication(appId);
            appService.Dispose();
            try
            {
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);
                string region = submission.Region;
                string version = submission.RegionVersion;
                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // nodeGroupKey is passed unchanged; the submission determines the region
                    // package, as in Get.
                    result = await mdService.CheckM11FormContainsLeafs(submission, nodeGroupKey);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"CheckM11FormContainsLeafs throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost("canupdatemetadata")]
        public async Task<IActionResult> CanUpdateMetaData(ValMetadataModel model)
        {
            // Resolves to api/ectd/RegionalMetaData/canupdatemetadata. The model's ApplicationKey
            // and SubmissionKey locate the submission, and then the whole model is handed to the
            // package.
            Business.Application appService = ApplicationService();
            IEctdApplication application = await appService.GetApplication(model.ApplicationKey);
            appService.Dispose();

            try
            {
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == model.SubmissionKey);
                string region = submission.Region;
                string version = submission.RegionVersion;

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // The package returns the verdict, and it is sent back unchanged.
                    result = await mdService.CanUpdateMetaData(submission, model);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"CanUpdateMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost("canaddnewmetadata")]
        public async Task<IActionResult> CanAddNewMetaData(ValMetadataModel model)
        {
            // Same steps as CanUpdateMetaData; only the package method called differs.
            Business.Application appService = ApplicationService();
            IEctdApplication application = await appService.GetApplication(model.ApplicationKey);
            appService.Dispose();

            try
            {
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == model.SubmissionKey);
                string region = submission.Region;
                string version = submission.RegionVersion;

                IClientMefPackage package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object result;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    result = await mdService.CanAddNewMetaData(submission, model);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"CanAddNewMetaData throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("{region}/{version}/getRegionalConfiguration")]
        public async Task<IActionResult> GetRegionalConfiguration(string region, string version, [FromBody]string[] configurationList)
        {
            try
            {
                var results = new List<object>();
                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;
                // A missing package is reported by throwing, which lands in the catch below like
                // any other error.
                if (package == null)
                {
                    throw new Exception("Regional package is not found");
                }
                // Keys are read in request order, and each yields one entry. A key absent from the
                // package's appSettings gives an empty string instead of an error, so ["A","B"]
                // with only A set to "1" gives entries A with "1" and B with "".
                foreach (var key in configurationList)
                {
                    string value = package.Configuration.AppSettings.Settings[key]?.Value ?? "";
                    results.Add(new { key, value = value });
                }

                // Nothing in this method is awaited, so the result is wrapped in a completed task
                // to fit the async signature.
                return await Task.FromResult(Ok(results));
            }
            catch (Exception ex)
            {
                Log.Error($"GetRegionalConfiguration throws an exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("{appId}/{subId}/draft-metadata")]
        public async Task<IActionResult> GetDraftMetadata(long appId, long subId)
        {
            // The application is loaded before the try block, so a failing load is not converted
            // by this action's catch.
            var session = await ApplicationService().GetApplication(appId);
            try
            {
                var submission = session.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);
                string region = submission.Region;
                string version = submission.RegionVersion;
                // Defaults to false, which is the response unless both switches below are on.
                object draftMetaDataFlag = false;
                // The first switch is application-wide and read from
                // ConfigurationManager.AppSettings. A missing or unparsable
                // ShowDraftWarningMessage counts as off, and then the package is not even looked
                // up.
                if (bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["ShowDraftWarningMessage"], out bool draftWarningConfigFlag) && draftWarningConfigFlag)
                {
                    var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;
                    // The second switch belongs to the region package: EnableDraftMetadata must
                    // also parse as true. Only then is the stored flag read from the service, so a
                    // global true with a package false still responds false.
                    if (bool.TryParse(package.Configuration?.AppSettings?.Settings["EnableDraftMetadata"]?.Value, out bool enableDraftMetaData) && enableDraftMetaData)
                    {
                        using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                        {
                            draftMetaDataFlag = await mdService.RetrieveDraftMetadataFlag(submission);
                        }
                    }
                }
                return Ok(draftMetaDataFlag);
            }
            catch (Exception ex)
            {
                Log.Error($"GetDraftMetadata throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPut]
        [Route("{appId}/{subId}/draft-metadata")]
        public async Task<IActionResult> UpdateDraftMetadataFlag(long appId, long subId)
        {
            // Only the two route IDs are bound, so ModelState here can fail only on values that do
            // not parse as numbers.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }
            var session = await ApplicationService().GetApplication(appId);
            try
            {
                object result = null;
                var submission = session.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId);
                string region = submission.Region;
                string version = submission.RegionVersion;
                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;
                using (IClientRegionalMetadata mdService = package.RegionalMetadata())
                {
                    // The submission alone identifies what to update; the response carries
                    // whatever the package returns.
                    result = await mdService.UpdateDraftMetadataFlag(submission);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateDraftMetadataFlag throws exception", ex);
                return base.InternalServer(ex);
            }
        }
    }
}
