/*
 * Serves HTTP routes that read, add, update and delete regional metadata for a publication, plus
 * two regional queries. Each action loads the publication through PublicationLogic, looks up the
 * regional MEF package by region and DTD version, and calls the IClientRegionalMetadata service
 * that package returns. Three actions take region and version from the loaded publication; the
 * others take them from the route. PublicationLogic and ITrsApplication are resolved from
 * PluginPackage.PluginContainer on every call through the factories set in the constructor, and
 * failures are logged with the shared static logger before an error response is returned.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.WebObjects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using ViewMode = VELTATIA.TRS.Pub.Framework.Interface.Enums.ViewMode;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class RegionalMetaDataController : NeeSBaseController
    {
        /// <summary>
        /// Stored as a factory, not an instance, so each request resolves PublicationLogic from the
        /// container at call time rather than keeping one captured at construction.
        /// </summary>
        private Func<PublicationLogic> _publicationLogicFunc;
        private Func<ITrsApplication> TrsApplication { get; set; }

        public RegionalMetaDataController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Neither factory touches the container here; it only has to be populated by the time
            // an action first invokes them.
            TrsApplication = () => { return PluginPackage.PluginContainer.Resolve<ITrsApplication>(); };
            _publicationLogicFunc = () => { return PluginPackage.PluginContainer.Resolve<PublicationLogic>(); };
        }

        [HttpGet]
        [Route("{pubId}/{subset}")]
        public async Task<IActionResult> Get(long pubId, string subset)
        {
            // Resolved outside the try block, so a failure to resolve PublicationLogic escapes
            // this action's catch and is not logged by it.
            var pubLogic = _publicationLogicFunc();

            try
            {
                // Region and DTD version come from the stored publication, so the chosen package
                // always matches the publication itself rather than anything in the request.
                var pub = await pubLogic.GetPublication(pubId, true);

                var region = pub.Region;
                var version = pub.DtdVersion;

                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object regionalJsonMetaData = null;
                // The service is disposed when the block exits, which happens only after the
                // awaited Retrieve completes, so it stays open for the whole asynchronous call.
                using (IClientRegionalMetadata mdService = package.PubRegionalMetadata())
                {
                    regionalJsonMetaData = await mdService.Retrieve(pub, subset);
                }

                // The result is typed as object and returned unchanged in the 200 response body.
                return Ok(regionalJsonMetaData);
            }
            catch (Exception ex)
            {
                Log.Error("GetRegionalJsonMetaData throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("{pubId}/{regionalInformation}")]
        public async Task<IActionResult> Post(long pubId, string regionalInformation,
            [FromBody] WebPubMetaDataEntry value)
        {
            var pubLogic = _publicationLogicFunc();

            // An invalid WebPubMetaDataEntry body yields a 400 before any publication or package
            // lookup is attempted.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
               var pub = await pubLogic.GetPublication(pubId, true);
                
               var region = pub.Region;
               var version = pub.DtdVersion;

               var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

               object regionalJsonMetaData = null;
               using (IClientRegionalMetadata mdService = package.PubRegionalMetadata())
               {
                   regionalJsonMetaData = await mdService.Add(pub, regionalInformation, value);
               }

               return Ok(regionalJsonMetaData);
            }
            catch (Exception ex)
            {
                Log.Error("AddRegionalMetaData throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Shares the name Post with the action above; the routes differ by the extra version
        /// segment and the literal custom segment. Region and version come from the route, not from
        /// the publication.
        /// </summary>
        [HttpPost]
        [Route("{pubId}/{region}/{version}/custom/{information}")]
        public async Task<IActionResult> Post(string region, string version, string information, long pubId,
            [FromBody] string[] parameters)
        {
            try
            {
                var pubLogic = _publicationLogicFunc();

                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object regionalJsonMetaData = null;
                using (IClientRegionalMetadata mdService = package.PubRegionalMetadata())
                {
                    // Loaded inside the using block, so if GetPublication throws, the metadata
                    // service is still disposed before the catch runs.
                    var pub = await pubLogic.GetPublication(pubId, true);
                    // The body's string array is passed unchanged to the three-argument Retrieve
                    // overload together with the information segment.
                    regionalJsonMetaData = await mdService.Retrieve(pub, information, parameters);
                }

                return Ok(regionalJsonMetaData);
            }
            catch (Exception ex)
            {
                Log.Error("GetCustomMetaData throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("{region}/{version}/{pubId}/{regionalInformation}/updateregionalmetadata")]
        public async Task<IActionResult> UpdateRegionalMetadata(string region, string version, long pubId,
            string regionalInformation,
            [FromBody] WebPubMetaDataEntry value)
        {
            // The model state is checked before PublicationLogic is resolved, so a bad request
            // does no container work.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            var pubLogic = _publicationLogicFunc();

            try
            {
                var pub = await pubLogic.GetPublication(pubId, true);

                // Region and version come from the route here, so they can name a package other
                // than the one matching the publication's own region and DTD version.
                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object regionalJsonMetaData = null;
                using (IClientRegionalMetadata mdService = package.PubRegionalMetadata())
                {
                    regionalJsonMetaData = await mdService.Update(pub, regionalInformation, value);
                }

                return Ok(regionalJsonMetaData);
            }
            catch (Exception ex)
            {
                // Reads the MessageKey and MessageParams properties by name from whatever
                // exception type was thrown; when a property is absent GetProperty returns null
                // and the value stays null.
                var key = ex?.GetType().GetProperty("MessageKey")?.GetValue(ex, null);
                var param = ex?.GetType().GetProperty("MessageParams")?.GetValue(ex, null);

                if (key != null && param != null)
                {
                    // The localized text is used as a format string. For example, a resource
                    // "Entry {0} exists" with params ["A1"] becomes "Entry A1 exists".
                    var msg = NeeSLocalizer[Convert.ToString(key)].Value;
                    var msgParams = param as string[];
                    // The replacement exception carries only the formatted text; the original type
                    // and stack trace are not attached to it.
                    ex = new Exception(string.Format(msg, msgParams));
                }

                Log.Error("UpdateRegionalMetaData throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Removes one entry addressed by its numeric id, with region and version taken from the
        /// route.
        /// </summary>
        [HttpDelete]
        [Route("{region}/{version}/{pubId}/{regionalInformation}/{id}")]
        public async Task<IActionResult> Delete(string region, string version, long pubId, string regionalInformation,
            long id)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            var pubLogic = _publicationLogicFunc();

            try
            {
                var pub = await pubLogic.GetPublication(pubId, true);

                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object regionalJsonMetaData = null;
                using (IClientRegionalMetadata mdService = package.PubRegionalMetadata())
                {
                    regionalJsonMetaData = await mdService.Delete(pub, regionalInformation, id);
                }

                return Ok(regionalJsonMetaData);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteRegionalMetaData throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Deletes through a POST so the WebPubMetaData body can be sent. It passes
        /// value.metadataEntryKey to Delete instead of a numeric id.
        /// </summary>
        [HttpPost]
        [Route("deleteMetadata/{region}/{version}/{pubId}/{regionalInformation}")]
        public async Task<IActionResult> DeleteMetadata(string region, string version, long pubId,
            string regionalInformation, [FromBody] WebPubMetaData value)
        {
            try
            {
                var pub  = await _publicationLogicFunc().GetPublication(pubId, true);

                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object regionalJsonMetaData = null;
                using (IClientRegionalMetadata mdService = package.PubRegionalMetadata())
                {
                    regionalJsonMetaData = await mdService.Delete(pub, regionalInformation, value.metadataEntryKey);
                }

                return Ok(regionalJsonMetaData);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteByNameAndValue throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("HandleJPFDApplication/{region}/{version}/{pubId}")]
        public async Task<IActionResult> HandleJPFDApplication(string region, string version, long pubId, [FromQuery] string fdFilePath)
        {
            // Loaded before the try block, so an exception from GetPublication leaves the action
            // without the Log.Error call and the InternalServer response below.
            var pub = await _publicationLogicFunc().GetPublication(pubId, true);

            try
            {
                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object ret = null;
                using (IClientRegionalMetadata mdService = package.PubRegionalMetadata())
                {
                    ret = await mdService.HandleJPFDApplication(pub, fdFilePath);
                }

                return Ok(ret);
            }
            catch (Exception ex)
            {
                Log.Error("HandleJPFDApplication throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Returns whatever IsSubmissionModeEnabled yields; isFdrd binds from the route segment as
        /// a bool.
        /// </summary>
        [HttpGet]
        [Route("IsSubmissionModeEnabled/{pubId}/{submissionTypeCode}/{isFdrd}")]
        public async Task<IActionResult> IsSubmissionModeEnabled(long pubId, string submissionTypeCode, bool isFdrd)
        {
            // Ids below 1 are rejected with the localized RequiredField message filled with
            // "Application Id"; for example pubId 0 gets a 400.
            if (pubId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Application Id"));
            }

            // Also outside the try block, so a lookup failure here propagates out of the action
            // unhandled by it.
            var pub = await _publicationLogicFunc().GetPublication(pubId, true);


            var region = pub.Region;
            var version = pub.DtdVersion;

            try
            {
                var package = TrsApplication().FindRegionMefPackage(region, version) as IClientMefPackage;

                object ret = null;
                using (IClientRegionalMetadata mdService = package.PubRegionalMetadata())
                {
                    ret = await mdService.IsSubmissionModeEnabled(pub, submissionTypeCode, isFdrd);
                }

                return Ok(ret);
            }
            catch (Exception ex)
            {
                // Only the exception is logged, with no message text, and the reply is a bare 500
                // with no body.
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// One static logger per controller type, named after the declaring type found by
        /// reflection and shared by all instances; the actions also pass it to LogErrorModelState.
        /// </summary>
        static private readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
