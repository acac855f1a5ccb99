/*
 * Exposes one PUT endpoint that checks an application key, a submission number and a folder key,
 * loads the application, and has the SortFileByAlphabetically service run its file sort on that
 * folder. Both business objects are resolved from the plugin's Unity container through factory
 * delegates and disposed after each use. The response is true only when an application was found
 * and the sort reported that it ran.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class SortFileByAlphabeticallyController : EctdBaseController
    {
        /// <summary>
        /// Factories rather than instances, so each request resolves its own business objects when
        /// it needs them, not when the controller is built.
        /// </summary>
        private Func<SortFileByAlphabetically> _sortFileByAlphabeticallyFunc;
        private Func<VELTATIA.TRS.API.eCTD.Plugin.Business.Application> _applicationFunc;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SortFileByAlphabeticallyController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _sortFileByAlphabeticallyFunc = () => PluginPackage.PluginContainer.Resolve<SortFileByAlphabetically>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.eCTD.Plugin.Business.Application>();
        }


        [HttpPut("runsortfile/{applicationKey}/{submissionNumber}/{folderKey}")]
        public async Task<IActionResult> RunSortFile(long applicationKey, string submissionNumber, long folderKey)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                // Validation failures are returned as 400 with model-state errors, using the
                // localized Invalid message formatted with the parameter name.
                ModelState.AddModelError("applicationKey", string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, "applicationKey"));
                return BadRequest(ModelState);
            }
            // The match is not anchored, so any value containing four consecutive digits passes;
            // for example, "0003" and "A12345" both pass, while "12a3" fails.
            if (!Regex.IsMatch(submissionNumber, "[0-9]{4}"))
            {
                Log.Debug("Submission Number is invalid!");
                ModelState.AddModelError("submissionNumber", string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, "submissionNumber"));
                return BadRequest(ModelState);
            }
            if (folderKey <= 0)
            {
                Log.Debug("Folder Key is invalid!");
                ModelState.AddModelError("folderKey", string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, "folderKey"));
                return BadRequest(ModelState);
            }

            try
            {
                var applicationBusiness = _applicationFunc();
                // The boolean and null arguments are passed positionally to GetApplication; the
                // business object is disposed as soon as the application has been read.
                var application = await applicationBusiness.GetApplication(applicationKey, true, null, false, false, false);
                applicationBusiness.Dispose();

                bool isRun = false;

                // An unknown application is not an error: the sort is skipped and the response is
                // 200 with false.
                if (application != null)
                {
                    var sortFile = _sortFileByAlphabeticallyFunc();
                    isRun = await sortFile.RunSortFile(application, submissionNumber, folderKey);
                    sortFile.Dispose();
                }

                return Ok(isRun);
            }
            catch (Exception ex)
            {
                Log.Error("RunSortFile throws exception", ex);
                // Unlike the validation failures above, exceptions go through the base
                // controller's InternalServer helper.
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Disposes the base first, then drops both factories so no further resolution can happen
        /// through this controller.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _sortFileByAlphabeticallyFunc = null;
            _applicationFunc = null;
        }
    }
}
