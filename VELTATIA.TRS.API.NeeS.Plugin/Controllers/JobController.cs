using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.Core.Models;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class JobController : NeeSBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<JobQueueManagerDlgLogic> _jobQueueManagerDlgLogic;
        private Func<JobQueueLogic> _jobQueueBusiness;
        private Func<PublicationLogic> _publicationFunc;

        public JobController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _jobQueueManagerDlgLogic = () => PluginPackage.PluginContainer.Resolve<JobQueueManagerDlgLogic>();
            _jobQueueBusiness = () => PluginPackage.PluginContainer.Resolve<JobQueueLogic>();
            _publicationFunc = () => PluginPackage.PluginContainer.Resolve<PublicationLogic>();
        }

        [HttpPut("{securityKey}/queueTable/{pubId}/{tableType}/{skipLatest}/{cluster}")]
        public async Task<IActionResult> QueueTable(string securityKey, long pubId, int tableType, bool skipLatest, string cluster)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(QueueTable), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var result = await _jobQueueBusiness().QueueTable(securityKey, pubId, tableType, skipLatest, cluster);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(QueueTable)} throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("QueueSingleTable")]
        public async Task<IActionResult> QueueSingleTable([FromBody] QueueTableOptionsModel jobQueue, CancellationToken isCancelToken)
        {
            var checkPublicationCommand = PluginPackage.PluginContainer.Resolve<ICommand>(nameof(CheckPublicationAccessPrivilegeCommandService)) as CheckPublicationAccessPrivilegeCommandService;
            checkPublicationCommand.PublicationId = jobQueue.PublicationId;
            checkPublicationCommand.Privileges = new[] { AccessPrivileges.PublicationJobQueue };
            if (!await checkPublicationCommand.HasPrivilege())
            {
                return Unauthorized(null);
            }

            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(QueueSingleTable), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var result = await _jobQueueBusiness().QueueSingleTable(jobQueue, isCancelToken);
                return Ok(new Tuple<bool, string>(true, result));
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(QueueSingleTable)} throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("QueueTables")]
        public async Task<IActionResult> QueueTables([FromBody] QueueTableOptionsModel jobQueue, CancellationToken isCancelToken)
        {
            var checkPublicationCommand = PluginPackage.PluginContainer.Resolve<ICommand>(nameof(CheckPublicationAccessPrivilegeCommandService)) as CheckPublicationAccessPrivilegeCommandService;
            checkPublicationCommand.PublicationId = jobQueue.PublicationId;
            checkPublicationCommand.Privileges = new[] { AccessPrivileges.PublicationJobQueue };
            if (!await checkPublicationCommand.HasPrivilege())
            {
                return Unauthorized(null);
            }

            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(QueueTables), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var result = await _jobQueueBusiness().QueueTables(jobQueue, isCancelToken);
                return Ok(new Tuple<bool, string>(true, result));
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(QueueTables)} throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("publish")]
        public async Task<IActionResult> Publish([FromBody] PublishOptionsModel options, CancellationToken isCancelToken)
        {
            var publicationLogic = _publicationFunc();

            var checkPublicationCommand = PluginPackage.PluginContainer.Resolve<ICommand>(nameof(CheckPublicationAccessPrivilegeCommandService)) as CheckPublicationAccessPrivilegeCommandService;
            checkPublicationCommand.PublicationId = options.PublicationId;
            checkPublicationCommand.Privileges = new[] { AccessPrivileges.PublicationJobQueue };

            try
            {
                if (!await checkPublicationCommand.HasPrivilege())
                {
                    return Unauthorized(null);
                }

                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(Publish), Log, ModelState);
                    return BadRequest(ModelState);
                }

                var result = await _jobQueueBusiness().Publish(options, isCancelToken);
                return Ok(new Tuple<bool, string>(true, result));
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(Publish)} throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("LogById/{jobId}")]
        public async Task<IActionResult> GetLogById(long jobId)
        {
            try
            {
                var data = await Task.FromResult(_jobQueueBusiness().GetAllLogsByJobId(jobId));

                return Ok(data);
            } 
            catch(Exception ex)
            {
                Log.Fatal($"{nameof(GetLogById)} throws exception", ex);
                return InternalServer(ex);
            }
        }
    }
}
