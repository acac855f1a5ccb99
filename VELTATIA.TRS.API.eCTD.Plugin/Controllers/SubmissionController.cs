using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Main.Logic;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using Submission = VELTATIA.TRS.API.eCTD.Plugin.Business.Submission;
using SubmissionActivity = VELTATIA.TRS.API.eCTD.Plugin.Business.SubmissionActivity;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class SubmissionController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<IEctdApplication> _getEctdApplicationFunc;

        private Func<Submission> _submissionFunc;

        private Func<Application> _applicationFunc;

        private Func<SubmissionActivity> _submissionActivityFunc;

        public SubmissionController(IHttpContextAccessor httpContextAccessor, IStringLocalizer<CommonResource> localizer) : base(httpContextAccessor)
        {
            _getEctdApplicationFunc = () => PluginPackage.PluginContainer.Resolve<IEctdApplication>();
            _submissionFunc = () => PluginPackage.PluginContainer.Resolve<Submission>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
            _submissionActivityFunc = () => PluginPackage.PluginContainer.Resolve<SubmissionActivity>();
        }

        [HttpGet]
        [Route("{applicationKey}")]
        public async Task<IActionResult> Get(long applicationKey)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", "Application Key is invalid!");
                return BadRequest(ModelState);
            }

            try
            {
                IList<string> submissionNames = await Task.Run(() =>
                {
                    IList<string> resultList = new List<string>();
                    IEctdApplication ectdApplicationLogic = _getEctdApplicationFunc();
                    ectdApplicationLogic.ID = applicationKey;
                    var submissions = ectdApplicationLogic.GetSubmissionsbyKey(applicationKey);

                    foreach (ISubmission i in submissions)
                    {
                        resultList.Add(i.Name);
                    }

                    ectdApplicationLogic.Dispose();
                    return resultList;
                });

                return Ok(submissionNames);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(Get) + " throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("GetSubmissionProperties/{applicationName}")]
        public async Task<IActionResult> GetSubmissionProperties(string applicationName)
        {
            IList<NewSubmissionModel> submissions = new List<NewSubmissionModel>();

            try
            {
                await Task.Run(() =>
                {

                    IEctdApplication logic = _getEctdApplicationFunc();

                    IEctdApplication app = logic.Open(applicationName);

                    foreach (ISubmission submission in app.Submissions)
                    {

                        NewSubmissionModel newSubmission = new NewSubmissionModel();
                        newSubmission.ApplicationName = submission.Application.DataModel.ApplicationName;
                        newSubmission.Sequence = submission.Name;
                        newSubmission.Ich = string.Format("ICH {0}", submission.IchVersion);
                        newSubmission.Region = string.Format("{0} {1}", submission.Region.ToUpper(), submission.RegionVersion);
                        newSubmission.SubmissionStatus = submission.Status;
                        newSubmission.DefaultCopyFolder = submission.DefaultCopyFolder;
                        newSubmission.DefaultOutputFolder = submission.DefaultOutputFolder;
                        newSubmission.ApplicationDescription = submission.Application.DataModel.Description;
                        newSubmission.IsNonPrimarySubmission = submission.IsNonPrimarySubmission();
                        newSubmission.IsPrimarySubmission = submission.IsPrimarySubmission();
                        submissions.Add(newSubmission);
                    }
                    return submissions;
                });
            }
            catch (Exception ex)
            {
                Log.Error(nameof(Get) + " throws exception", ex);
                return StatusCode(500);
            }

            return Ok(submissions);
        }


        [HttpGet("GetListSubmissionInherit/{applicationId}")]
        public async Task<IActionResult> GetListSubmissionInherit(long applicationId)
        {
            IList<NewSubmissionModel> submissions = new List<NewSubmissionModel>();

            try
            {
                await Task.Run(async () =>
                {
                    Application application = _applicationFunc();

                    IEctdApplication appInFormation = await application.GetApplication(applicationId);

                    foreach (ISubmission submission in appInFormation.Submissions)
                    {
                        NewSubmissionModel newSubmission = new NewSubmissionModel();
                        newSubmission.ApplicationName = submission.Application.DataModel.ApplicationName;
                        newSubmission.Sequence = submission.Name;
                        newSubmission.Ich = string.Format("ICH {0}", submission.IchVersion);
                        newSubmission.DefaultCopyFolder = submission.DefaultCopyFolder;
                        newSubmission.DefaultOutputFolder = submission.DefaultOutputFolder;
                        submissions.Add(newSubmission);
                    }
                    return submissions;
                });
            }
            catch (Exception ex)
            {
                Log.Error(nameof(Get) + " throws exception", ex);
                return StatusCode(500);
            }

            return Ok(submissions);
        }

        // GET latest submission
        [HttpGet("GetLatestSubmission/{applicationName}")]
        public async Task<IActionResult> GetLatestSubmission(string applicationName)
        {
            NewSubmissionModel submission = new NewSubmissionModel();
            try
            {
                await Task.Run(async () =>
                {
                    Application application = _applicationFunc();

                    // Get application and its latest submission
                    ISubmission latestSubmission = await application.GetLatestSubmission(applicationName);

                    if (latestSubmission != null)
                    {
                        submission.ApplicationName = latestSubmission.Application.DataModel.ApplicationName;
                        submission.Sequence = latestSubmission.Name;
                        submission.Ich = string.Format("ICH {0}", latestSubmission.IchVersion);
                        submission.DefaultCopyFolder = latestSubmission.DefaultCopyFolder;
                        submission.DefaultOutputFolder = latestSubmission.DefaultOutputFolder;
                    }

                    return submission;
                });
            }
            catch (Exception ex)
            {
                Log.Error(nameof(Get) + " throws exception", ex);
                return StatusCode(500);
            }

            return Ok(submission);
        }


        // POST an existing submission or a new submission
        [HttpPost]
        public async Task<IActionResult> Post([FromBody] NewSubmissionModel submissionModel)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            Submission submissionLogic = _submissionFunc();
            try
            {
                var NewSubmissionComObj = (NewSubmissionCommand)PluginPackage.PluginContainer.Resolve<ICommand>("NewSubmissionCommandService");
                NewSubmissionComObj.Initialize(new string[] { submissionModel.ApplicationID.ToString() });
                var hasPrivilege = await NewSubmissionComObj.HasPrivilege();
                if (!hasPrivilege)
                {
                    return Unauthorized();
                }
                var application = _applicationFunc();

                IEctdApplication openedApplication = await application.GetApplication(submissionModel.ApplicationID);

                string result = await submissionLogic.ValidateCreateNewSubmission(submissionModel, openedApplication);

                if (!string.IsNullOrEmpty(result))
                {
                    string error = string.Empty;

                    switch (result)
                    {
                        case "Message.Error.Sequence.AlreadyExist.1":
                            error = string.Format(EctdLocalizer[result].Value, submissionModel.Sequence);
                            break;
                        case "Message.Error.Invalid":
                            error = string.Format(EctdLocalizer[result].Value, "Sequence Number");
                            break;
                        default:
                            error = EctdLocalizer[result].Value;
                            break;
                    }

                    return BadRequest(error);
                }

                var (applicationKey, messages) = await submissionLogic.NewSubmission(submissionModel, openedApplication);

                foreach(var itemMessage in messages)
                {
                    itemMessage.Message = GetResourceMessage(itemMessage.Scope, itemMessage.MessageCode, itemMessage.Params);
                }

                var applicationMessage = new {
                    applicationKey,
                    messages
                };

                return Ok(applicationMessage);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(Post) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }
        }

        [HttpGet]
        [Route("hasNodeFinalizePrivileges/{applicationID}/{oldSeqNumber}")]
        public async Task<IActionResult> HasNodeFinalizePrivileges(long applicationID, int oldSeqNumber)
        {
            bool isFinalizePrivilege = false;

            Submission submissionLogic = _submissionFunc();

            try
            {
                IEctdApplication application = _getEctdApplicationFunc().Open(applicationID);
                ISubmission currentSubmission = application.GetSubmission(oldSeqNumber);

                isFinalizePrivilege = await submissionLogic.HasNodeFinalizePrivileges(currentSubmission);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(HasNodeFinalizePrivileges) + " throw exception", ex);
                return StatusCode(500);
            }

            return Ok(isFinalizePrivilege);
        }

        [HttpGet]
        [Route("isSubmissionStatusFinalized/{submissionStatus}")]
        public async Task<IActionResult> IsSubmissionStatusFinalized(long submissionStatus)
        {
            Submission submissionLogic = _submissionFunc();

            bool isSubmissionStatusFinalized = false;
            try
            {
                isSubmissionStatusFinalized = await submissionLogic.IsSubmissionStatusFinalized(submissionStatus);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(Get) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(isSubmissionStatusFinalized);
        }

        [HttpGet("isExistingSeqNumber/{applicationName}/{newSeqNumber}")]
        public async Task<IActionResult> IsExistingSeqNumber(string applicationName, int newSeqNumber)
        {
            Submission submissionLogic = _submissionFunc();

            bool result = false;
            try
            {
                result = await submissionLogic.IsExistingSeqNumber(applicationName, newSeqNumber);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(IsExistingSeqNumber) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(result);
        }


        [HttpPost]
        [Route("copyFilesToNewCopyFolder")]
        public async Task<IActionResult> CopyFilesToNewCopyFolder([FromQuery] long applicationID, [FromQuery] int newSeqNumber, [FromQuery] int oldSeqNumber)
        {
            Submission submissionLogic = _submissionFunc();

            bool result = false;

            try
            {
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);
                ISubmission seletedSubmission = openedApp.GetSubmission(oldSeqNumber);

                result = await submissionLogic.CopyFilesToNewCopyFolder(newSeqNumber, oldSeqNumber, seletedSubmission);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CopyFilesToNewCopyFolder) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(result);
        }

        [HttpPost]
        [Route("canCopyFilesToNewCopyFolder")]
        public async Task<IActionResult> CanCopyFilesToNewCopyFolder([FromQuery] long applicationID, [FromQuery] int newSeqNumber, [FromQuery] int oldSeqNumber)
        {
            Submission submissionLogic = _submissionFunc();

            bool result = false;

            try
            {
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);
                ISubmission seletedSubmission = openedApp.GetSubmission(oldSeqNumber);

                ArrayList errors = new ArrayList();
                result = submissionLogic.CanCopyFilesToNewSequenceFolder(seletedSubmission, oldSeqNumber, newSeqNumber, openedApp.Name, errors);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CopyFilesToNewCopyFolder) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(result);
        }

        [HttpPut]
        [Route("updateSequenceNumber")]
        public async Task<IActionResult> Put(long applicationID, int newSeqNumber, int oldSeqNumber)
        {
            Submission submissionLogic = _submissionFunc();

            bool result = false;
            try
            {
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);
                ISubmission seletedSubmission = openedApp.GetSubmission(oldSeqNumber);

                submissionLogic.PluginContainer = PluginPackage.PluginContainer;
                result = await submissionLogic.EditSubmission(newSeqNumber, seletedSubmission, openedApp);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(Put) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(result);
        }

        [HttpGet("isValidEditedSubmission/{applicationKey}/{submissionKey}")]
        public async Task<IActionResult> isValidEditedSubmission(long applicationKey, long submissionKey)
        {
            Submission submissionLogic = _submissionFunc();
            int result = 0;

            try
            {
                result = await submissionLogic.isValidEditedSubmission(applicationKey, submissionKey);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(isValidEditedSubmission) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(result);
        }

        [HttpGet]
        [Route("verifyPrivilegesToArchiveSubmission")]
        public async Task<IActionResult> VerifyPrivilegesToArchiveSubmission()
        {
            bool isAuthorized = false;
            Submission submissionLogic = _submissionFunc();

            try
            {
                isAuthorized = await submissionLogic.VerifyPrivilegesToArchiveSubmission();
            }
            catch (Exception ex)
            {
                Log.Error(nameof(VerifyPrivilegesToArchiveSubmission) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(isAuthorized);
        }

        [HttpGet]
        [Route("verifyPrivilegesToLockSubmission")]
        public async Task<IActionResult> VerifyPrivilegesToLockSubmission()
        {
            bool isAuthorized = false;
            Submission submissionLogic = _submissionFunc();

            try
            {
                isAuthorized = await submissionLogic.VerifyPrivilegesToLockSubmission();
            }
            catch (Exception ex)
            {
                Log.Error(nameof(VerifyPrivilegesToLockSubmission) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(isAuthorized);
        }

        [HttpGet]
        [Route("getSubmissionLeaves/{applicationID}/{currentSeqNumber}")]
        public async Task<IActionResult> GetSubmissionLeaves(long applicationID, int currentSeqNumber)
        {
            int result = 0;

            Submission submissionLogic = _submissionFunc();
            try
            {
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);
                ISubmission currentSubmission = openedApp.GetSubmission(currentSeqNumber);

                result = await submissionLogic.GetSubmissionLeaves(currentSubmission);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetSubmissionLeaves) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic = null;
            }

            return Ok(result);
        }


        [HttpGet]
        [Route("isLoggedIn")]
        public async Task<IActionResult> IsLoggedIn([FromQuery] string outputFolder)
        {
            bool isLoggedIn = false;

            Submission submissionLogic = _submissionFunc();
            try
            {
                isLoggedIn = await submissionLogic.IsLoggedIn(outputFolder);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(IsLoggedIn) + " throws exception", ex);
                return StatusCode(500);
            }

            return Ok(isLoggedIn);
        }

        [HttpGet]
        [Route("isDriverSupportReadOnly")]
        public async Task<IActionResult> isDriverSupportReadOnly([FromQuery] string outputFolder)
        {
            bool result = false;

            Submission submissionLogic = _submissionFunc();
            try
            {
                result = await submissionLogic.IsDriverSupportReadOnly(outputFolder);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(isDriverSupportReadOnly) + " throws exception", ex);
                return StatusCode(500);
            }

            return Ok(result);
        }

        [HttpPut]
        [Route("setSubmissionStatusToReadOnly")]
        public async Task<IActionResult> SetSubmissionStatusToReadOnly(long applicationID, int oldSeqNumber, bool readOnlyStatus)
        {
            ArrayList data = new ArrayList();

            Submission submissionLogic = _submissionFunc();

            try
            {
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);

                ISubmission selectedSubmission = openedApp.GetSubmission(oldSeqNumber);

                var result = await submissionLogic.SetSubmissionStatusToReadOnly(readOnlyStatus, openedApp.Name, selectedSubmission, true);

                data.Add(result.Item1);
                data.Add(result.Item2.ToArray());

            }
            catch (Exception ex)
            {
                Log.Error(nameof(SetSubmissionStatusToReadOnly) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(data);
        }

        [HttpPut]
        [Route("validateSubmissionStatusToReadOnly")]
        public async Task<IActionResult> ValidateSubmissionStatusToReadOnly(long applicationID, int oldSeqNumber, bool readOnlyStatus)
        {
            ArrayList data = new ArrayList();

            Submission submissionLogic = _submissionFunc();

            try
            {
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);

                ISubmission selectedSubmission = openedApp.GetSubmission(oldSeqNumber);

                var result = await submissionLogic.SetSubmissionStatusToReadOnly(readOnlyStatus, openedApp.Name, selectedSubmission, false);

                data.Add(result.Item1);
                data.Add(result.Item2.ToArray());

            }
            catch (Exception ex)
            {
                Log.Error(nameof(SetSubmissionStatusToReadOnly) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(data);
        }

        [HttpPut]
        [Route("editSubmissionStatus")]
        public async Task<IActionResult> EditSubmissionStatus(long applicationID, int oldSeqNumber, long newSubmissionStatusKey, long oldSubmissionStatusKey)
        {
            bool result = false;

            Submission submissionLogic = _submissionFunc();
            try
            {
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);

                ISubmission seletedSubmission = openedApp.GetSubmission(oldSeqNumber);

                result = await submissionLogic.EditSubmissionStatus(seletedSubmission, newSubmissionStatusKey, oldSubmissionStatusKey);

                if (result)
                {
                    long[] configDisableStatuses = AppSetting.DisabledStatusesConfig;
                    if (configDisableStatuses.Length > 0 && configDisableStatuses.Contains(newSubmissionStatusKey) && newSubmissionStatusKey == 102) //102 - Locked
                    {
                        SetNTFSReadOnlyRecursiveModel setNTFSReadOnlyRecursiveModel = new SetNTFSReadOnlyRecursiveModel
                        {
                            BaseDestination = seletedSubmission.Destination,
                            ApplicationName = openedApp.Name,
                            SequenceNumber = oldSeqNumber

                        };
                        submissionLogic.SetNTFSReadOnlyRecursive(setNTFSReadOnlyRecursiveModel);
                    }

                    //Lock all Access is performed when Declare as Final, Lock or Archive
                    if (newSubmissionStatusKey == 102 || newSubmissionStatusKey == 107 || newSubmissionStatusKey == 106)
                    {
                        await submissionLogic.SetAllUsersReadAccessForSubmission((int)applicationID, oldSeqNumber);                        
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error(nameof(EditSubmissionStatus) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
            }

            return Ok(result);
        }

        [HttpGet("hasPrivilegesInAllSubmission/{applicationID}")]
        public async Task<IActionResult> HasPrivilegesInAllSubmission(long applicationID)
        {
            bool result = false;
            Submission submissionLogic = _submissionFunc();
            IEctdApplication ectdApplicationLogic = _getEctdApplicationFunc();

            try
            {
                //Get application
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);
                result = await submissionLogic.HasPrivilegesInAllSubmission(openedApp);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(HasPrivilegesInAllSubmission) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
                ectdApplicationLogic.Dispose();
            }

            return Ok(result);
        }

        [HttpGet("hasPrivilegesInSelectedSubmission/{applicationID}/{seqNumber}")]
        public async Task<IActionResult> HasPrivilegesInSelectedSubmission(long applicationID, int seqNumber)
        {
            bool result = false;
            Submission submissionLogic = _submissionFunc();

            IEctdApplication ectdApplicationLogic = _getEctdApplicationFunc();

            try
            {
                //Get selected submission
                ISubmission submission = _getEctdApplicationFunc().Open(applicationID).GetSubmission(seqNumber);

                result = await submissionLogic.HasPrivilegesInSelectedSubmission(submission);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(HasPrivilegesInSelectedSubmission) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
                ectdApplicationLogic.Dispose();
            }

            return Ok(result);
        }

        [HttpGet("hasPrivilegesToRemoveSelectedSubmission/{applicationID}/{seqNumber}")]
        public async Task<IActionResult> HasPrivilegesToRemoveSelectedSubmission(long applicationID, int seqNumber)
        {
            bool isAuthorized = false;
            Submission submissionLogic = _submissionFunc();
            IEctdApplication ectdApplicationLogic = _getEctdApplicationFunc();

            try
            {
                //Get selected submission
                ISubmission submission = ectdApplicationLogic.Open(applicationID).GetSubmission(seqNumber);

                isAuthorized = await submissionLogic.HasPrivilegesToRemoveSelectedSubmission(submission);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(HasPrivilegesToRemoveSelectedSubmission) + " throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                submissionLogic = null;
                ectdApplicationLogic = null;
            }

            return Ok(isAuthorized);
        }

        [HttpGet("getDependentSequences/{applicationID}/{seletedSubmissionID}/{seqNumber}")]
        public async Task<IActionResult> GetDependentSequences(long applicationID, long seletedSubmissionID, int seqNumber)
        {
            Submission submissionLogic = _submissionFunc();
            IEctdApplication ectdApplicationLogic = _getEctdApplicationFunc();
            try
            {
                var result = new { DependentSequences = await submissionLogic.GetDependentSequences(applicationID, seletedSubmissionID, seqNumber) };
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetDependentSequences) + " throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                submissionLogic.Dispose();
                ectdApplicationLogic.Dispose();
            }
        }

        [HttpPost("removeSubmissions")]
        public async Task<IActionResult> RemoveSubmissions([FromBody] IEnumerable<SubmissionViewModel> submissions, long applicationID)
        {
            Submission submissionLogic = _submissionFunc();

            try
            {
                //Get application
                IEctdApplication openedApp = _getEctdApplicationFunc().Open(applicationID);

                if (openedApp.Privileges is not Privileges privileges)
                {
                    return Unauthorized();
                }
                
                if (!privileges.GetPrivilege(AccessPrivileges.Remove))
                {
                    //Check selected submission ids if the user has privilage to remove submission
                    foreach (SubmissionViewModel s in submissions)
                    {
                        ISubmission submission = openedApp.GetSubmission(Convert.ToInt32(s.Sequence));
                        if (submission != null && !(submission.Privileges as Privileges).GetPrivilege(AccessPrivileges.Remove))
                        {
                            return Unauthorized();
                        }
                    }
                }

                var removeSubmissionResult = await submissionLogic.RemoveSubmissions(submissions, applicationID);

                var result = new { 
                    DeletedSuccessfully = removeSubmissionResult.Item1, 
                    IsMerged = removeSubmissionResult.Item2
                };
                
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(RemoveSubmissions) + " throw exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut("lockSubmission")]
        public async Task<IActionResult> LockSubmission(long applicationID, int sequenceNumber)
        {
            Submission submissionLogic = _submissionFunc();

            Application application = _applicationFunc();
            try
            {
                IEctdApplication openedApplication = await application.GetApplication(applicationID);
                ISubmission submission = openedApplication.GetSubmission(sequenceNumber);

                var result = await submissionLogic.LockSubmission(submission);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(LockSubmission));
                return StatusCode(500);
            }
        }

        [HttpGet("getCompiledOutputLocation/{applicationID}/{sequenceNumber}")]
        public async Task<IActionResult> GetCompiledOutputLocation(
            long applicationID,
            int sequenceNumber,
            CancellationToken cancelToken)
        {
            Application application = _applicationFunc();
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return NoContent();
                }
                IEctdApplication openedApplication = await application.GetSimpleApplication(applicationID, false);
                ISubmission submission = openedApplication.GetSubmission(sequenceNumber);
                var result = new { Destination = submission.Destination };

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetCompiledOutputLocation) + " throws exception", ex);
                return InternalServer(ex);
            }
            finally
            {
                application = null;
            }
        }
        public override void Dispose()
        {
            _getEctdApplicationFunc = null;
            _submissionFunc = null;
            _applicationFunc = null;
            _submissionActivityFunc = null;
            base.Dispose();
        }

        // POST check if submission has an edit activity
        [HttpPost]
        [Route("checkSubmissionActivity")]
        public async Task<IActionResult> CheckSubmissionActivity([FromBody] SubmissionActivityModel submissionActivityModel)
        {
            List<SubmissionActivityModel> result = new List<SubmissionActivityModel>();

            try
            {
                result = await _submissionActivityFunc().CheckSubmissionActivity(submissionActivityModel.SubmissionKey, submissionActivityModel.UserName);

                _applicationFunc().RefreshApplicationCache(submissionActivityModel.ApplicationKey, submissionActivityModel.SubmissionKey);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CheckSubmissionActivity) + " throws exception", ex);
                return StatusCode(500);
            }

            return Ok(result);
        }


        [HttpGet]
        [Route("getSubmissionInformation/{submissionKey}")]
        public async Task<IActionResult> getSubmissionInformation(long submissionKey)
        {
            SubmissionInformationModel result = new SubmissionInformationModel();

            try
            {
                result = await Task.FromResult(_submissionFunc().GetSubmissionInformation(submissionKey));

            }
            catch (Exception ex)
            {
                Log.Error(nameof(CheckSubmissionActivity) + " throws exception", ex);
                return StatusCode(500);
            }

            return Ok(result);
        }
    }
}
