/*
 * Exposes HTTP endpoints that hand four kinds of request to the injected agent business object:
 * dossier caching, manual repository discovery, volume-access checks, and sequence and dossier
 * management. Every action has the same shape. It declares a result holder, runs the synchronous
 * business call inside Task.Factory.StartNew so it executes on a thread-pool thread, awaits that
 * task, and returns the captured value. An exception thrown in the lambda is rethrown by the
 * await, caught by the surrounding try, and turned into a 502. Time-zone lookups and cancellation
 * tokens are used only inside that background task, alongside the business call.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Attributes;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Agent;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers;
using Microsoft.AspNetCore.Authorization;
using VELTATIA.TRS.API.Core.Services;
using System.Threading;
using VELTATIA.TRS.API.Viewer.Plugin.Models.SequenceManagement;
using System.Security.Claims;
using VELTATIA.TRS.API.Viewer.Plugin.Models.DossierManagement;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// With the [controller] token the prefix becomes api/viewer/Agent, so CacheDossier, for
    /// example, answers POST api/viewer/Agent/cachedossier.
    /// </summary>
    [Route("api/viewer/[controller]")]
    public class AgentController : ViewerBaseController
    {
        /// <summary>
        /// Business layer that does the work for every action; the controller only adapts request
        /// bodies to its method arguments and wraps the return values.
        /// </summary>
        private AgentBusineess _agentBussiness;

        /// <summary>
        /// Resolves a user's time zone; it is always queried with the current user from the login
        /// service.
        /// </summary>
        private readonly ApiUserService _apiUserService;

        /// <summary>
        /// Supplies the current user whose time zone is looked up before time-dependent business
        /// calls.
        /// </summary>
        private readonly ApiLoginService _apiLoginService;

        /// <summary>
        /// Static logger shared by all controller instances, written to in the catch blocks before
        /// a 502 is returned.
        /// </summary>
        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(DossierController));

        /// <summary>
        /// All four dependencies come from the dependency-injection container; the accessor is
        /// passed on to the base controller.
        /// </summary>
        public AgentController(IHttpContextAccessor httpContextAccessor, 
            AgentBusineess agentBussiness,
            ApiUserService apiUserService,
            ApiLoginService apiLoginService
            ) : base(httpContextAccessor)
        {
            _agentBussiness = agentBussiness;
            _apiUserService = apiUserService;
            _apiLoginService = apiLoginService;
        }

        /// <summary>
        /// Cache a dossier submission
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost("cachedossier")]
        public async Task<IActionResult> CacheDossier([FromBody] CacheDossierModel model)
        {
            try
            {
                // Captured by the lambda below and read only after the await, so the task has
                // finished writing it before it is returned.
                IActionResult result = null;

                // Runs the blocking business call on a thread-pool thread; if it throws, the await
                // rethrows the exception here and the catch below handles it.
                await Task.Factory.StartNew(() =>
                {
                    // The current user's time zone is resolved first and passed to the business
                    // call together with the dossier key and submission.
                    var timeZoneId = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);
                    result = Ok(_agentBussiness.CacheDossier(model.dossierKey, model.submission, timeZoneId));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot cache dossier.", ex);
                // Every failure is reported as a bare 502 Bad Gateway, not as a 500; callers
                // distinguish success from failure only by this status code.
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        /// <summary>
        /// Init the tree for manually discover
        /// </summary>
        /// <param name="repo"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("InitManualCacheTree")]
        public async Task<IActionResult> InitManualCacheTree([FromBody] ManualDiscoverRespository repo)
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    // The repository description from the body is passed whole; the business
                    // layer's return value becomes the 200 response body.
                    result = Ok(_agentBussiness.InitTreeView(repo));

                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot InitManualCacheTree.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        /// <summary>
        /// Expand a defined node(dossier) para cache
        /// </summary>
        /// <param name="expandReq"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ExpandManualCacheTree")]
        public async Task<IActionResult> ExpandManualCacheTree([FromBody] ExpandManualCacheRequest expandReq)
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    // The node and its repository are read from the request and passed as two
                    // arguments. A missing body makes expandReq null, which throws inside the task
                    // and ends as a 502.
                    result = Ok(_agentBussiness.ExpandNode(expandReq.ExpandNode, expandReq.Respository));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot ExpandManualCacheTree.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        /// <summary>
        /// Get the dossier of a defined node for manual discovery
        /// </summary>
        /// <param name="dossierReq"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetManualDiscoverDossier")]
        public async Task<IActionResult> GetManualDiscoverDossier([FromBody] GetManualCacheDossierRequest dossierReq)
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    // Uses the same ExpandNode and Respository pair as the expand action, but asks
                    // the business layer for the dossier of that node.
                    result = Ok(_agentBussiness.GetManualDiscoveryDossier(dossierReq.ExpandNode, dossierReq.Respository));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot GetManualDiscoverDossier.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        /// <summary>
        /// Discover new eCtd dossier manually
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ManualDiscoverEctdDossier")]
        public async Task<IActionResult> ManualDiscoverEctdDossier([FromBody] ManualDiscoverEctdRequest request)
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    // The whole eCtd discovery request is forwarded unchanged, and the business
                    // result is returned as the body.
                    result = Ok(_agentBussiness.ManualDiscoverEctdDossier(request));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot ManualDiscoverEctdDossier.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }


        /// <summary>
        /// Discover new none-eCtd dossier manually
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ManualDiscoverNoneEctdDossier")]
        public async Task<IActionResult> ManualDiscoverNoneEctdDossier([FromBody] ManualDiscoverNoneEctdRequest request)
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    // Same flow as the eCtd variant, using the separate request type and business
                    // method for non-eCtd dossiers.
                    result = Ok(_agentBussiness.ManualDiscoverNoneEctdDossier(request));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot ManualDiscoverNoneEctdDossier.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        /// <summary>
        /// GET with no input; returns whatever limit the business layer reports, wrapped in 200 OK.
        /// </summary>
        [HttpGet]
        [Route("GetMaxNumberOfSequencesToProccessing")]
        public async Task<IActionResult> GetMaxNumberOfSequencesToProccessing()
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    result = Ok(_agentBussiness.GetMaxNumberOfSequencesToProccessing());
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot ManualDiscoverNoneEctdDossier.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        [Route("update-correspondence-dossier")]
        [HttpPost]
        public async Task<IActionResult> UpdateCorrespondenceDossier([FromBody] DossierRequestModel model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Only DossierKey is taken from the body; the business call's return value
                    // becomes the response body.
                    result = Ok(_agentBussiness.UpdateDossierHasCorrespondence(model.DossierKey));
                });

                return result;
            }
            catch (Exception ex)
            {
                // This catch returns the 502 without writing to the log.
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        [HttpPost]
        [Route("checkAdminVolumeAccess")]
        public async Task<IActionResult> CheckAdminVolumeAccess(AccessVolume accessVolume)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // The AccessVolume model is passed straight through, and the check's outcome
                    // is returned with 200 OK.
                    result = Ok(_agentBussiness.CheckAdminVolumeAccess(accessVolume));
                });

                return result;
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        [HttpPost]
        [Route("CheckAdminVolumeAccessManualCache")]
        public async Task<IActionResult> CheckAdminVolumeAccessManualCache(AccessVolume accessVolume)
        {
            try
            {
                // The localized texts are read on the request thread, before the background task
                // starts, and are passed by resource key. The business layer can then use them
                // without a localizer of its own. A failed lookup here is still inside the try, so
                // it also ends as a 502.
                Dictionary<string, string> resources = new Dictionary<string, string>();
                resources.Add("Dossier.NoMapping.CacheLocation", ViewerLocalizer["Dossier.NoMapping.CacheLocation"].Value);
                resources.Add("Dossier.NoMapping.RepoLocation", ViewerLocalizer["Dossier.NoMapping.RepoLocation"].Value);

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(_agentBussiness.CheckAdminVolumeAccessManualCache(accessVolume, resources));
                });

                return result;
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        /// <summary>
        /// ASP.NET Core binds cancellationToken to the request's abort signal. It is given only to
        /// the business call, not to StartNew, so the task is always started.
        /// </summary>
        [HttpPost("get-sequence-management-info")]
        public async Task<IActionResult> GetSequenceManagementInfo([FromBody] SequenceManagementRequest model, CancellationToken cancellationToken)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // PageNumber and IsRefresh are passed through unchanged; paging and refresh
                    // behaviour are decided in the business layer.
                    result = Ok(_agentBussiness.GetSequenceManagementInfo(model.DossierKey, model.PageNumber, model.IsRefresh, cancellationToken));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get sequence management.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        [HttpPost("update-inactive-submission")]
        public async Task<IActionResult> UpdateInactiveSubmission([FromBody] SequenceInactiveRequest model, CancellationToken cancellationToken)
        {
            // Declared outside the try so the success path can return it after the await
            // completes.
            SequencesUpdateResult result = new SequencesUpdateResult();
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var timeZoneId = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);
                    // The business call returns a bool, which is wrapped as Success. A false
                    // outcome is still sent with 200 OK, so callers must check Success rather than
                    // the status code alone.
                    var success = _agentBussiness.UpdateInactiveSubmission(model.DossierKey, model.SubmissionUpdates, cancellationToken);
                    result = new SequencesUpdateResult
                    {
                        Success = success
                    };
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot update inactive submission.", ex);
                result = new SequencesUpdateResult
                {
                    Success = false
                };
                // An exception produces only the status code, with no SequencesUpdateResult body.
                return StatusCode(StatusCodes.Status502BadGateway);
            }
            // Reached only when the task finished without throwing.
            return Ok(result);
        }

        [HttpPost("get-dossier-management-list")]
        public async Task<IActionResult> GetDossierManagementList([FromBody] DossierManagementRequest model, CancellationToken cancellationToken)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    var timeZoneId = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);
                    // In this business signature the cancellation token comes first, followed by
                    // repository key, time zone, page number and refresh flag; the list is
                    // returned as the body.
                    result = Ok(_agentBussiness.GetDossierListForDossierManagement(cancellationToken, model.RepositoryKey, timeZoneId, model.PageNumber, model.IsRefresh));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get dossier management list.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        [HttpPost("update-inactive-dossier")]
        public async Task<IActionResult> UpdateInactiveDossier([FromBody] DossierManagementInactiveRequest model, CancellationToken cancellationToken)
        {
            // Same pattern as UpdateInactiveSubmission, but keyed by repository and carrying the
            // dossiers to change instead of submissions.
            DossierUpdateResult result = new DossierUpdateResult();
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var timeZoneId = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);
                    // The bool outcome is wrapped in DossierUpdateResult. As with submissions,
                    // false still reaches the caller with 200 OK.
                    var success = _agentBussiness.UpdateInactiveDossier(model.RepositoryKey, model.InactiveDossiers, cancellationToken);
                    result = new DossierUpdateResult
                    {
                        Success = success
                    };
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot update inactive dossier.", ex);
                result = new DossierUpdateResult
                {
                    Success = false
                };
                return StatusCode(StatusCodes.Status502BadGateway);
            }
            // Reached only when the task finished without throwing.
            return Ok(result);
        }

        [HttpPost("get-submission-last-modified-date")]
        public async Task<IActionResult> GetSubmissionLastModifiedDate([FromBody] SubmissionLastModifiedDateRequest model, CancellationToken cancellationToken)
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    var timeZoneId = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);
                    // The whole request model and the token are handed to the business layer, and
                    // its return value is sent as the 200 body.
                    result = Ok(_agentBussiness.GetSubmissionLastModifiedDate(model, cancellationToken));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot update inactive dossier.", ex);
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

    }
}
