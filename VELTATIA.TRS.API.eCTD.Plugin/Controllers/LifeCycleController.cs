/*
 * Serves the lifecycle endpoints of an eCTD application: listing lifecycle candidates, applying
 * the client's chosen operations to them, checking a rendition, and listing the latest sequence
 * leafs. Logic objects come from the plugin container through stored delegates each time an action
 * runs. The candidate listing loads the application through the Application logic, while the other
 * actions open it through the IEctdApplication service. The update and latest-leaf actions first
 * call InheritNodeExtensionsForLifecycleCandidates for the selected submission before doing their
 * own work. Failures are logged and returned as 500.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Logic;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class LifeCycleController : EctdBaseController
    {
        public LifeCycleController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            _lifeCycleFunc = () => PluginPackage.PluginContainer.Resolve<LifeCycle>();
            _ectdApplicationService = () => PluginPackage.PluginContainer.Resolve<IEctdApplication>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
        }

        [HttpGet("GetLifeCycleCandidates/{applicationID}/{checkNewVersionOfFilesInIncremental}")]
        public async Task<IActionResult> GetLifeCycleCandidates(long applicationID, bool checkNewVersionOfFilesInIncremental = false)
        {
            var lifeCycleModelCollection = new List<LifeCycleModel>();           
            var lifeCycleLogic = _lifeCycleFunc();
            var processApplicationLogic = this._applicationFunc();

            try
            {
                // The flag only decides the second argument of GetApplication: false when it is
                // set, true otherwise. Both branches then read and convert the candidates in the
                // same way.
                if (checkNewVersionOfFilesInIncremental)
                {
                    var application = await processApplicationLogic.GetApplication(applicationID, false).ConfigureAwait(true);

                    var lifeCycleSource = await lifeCycleLogic.GetLifeCycleCandidates(application).ConfigureAwait(false);

                    lifeCycleModelCollection = lifeCycleLogic.ConvertToLifeCycleModel(lifeCycleSource);
                }
                else
                {
                    var application = await processApplicationLogic.GetApplication(applicationID, true).ConfigureAwait(true);

                    var lifeCycleSource = await lifeCycleLogic.GetLifeCycleCandidates(application).ConfigureAwait(false);

                    lifeCycleModelCollection = lifeCycleLogic.ConvertToLifeCycleModel(lifeCycleSource);
                }
                return Ok(lifeCycleModelCollection);
            }catch (Exception ex)
            {
                Log.Error("GetLifeCycleCandidates throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            finally
            {
                // Only the LifeCycle object is disposed; the reference to the Application logic is
                // simply dropped.
                lifeCycleLogic.Dispose();
                processApplicationLogic = null;
            }
        }


        [HttpPut]
        [Route("UpdateLifceCycle")]
        public async Task<IActionResult> UpdateLifceCycle([FromQuery]long applicationID, [FromQuery]long submissionID, [FromBody]IList<LifeCycleModel> lifeCycleLeafs)
        {
            bool success = false;                            
            var lifecycleLogic = _lifeCycleFunc();
            var ectdApplicationService = this._ectdApplicationService();
            try
            {
                var application = ectdApplicationService.Open(applicationID, false);
                // FirstOrDefault yields null when no submission has this id, and that null is
                // passed on to the lifecycle calls.
                var seletedSubmission = application.Submissions.Cast<ISubmission>().Where(s=>s.ID == submissionID).FirstOrDefault();
                // Node extensions are inherited before the candidates are read, so the candidate
                // list is built from the application after inheritance.
                await lifecycleLogic.InheritNodeExtensionsForLifecycleCandidates(application, seletedSubmission).ConfigureAwait(false);

                var lifeCycleCollection = await lifecycleLogic.GetLifeCycleCandidates(application).ConfigureAwait(false);

                // The posted leafs are applied onto the freshly read candidates, so
                // UpdateLifeCycle receives the server's current candidate set rather than the
                // posted list itself.
                lifeCycleCollection = lifecycleLogic.UpdateOperationAndLatestVersionLabel(lifeCycleCollection, lifeCycleLeafs);

                success = await lifecycleLogic.UpdateLifeCycle(application, seletedSubmission, lifeCycleCollection).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateLifceCycle throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            finally
            {
                lifecycleLogic.Dispose();
                ectdApplicationService = null;
            }

            // Reached only when no exception occurred; success is whatever UpdateLifeCycle
            // returned.
            return Ok(success);
        }

        [HttpPost]
        [Route("IsValidRendition")]
        public async Task<IActionResult> IsValidRendition([FromBody]LifeCycleModel lco, [FromQuery]long applicationID)
        {
            bool success = false;                       
            var lifeCycleLogic = _lifeCycleFunc();
            var ectdApplicationService = this._ectdApplicationService();
            try
            {
                var application = ectdApplicationService.Open(applicationID, false);
                // Convert.ToInt32 turns the submission number into an int (the text "0003" gives
                // 3). A value it cannot convert throws, and the catch block turns that into a 500.
                var selectedSubmission = application.GetSubmission(Convert.ToInt32(lco.SubmissionNumber));
                success = await lifeCycleLogic.IsValidRendition(lco, selectedSubmission).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("IsValidRendition throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            finally
            {
                lifeCycleLogic.Dispose();
                ectdApplicationService = null;
            }

            return Ok(success);
        }

        [HttpPost]
        [Route("getLatestSeqLeafs")]
        public async Task<IActionResult> GetLatestSeqLeafs([FromQuery]long applicationID, [FromQuery]long submissionID, [FromBody]IList<LifeCycleModel> lifeCycleLeafs)
        {
            var latestSeqLeafs = new List<string>();
            var lifeCycleLogic = _lifeCycleFunc();
            var ectdApplicationService = this._ectdApplicationService();
            try
            {
                var application = ectdApplicationService.Open(applicationID, false);
                var seletedSubmission = application.Submissions.Cast<ISubmission>().Where(s => s.ID == submissionID).FirstOrDefault();
                // This is the same inheritance step as in the update action, run before the latest
                // sequence leafs are worked out from the posted list.
                await lifeCycleLogic.InheritNodeExtensionsForLifecycleCandidates(application, seletedSubmission).ConfigureAwait(false);
                latestSeqLeafs = await lifeCycleLogic.GetLatestSeqLeafs(application, lifeCycleLeafs).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("GetLatestSeqLeafs throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            finally
            {
                lifeCycleLogic.Dispose();
                ectdApplicationService = null;
            }

            return Ok(latestSeqLeafs);
        }

        /// <summary>
        /// Sets the LifeCycle and application-service delegates to null, then runs base disposal.
        /// </summary>
        public override void Dispose()
        {
            _lifeCycleFunc = null;
            _ectdApplicationService = null;
            base.Dispose();
        }
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<LifeCycle> _lifeCycleFunc;
        public Func<IEctdApplication> _ectdApplicationService;
        public Func<Application> _applicationFunc;
    }
    
}
