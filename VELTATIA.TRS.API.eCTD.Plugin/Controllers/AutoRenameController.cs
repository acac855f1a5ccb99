using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using System.Linq;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class AutoRenameController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Func<AutoRename> _autoRenameFunc;
        private Func<Application> _applicationFunc;

        public AutoRenameController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _autoRenameFunc = () => PluginPackage.PluginContainer.Resolve<AutoRename>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
        }

        [HttpPut]
        [Route("runFolder/{applicationKey}/{submissionNumber}/{folderKey}")]
        public async Task<IActionResult> RunFolder(long applicationKey, string submissionNumber, long folderKey)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, nameof(applicationKey)));
                return BadRequest(ModelState);
            }
            else
            {
                if (!Regex.IsMatch(submissionNumber, "[0-9]{4}"))
                {
                    Log.Debug("Submission Number is invalid!");
                    ModelState.AddModelError(nameof(submissionNumber), string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, nameof(submissionNumber)));
                    return BadRequest(ModelState);
                }
                else
                {
                    if (folderKey <= 0)
                    {
                        Log.Debug("Folder Key is invalid!");
                        ModelState.AddModelError(nameof(folderKey), string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, nameof(folderKey)));
                        return BadRequest(ModelState);
                    }
                }
            }

            try
            {
                var applicationBusiness = _applicationFunc.Invoke();
                var application = await applicationBusiness.GetApplication(applicationKey);
                applicationBusiness.Dispose();

                var result = new RenameTitleResult();
                if (application is not null)
                {
                    var autoRename = _autoRenameFunc.Invoke();
                    result = await autoRename.RunFolder(application, submissionNumber, folderKey);
                    autoRename.Dispose();

                    foreach (var item in result.Messages)
                        item.Message = string.Format(item.Message, string.Format(EctdLocalizer[item.ResourceKey]?.Value, item.Params.ToArray()));
                }

                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Fatal("RunFolder throws exception", exception);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpPut]
        [Route("runLeaves/{applicationKey}")]
        public async Task<IActionResult> RunLeaves(long applicationKey, [FromBody] IEnumerable<long> leafKeys)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, nameof(applicationKey)));
                return BadRequest(ModelState);
            }

            try
            {
                var applicationBusiness = _applicationFunc.Invoke();
                var application = await applicationBusiness.GetApplication(applicationKey);
                applicationBusiness.Dispose();

                var result = new RenameTitleResult();
                if (application is not null)
                {
                    var autoRename = _autoRenameFunc.Invoke();
                    result = await autoRename.RunLeaves(application, leafKeys);
                    autoRename.Dispose();

                    foreach (var item in result.Messages)
                        item.Message = string.Format(item.Message, string.Format(EctdLocalizer[item.ResourceKey]?.Value, item.Params.ToArray()));
                }

                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Fatal("RunLeaves throws exception", exception);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("{applicationKey}/{leafKey}")]
        public async Task<IActionResult> Get(long applicationKey, long leafKey)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, nameof(applicationKey)));
                return BadRequest(ModelState);
            }
            else
            {
                if (leafKey <= 0)
                {
                    Log.Debug("Leaf Key is invalid!");
                    ModelState.AddModelError(nameof(leafKey), string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, nameof(leafKey)));
                    return BadRequest(ModelState);
                }
            }

            try
            {
                var applicationBusiness = _applicationFunc.Invoke();
                var application = await applicationBusiness.GetApplication(applicationKey);
                applicationBusiness.Dispose();

                bool result = false;
                if (application is not null)
                {
                    var autoRename = _autoRenameFunc.Invoke();
                    result = await autoRename.IsEnabledLeafFolderView(application, leafKey);
                    autoRename.Dispose();
                }

                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Fatal("Get throws exception", exception);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            _autoRenameFunc = null;
            _applicationFunc = null;
        }
    }
}
