/*
 * Serves custom tree filters for eCTD views under api/ectd/CustomFilter. It covers listing
 * filters, checking name uniqueness, loading templates and trees, privilege queries, and saving,
 * updating and deleting filters and their nodes. Each action resolves a CustomFilter business
 * object through a factory, forwards route, query and body values to it, and wraps the result in
 * Ok. Only the status-filter privilege action first loads an application and submission; it checks
 * both and answers 400 with model-state errors when either is missing. Errors are written to the
 * class's log4net logger before the 500 response.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Reflection;
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.Core.Models;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// On failure these actions return StatusCode(500) without a body,
    /// rather than the base InternalServer helper.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class CustomFilterController : EctdBaseController
    {
        /// <summary>
        /// This factory resolves from the plugin's Unity container each time it is invoked; only
        /// two actions dispose what it returns.
        /// </summary>
        private readonly Func<CustomFilter> _customFilterFunc;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The application factory is used only by GetStatusFilterPrivilege, to reach the
        /// submission whose status-filter privilege is queried.
        /// </summary>
        private readonly Func<VELTATIA.TRS.API.eCTD.Plugin.Business.Application> _applicationFunc;

        public CustomFilterController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _customFilterFunc = () => PluginPackage.PluginContainer.Resolve<CustomFilter>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.eCTD.Plugin.Business.Application>();

        }
        /// <summary>
        /// Whether public filters are included comes from the path segment itself, so a request
        /// looks like api/ectd/CustomFilter/true.
        /// </summary>
        [HttpGet("{showPublic}")]
        public async Task<IActionResult> LoadFilters(bool showPublic)
        {
            try
            {
                List<CustomFilterModel> lstCustomFilter = await _customFilterFunc().LoadFilters(showPublic);
                return Ok(lstCustomFilter);
            }
            catch (Exception ex)
            {
                Log.Error("LoadFilters throws error: ", ex);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// The filter name comes from the query string and the id from the path.
        /// </summary>
        [HttpGet("check-filter/{selectedFilterId}")]
        public async Task<IActionResult> CheckFilterAlreadyExist(long selectedFilterId, [FromQuery] string filterName)
        {
            try
            {
                // The business method takes the name first and the id second, the reverse of their
                // order in the URL.
                bool exists = await _customFilterFunc().CheckFilterAlreadyExist(filterName, selectedFilterId);
                return Ok(exists);
            }
            catch (Exception ex)
            {
                Log.Error("CheckFilterAlreadyExist throws error: ", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("all-ectd-template")]
        public async Task<IActionResult> GetAllEctdTemplates()
        {
            try
            {
                IEnumerable<EctdTemplateModel> filters = await _customFilterFunc().GetAllEctdTemplates();
                return Ok(filters);
            }
            catch (Exception ex)
            {
                Log.Error("GetAllEctdTemplates throws error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The three ids are forwarded in route order, and the tree comes back as whatever type
        /// LoadTree returns.
        /// </summary>
        [HttpGet("load-tree/{regionalId}/{ichId}/{filterId}")]
        public async Task<IActionResult> LoadTree(long regionalId, long ichId, long filterId)
        {
            try
            {
                var node = await _customFilterFunc().LoadTree(regionalId, ichId, filterId);
                return Ok(node);
            }
            catch (Exception ex)
            {
                Log.Error("LoadTree throws error: ", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("load-privilege")]
        public async Task<IActionResult> LoadPrivilege()
        {
            try
            {
                // A single bool is returned to the client rather than a list of individual
                // privileges.
                bool hasAnyPrivilege = await _customFilterFunc().LoadPrivilege();
                return Ok(hasAnyPrivilege);
            }
            catch (Exception ex)
            {
                Log.Error("LoadPrivilege throws error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpDelete("{filterId}")]
        public async Task<IActionResult> DeleteCustomFilter(long filterId)
        {
            try
            {
                // The business result is passed through, so a false from the delete still arrives
                // with a 200 status.
                bool success = await _customFilterFunc().DeleteCustomFilter(filterId);
                return Ok(success);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteCustomFilter throws error: ", ex);
                return StatusCode(500);
            }

        }

        /// <summary>
        /// SaveFilter and UpdateFilter share the controller's base route and differ only by verb,
        /// POST versus PUT, and both take a whole CustomFilterModel in the body.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> SaveFilter([FromBody] CustomFilterModel model)
        {
            try
            {
                var result = await _customFilterFunc().SaveFilter(model);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("SaveFilter throws error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpPut()]
        public async Task<IActionResult> UpdateFilter([FromBody] CustomFilterModel model)
        {
            try
            {
                var result = await _customFilterFunc().UpdateFilter(model);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateFilter throws error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("save-filter-nodes/{filterId}")]
        public async Task<IActionResult> SaveFilterNodes([FromBody] List<CustomFilterNode> nodes, long filterId)
        {
            try
            {
                var res = await _customFilterFunc().SaveFilterNodes(nodes, filterId);
                return Ok(res);
            }
            catch (Exception ex)
            {
                Log.Error("SaveFilterNodes throws error: ", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("filternodes/{filterId}")]
        public async Task<IActionResult> GetFilterNodes(long filterId)
        {
            try
            {
                // Here and in GetStatusFilterPrivilege the business object is disposed; returning
                // inside using still disposes it after the Ok result is built.
                using (var customFilterFunc = _customFilterFunc())
                {
                    ApiResult result = await customFilterFunc.GetFilterNodes(filterId);
                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetFilterNodes throws error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("statusfilterprivilege/{applicationId}/{submissionId}")]
        public async Task<IActionResult> GetStatusFilterPrivilege(long applicationId, long submissionId)
        {
            try
            {
                using (Business.Application applicationLogic = _applicationFunc())
                {
                    IEctdApplication application = await applicationLogic.GetApplication(applicationId);
                    // Unlike CopyPasteController, a missing application is caught here and
                    // answered with 400 instead of failing inside the submission lookup.
                    if (application == null)
                    {
                        // The localized RequiredField entry is a format string whose placeholder
                        // receives the parameter name; the error is keyed ApplicationId in the
                        // model state returned as the 400 body.
                        ModelState.AddModelError("ApplicationId", string.Format(EctdLocalizer["RequiredField"], "applicationId"));
                        return BadRequest(ModelState);
                    }

                    // A null Submissions collection and an id with no match both give null here,
                    // and both lead to the SubmissionId error below.
                    ISubmission submission = ((SubmissionCollection)application.Submissions)?.GetSubmission(submissionId);
                    if (submission == null)
                    {
                        ModelState.AddModelError("SubmissionId", string.Format(EctdLocalizer["RequiredField"], "submissionId"));
                        return BadRequest(ModelState);
                    }

                    using (var customFilterFunc = _customFilterFunc())
                    {                        
                        // Only the resolved submission is passed on; the application served just
                        // to reach it.
                        ApiResult result = await customFilterFunc.GetStatusFilterPriviledge(submission);
                        return Ok(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetStatusFilterPrivilege throws error: ", ex);
                return StatusCode(500);
            }
        }

    }
}
