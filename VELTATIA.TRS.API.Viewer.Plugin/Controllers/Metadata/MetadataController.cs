/*
 * Serves eCTD metadata to the viewer: submission metadata by route or by posted model, dossier
 * information by key, and submission information from a posted request. Each action hands off to
 * MetadataBusiness. The two submission actions first look up the caller's time-zone user through
 * ApiUserService, and the business layer receives it with the dossier key, sequence number and
 * dossier type. Failures are logged and returned as server-error responses; the
 * submission-information action gives a bare 500 without the exception.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Metadata;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.Metadata
{
    [Route("api/viewer/[controller]")]
    [ApiController]
    public class MetadataController : ViewerBaseController
    {
        #region Private
        private static readonly ILog _log = LogManager.GetLogger(typeof(MetadataController));
        /// <summary>
        /// These two fields are kept per controller instance, so GetDossierDBAccess resolves each
        /// mode at most once per request.
        /// </summary>
        private IDossierDBAccess _dossierDBAccessWithTransaction;
        private IDossierDBAccess _dossierDBAccessWithoutTransaction;
        private MetadataBusiness _metadataBusiness;
        private ApiUserService _apiUserService;

        /// <summary>
        /// Each mode is resolved on its first call and reused afterwards; isTransaction is passed
        /// as the only resolve argument, so a true and a false call give two separate instances.
        /// </summary>
        private IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return _dossierDBAccessWithTransaction ?? (_dossierDBAccessWithTransaction =
                           DIContainerAccess.Instance.Resolve<IDossierDBAccess>(
                               new System.Collections.Generic.List<object> { true }));
            }
            else
            {
                return _dossierDBAccessWithoutTransaction ?? (_dossierDBAccessWithoutTransaction =
                           DIContainerAccess.Instance.Resolve<IDossierDBAccess>(
                               new System.Collections.Generic.List<object> { false }));
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataController"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public MetadataController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc, MetadataBusiness metadataBusiness, ApiUserService apiservice) : base(
            httpContextAccessor, dmsMetaRepositoryFunc)
        {
            _metadataBusiness = metadataBusiness;
            _apiUserService = apiservice;
        }

        /// <summary>
        /// Gets the submission.
        /// </summary>
        /// <param name="dossierKey">Dossier key.</param>
        /// <param name="submissionNumber">Submission number.</param>
        /// <returns>The submission.</returns>
        [HttpGet("{dossierKey}/{submissionNumber}/{dossierType}")]
        public async Task<IActionResult> GetSubmission(long dossierKey, string submissionNumber, string dossierType)
        {
            try
            {
                // Only the user name is copied onto a new TrsUser, because the name is all the
                // time-zone lookup receives.
                IUser user = new TrsUser { Name = CurrentUser.UserName };
                var timeZoneUser = _apiUserService.GetCurrentTimeZoneUser(user);
                // The route form always passes the default process mode and the default read mode.
                var submission = await _metadataBusiness.GetMetadataBySubmission(
                    dossierKey, submissionNumber, timeZoneUser, dossierType, default(EctdProcessMode), default(ReadModeType));
                return Ok(submission);
            }
            catch (Exception ex)
            {
                // The exception is interpolated into the message, so its full text, including the
                // stack trace, goes into the log line.
                _log.Error($"GetSubmission exception: {ex}");
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Gets the submission.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>The submission.</returns>
        [HttpPost("regional-metedata")]
        public async Task<IActionResult> GetRegionalBySubmission([FromBody] MetaDataDialogModel model)
        {
            try
            {
                IUser user = new TrsUser { Name = CurrentUser.UserName };
                var timeZoneUser = _apiUserService.GetCurrentTimeZoneUser(user);
                // Only a ReadMode of exactly "OpenMetadata" switches to ReadSubmissionMetadata.
                // Any other value, such as "openmetadata" or null, keeps the default read mode,
                // which is the same read mode the GET route uses.
                var submission = await _metadataBusiness.GetMetadataBySubmission(
                    model.DossierKey, model.SubmissionNumber, timeZoneUser, model.DossierType, default(EctdProcessMode),
                    model.ReadMode == "OpenMetadata" ? ReadModeType.ReadSubmissionMetadata : default(ReadModeType));
                return Ok(submission);
            }
            catch (Exception ex)
            {
                _log.Error($"GetSubmission exception: {ex}");
                return InternalServer(ex);
            }
        }


        /// <summary>
        /// Gets the meta data.
        /// </summary>
        /// <param name="dossierKey">Dossier key.</param>
        /// <returns>The meta data.</returns>
        [HttpGet("{dossierKey}")]
        public async Task<IActionResult> GetMeta(long dossierKey)
        {
            try
            {
                // The business call is awaited directly, and the dossier information it returns is
                // sent as the response body.
                var ectdApplication = await _metadataBusiness.GetDossierInfo(dossierKey);
                return Ok(ectdApplication);
            }
            catch (Exception ex)
            {
                _log.Error($"GetSubmission exception: {ex}");
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Gets the submission information.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>The submission information.</returns>
        [Route("get-submission-information")]
        [HttpPost]
        public async Task<IActionResult> GetSubmissionInformation([FromBody]SubmissionInformationRequestModel model)
        {
            try
            {
                IActionResult result = null;
                // GetSubmissionInformation is synchronous, so it runs on a pool thread; result is
                // set inside the task and read only after the await has finished.
                await Task.Factory.StartNew(() =>
                {
                    var submissionModel = _metadataBusiness.GetSubmissionInformation(model);
                    result = Ok(submissionModel);
                });
                return result;
                
            }
            catch (Exception e)
            {
                // An exception thrown inside the task surfaces at the await and ends here as a
                // bare 500 with no body, unlike the other actions, which pass the exception to
                // InternalServer.
                _log.Error("GetSubmissionInformation throw an error: ", e);
                return StatusCode(500);
            }
        }
    }
}
