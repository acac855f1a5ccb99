/*
 * Exposes HTTP endpoints that delete placeholders for a whole submission or for one leaf folder,
 * and that import a placeholder template into an application. Each action follows the same path. A
 * non-positive application key is rejected with a 400, and any other model-state error is logged
 * and rejected with a 400. Otherwise the action resolves a command from the plugin container and
 * hands it the request values plus localized message text, then returns the command's result as
 * 200. Commands are resolved through stored factories at call time, not at construction, and any
 * exception from a command becomes a Fatal log entry and a bare 500.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class SubmissionPlaceholderController : EctdBaseController
    {
        /// <summary>
        /// These factory fields let each action get its command from the plugin's Unity container
        /// when the request runs. This one resolves through the base class's PluginPackage, while
        /// the three below resolve through the package passed to the constructor.
        /// </summary>
        private Func<PlaceholderDeleteAllLogic> _placeholderDeleteAllFunc { get; set; }
        private Func<PlaceholderSubmissionDeleteCommand> _placeholderSubmissionDeleteCommandFunc;
        private Func<PlaceholderFolderDeleteCommand> _placeholderFolderDeleteCommandFunc;
        private Func<ImportPlaceholderTemplateCommand> _importPlaceholderTemplateCommandFunc;
        /// <summary>
        /// One static log4net logger for the class: in a static field initializer the current
        /// method's declaring type is SubmissionPlaceholderController itself.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The injected package is captured by the lambdas below, so it stays referenced for the
        /// controller's lifetime; nothing is resolved until an action calls a factory.
        /// </summary>
        public SubmissionPlaceholderController(EctdPluginPackage package, IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            _placeholderDeleteAllFunc = () => PluginPackage.PluginContainer.Resolve<PlaceholderDeleteAllLogic>();
            _placeholderSubmissionDeleteCommandFunc = () => package.PluginContainer.Resolve<PlaceholderSubmissionDeleteCommand>();
            _placeholderFolderDeleteCommandFunc = () => package.PluginContainer.Resolve<PlaceholderFolderDeleteCommand>();
            _importPlaceholderTemplateCommandFunc = () => package.PluginContainer.Resolve<ImportPlaceholderTemplateCommand>();
        }

        // Delete all placeholders by folder
        [HttpDelete]
        [Route("DeleteFolderPlaceHolders/{applicationKey}/{submissionId}/{leafId}")]
        public async Task<IActionResult> DeleteFolderPlaceHolders(long applicationKey, long submissionId, long leafId)
        {
            // This runs before the ModelState check, so a key of 0 or -5 gets its own localized
            // error and a 400 without the model-state logging below; submissionId and leafId are
            // not range-checked here and reach the command as received.
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", EctdLocalizer["ModelState.ApplicationKey.Invalid"].Value);
                return BadRequest(ModelState);
            }
            
            // Catches errors recorded while binding the route values, for example a segment that
            // is not a valid long.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(DeleteFolderPlaceHolders), Log, ModelState);
                return BadRequest(ModelState);
            }           
            
            try
            {
                // Both texts are looked up in the localizer before the command runs, so the
                // command receives finished messages rather than resource keys.
                var errMessage = EctdLocalizer["Placeholders.DeleteFolder.Error"].Value;
                var infoMessage = EctdLocalizer["Placeholders.DeleteFolder.Info"].Value;
                // Whatever the command returns is sent back as 200; any exception from it is
                // logged at Fatal level and answered with a bare 500.
                var result = await _placeholderFolderDeleteCommandFunc().RunDeleteFolderPlaceholdersCommand(applicationKey, submissionId, leafId, infoMessage, errMessage);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal($"DeleteFolderPlaceHolders throws exception", e);
                return StatusCode(500);
            }
        }

        // Delete all placeholders
        [HttpDelete]
        [Route("DeleteSubmissionPlaceHolders/{applicationKey}/{submissionId}")]
        public async Task<IActionResult> DeleteSubmissionPlaceHolders(long applicationKey, long submissionId)
        {
            // Same guard as the folder action: a key of 0 or below returns 400 before ModelState
            // is consulted.
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", EctdLocalizer["ModelState.ApplicationKey.Invalid"].Value);
                return BadRequest(ModelState);
            }

            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(DeleteSubmissionPlaceHolders), Log, ModelState);
                return BadRequest(ModelState);
            }         

            try
            {
                var infoMessage = EctdLocalizer["Placeholders.Submission.Info"].Value;
                var errMessage = EctdLocalizer["Placeholders.Submission.Error"].Value;
                // The submission-wide delete takes no leaf id; its texts come from the
                // Placeholders.Submission resources, which the template import also passes on.
                var result = await _placeholderSubmissionDeleteCommandFunc().RunDeleteSubmissionPlaceholdersCommand(applicationKey, submissionId, infoMessage, errMessage);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal($"DeleteSubmissionPlaceHolders throws exception", e);
                return StatusCode(500);
            }
        }

        // Import Placeholder Template
        [HttpPost]
        [Route("importPlaceholderTemplate/{applicationKey}")]
        public async Task<IActionResult> ImportPlaceholderTemplate(long applicationKey,[FromBody] SubmissionPlaceholder info)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", EctdLocalizer["ModelState.ApplicationKey.Invalid"].Value);
                return BadRequest(ModelState);
            }

            // This also fails when the request body cannot be bound to SubmissionPlaceholder.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(ImportPlaceholderTemplate), Log, ModelState);
                return BadRequest(ModelState);
            }
            
            try
            {
                // The command gets its messages as a dictionary keyed by the resource names, so it
                // can pick the text for whichever outcome occurs; Dictionary.Add throws on a
                // repeated key, so a duplicate added here would turn every import into a 500.
                var localization = new Dictionary<string, string>();
                localization.Add("Placeholders.Submission.Info", EctdLocalizer["Placeholders.Submission.Info"].Value);
                localization.Add("Placeholders.Submission.Error", EctdLocalizer["Placeholders.Submission.Error"].Value);
                localization.Add("Placeholder.Import.Template.Invalid.Xml", EctdLocalizer["Placeholder.Import.Template.Invalid.Xml"].Value);
                localization.Add("Placeholder.Import.Template.Invalid.Path", EctdLocalizer["Placeholder.Import.Template.Invalid.Path"].Value);
                localization.Add("Placeholder.Import.Template.NotFound", EctdLocalizer["Placeholder.Import.Template.NotFound"].Value);
                localization.Add("Placeholder.Import.Template.NotFoundOrCorrupted", EctdLocalizer["Placeholder.Import.Template.NotFoundOrCorrupted"].Value);
                localization.Add("Placeholder.Import.Template.CurrenteCTDSubmission.NotFound", EctdLocalizer["Placeholder.Import.Template.CurrenteCTDSubmission.NotFound"].Value);
                localization.Add("Placeholder.Import.Template.ELNERENTemplate.NotAvailable", EctdLocalizer["Placeholder.Import.Template.ELNERENTemplate.NotAvailable"].Value);
                localization.Add("Placeholder.Import.Template.Completed", EctdLocalizer["Placeholder.Import.Template.Completed"].Value);
                localization.Add("Placeholder.Import.Template.Skip", EctdLocalizer["Placeholder.Import.Template.Skip"].Value);

                // The application key and the whole bound body go to the command, and its result
                // is returned unchanged with 200.
                var result = await _importPlaceholderTemplateCommandFunc().RunImportPlaceholderTemplateCommand(applicationKey, info, localization);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal($"ImportPlaceholderTemplate throws exception", e);
                return StatusCode(500);
            }
        }

    }
}
