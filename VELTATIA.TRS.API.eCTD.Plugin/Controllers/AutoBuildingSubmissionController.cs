/*
 * Exposes the HTTP endpoints for automatic submission build jobs: creating a job, checking paths,
 * folders and default files, and reading profiles, content plans, privileges, JSON content and DMS
 * lists. Each action resolves an AutoBuildingSubmissionLogic through a factory delegate, calls one
 * method on it and shapes the result into a JSON body or a status code. Most actions dispose that
 * instance in a finally block once the request is handled. Localization keys that come back from
 * the logic are turned into text through EctdLocalizer. Failures are logged, then answered with a
 * bare 500 or passed to InternalServer.
 */
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Automation;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token is replaced by the class name without its "Controller" suffix, so
    /// every action below sits under api/ectd/AutoBuildingSubmission.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class AutoBuildingSubmissionController : EctdBaseController
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The check out function
        /// use to prevent object disposed on finishing request to API
        /// </summary>
        private readonly Func<AutoBuildingSubmissionLogic> _newAutoBuildJobFunc;
        private readonly Func<ICustomStatus> _customStatusFunc;
        /// <summary>
        /// Public and settable, so the resolver can be replaced; by default it resolves
        /// IConfiguration from the plugin container each time it is invoked.
        /// </summary>
        public Func<IConfiguration> _getConfiguration { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoBuildingSubmissionController"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public AutoBuildingSubmissionController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            // These lambdas only capture the resolve call; nothing is resolved in the constructor,
            // so each action gets whatever instance the container hands out at the moment it runs.
            _newAutoBuildJobFunc = () => PluginPackage.PluginContainer.Resolve<AutoBuildingSubmissionLogic>();
            _customStatusFunc = () => PluginPackage.PluginContainer.Resolve<ICustomStatus>();
            _getConfiguration = () => PluginPackage.PluginContainer.Resolve<IConfiguration>();
        }

        /// <summary>
        /// Gets the path of the default file for the given type from the logic and streams it as a
        /// binary download with HTTP range requests enabled.
        /// </summary>
        [HttpGet("ReadFile/{fileType}")]
        [TrsResponseCache(30)]
        public async Task<IActionResult> ReadDefaultFile(DefaultFileType fileType)
        {
            var newAutoBuildJob = _newAutoBuildJobFunc();

            try
            {
                var filePath = await newAutoBuildJob.GetDefaultFilePath(fileType);
                if (!System.IO.File.Exists(filePath))
                {
                    // This is caught by the method's own catch block, so a missing file is logged
                    // and answered with 500 rather than 404.
                    throw new Exception("File Not Found");
                }

                return PhysicalFile(filePath, "application/octet-stream", true);
            }
            catch (Exception e)
            {
                Log.Error("ReadDefaultFile throws exception", e);

                return StatusCode(500);
            }
            finally
            {
                // The PhysicalFile result only keeps the path string, so disposing the logic here
                // does not affect the streaming that happens after the action returns.
                newAutoBuildJob.Dispose();
            }
        }

        /// <summary>
        /// Validates the body, checks a privilege through a command resolved by name, then creates
        /// the job.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Post([FromBody] AutoJobQueue jobQueue)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            // Passed to the command's Initialize by position, application id first and submission
            // id second.
            var parameters = new[] { jobQueue.ApplicationId.ToString(), jobQueue.SubmissionId.ToString() };

            //Check privilege
            var moduleName = "PlaceholderSubmissionDeleteCommandService";
            var privilege = new PrivilegeModel();
            privilege.Functionality = moduleName;
            privilege.Parameters = parameters;

            // Resolves the ICommand registered in the container under the name held in
            // Functionality.
            var command = PluginPackage.PluginContainer.Resolve<ICommand>(privilege.Functionality);
            command.Initialize(privilege.Parameters ?? new string[] { });

            // This check and its exception sit outside the try block, so a missing privilege is
            // not turned into an InternalServer response by this method.
            if (!await command.HasPrivilege())
            {
                throw new Exception("User does not have enough privileges to create Auto Building Job.");
            }

            try
            {
                // The job is created synchronously; after the privilege check the action awaits
                // nothing else.
                _newAutoBuildJobFunc().CreateAutoBuildJob(jobQueue);
                return Ok();
            }
            catch (Exception e)
            {
                // Reflection is used so that any exception type exposing MessageKey and
                // MessageParams properties gets a localized message, whatever its concrete class.
                var msgKeyProp = e?.GetType().GetProperty("MessageKey");
                var msgKeyValue = msgKeyProp?.GetValue(e, null);

                var msgParamsProp = e?.GetType().GetProperty("MessageParams");
                var msgParamsValue = msgParamsProp?.GetValue(e, null);

                // Both properties must be non-null. For example, a key whose localized text is
                // "Job {0} exists" with params ["A1"] becomes "Job A1 exists". The new exception
                // then replaces the original in the log and in the response.
                if (msgKeyValue != null && msgParamsValue != null)
                {
                    var strLocalizeKey = EctdLocalizer[Convert.ToString(msgKeyValue)].Value;
                    var strParams = msgParamsValue as string[];
                    e = new Exception(string.Format(strLocalizeKey, strParams));
                }

                Log.Fatal("Post throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// The logic returns a key/value pair; an empty key means the path is valid and the message
        /// stays empty.
        /// </summary>
        [HttpGet]
        [Route("ValidatePath")]
        public async Task<IActionResult> ValidatePath([FromQuery] bool isFolder, [FromQuery] string fullPath)
        {
            var newAutoBuildJob = _newAutoBuildJobFunc();

            try
            {
                string message = string.Empty;

                var validationResult = await newAutoBuildJob.ValidatePath(isFolder, fullPath);
                if (!string.IsNullOrEmpty(validationResult.Key))
                {
                    // Value, when present, is the single format argument. For example, localized
                    // text "Path {0} is invalid" with Value "D:\in" gives "Path D:\in is invalid".
                    message = validationResult.Value != null
                        ? String.Format(EctdLocalizer[validationResult.Key].Value, validationResult.Value)
                        : EctdLocalizer[validationResult.Key].Value;
                }

                return Ok(new { message = message });
            }
            catch (Exception e)
            {
                Log.Error("ValidatePath throws exception", e);

                return StatusCode(500);
            }
            finally
            {
                newAutoBuildJob.Dispose();
            }
        }

        /// <summary>
        /// Checks the folder and tracking file through the logic. The mapping file name is not sent
        /// to the logic; it is matched against the JSON file paths the logic returns.
        /// </summary>
        [HttpGet]
        [Route("ValidateFolderLocation")]
        public async Task<IActionResult> ValidateFolderLocation([FromQuery] string fullPath, [FromQuery] string trackingFileName, [FromQuery] string mappingFileName)
        {
            var newAutoBuildJob = _newAutoBuildJobFunc();

            try
            {
                var validationResult = await newAutoBuildJob.ValidateFolderLocation(fullPath, trackingFileName);

                string folderPathError = string.Empty;
                string trackingFileError = string.Empty;

                foreach (var error in validationResult.Errors)
                {
                    // Falls back to the raw key when the localizer yields no value. Only the two
                    // known keys are kept, any other error is dropped, and a repeated key keeps
                    // the last message.
                    var localizedMessage = EctdLocalizer[error]?.Value ?? error;
                    if (error == "NewAutoBuildJob.InvalidFolderPath")
                        folderPathError = localizedMessage;
                    else if (error == "NewAutoBuildJob.InvalidTrackingFile")
                        trackingFileError = localizedMessage;
                }

                bool mappingFileExistsInFolder = false;
                // Comparison is by file name only and ignores case, so "map.json" matches
                // "D:\in\Map.json". An empty name or a null list leaves the result false.
                if (!string.IsNullOrEmpty(mappingFileName) && validationResult.JsonFilePaths != null)
                {
                    mappingFileExistsInFolder = validationResult.JsonFilePaths.Any(jsonPath =>
                        string.Equals(Path.GetFileName(jsonPath), mappingFileName, StringComparison.OrdinalIgnoreCase));
                }

                return Ok(new
                {
                    folderError = folderPathError,
                    trackingFileError = trackingFileError,
                    mappingFileExists = mappingFileExistsInFolder
                });
            }
            catch (Exception e)
            {
                Log.Error("ValidateFolderLocation throws exception", e);
                return StatusCode(500);
            }
            finally
            {
                newAutoBuildJob.Dispose();
            }
        }

        /// <summary>
        /// A missing file does not fail the request: it still returns 200 with a localized message,
        /// and the default file name is returned in every case.
        /// </summary>
        [HttpGet("ValidateDefaultFile/{fileType}")]
        public async Task<IActionResult> ValidateDefaultFile(DefaultFileType fileType)
        {
            var newAutoBuildJob = _newAutoBuildJobFunc();

            string message = string.Empty;

            try
            {
                var defautFilePath = await newAutoBuildJob.GetDefaultFilePath(fileType);
                if (!System.IO.File.Exists(defautFilePath))
                {
                    message = EctdLocalizer["NewAutoBuildJob.FileNotExist"].Value;
                }

                var defaultFileName = await newAutoBuildJob.GetDefaultFileName(fileType);
                return Ok(new { message = message, fileName = defaultFileName });
            }
            catch (Exception e)
            {
                Log.Error("ValidateDefaultFile throws exception", e);

                return StatusCode(500);
            }
            finally
            {
                newAutoBuildJob.Dispose();
            }
        }

        [Route("GetAllProfilesByRegionAndDtd")]
        [HttpGet]
        public async Task<IActionResult> GetAllProfilesByRegionAndDtd([FromQuery] string region, [FromQuery] string dtdVersion)
        {
            // Either value empty returns BadRequest; no model error is added here, so ModelState
            // carries only what binding recorded.
            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(dtdVersion))
            {
                await LogErrorModelState("GetAllProfilesByRegionAndDtd", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var newAutoBuildJob = _newAutoBuildJobFunc();
                // Task.Run moves the synchronous logic call onto a thread-pool thread so that it
                // can be awaited.
                var validatedProfilesModel = await Task.Run(() => newAutoBuildJob.GetAllProfilesByRegionAndDtd(region, dtdVersion));

                return Ok(validatedProfilesModel);
            }
            catch (Exception e)
            {
                Log.Error("GetAllProfilesByRegionAndDtd throws exception", e);

                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("tortenex/{volumeName}/contentPlans/")]
        public async Task<IActionResult> GetAllContentPlans([FromRoute] string volumeName)
        {
            // The route segment always binds a value here, so this branch only catches an empty
            // string.
            if (string.IsNullOrEmpty(volumeName))
            {
                await LogErrorModelState("GetAllContentPlans", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var newAutoBuildJob = _newAutoBuildJobFunc();
                // Called synchronously; whatever the logic returns is serialized as-is.
                var data = newAutoBuildJob.GetAllContentPlans(volumeName);
                return Ok(data);
            }
            catch (Exception e)
            {
                Log.Error("GetAllContentPlans throws exception", e);

                return StatusCode(500);
            }
        }

        [HttpGet("IsFeatureSupported")]
        public async Task<IActionResult> IsFeatureSupported()
        {
            var newAutoBuildJob = _newAutoBuildJobFunc();

            try
            {
                // The result of the logic is returned as the body unchanged.
                var result = await newAutoBuildJob.IsFeatureSupported();
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("IsFeatureSupported throws exception", e);

                return StatusCode(500);
            }
            finally
            {
                newAutoBuildJob.Dispose();
            }
        }

        [Route("GetVLMPrivileges")]
        [HttpGet]
        public async Task<IActionResult> GetVLMPrivileges()
        {
            try
            {
                var newAutoBuildJob = _newAutoBuildJobFunc();
                // The privilege data from the logic goes back to the caller without any shaping.
                var result = await newAutoBuildJob.GetVLMPrivileges();
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AutoBuildingSubmissionLogic throws exception", e);

                return StatusCode(500);
            }
        }

        [HttpGet("GetJsonContent")]
        public async Task<IActionResult> GetJsonContent([FromQuery] string path)
        {
            var newAutoBuildJob = _newAutoBuildJobFunc();

            try
            {
                var jsonContent = await newAutoBuildJob.GetJsonContent(path);
                // The requested path is echoed next to the content, so the caller can tell which
                // file the content came from.
                return Ok(new { content = jsonContent, path = path });
            }
            catch (Exception e)
            {
                Log.Error("ValidateDefaultFile throws exception", e);
                return StatusCode(500);
            }
            finally
            {
                newAutoBuildJob.Dispose();
            }
        }

        [HttpGet("GetDmsForExcelTracking")]
        public async Task<IActionResult> GetDmsForExcelTracking()
        {
            var newAutoBuildJob = _newAutoBuildJobFunc();

            try
            {
                // Returns the DMS list that the logic provides for Excel tracking, without
                // changing it.
                var dmsList = await newAutoBuildJob.GetDmsForExcelTracking();
                return Ok(dmsList);
            }
            catch (Exception e)
            {
                Log.Error("GetDmsForExcelTracking throws exception", e);
                return StatusCode(500);
            }
            finally
            {
                newAutoBuildJob.Dispose();
            }
        }

        [HttpPost]
        [Route("ToggleAutomation365Status/{jobId}")]
        public async Task<IActionResult> ToggleAutomation365Status(long jobId)
        {
            // Only negative ids are rejected here; zero passes on to the logic.
            if (jobId < 0)
            {
                ModelState.AddModelError("jobId", "jobId is invalid.");
                await LogErrorModelState("ToggleAutomation365Status", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // Called synchronously; any exception is logged at Fatal level and passed to
                // InternalServer.
                _newAutoBuildJobFunc().ToggleAutomation365Status(jobId);
                return Ok();
            }
            catch (Exception e)
            {
                Log.Fatal("ToggleAutomation365Status throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpGet]
        [Route("ValidateSubmissionStatus")]
        public async Task<IActionResult> ValidateSubmissionStatus([FromQuery] int status)
        {
            // Negative status values are rejected before the logic is reached; every other integer
            // is passed on.
            if (status < 0)
            {
                ModelState.AddModelError("status", "status is invalid.");
                await LogErrorModelState("ValidateSubmissionStatus", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // The validation result from the logic becomes the body of the 200 response.
                var result = _newAutoBuildJobFunc().ValidateSubmissionStatus(status);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal("ValidateSubmissionStatus throws exception", e);
                return InternalServer(e);
            }
        }
    }
}
