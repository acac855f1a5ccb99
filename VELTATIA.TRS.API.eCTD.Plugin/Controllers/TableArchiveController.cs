/*
 * Archives tables for a batch of applications in one POST request. For each application key in the
 * body, it fetches the sequences the caller may write to, honouring the request's IncludeDeleted
 * flag. It then runs the archive logic over them and collects one result per application. The
 * whole action is timed, the Application logic is disposed when the action ends, and an exception
 * anywhere in the batch discards all results and returns a bare 500.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Logging.Timer;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using System.Collections.Generic;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class TableArchiveController : EctdBaseController
    {
        private Func<TableArchiveLogic> _tableArchiveLogicFunc;
        private Func<Application> _applicationFunc;
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        public TableArchiveController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _tableArchiveLogicFunc = () => PluginPackage.PluginContainer.Resolve<TableArchiveLogic>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
        }

        [HttpPost("archive")]
        public async Task<IActionResult> TableArchive([FromBody] TableArchiveModel data)
        {
            using (LogTimerFactory.DMSTimer(Log, nameof(TableArchive)))
            {
                var tableArchiveLogic = _tableArchiveLogicFunc();
                using (var applicationLogic = _applicationFunc())
                {
                    try
                    {
                        var returnModel = new System.Collections.Generic.List<TableArchiveResultModel>();
                        // A null body or null key list throws here inside the try, so it yields
                        // 500 rather than 400.
                        foreach (var applicationKey in data.ApplicationKeys)
                        {
                            TableArchiveResultModel resultModel = new TableArchiveResultModel()
                            {
                                ApplicationKey = applicationKey
                            };
                            var allSequences = await applicationLogic.GetSequencesWithWritePrivilege(applicationKey, data.IncludeDeleted);
                            // Keys with null sequences are left out of the response entirely: for
                            // keys [1, 2] where only key 1 returns sequences, the array holds a
                            // single entry for key 1.
                            if (allSequences != null)
                            {
                                // The same request model is passed for every application, together
                                // with that application's sequences.
                                resultModel.SubmissionResults = await tableArchiveLogic.TableArchive(data, allSequences);
                                returnModel.Add(resultModel);
                            }
                        }
                        return Ok(returnModel); 
                    }
                    catch (Exception e)
                    {
                        Log.Error($"TableArchive throws exception", e);
                        return StatusCode(500);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the archive-logic factory before the base class disposes the controller.
        /// </summary>
        public override void Dispose()
        {
            _tableArchiveLogicFunc = null;
            base.Dispose();
        }
    }
}
