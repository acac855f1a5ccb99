/*
 * Exposes reading and applying sequence-management changes for an eCTD application over HTTP,
 * passing each request to a SequenceManagementBusiness resolved from the plugin's Unity container
 * at call time. Keys of 0 or less are rejected, and exceptions are logged and answered with a
 * generic 500 message.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;


namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class SequenceManagementController : EctdBaseController
    {
        #region private members

        /// <summary>
        /// Each invocation resolves a SequenceManagementBusiness from the plugin container; what
        /// kind of instance comes back depends on how the container registers that type.
        /// </summary>
        private Func<SequenceManagementBusiness> _seqManagementFunc;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        public SequenceManagementController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _seqManagementFunc = () => PluginPackage.PluginContainer.Resolve<SequenceManagementBusiness>();
        }

        
        [HttpGet("getSequencesFromApplication/{applicationKey}")]   
        public async Task<IActionResult> GetSequencesFormApplication(long applicationKey)
        {
            // Rejects keys of 0 or less with a model-state error before any business call.
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", "Application Key is invalid!");
                return BadRequest(ModelState);
            }
            try
            {
                var _sequenceManagementModels = await _seqManagementFunc().GetSequencesFormApplication(applicationKey);
                return Ok(_sequenceManagementModels);
            }
            catch (Exception ex)
            {
                Log.Error("GetSequencesFormApplication throws exception", ex);
                return StatusCode(500, "An internal error occurred.");
            }
        }

       /// <summary>
       /// The applicationID is not checked here and is passed straight to the business call.
       /// </summary>
       [HttpPost("applySequenceManagement")]        
        public async Task<IActionResult> ApplySequenceManagement([FromBody] IEnumerable<SequenceManagementModel> seqManageModel, long applicationID)
        {
            try
            {
                var seqManagement = _seqManagementFunc();
                // The container must be assigned before ApplySequenceManagement is called; the get
                // endpoint skips this step.
                seqManagement.PluginContainer = PluginPackage.PluginContainer;
                var result = await seqManagement.ApplySequenceManagement(seqManageModel, applicationID);
                // The anonymous type takes its member names from the tuple, so the JSON carries
                // three properties named after Item1, Item2 and Item3.
                return Ok(new { result.Item1, result.Item2, result.Item3 });
            }
            catch (Exception ex)
            {
                Log.Error("ApplySequenceManagement throw exception", ex);
                return StatusCode(500, "An internal error occurred.");
            }
        }

        public override void Dispose()
        {
            // Clears the factory so this controller can resolve nothing more after disposal.
            _seqManagementFunc = null;
            base.Dispose();
        }
    }
}
