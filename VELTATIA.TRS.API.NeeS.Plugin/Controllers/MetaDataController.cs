/*
 * Exposes HTTP endpoints under api/nees/MetaData that read, add, update, delete and reorder ICH
 * metadata of a publication. Every action follows the same path: it loads the publication by
 * pubId, picks the ICH package that matches the publication's IchVersion, opens that package's
 * metadata service in a using block, passes the route and body values to one service call, and
 * returns the result with Ok. Every action except the two Gets and the custom Post first returns
 * BadRequest when model binding has failed. Every action catches any exception from the lookup or
 * the service call, logs it, and returns InternalServer(e).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using VELTATIA.TRS.Pub.ICH.Base.Interface;
using VELTATIA.TRS.Pub.ICH.Base.Logic;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class MetaDataController : NeeSBaseController
    {
        /// <summary>
        /// Publication logic is resolved from the plugin container only when an action invokes this
        /// delegate, so each request gets whatever instance the container hands out at that moment.
        /// </summary>
        private Func<PublicationLogic> _publicationLogicFunc;
        private Func<ITrsApplication> TrsApplication { get; set; }
        public MetaDataController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The lambdas capture this and read PluginPackage at call time. By then the base
            // constructor has already assigned it from the request services.
            TrsApplication = () =>
           {
               return PluginPackage.PluginContainer.Resolve<ITrsApplication>();
           };

            _publicationLogicFunc = () =>
             {
                 return PluginPackage.PluginContainer.Resolve<PublicationLogic>();
             };
        }

        /// <summary>
        /// Get metadata by related publication and subset (if no specific information for allowed values like Region, Language, Country, GDSN, CSV)
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="subset"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{pubId}/ich/{subset}")]
        public async Task<IActionResult> Get(long pubId, string subset)
        {
            var publicationLogicService = _publicationLogicFunc();
            try
            {
                // The publication's IchVersion decides which ICH package, and so which metadata
                // service, handles the subset. Example: GET api/nees/MetaData/42/ich/Region loads
                // publication 42 and calls Retrieve(publication, "Region").
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                // If the found package is not an IClientMefPackage, the as cast gives null. The
                // PubIchMetadata call then throws, and the catch below turns that into
                // InternalServer.
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;

                object metaData = null;
                // The result is awaited inside the using block, so the metadata service is
                // disposed only after Retrieve has finished. No service instance outlives the
                // request.
                using (var mdService = pub.PubIchMetadata())
                {
                    metaData = await mdService.Retrieve(publication, subset);
                }

                return Ok(metaData);

            }
            catch (Exception e)
            {
                Log.Error($"GetRegionalJsonMetaData throws exception", e);
                return InternalServer(e);
            }
        }
        /// <summary>
        /// Get metadata by related publication and subset and id (if no specific information for not allowed values like Formulation)
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="subset"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{pubId}/ich/{subset}/{id}")]
        public async Task<IActionResult> Get(long pubId, string subset, long id)
        {
            var publicationLogicService = _publicationLogicFunc();
            try
            {
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;

                object metaData = null;
                using (var mdService = pub.PubIchMetadata())
                {
                    // The flow matches the subset-only Get, with id passed to the three-argument
                    // Retrieve overload. Routing picks this overload because the path has one more
                    // segment. Example: GET .../42/ich/Formulation/7 retrieves item 7 of that
                    // subset.
                    metaData = await mdService.Retrieve(publication, subset, id);
                }

                return Ok(metaData);


            }
            catch (Exception e)
            {
                Log.Error($"GetRegionalJsonMetaData throws exception", e);
                return InternalServer(e);
            }
        }


        /// <summary>
        /// Add regional metadata information to related publication 
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="ichInformation"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{pubId}/ich/{ichInformation}")]
        public async Task<IActionResult> Post(long pubId, string ichInformation, [FromBody]List<MetaDataObject> value)
        {
            var publicationLogicService = _publicationLogicFunc();
            // The JSON body is bound into List<MetaDataObject> and checked before any publication
            // is loaded. An invalid body is logged and answered with 400 and the ModelState
            // errors.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;
                object result = null;

                using (var mdService = pub.PubIchMetadata())
                {
                    // Add receives the whole list in one call, and whatever it returns is sent
                    // back unchanged as the 200 body.
                    result = await mdService.Add(publication, ichInformation, value);
                }

                return Ok(result);


            }
            catch (Exception e)
            {
                Log.Error($"AddRegionalMetaData throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Get enumerable objects (custom or non standard method name 'Retrieve') by specific method name ('information') and related publication (like needed for BDI/CSV service)
        /// </summary>
        /// <param name="information"></param>
        /// <param name="pubId"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{pubId}/ich/custom/{information}")]
        public async Task<IActionResult> Post(string information, long pubId, [FromBody]string[] parameters)
        {
            try
            {
                // Here the publication logic is resolved inside the try, so a failure while
                // resolving it also becomes InternalServer. No ModelState check runs in this
                // action.
                var publicationLogicService = _publicationLogicFunc();
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;

                object metaData = null;
                using (var mdService = pub.PubIchMetadata())
                {
                    // information and the raw string array from the body, for example ["a","b"],
                    // go to the Retrieve overload that takes a string[].
                    metaData = await mdService.Retrieve(publication, information, parameters);
                }

                return Ok(metaData);

            }
            catch (Exception e)
            {
                Log.Error($"GetCustomMetaData throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Update ICH region metadata information 
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="regionalInformation"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{pubId}/ich/{regionalInformation}/updateichmetadata")]
        public async Task<IActionResult> UpdateIchMetadata(long pubId, string regionalInformation, [FromBody]List<MetaDataObject> value)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            var publicationLogicService = _publicationLogicFunc();

            try
            {
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;

                object result = null;
                using (var mdService = pub.PubIchMetadata())
                {
                    // Update receives the full list from the body together with the
                    // regionalInformation path segment.
                    result = await mdService.Update(publication, regionalInformation, value);
                }

                return Ok(result);

            }
            catch (Exception e)
            {
                // MessageKey and MessageParams are read by name through reflection. Any exception
                // type with public properties of those names therefore gets a localized message,
                // whatever its declared type.
                object messageKey = e?.GetType().GetProperty("MessageKey")?.GetValue(e, null);
                object messageParams = e?.GetType().GetProperty("MessageParams")?.GetValue(e, null);

                // If either property is missing or null, the original exception is logged and
                // returned unchanged.
                if (messageKey != null && messageParams != null)
                {
                    // MessageKey is converted to string and looked up in the NeeS resources. The
                    // localized text then serves as a format string, and MessageParams fills its
                    // placeholders. Example: "{0} is in use" with ["Region"] gives "Region is in
                    // use".
                    string message = NeeSLocalizer[Convert.ToString(messageKey)].Value;
                    string[] variable = messageParams as string[];

                    // e is replaced by a plain Exception that holds only the formatted text. The
                    // log entry and the InternalServer response therefore carry that message
                    // instead of the original exception type and stack trace.
                    e = new Exception(string.Format(message, variable));
                }

                Log.Error($"UpdateRegionalMetaData throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Delete regional metadata information from related publication
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="regionalInformation"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("{pubId}/ich/{regionalInformation}/{id}")]
        public async Task<IActionResult> Delete(long pubId, string regionalInformation, long id)
        {
            // There is no body here, so ModelState reflects only route-value binding. For example,
            // a non-numeric id fails to bind to long and yields 400.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }
            var publicationLogicService = _publicationLogicFunc();
            try
            {
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;

                object result = null;
                using (var mdService = pub.PubIchMetadata())
                {
                    // Removes a single item, identified by id, from the regionalInformation subset
                    // of the publication.
                    result = await mdService.Delete(publication, regionalInformation, id);
                }

                return Ok(result);

            }
            catch (Exception e)
            {
                Log.Error($"DeleteRegionalMetaData throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Delete metadata to related publication with specific subset information ('information') and the additional parentId (example relation from Region to Country)
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="information"></param>
        /// <param name="parentId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("{pubId}/ich/{information}/{parentId}/{id}")]
        public async Task<IActionResult> Delete(long pubId, string information, long parentId, long id)
        {
            // This path has five segments, which keeps it apart from the four-segment Delete that
            // has no parentId.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }
            var publicationLogicService = _publicationLogicFunc();
            try
            {
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;

                object result = null;
                using (var mdService = pub.PubIchMetadata())
                {
                    // parentId tells the service which parent the item belongs to, so the deletion
                    // is limited to the item id under that parent.
                    result = await mdService.Delete(publication, information, parentId, id);
                }

                return Ok(result);

            }
            catch (Exception e)
            {
                Log.Error($"DeleteRegionalMetaData throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Sort order region metadata information
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="information"></param>
        /// <param name="id"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        [HttpPost("{pubId}/ich/{information}/{id}/{product}/updatesortorder")]
        public async Task<IActionResult> UpdateSortOrderICH(long pubId, string information, long id, string product)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            var publicationLogicService = _publicationLogicFunc();

            try
            {
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;

                object result = null;

                using (var mdService = pub.PubIchMetadata())
                {
                    // SortOrder receives information, id and product straight from the path. This
                    // overload reads no body.
                    result = await mdService.SortOrder(publication, information, id, product);
                }

                return Ok(result);

            }
            catch (Exception e)
            {
                Log.Error($"Post throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// The literal /body segment keeps this route distinct from the bodiless overload while
        /// letting it also bind a List&lt;MetaDataObject&gt;.
        /// </summary>
        [HttpPost("{pubId}/ich/{information}/{id}/{product}/updatesortorder/body")]  // Pfad beibehalten und Body mitsenden.
        public async Task<IActionResult> UpdateSortOrderICH(long pubId, string information, long id, string product, [FromBody]List<MetaDataObject> value)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            var publicationLogicService = _publicationLogicFunc();

            try
            {
                var publication = await publicationLogicService.GetPublication(pubId, true);
                var ichVersion = publication.IchVersion;
                var pub = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;

                object result = null;

                using (var mdService = pub.PubIchMetadata())
                {
                    // The list goes to the five-argument SortOrder overload together with the same
                    // path values.
                    result = await mdService.SortOrder(publication, information, id, product, value);
                }

                return Ok(result);

            }
            catch (Exception e)
            {
                Log.Error($"Post throws exception", e);
                return InternalServer(e);
            }


        }

        /// <summary>
        /// In a static field initializer, GetCurrentMethod returns the type's static constructor,
        /// whose DeclaringType is MetaDataController. The logger is therefore named after this
        /// class, and it is ready before any instance runs an action.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
