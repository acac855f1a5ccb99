/*
 * Exposes license queries over HTTP under api/viewer/License. Each action runs one LicenseBusiness
 * call on a thread-pool task, awaits it, and wraps the result in a 200 response. Three actions
 * share the per-feature count method: two pass a fixed feature name and one takes the name from
 * the request. Only the ESG check catches exceptions; in the other actions they propagate out of
 * the action unhandled.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.Admin
{
    [Route("api/viewer/[controller]")]
    [ApiController]
    public class LicenseController : ViewerBaseController
    {
        /// <summary>
        /// Set once through the constructor and used by every action; the controller keeps no other
        /// state of its own.
        /// </summary>
        private LicenseBusiness _licenseBusiness;
        public LicenseController(IHttpContextAccessor httpContextAccessor, LicenseBusiness licenseBusiness) : base(httpContextAccessor)
        {
            _licenseBusiness = licenseBusiness;
        }

        /// <summary>
        /// Get viewer license information
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> GetViewerLicenseInformation()
        {
            // The inherited ViewerLocalizer is passed in so the business layer can build localized
            // text. The awaited Ok result converts to IActionResult.
            var controllerResponse = Task.Run(() =>
            {
                return Ok(_licenseBusiness.GetViewerLicenseInformation(ViewerLocalizer));
            });

            return await controllerResponse;
        }
        /// <summary>
        /// Get number of license
        /// </summary>
        /// <returns></returns>
        [Route("get-vlm-number-of-license-viewer")]
        public async Task<IActionResult> GetVLMLicense()
        {
            var controllerResponse = Task.Run(() =>
            {
                // Same business call as the by-feature action, with the feature name fixed to
                // ViewerVLM.
                return Ok(_licenseBusiness.GetNumberOfLicenseViewerByFeature("ViewerVLM"));
            });

            return await controllerResponse;
        }

        [Route("get-workflow-number-of-license-viewer")]
        public async Task<IActionResult> GetWorkflowLicense()
        {
            var controllerResponse = Task.Run(() =>
            {
                // Same business call again, with the feature name fixed to WorkflowEdit.
                return Ok(_licenseBusiness.GetNumberOfLicenseViewerByFeature("WorkflowEdit"));
            });

            return await controllerResponse;
        }
        /// <summary>
        /// The feature name binds from the query string and is passed on unchecked, so a request
        /// that omits it reaches the business layer as null.
        /// </summary>
        [Route("get-number-of-license-by-feature")]
        public async Task<IActionResult> GetNumberOfLicenseViewerByFeature(string feature)
        {
            var controllerResponse = Task.Run(() =>
            {
                return Ok(_licenseBusiness.GetNumberOfLicenseViewerByFeature(feature));
            });
            return await controllerResponse;
        }

        /// <summary>
        /// The {DossierKey} segment binds to dossierKey by name regardless of case. A segment that
        /// does not parse as a long fails model binding and gets a 400 from the ApiController check
        /// before this method runs.
        /// </summary>
        [HttpGet]
        [Route("CheckDtdSupport/{DossierKey}")]
        public async Task<IActionResult> GetDtdSupport(long dossierKey)
        {
            var controllerResponse = Task.Run(() =>
            {
                return Ok(_licenseBusiness.CheckDTDSupport(dossierKey));
            });

            return await controllerResponse;
        }

        [HttpGet]
        [Route("checkEsgLicense")]
        public async Task<IActionResult> checkEsgLicense()
        {
            try
            {
                IActionResult result = null;
                // The delegate writes result through the closure. Awaiting StartNew ensures it is
                // set before the return, and an exception thrown inside surfaces at the await and
                // is caught below.
                await Task.Factory.StartNew(
                    () =>
                    {
                        result = Ok(_licenseBusiness.CheckESGLicense());
                    });
                return result;
            }
            catch (Exception ex)
            {
                // Answers 502 with the exception object itself as the response body.
                return StatusCode(502, ex);
            }
        }
    }
}
