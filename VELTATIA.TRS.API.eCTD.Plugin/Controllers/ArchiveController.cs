/*
 * Serves the archive endpoints under api/ectd/Archive, resolving a fresh Archive business object
 * from PluginPackage.PluginContainer for each request through the ArchiveBusiness factory. Post
 * checks the caller's privilege through a named ArchiveCommand before creating a job. The
 * remaining actions validate index.xml paths, read document types and volumes, or query and create
 * records on a Tortenex volume, passing endpoint, volume and query text straight to Archive. Most
 * actions check for an already cancelled request first, and failures are logged and turned into
 * the base controller's InternalServer or a 500 result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Unity;
using JobQueue = VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ArchiveController : EctdBaseController
    {
        /// <summary>
        /// Shared logger named after the declaring controller type.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Factory rather than instance, so every call resolves its own Archive from the container.
        /// </summary>
        private Func<Archive> ArchiveBusiness { get; set; }
        public ArchiveController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            ArchiveBusiness = () =>
            {
                return PluginPackage.PluginContainer.Resolve<Archive>();
            };
        }

        /// <summary>
        /// Rejects an invalid model before touching the container, logging the ModelState errors
        /// through the base helper and returning them as a 400.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Post([FromBody] JobQueue jobQueue)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // The command is resolved by its registration name and cast directly, so a
                // registration of another type throws here and ends in the 500 branch.
                ArchiveCommand command = (ArchiveCommand)PluginPackage.PluginContainer.Resolve<ICommand>("ArchiveCommandService");
                // Initialize runs before HasPrivilege; the privilege check follows the command's
                // initialization.
                command.Initialize();
                var isAble = await command.HasPrivilege();

                // Without the privilege the action answers 401 and no job is created.
                if (!isAble)
                {
                    return Unauthorized();
                }

                // CreateJob is called synchronously, and the Ok response carries no body.
                ArchiveBusiness().CreateJob(jobQueue);
                return Ok();
            }
            catch (Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetDocTypesByVolume/{repository}/{volumeName}")]
        public async Task<IActionResult> GetDocTypesByVolume(string repository, string volumeName)
        {
            try
            {
                List<string> docTypes = new List<string>();
                // The using block disposes the Archive instance on both the early 400 return and
                // the normal path.
                using (var archiveBus = ArchiveBusiness())
                {
                    var accessDms = await archiveBus.CheckVolumeLoggedIn(repository, volumeName);
                    if (!accessDms)
                    {
                        // The localized access-denied text is formatted with the volume name, and
                        // the 400 body carries only that string.
                        string errMsg = CommonLocalizer["Err_DmsAccessDenied", volumeName].Value;
                        return BadRequest(errMsg);
                    }
                    docTypes = await archiveBus.GetDocTypesByVolume(repository, volumeName);
                }
                return Ok(docTypes);
            }
            catch (Exception ex)
            {
                Log.Error("GetDocTypesByVolume throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("IsEnableDocumentTypeComboBox/{repository}/{isFDChecked}")]
        public async Task<IActionResult> IsEnableDocumentTypeComboBox(string repository, bool isFDChecked)
        {
            try
            {
                // The value from Archive is returned unchanged as the body.
                var result = await ArchiveBusiness().IsEnableDocumentTypeComboBox(true, repository, isFDChecked);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetDocTypesByVolume throws exception", ex);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Has no try block, so an exception from Archive leaves the action and is handled by the
        /// ASP.NET Core pipeline.
        /// </summary>
        [HttpGet]
        [Route("ValidateIndexXMLPath")]
        public async Task<IActionResult> ValidateIndexXMLPath([FromQuery] string indexXml, [FromQuery] bool rbDefaultSelected)
        {
            var message = string.Empty;
            var msgInfo = await ArchiveBusiness().ValidateIndexXMLPath(indexXml, rbDefaultSelected);
            // Archive reports a localization key and an optional argument; an empty key means the
            // path is accepted and the message is empty. For example, a key with Value "C:\\seq"
            // yields string.Format of that resource with "C:\\seq".
            if (!string.IsNullOrEmpty(msgInfo.Key))
            {
                if (msgInfo.Value != null)
                {
                    message = string.Format(EctdLocalizer[msgInfo.Key].Value, msgInfo.Value);
                }
                else
                {
                    message = EctdLocalizer[msgInfo.Key].Value;
                }
            }
            else
            {
                message = string.Empty;
            }
            // The body is always an object with a single message property, empty when validation
            // passed.
            return Ok(new {message});
        }


        [HttpGet]
        [Route("getIchDtdVersionByIndexXml")]
        public async Task<IActionResult> GetIchDtdVersionByIndexXml([FromQuery] string indexXMLPath)
        {
            // Rejected before any Archive is resolved; the error is attached to the indexXMLPath
            // model key so the 400 body names the offending field.
            if (string.IsNullOrEmpty(indexXMLPath))
            {
                Log.Error("Index.xml paht is empty!");
                ModelState.AddModelError("indexXMLPath", EctdLocalizer["IndexXmlPath.Empty"].Value);
                return BadRequest(ModelState);
            }
            try
            {
                string ichVersion = string.Empty;
                // Disposed by using as soon as the version is read, before the response is built.
                using (var archiveLogic = ArchiveBusiness())
                {
                    ichVersion = await archiveLogic.GetIchDtdVersionByIndexXml(indexXMLPath);
                }
                return Ok(new { ichVersion });
            }
            catch (Exception ex)
            {
                Log.Error("GetIchDtdVersionByIndexXml throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("loadTortenexVolumes")]
        public async Task<IActionResult> LoadTortenexVolumes()
        {
            // Resolved outside the try, so a container failure here is not caught by this action.
            var archiveBus = ArchiveBusiness();
            try
            {
                // Results are wrapped under a results property in the response body.
                var results = await archiveBus.GetTortenexVolumns();
                return Ok(new { results });
            }
            catch (Exception ex)
            {
                Log.Error("LoadTortenexVolumes throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                // Only the local reference is cleared; this runs on both the success and the error
                // path.
                archiveBus = null;
            }
        }

        [HttpGet]
        [Route("getRimApplicationsInforByVolume")]
        public async Task<IActionResult> GetRimApplicationsInforByVolume([FromQuery] TortenexQueryRequest request, CancellationToken cancelToken)
        {
            var archives = ArchiveBusiness();
            try
            {
                // Cancellation is checked once, before the remote call: an already cancelled
                // request gets 204 No Content, and later cancellation is left to the token passed
                // down to Archive.
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                // EndPoint, VolumeName and ApplicationName come from the query string through
                // TortenexQueryRequest binding.
                var agencyInfo = await archives.GetRimApplicationsInforByVolume(request.EndPoint, request.VolumeName, request.ApplicationName, cancelToken);
                return Ok(agencyInfo);
            }
            catch (Exception ex)
            {
                Log.Error("GetRimApplicationsInforByVolume throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                archives = null;
            }
        }

        [HttpGet]
        [Route("getRimSubmissionByRimApplicationName")]
        public async Task<IActionResult> GetRimSubmissionByRimApplicationName([FromQuery] string endPoint, [FromQuery] string volumeName, [FromQuery] string applicationName, CancellationToken cancelToken)
        {
            var archives = ArchiveBusiness();
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                // Same pattern as the applications lookup, but the three values are bound as
                // separate query parameters.
                var agencyInfo = await archives.GetRimSubmissionByRimApplicationName(endPoint, volumeName, applicationName, cancelToken);
                return Ok(agencyInfo);
            }
            catch (Exception ex)
            {
                Log.Error("GetRimSubmissionByRimApplicationName throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                archives = null;
            }
        }


        [HttpGet]
        [Route("getTortenexApplicationTypes")]
        public async Task<IActionResult> GetTortenexApplicationTypes([FromQuery] string endPoint, [FromQuery] string volumeName, CancellationToken cancelToken)
        {
            var archives = ArchiveBusiness();
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                // Fixed query text: id and name__v of active controlled vocabulary entries of type
                // application_type__rim, sorted by name.
                string queryApplication = @"SELECT id, name__v FROM controlled_vocabulary__rim WHERE controlled_vocabulary_type__rim = 'application_type__rim' AND status__v = 'active__v' order by name__v";
                // Rows come back as a DataTable, which is serialized directly as the response
                // body.
                DataTable submissionType = await archives.GetTortenexInfoByQuery(endPoint, volumeName, queryApplication, cancelToken);
                return Ok(submissionType);
            }
            catch (Exception ex)
            {
                Log.Error("GetTortenexApplicationTypes throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                archives = null;
            }
        }

        [HttpGet]
        [Route("getTortenexRegions")]
        public async Task<IActionResult> GetTortenexRegions([FromQuery] string endPoint, [FromQuery] string volumeName, CancellationToken cancelToken)
        {
            var archives = ArchiveBusiness();
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                // Fixed query text: active regions with id, name__v and region_abbreviation__c,
                // sorted by name.
                string queryRegion = "SELECT  id, name__v, region_abbreviation__c FROM region__v where status__v = 'active__v' order by name__v";
                DataTable regionData = await archives.GetTortenexInfoByQuery(endPoint, volumeName, queryRegion, cancelToken);
                return Ok(regionData);
            }
            catch (Exception ex)
            {
                Log.Error("GetTortenexRegions throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                archives = null;
            }
        }

        [HttpGet]
        [Route("getTortenexSubmissionTypes")]
        public async Task<IActionResult> GetTortenexSubmissionTypes([FromQuery] string endPoint, [FromQuery] string volumeName, CancellationToken cancelToken)
        {
            var archives = ArchiveBusiness();
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                // Same vocabulary table as the application types, filtered on submission_type__rim
                // instead.
                string querySubmissionType = @"SELECT  id, name__v FROM controlled_vocabulary__rim WHERE controlled_vocabulary_type__rim = 'submission_type__rim' AND status__v = 'active__v' order by name__v";
                DataTable submissionType = await archives.GetTortenexInfoByQuery(endPoint, volumeName, querySubmissionType, cancelToken);
                return Ok(submissionType);
            }
            catch (Exception ex)
            {
                Log.Error("GetTortenexSubmissionTypes throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                archives = null;
            }
        }

        /// <summary>
        /// appInfo arrives as a query-string value and is passed to Archive unchanged along with
        /// the target endpoint and volume.
        /// </summary>
        [HttpPost("createRimApplication")]
        public async Task<IActionResult> CreateRimApplication([FromQuery] string appInfo, [FromQuery] string endPoint, [FromQuery] string volumeName)
        {
            var archives = ArchiveBusiness();
            try
            {
                var messageInfo = await archives.CreateRimApplication(appInfo, endPoint, volumeName);
                // Item1 of the result is exposed as isCreatedAppSuccess and Item2 as id.
                return Ok(new { isCreatedAppSuccess = messageInfo.Item1, id = messageInfo.Item2 });
            }
            catch (Exception ex)
            {
                Log.Error("CreateRimApplication throw exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpPost("createRimSubmission")]
        public async Task<IActionResult> CreateRimSubmission([FromQuery] string subInfo, [FromQuery] string endPoint, [FromQuery] string volumeName)
        {
            var archives = ArchiveBusiness();
            try
            {
                // Mirrors CreateRimApplication; the response uses the same isCreatedAppSuccess and
                // id property names for the submission result.
                var messageInfo = await archives.CreateRimSubmission(subInfo, endPoint, volumeName);
                return Ok(new { isCreatedAppSuccess = messageInfo.Item1, id = messageInfo.Item2 });
            }
            catch (Exception ex)
            {
                Log.Error("CreateRimApplication throw exception", ex);
                return InternalServer(ex);
            }
        }


        [HttpGet]
        [Route("isSelectedIndexXML")]
        public async Task<IActionResult> IsSelectedIndexXML([FromQuery] string indexXml, [FromQuery] bool isTortenex, CancellationToken cancelToken)
        {
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                string message = string.Empty;
                // Follows the same key-and-argument message pattern as ValidateIndexXMLPath, but
                // inside a try block and after a cancellation check.
                var msgInfo = await ArchiveBusiness().IsSelectedIndexXML(indexXml, isTortenex, cancelToken);
                if (!string.IsNullOrEmpty(msgInfo.Key))
                {
                    if (msgInfo.Value != null)
                    {
                        message = string.Format(EctdLocalizer[msgInfo.Key].Value, msgInfo.Value);
                    }
                    else
                    {
                        message = EctdLocalizer[msgInfo.Key].Value;
                    }
                }
                else
                {
                    message = string.Empty;
                }
                return Ok(new { message });
            }
            catch (Exception ex)
            {
                Log.Error("IsSelectedIndexXML throw exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("getDynamicFormFields/{volumeName}/{formType}")]
        public async Task<IActionResult> GetDynamicFormFields(string volumeName, string formType)
        {
            try
            {
                // volumeName and formType come from the route, and the results from Archive are
                // returned as-is.
                var results = await ArchiveBusiness().GetDynamicFormFields(volumeName, formType);
                return Ok(results);
            }
            catch (Exception ex)
            {
                Log.Error("GetDynamicFormFields throw exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("getTypeOfApplications")]
        public async Task<IActionResult> GetTortenexTypeOfApplications([FromQuery] string endPoint, [FromQuery] string volumeName, CancellationToken cancelToken)
        {
            var archives = ArchiveBusiness();
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                // Fixed query text: active object types whose object_name__v is application__v,
                // sorted by name.
                string queryApplication = @"select id,name__v,object_name__v,status__v  from object_type__v where object_name__v = 'application__v' and status__v = 'active__v' order by name__v";
                DataTable applicationData = await archives.GetTortenexInfoByQuery(endPoint, volumeName, queryApplication, cancelToken);
                return Ok(applicationData);
            }
            catch (Exception ex)
            {
                Log.Error("GetTortenexTypeOfApplications throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                archives = null;
            }
        }

        [HttpGet]
        [Route("getObjectValueByQuery")]
        public async Task<IActionResult> GetObjectValueByQuery(
            [FromQuery(Name = "volumeName")] string volumeName,
            [FromQuery(Name = "isVQL")] string isVQL,
            [FromQuery(Name = "query")] string query,
            CancellationToken cancelToken)
        {
            var archives = ArchiveBusiness();
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                // The caller-supplied query text is passed unchanged to Archive along with the
                // volume and the isVQL flag.
                var returnValue = await archives.GetObjectValueByQuery(volumeName, isVQL, query, cancelToken);
                return Ok(returnValue);
            }
            catch (Exception ex)
            {
                Log.Error("GetObjectValueByQuery throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                archives = null;
            }
        }


    }
}
