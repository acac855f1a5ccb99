/*
 * Creates a new application or a new submission from an existing publication. GetPublications
 * lists the publications to choose from. The two POST actions check model state, resolve a named
 * command only to test the caller's privilege, and run a business pre-check. They then hand the
 * model to NewAppSubFromPublication.CreateNewAppSubFromPub, which serves both actions and returns
 * the new key plus SubmissionMessage errors. The error codes are localized before everything is
 * returned as 200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using Submission = VELTATIA.TRS.API.eCTD.Plugin.Business.Submission;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// Summary: To create New Application/Submission from Publication.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class NewAppSubFromPublicationController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each factory resolves from the plugin container on every call, and no business object is
        /// cached in the controller.
        /// </summary>
        private Func<NewAppSubFromPublication> _newAppSubFunc;
        private Func<Application> _applicationFunc;
        private Func<Submission> _submissionFunc;
        private Func<SelectPublicationsLogic> _selectPubFunc;

        #region Constructor
        public NewAppSubFromPublicationController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _newAppSubFunc = () => PluginPackage.PluginContainer.Resolve<NewAppSubFromPublication>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
            _submissionFunc = () => PluginPackage.PluginContainer.Resolve<Submission>();
            _selectPubFunc = () => PluginPackage.PluginContainer.Resolve<SelectPublicationsLogic>();
        }
        #endregion

        [HttpGet]
        [Route("getPublications")]
        public async Task<IActionResult> GetPublications()
        {
            var selectPubLogic = _selectPubFunc();
            try
            {
                // RefreshGridView runs synchronously; Task.FromResult only wraps its result for
                // the await.
                var result = await Task.FromResult(selectPubLogic.RefreshGridView());
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublications throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("newAppFromPub")]
        public async Task<IActionResult> NewApplicationFromPub([FromBody] NewAppSubFromPublicationModel applicationModel)
        {
            // A validation failure is logged through the base helper and returned as the
            // ModelState dictionary with 400, before any business object is resolved.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("NewApplicationFromPub", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {              
                var appBusiness = _applicationFunc();
                // The command is resolved by its registration name and cast to its concrete type.
                // It is initialized with an empty argument array and used only for the privilege
                // check.
                var command = (Business.Commands.NewApplicationCommand)PluginPackage.PluginContainer.Resolve<ICommand>("NewApplicationCommandService");
                command.Initialize(new string[] { });

                // A caller without the privilege gets 401 before any name check or creation.
                if (!await command.HasPrivilege())
                {
                    return Unauthorized();
                }

                // Application names must be unique. A duplicate is logged and reported as 400,
                // using the localized "already exists" text filled with the label and the name.
                if (appBusiness.IsApplicationExists(applicationModel.ApplicationName))
                {
                    var message = string.Format(EctdLocalizer["Message.Error.AlreadyExist.2"].Value, "Application ID", applicationModel.ApplicationName);
                    Log.Error(message);
                    return BadRequest(message);
                }

                (long appId, List<SubmissionMessage> errors) = await _newAppSubFunc().CreateNewAppSubFromPub(applicationModel);
                // Each error carries a scope, a code and parameters instead of final text.
                // GetResourceMessage fills Message so the client receives localized text.
                foreach (var error in errors)
                {
                    error.Message = GetResourceMessage(error.Scope, error.MessageCode, error.Params);
                }

                var result = new { appId, errors };
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("NewApplicationFromPub throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("newSubFromPub")]
        public async Task<IActionResult> NewSubmissionFromPub([FromBody] NewAppSubFromPublicationModel submissionModel)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("NewSubmissionFromPub", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var submissionLogic = _submissionFunc();
                var command = (Business.Commands.NewSubmissionCommand)PluginPackage.PluginContainer.Resolve<ICommand>("NewSubmissionCommandService");
                // The target application's id is passed as the command's only argument before the
                // privilege check.
                command.Initialize(new string[] { submissionModel.ApplicationID.ToString() });

                if (!await command.HasPrivilege())
                {
                    return Unauthorized();
                }

                // Only the name, sequence and region are copied into a NewSubmissionModel, so that
                // the existing submission validation can run on them.
                var submissionInfo = new NewSubmissionModel() { ApplicationName = submissionModel.ApplicationName, Sequence = submissionModel.Sequence, Region = submissionModel.Region };
                string validationMessage = await submissionLogic.ValidateSubmissionInfo(submissionInfo);

                // ValidateSubmissionInfo returns a resource key, or null or empty when the
                // submission is acceptable. The switch supplies the argument each key expects: the
                // sequence for a duplicate, the label "Sequence Number" for an invalid value, and
                // nothing for any other key. For example, a duplicate sequence 0003 comes back as
                // the localized "already exists" text with 0003 inserted.
                if (!string.IsNullOrEmpty(validationMessage))
                {
                    string returnMessage = string.Empty;
                    switch (validationMessage)
                    {
                        case "Message.Error.Sequence.AlreadyExist.1":
                            returnMessage = string.Format(EctdLocalizer[validationMessage].Value, submissionModel.Sequence);
                            break;
                        case "Message.Error.Invalid":
                            returnMessage = string.Format(EctdLocalizer[validationMessage].Value, "Sequence Number");
                            break;
                        default:
                            returnMessage = EctdLocalizer[validationMessage].Value;
                            break;
                    }
                    return BadRequest(returnMessage);
                }

                (long subId, List<SubmissionMessage> errors) = await _newAppSubFunc().CreateNewAppSubFromPub(submissionModel);
                foreach (var error in errors)
                {
                    error.Message = GetResourceMessage(error.Scope, error.MessageCode, error.Params);
                }

                var result = new { subId, errors };
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("NewSubmissionFromPub throws exception", ex);
                return StatusCode(500);
            }
        }

        #region Dispose
        /// <summary>
        /// Drops the factory delegates before the base controller disposes.
        /// </summary>
        public override void Dispose()
        {
            _newAppSubFunc = null;
            _applicationFunc = null;
            _submissionFunc = null;
            base.Dispose();
        }
        #endregion
    }
}
