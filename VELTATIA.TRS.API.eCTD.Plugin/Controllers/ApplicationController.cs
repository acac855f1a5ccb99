using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Enums;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using Unity;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;


namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ApplicationController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<ITrsApplication> _clientMEFPackageFunc;

        private Func<SearchApplication> _searchApplicationFunc;
        private Func<Application> _applicationFunc;
        private Func<ApplicationExplorer> _applicationExplorerFunc;
        private Func<IEctdApplication> _getEctdApplicationFunc;
        private Func<ApplicationLoaderBusiness> _applicationLoaderFunc;
        private Func<FirstDoc> _firstDocBusiness;
        private Func<TortenexMetadataService> _tortenexBusiness;
        private Func<LockSectionBusiness> _lockSectionBusiness;

        public Func<IServiceHelper> ServiceHelper { get; set; }
        public ApplicationController(IHttpContextAccessor httpContextAccessor, IStringLocalizer<CommonResource> localizer, IServiceHelper serviceHelper)
            : base(httpContextAccessor)
        {
            _clientMEFPackageFunc = () =>
                PluginPackage.PluginContainer.Resolve<ITrsApplication>();

            _searchApplicationFunc = () =>
                PluginPackage.PluginContainer.Resolve<SearchApplication>();

            _applicationFunc = () =>
               PluginPackage.PluginContainer.Resolve<Application>();

            _applicationExplorerFunc = () =>
                PluginPackage.PluginContainer.Resolve<ApplicationExplorer>();

            _getEctdApplicationFunc = () =>
                PluginPackage.PluginContainer.Resolve<IEctdApplication>();

            _applicationLoaderFunc = () =>
                PluginPackage.PluginContainer.Resolve<ApplicationLoaderBusiness>();

            _firstDocBusiness = () =>
                PluginPackage.PluginContainer.Resolve<FirstDoc>();

            _tortenexBusiness = () =>
               PluginPackage.PluginContainer.Resolve<TortenexMetadataService>();

            _lockSectionBusiness = () =>
                PluginPackage.PluginContainer.Resolve<LockSectionBusiness>();

            ServiceHelper = () =>
               PluginPackage.PluginContainer.Resolve<IServiceHelper>();
        }

        #region SearchApplication

        /// <summary>
        /// POST SearchApplication
        /// </summary>
        /// <param name="searchCriteria"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("simpleSearch")]
        public async Task<IActionResult> SearchApplicationByName([FromBody] SearchCriteriaModel searchCriteria, CancellationToken token)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("SearchApplicationByName", Log, this.ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var searchAppLogic = _searchApplicationFunc();
                var searchApp = await searchAppLogic.SearchApplicationsByName(searchCriteria, token);
                searchAppLogic.Dispose();
                return Ok(searchApp);
            }
            catch (Exception ex)
            {
                Log.Error("SearchApplicationByName throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// POST SearchApplication Advance
        /// </summary>
        /// <param name="searchCriterias"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("advanceSearch")]
        public async Task<IActionResult> SearchApplicationAdvance([FromBody] IList<SearchCriteriaModel> searchCriterias, CancellationToken token)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("SearchApplicationAdvance", Log, this.ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var searchAppLogic = _searchApplicationFunc();
                var searchApp = await searchAppLogic.SearchApplicationsAdvance(searchCriterias, token);
                searchAppLogic.Dispose();
                return Ok(searchApp);
            }
            catch (Exception ex)
            {
                Log.Error("SearchApplicationAdvance throws exception", ex);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// GET CheckPrivilege
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("checkPrivilege/{applicationKey}")]
        public async Task<IActionResult> CheckPrivilege(long applicationKey)
        {
            if (applicationKey <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", EctdLocalizer["ModelState.ApplicationKey.Invalid"].Value);
                return BadRequest(ModelState);
            }
            try
            {
                var submissionToBeOpen = false;
                var applicationExplorer = _applicationExplorerFunc();
                var permissions = await applicationExplorer.HasSubmissionPrivilege(applicationKey, submissionToBeOpen);
                var hasPrivilege = permissions.Item1;
                var isActiveLicense = permissions.Item2;
                applicationExplorer.Dispose();
                if (!isActiveLicense)
                {
                    ModelState.AddModelError("hidden", CommonLocalizer["Msg.License.Inactive"].Value);
                    return BadRequest(ModelState);
                }

                return Ok(hasPrivilege && isActiveLicense);
            }
            catch (Exception ex)
            {
                Log.Error("CheckPrivilege throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// GET GetDefaultConfigValues
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("getDefaultConfigValues")]
        public async Task<IActionResult> GetDefaultConfigValues()
        {
            var applicationLoginLogic = _applicationFunc();
            try
            {
                var model = await applicationLoginLogic.GetDefaultConfigValues();
                return Ok(model);
            }
            catch (Exception ex)
            {
                Log.Error("SearchApplicationAdvance throws exception", ex);
                return StatusCode(500);
            }
        }
        #endregion

        [HttpPost("addStudyFolderNew/{studyFileFormat}")]
        public async Task<IActionResult> AddStudyFolderNew(StudyFileFormat studyFileFormat, [FromBody] VELTATIA.TRS.API.eCTD.Plugin.Models.ElnerenContentViewModel studyFileModel, CancellationToken token)
        {
            ErrorMessage errorMessage = null;
            string res = string.Empty;
            var applicationLogic = _applicationExplorerFunc();
            try
            {

                errorMessage = await applicationLogic.AddStudyFolderNew(studyFileModel, studyFileFormat, token);
                if (errorMessage != null)
                {
                    res = string.Format((string)EctdLocalizer[errorMessage.Message], errorMessage.Params.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddStudyFolderNew throw exception", ex);
                return StatusCode(500);
            }
            finally
            {
                applicationLogic.Dispose();
            }
            var resLstAtFirst = new List<string>();
            if (!string.IsNullOrEmpty(res))
            {
                resLstAtFirst.Add(res);
            }
            return Ok(resLstAtFirst);
        }

        #region Application
        /// <summary>
        /// Create Application
        /// </summary>
        /// <param name="applicationModel"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> Post([FromBody] ApplicationViewModel applicationModel)
        {
            long appID = 0;

            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, this.ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var appBusiness = _applicationFunc();

                var privilegeCheckCommand = (NewApplicationCommand)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(NewApplicationCommand) + "Service");
                privilegeCheckCommand.Initialize();
                var hasPrivilege = await privilegeCheckCommand.HasPrivilege();
                if (!hasPrivilege)
                    return Unauthorized();

                if (appBusiness.IsApplicationExists(applicationModel.ApplicationID))
                {

                    var msg = string.Format(EctdLocalizer["Message.Error.AlreadyExist.2"].Value, "Application ID", applicationModel.ApplicationID);
                    //should return message to FE
                    Log.Error(msg);
                    return BadRequest(msg);
                }

                string message = string.Empty;
                if (!appBusiness.IsValidApplicationId(applicationModel.ApplicationID, out message))
                {
                    //this message has returned to FE 
                    return BadRequest(message);
                }

                appID = await appBusiness.NewApplication(applicationModel);
            }
            catch (Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return StatusCode(500);
            }

            return Ok(appID);
        }

        /// <summary>
        /// PUT Edit application
        /// </summary>
        /// <param name="openedAppID"></param>
        /// <param name="applicationModel"></param>
        /// <returns></returns>
        [HttpPut]
        public async Task<IActionResult> Put(long openedAppID, [FromBody] ApplicationViewModel applicationModel)
        {
            var isSuccess = false;
            var applicationLogic = _applicationFunc();
            var ectdApplicationLogic = _getEctdApplicationFunc();
            try
            {
                var privilegeCheckCommand = (EditApplicationCommand)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(EditApplicationCommand) + "Service");
                privilegeCheckCommand.Initialize(openedAppID.ToString());
                var hasPrivilege = await privilegeCheckCommand.HasPrivilege();
                if (!hasPrivilege)
                    return Unauthorized();

                if (applicationModel.OldApplicationName != applicationModel.ApplicationID
                    && applicationLogic.IsApplicationExists(applicationModel.ApplicationID))
                {
                    var msg = string.Format(EctdLocalizer["Message.Error.AlreadyExist.2"].Value, "Application ID", applicationModel.ApplicationID);
                   
                    //should return message to FE
                    Log.Error(msg);
                    return BadRequest(msg);
                }
                string message = string.Empty;
                if (!applicationLogic.IsValidApplicationId(applicationModel.ApplicationID, out message))
                {
                    return BadRequest(message);
                }

                IEctdApplication application = ectdApplicationLogic.Open(openedAppID, false, false);
                ISubmission targetWorkingdraft = application.GetSubmission(Convert.ToInt32(applicationModel.Sequence));
                isSuccess = await applicationLogic.EditApplication(applicationModel, application, targetWorkingdraft);
            }
            catch (Exception ex)
            {
                Log.Error("Put throw exception", ex);
                return StatusCode(500);
            }
            finally
            {
                applicationLogic = null;
                ectdApplicationLogic = null;
            }

            return Ok(isSuccess);
        }

        /// <summary>
        /// DELETE Application - not implemented yet
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            var returnVal = await Task.FromResult(true);
            return Ok(returnVal);
        }

        /// <summary>
        /// GET Open Application
        /// </summary>
        /// <param name="id"></param>
        /// <param name="option"></param>
        /// <param name="submissionSelected"></param>
        /// <returns></returns>
        [HttpGet("{id}/{option}/{submissionSelected?}/{isOpenAppWithRelated?}")]
        public async Task<IActionResult> Get(long id, OpenApplicationOption option, string submissionSelected = null, bool isOpenAppWithRelated = false)
        {
            Application applicationLogic;

            try
            {
                applicationLogic = _applicationFunc();
                Models.Application ectdApp;
                if (option == OpenApplicationOption.GrantEditAccess)
                {
                    var applicationLoaderLogic = _applicationLoaderFunc();
                    ectdApp = await applicationLoaderLogic.OpenApplication(id, true, true);
                    await applicationLogic.WriteRecentDossier(id, "");
                    applicationLogic.Dispose();
                    applicationLoaderLogic.Dispose();
                    _lockSectionBusiness().RemoveLockSectionByLimitedDateTime();
                    var isShowFdrdTask = await _firstDocBusiness().IsShowFdrd();

                    var isShowVVTask = false;

                    if (!isShowFdrdTask)
                    {
                        isShowVVTask = await _tortenexBusiness().IsShow();
                    }

                    
                    if (isShowFdrdTask || isShowVVTask)
                    {
                        ectdApp.DisableFirstdocControl = false;
                    }
                    else
                    {
                        ectdApp.DisableFirstdocControl = true;
                    }
                }
                else
                {
                    var applicationExplorerLogic = _applicationExplorerFunc();
                    var permissions = await applicationExplorerLogic.HasSubmissionPrivilege(id, true);
                    var hasPrivilege = permissions.Item1;
                    if (!hasPrivilege)
                    {
                        return Unauthorized();
                    }

                    var isShowFdrdTask = false;

                    var isShowVVTask = false;

                    var ckcMetadataService = Task.Run(async () =>
                    {
                        isShowFdrdTask = await _firstDocBusiness().IsShowFdrd();
                        isShowVVTask = await _tortenexBusiness().IsShow();
                    });

                    ectdApp = await applicationLogic.OpenApplication(id, submissionSelected, isOpenAppWithRelated, false, (int)option);
                    string username = ServiceHelper().LoginService.User.Name;

                    var applicationTask = Task.Run(async () =>
                    {
                        await applicationLogic.WriteRecentDossier(id, username);
                        _lockSectionBusiness().RemoveLockSectionByLimitedDateTime();
                    });

                    await applicationTask;
                    applicationLogic.Dispose();

                    await Task.WhenAll(ckcMetadataService);


                    if (isShowFdrdTask || isShowVVTask)
                    {
                        ectdApp.DisableFirstdocControl = false;
                    }
                    else
                    {
                        ectdApp.DisableFirstdocControl = true;
                    }
                }

                return Ok(ectdApp);

            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized();
            }
            catch (Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                // Force garbage collected
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        #region GetApplications
        [HttpGet]
        public IActionResult GetApplications()
        {
            try
            {
                using (var applicationLogic = _applicationFunc())
                {
                    var apps = applicationLogic.GetApplications();
                    return Ok(apps);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return StatusCode(500);
            }
        }

        #endregion 

        /// <summary>
        /// POST Close Application
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <returns></returns>
        [HttpPost("{applicationKey}")]
        public async Task<IActionResult> Post(long applicationKey)
        {
            if (applicationKey <= 0)
            {
                ModelState.AddModelError("applicationKey", EctdLocalizer["ModelState.ApplicationKey.Invalid"].Value);
                return BadRequest(ModelState);
            }

            using (var app = _applicationFunc())
            {
                await app.CloseApplication(applicationKey);
            }

            return Ok(true);
        }

        [HttpGet]
        [Route("getNewVersionAndPDFRenditionCandidates/{applicationKey}/{submissionKey}/{selectedFolderKey}")]
        public async Task<IActionResult> GetNewVersionAndPDFRenditionCandidates(
            long applicationKey,
            long submissionKey,
            long selectedFolderKey)
        {
            var applicationExplorerLogic = _applicationExplorerFunc();
          
            try
            {
                var processedFiles = await applicationExplorerLogic.GetNewVersionAndPDFRenditionCandidates(
                    true,
                    true,
                    applicationKey,
                    submissionKey,
                    selectedFolderKey);
                return Ok(processedFiles);
            }
            catch (Exception ex)
            {
                Log.Error("GetNewVersionAndPDFRenditionCandidates throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                applicationExplorerLogic = null;
            }
        }

        [HttpGet("get-related-sequence-numbers/{applicationKey}/{submissionKey}/{useCache}")]
        public async Task<IActionResult> GetRelatedSequenceNumbers(long applicationKey, long submissionKey, bool useCache = true)
        {
            var applicationLogic = _applicationFunc();           
            IList<int> sequenceNumbers = new List<int>();

            try
            {
                sequenceNumbers = await applicationLogic.GetRelatedSequenceNumbers(applicationKey, submissionKey, useCache);
            }
            catch (Exception ex)
            {
                Log.Error("GetRelatedSequenceNumbers throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                applicationLogic.Dispose();
            }

            return Ok(sequenceNumbers);
        }

        [HttpGet("get-by-name/{name}")]
        public async Task<IActionResult> GetApplicationByName(string name)
        {
            try
            {
                using (var applicationLogic = _applicationFunc())
                {
                    var app = applicationLogic.GetApplicationByName(name);
                    return Ok(app);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetApplicationByName throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("get-applications-with-write-privilege")]
        public async Task<IActionResult> GetApplicationsWithWritePermissions([FromQuery] bool includeDeletedAppSub)
        {
            using (LogTimerFactory.DMSTimer(Log, nameof(GetApplicationsWithWritePermissions)))
            {
                using (var applicationLogic = _applicationFunc())
                {
                    try
                    {
                        var returnModel = new List<VELTATIA.TRS.API.eCTD.Plugin.Models.Application>();
                        var archiveInformation = await applicationLogic.GetAchiveInformationForAllApplication(includeDeletedAppSub);

                        var grantedAppSub = await applicationLogic.GetApplicationsWithWritePermissions(includeDeletedAppSub);

                        if (grantedAppSub == null)
                        {
                            returnModel = null;
                        }
                        else
                        {
                            returnModel.AddRange(await Task.WhenAll(
                                grantedAppSub.Cast<GrantedEctdApplication>().Select(x =>
                                    applicationLogic.ToApplicationModel(x.Application))));
                        }



                        if (returnModel != null)
                        {
                            foreach (var item in returnModel)
                            {
                                item.ArchiveInformation =
                                    archiveInformation.FirstOrDefault(ai => long.Parse(ai.Key) == item.Id);
                            }
                        }

                        applicationLogic.Dispose();
                        return Ok(returnModel);
                    }

                    catch (Exception ex)
                    {
                        Log.Error("GetApplicationsWithWritePermissions throws exception", ex);
                        return StatusCode(500);
                    }
                }
            }
        }

        [HttpGet("get-submission-with-write-privilege")]
        public async Task<IActionResult> GetSequencesWithWritePrivilege([FromQuery] long applicationId, [FromQuery] bool includeDeleted)
        {
            if (!this.ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, this.ModelState);
                return BadRequest(ModelState);
            }
            using (LogTimerFactory.DMSTimer(Log, nameof(GetSequencesWithWritePrivilege)))
            {
                using (var applicationLogic = _applicationFunc())
                {
                    try
                    {
                        var returnModel = new List<VELTATIA.TRS.API.eCTD.Plugin.Models.Submission>();
                        var submissions = await applicationLogic.GetSequencesWithWritePrivilege(applicationId, includeDeleted);
                        if (submissions != null)
                            returnModel.AddRange(await Task.WhenAll(submissions.Select(x =>
                               applicationLogic.ToSummisionModel(x))));
                        return Ok(returnModel);
                    }

                    catch (Exception ex)
                    {
                        Log.Error("GetSequencesWithWritePrivilege throws exception", ex);
                        return StatusCode(500);
                    }
                }
            }

        }

        /// <summary>
        /// GET CheckPrivilege
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("checkPrivilege4FolderRestriction/{applicationKey}")]
        public async Task<IActionResult> CheckPrivilege4FolderRestriction(long applicationKey)
        {
            try
            {
                if (applicationKey <= 0)
                {
                    ModelState.AddModelError("applicationKey", EctdLocalizer["ModelState.ApplicationKey.Invalid"].Value);
                    return BadRequest(ModelState);
                }

                var applicationLogic = _applicationFunc();
                var hasPrivilege = await _applicationFunc().CheckPermission4FolderRestriction(applicationKey);
                applicationLogic.Dispose();

                return Ok(hasPrivilege);
            }
            catch (Exception ex)
            {
                Log.Error("CheckPrivilege throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("getDraftStatusOfFilesByFolderKey/{applicationKey}/{submissionKey}/{selectedFolderKey}")]
        public async Task<IActionResult> GetDraftStatusOfFilesByFolderKey(
            long applicationKey,
            long submissionKey,
            long selectedFolderKey)
        {
            var applicationExplorerLogic = _applicationExplorerFunc();

            try
            {
                var processedFiles = await applicationExplorerLogic.GetDraftStatusOfFilesByFolderKey(
                    applicationKey,
                    submissionKey,
                    selectedFolderKey);
                return Ok(processedFiles);
            }
            catch (Exception ex)
            {
                Log.Error("GetNewVersionAndPDFRenditionCandidates throws exception", ex);
                return StatusCode(500);
            }
            finally
            {
                applicationExplorerLogic = null;
            }
        }

        #endregion

        public override void Dispose()
        {
            _applicationFunc = null;
            _clientMEFPackageFunc = null;

            _searchApplicationFunc = null;
            _applicationExplorerFunc = null;

            _getEctdApplicationFunc = null;
            _applicationLoaderFunc = null;

            base.Dispose();
        }
    }
}
