/*
 * Exposes two eCTD application endpoints under api/ectd/ApplicationIntegration. Business objects
 * are resolved lazily from PluginPackage.PluginContainer through factory delegates set in the
 * constructor, so each call gets whatever instance the container returns at that moment.
 * OpenEctdApplication passes the request options to ApplicationIntegrationBusiness.
 * UpdateLeavesStatus loads the application and builds its submission tree, then applies unlock and
 * lock changes through SubmissionStatus, and finally has ApplicationIntegrationBusiness record the
 * requested leaf statuses. Any exception is logged and answered with a bare 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Resources;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Integration;
using Unity;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ApplicationIntegrationController : EctdBaseController
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring controller type.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Factories rather than instances: nothing is resolved until an action invokes one, so a
        /// resolution failure is raised inside that action's try block and becomes a 500.
        /// </summary>
        private Func<ApplicationIntegrationBusiness> _applicationFunc;
        public Func<ApplicationExplorer> applicationExplorerFunc;
        public Func<SubmissionStatus> submissionStatusBusiness;
        public Func<VELTATIA.TRS.API.eCTD.Plugin.Business.Application> applicationBusiness;
        /// <summary>
        /// Filled by Unity property injection because of the Dependency attribute, not by the
        /// constructor.
        /// </summary>
        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }

        public ApplicationIntegrationController(IHttpContextAccessor httpContextAccessor, IStringLocalizer<CommonResource> localizer)
            : base(httpContextAccessor)
        {
            this._applicationFunc = () =>
            {
                return PluginPackage.PluginContainer.Resolve<ApplicationIntegrationBusiness>();
            };
            this.submissionStatusBusiness = () =>
            {
                return PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.eCTD.Plugin.Business.SubmissionStatus>();
            };
            this.applicationExplorerFunc = () =>
            {
                return PluginPackage.PluginContainer.Resolve<ApplicationExplorer>();
            };
            this.applicationBusiness = () =>
            {
                return PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.eCTD.Plugin.Business.Application>();
            };
        }

        [HttpPost]
        [Route("OpenEctdApplication")]
        public async Task<IActionResult> OpenEctdApplication([FromBody] OpenOption option, CancellationToken token)
        {
            try
            {
                var applicationLogic = _applicationFunc();
                // The options are unpacked into positional arguments in the order the business
                // method expects, with the cancellation token first.
                var result = await applicationLogic.OpenEctdApplication(token, option
                                                                             .SessionId, option.ApplicationName, option.Sequences, option.ExpandNode, option.Module,
                                                                             option.UseCache, option.ReadMode, option.GetLockSection);
                // Dispose is reached only when the awaited call returns normally.
                applicationLogic.Dispose();
                return Ok(result); ;
            }
            catch (Exception ex)
            {
                Log.Error("OpenEctdApplication throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("UpdateLeavesStatus/{applicationKey}/{submissionId}")]
        public async Task<IActionResult> UpdateLeavesStatus(long applicationKey, long submissionId,
            [FromBody] List<UpdateLeafStatus> updateLeaves, CancellationToken token)
        {
            try
            {
                var appExplorerLogic = applicationExplorerFunc();
                var ectdApp = await applicationBusiness().GetApplication(applicationKey);
                // Both the as-cast and ?. yield null when Submissions is not a
                // SubmissionCollection; null is then passed on to the status updates.
                var selectedSubmission = (ectdApp.Submissions as VELTATIA.TRS.Common.Core.Logic.SubmissionCollection)?.GetSubmission(submissionId);
                var warnInfoList = new System.Collections.ArrayList();
                // The tree is loaded into appExplorerLogic before the status updates, which
                // receive this same instance.
                await appExplorerLogic.GetSubmissionRootTree(ectdApp, submissionId, true, true, token, true, false, false);
                // Splits the request by target status, e.g. [{A, Available}, {B, Locked}] gives
                // availableLeaves [A] and lockedLeaves [B]; a leaf with any other status lands in
                // neither list but still reaches UpdateLeavesStatus below.
                var availableLeaves = updateLeaves.Where(leaf => leaf.UpdateStatus == VELTATIA.TRS.Common.Data.Interface.Enums.LeafStatus.Available).Select(leaf => leaf.LeafID).ToList();
                var lockedLeaves = updateLeaves.Where(leaf => leaf.UpdateStatus == VELTATIA.TRS.Common.Data.Interface.Enums.LeafStatus.Locked).Select(leaf => leaf.LeafID).ToList();
                // Unlocks run before locks, and both receive warnInfoList by ref, so their
                // warnings accumulate in one list.
                submissionStatusBusiness().UpdateUnlockStatus(applicationKey, submissionId, availableLeaves, false, appExplorerLogic, selectedSubmission, ref warnInfoList);
                submissionStatusBusiness().UpdateLockStatus(applicationKey, submissionId, lockedLeaves, appExplorerLogic, selectedSubmission, ref warnInfoList);
                var applicationLogic = _applicationFunc();
                // The container is assigned before UpdateLeavesStatus is called.
                applicationLogic.PluginContainer = PluginPackage.PluginContainer;
                applicationLogic.UpdateLeavesStatus(ectdApp, selectedSubmission, updateLeaves);
                applicationLogic.Dispose();
                appExplorerLogic.Dispose();
                // The body is an object whose single property warnInfoList holds the warnings from
                // both status updates.
                return Ok(new { warnInfoList });
            }
            catch (Exception ex)
            {
                Log.Error("UpdateLeavesStatus throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Only _applicationFunc is cleared; the other factories are left in place.
        /// </summary>
        public override void Dispose()
        {
            this._applicationFunc = null;
            base.Dispose();
        }
    }
}
