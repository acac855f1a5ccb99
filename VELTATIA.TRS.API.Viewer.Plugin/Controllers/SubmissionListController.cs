/*
 * Returns the submission list of a dossier and the detail of a single task. Both are given only to
 * users who pass the task-assignment privilege check; everyone else gets 401.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models.SubmissionList;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    public class SubmissionListController : ViewerBaseController
    {
        private readonly SubmissionListBusiness _submissionListBusiness;
        private readonly UserPrivilegeBusiness _privBusiness;

        public SubmissionListController(IHttpContextAccessor httpContextAccessor, SubmissionListBusiness submissionListBusiness,
            UserPrivilegeBusiness privBusiness) : base(httpContextAccessor)
        {
            _submissionListBusiness = submissionListBusiness;
            _privBusiness = privBusiness;
        }

        [HttpGet("list")]
        public async Task<IActionResult> GetSubmissionListAsync(long dossierKey)
        {
            bool hasPrivilege = await _privBusiness.CheckPriviledgeTaskAssignment();
            if (!hasPrivilege)
            {
                return StatusCode(401);
            }
            // Only the privilege check is awaited, so the business calls here run synchronously on
            // the request thread. No exception is caught, so errors reach the framework's
            // pipeline.
            var response = _submissionListBusiness.GetSubmissionList(dossierKey);
            return Ok(response);
        }

        [HttpGet("taskDetail")]
        public async Task<IActionResult> GetTaskDetail(long taskId)
        {
            bool hasPrivilege = await _privBusiness.CheckPriviledgeTaskAssignment();
            if (!hasPrivilege)
            {
                return StatusCode(401);
            }
            var response = _submissionListBusiness.GetTaskDetail(taskId);
            return Ok(response);
        }
    }
}
