/*
 * Exposes HTTP endpoints under api/viewer/EctdConnection to delete, update, insert and list
 * connections, each passing its input to the injected business object. Every action runs its
 * business call inside Task.Factory.StartNew and awaits it, with the lambda storing the response
 * in a local that is returned afterwards. Failures are handled two ways: delete and list log and
 * return InternalServer, while update and insert log and still answer 200 with Success false.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Attributes;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{

    /// <summary>
    /// The privilege check on the class applies to every action below.
    /// </summary>
    [ViewerAdminPrivilege(ViewerAdminPrivileges.System)]
    [Route("api/viewer/[controller]")]
    public class EctdConnectionController : ViewerBaseController
    {
        private EctdConnectionBusiness _ectdConnectionBusiness;
        public EctdConnectionController(IHttpContextAccessor httpContextAccessor, EctdConnectionBusiness ectdConnectionBusiness) : base(httpContextAccessor)
        {
            _ectdConnectionBusiness = ectdConnectionBusiness;
        }

        [HttpDelete]
        [Route("DeleteConnection/{connectionKey}")]
        public async Task<IActionResult> DeleteConnection(Int32 connectionKey, CancellationToken cancellationToken)
        {
            IActionResult result = null;
            try
            {
                // Awaiting the task rethrows any exception thrown inside the lambda, so the catch
                // below handles business failures; result is set only when the lambda finishes.
                await Task.Factory.StartNew(() =>
                 {
                     result = this.Ok(_ectdConnectionBusiness.DeleteConnection(connectionKey, cancellationToken));
                 });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Delete Repository.", ex);
                return base.InternalServer(ex);
            }
            return result;
        }

        [HttpPut]
        [Route("UpdateConnection")]
        public async Task<IActionResult> UpdateConnection([FromBody]EctdConnection connection, CancellationToken cancellationToken)
        {
            IActionResult actionResult = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var result = _ectdConnectionBusiness.UpdateConnection(connection, cancellationToken);
                    actionResult = this.Ok(new ApiResult { Success = result });
                });
            }
            catch (Exception ex)
            {
                _log.Error("Update Repository action is failed", ex);
                // The failure still returns 200, so callers must read Success rather than the
                // status code to detect it.
                actionResult = this.Ok(new ApiResult { Success = false });
            }
            return actionResult;
        }

        [HttpPost]
        [Route("InsertConnection")]
        public async Task<IActionResult> InsertConnection([FromBody]EctdConnection connection, CancellationToken cancellationToken)
        {
            IActionResult actionResult = null;
            try
            {
                // The request is rejected here whenever the model state is invalid.
                if (!ModelState.IsValid)
                {
                    // Model-binding errors return 400 with the error details before any business
                    // call runs.
                    return this.BadRequest(ModelState);
                }
               
                await Task.Factory.StartNew(() =>
                {
                    var result = _ectdConnectionBusiness.InsertConnection(connection, cancellationToken);
                    actionResult = this.Ok(new ApiResult { Success = result }); ;
                });
            }
            catch (Exception ex)
            {
                _log.Error("Insert Repository action is failed", ex);
                actionResult = this.Ok(new ApiResult { Success = false });
            }
            return actionResult;
        }

        [HttpGet]
        [Route("certain-type-connection/{connectionType}")]
        public async Task<IActionResult> GetCertainTypeConnection(Int32 connectionType)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // ToArray evaluates the sequence inside the task, so errors raised while
                    // enumerating reach the catch instead of surfacing during serialization.
                    result = this.Ok(_ectdConnectionBusiness.GetEctdConnections(connectionType, true).ToArray());
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Certain Type Connection.", ex);
                return base.InternalServer(ex);
            }
            return result;
        }

        /// <summary>
        /// One static logger is shared by all controller instances.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(EctdConnectionController));
    }
}
