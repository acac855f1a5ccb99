/*
 * Returns the correspondence view for one dossier after confirming that the current user may
 * access it. The action validates the key, resolves the user-management service from the DI
 * container to test access for CurrentUser.UserKey, and only then asks CorrespondenceViewBusiness
 * for the data. Denial and any other failure both end up in the catch block.
 */
using System;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Viewer.Plugin.Business.CorrespondenceView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    [ApiController]
    public class CorrespondenceViewController : ViewerBaseController
    {
        private const string ERR_AccessDenied = "Common.Error.AccessDenied";
        CorrespondenceViewBusiness _corresViewBusiness;

        public CorrespondenceViewController(HttpContextAccessor httpAcceesor, CorrespondenceViewBusiness correspondenceView) : base(httpAcceesor)
        {
            _corresViewBusiness = correspondenceView;
        }
        /// <summary>
        /// GET
        /// </summary>
        [HttpGet("{dossierKey}")]
        public async Task<IActionResult> Get(long dossierKey)
        {
            _log.Info("Start: Get correspondence view");
            // Negative keys are rejected with BadRequest before any lookup; zero passes this
            // check.
            if (dossierKey < 0)
            {
                return BadRequest(ModelState);
            };

            IActionResult action = null;

            try
            {
                // The synchronous access check and data load run on a separate task; the result is
                // stored in the captured action variable, and an exception thrown inside surfaces
                // at the await.
                await Task.Factory.StartNew(() =>
                {
                    var hasAccessRight = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.ResolveFunc<VELTATIA.TRS.Viewer.UserManagement.Service.Contract.IUserManagementService, bool>(e => e.HasAccessRightToDossier(CurrentUser.UserKey, dossierKey));

                    if (hasAccessRight)
                    {
                        var model = _corresViewBusiness.GetCorrespondenceData(dossierKey);
                        action = Ok(model);
                    }
                    else
                    {
                        // Denial is signalled by throwing, so it reaches the catch and is answered
                        // through InternalServer like any other error rather than with a distinct
                        // status.
                        var ex = ViewerLocalizer.GetString(ERR_AccessDenied);
                        _log.Info(ex);
                        throw new Exception(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                _log.Error("Error occurred when getting the correspondence view", ex);
                action = InternalServer(ex);
            }

            _log.Info("End: Get correspondence view");
            return action;
        }


        private static ILog _log = LogManager.GetLogger(typeof(CorrespondenceViewController));
    }
}
