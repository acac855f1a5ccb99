namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using VELTATIA.TRS.API.eCTD.Plugin.Business;
    using VELTATIA.TRS.API.eCTD.Plugin.Models;
    using log4net;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using global::Unity;
    using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;

    [Route("api/ectd/[controller]")]
    public class AttachContentFromPlaceHolderController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<AttachContentFromPlaceHolder> _attachContentFromPlaceHolderFunc;
        private Func<Application> _applicationFunc; 

        public AttachContentFromPlaceHolderController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _attachContentFromPlaceHolderFunc = () => PluginPackage.PluginContainer.Resolve<AttachContentFromPlaceHolder>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
        }

        /// <summary>
        /// Check leaf contain resolved placeholder
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <param name="submissionNumber"></param>
        /// <param name="leafKeys"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("isFileObject/{applicationKey}/{submissionNumber}")]
        public async Task<IActionResult> IsFileObject(long applicationKey, string submissionNumber, [FromBody] IEnumerable<long> leafKeys)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, "applicationKey"));
                return BadRequest(ModelState);
            }

            if (!Regex.IsMatch(submissionNumber, "[0-9]{4}"))
            {
                Log.Debug("Submission Number is invalid!");
                ModelState.AddModelError("submissionNumber", string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, "submissionNumber"));
                return BadRequest(ModelState);
            }

            try
            {
                var applicationBusiness = _applicationFunc();
                var application = await applicationBusiness.GetApplication(applicationKey);
                applicationBusiness.Dispose();
                FileObjectLeavesResult result = new FileObjectLeavesResult();
                if (application != null)
                {
                    var attachContent = _attachContentFromPlaceHolderFunc();
                    result = await attachContent.CheckIsFileObject(application, submissionNumber, leafKeys);
                    attachContent.Dispose();
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"IsFileObject throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Check leaf have leafObject rendition
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <param name="submissionNumber"></param>
        /// <param name="leafKeys"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("attachContentPlaceholderHaveLeafObject/{applicationKey}/{submissionNumber}")]
        public async Task<IActionResult> AttachContentPlaceholderHaveLeafObject(long applicationKey, string submissionNumber, [FromBody] IEnumerable<long> leafKeys)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", string.Format(EctdLocalizer["Message.Error.Invalid"]?.Value, "applicationKey"));
                return BadRequest(ModelState);
            }

            try
            {
                var applicationBusiness = _applicationFunc();
                var application = await applicationBusiness.GetApplication(applicationKey);
                applicationBusiness.Dispose();
                var result = false;
                if (application != null)
                {
                    var attach = _attachContentFromPlaceHolderFunc();
                    result = await attach.RunAttachContentHaveLeafObject(application, submissionNumber, leafKeys);
                    attach.Dispose();
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"AttachContentPlaceholderHaveLeafObject throws exception", ex);
                return StatusCode(500);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            this._attachContentFromPlaceHolderFunc = null;
            this._applicationFunc = null;
        }
    }
}
