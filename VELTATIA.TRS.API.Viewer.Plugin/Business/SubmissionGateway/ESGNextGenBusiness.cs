/*
 * Records gateway submissions and reads them back for the API plugin. SubmitDossier checks the
 * gateway configuration, stores a new submission marked "Wait" and then writes an audit-trail
 * entry. Any failure is reported to the caller as one generic message. Both GetSubmissionGateways
 * overloads convert stored timestamps into the calling user's time zone, and the single-item
 * overload may also pull acknowledgements from the remote API and save them. DownloadACK3 follows
 * the same order of building the API client, requesting a token and then making the call.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Models.SubmissionGateway;
using System;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.Viewer.AuditTrail.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.SubmissionGateway.ESGNextGen.Service.Impl;
using VELTATIA.TRS.Viewer.SubmissionGateway.Service.Contract;
using log4net;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.SubmissionGateway
{
    /// <summary>
    /// Business layer for gateway submissions; it takes the admin gateway settings from the
    /// injected SubmissionGateWayBusiness and the data operations from the container.
    /// </summary>
    public class ESGNextGenBusiness : ViewerBaseBusiness
    {
        /// <summary>
        /// Supplies the API host, client id, secret and email used to build InvokeESGNextGenApi
        /// when reading acknowledgements and ACK3 paths.
        /// </summary>
        private SubmissionGateWayBusiness _submissionGateway;
        private readonly VELTATIA.TRS.API.Core.Services.ApiLoginService _apiLoginService;
        private readonly VELTATIA.TRS.API.Core.Services.ApiUserService _apiUserService;
        /// <summary>
        /// Configuration key passed to GetESGNextGenConfig when SubmitDossier checks whether the
        /// gateway is set up.
        /// </summary>
        private const string ESG_CONFIG_KEY = "VELTATIA.Submission.GetWay";

        /// <summary>
        /// Constructor
        /// </summary>
        public ESGNextGenBusiness(SubmissionGateWayBusiness submissionGateWayBusiness)
        {
            // Both API services are resolved once here, so they must already be registered in the
            // container when this object is built.
            _apiUserService = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Core.Services.ApiUserService>();
            _apiLoginService = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Core.Services.ApiLoginService>();
            _submissionGateway = submissionGateWayBusiness;
        }

        /// <summary>
        /// Every get resolves a new audit DB access, created with the argument false, and a new
        /// audit business wrapping it.
        /// </summary>
        protected IAuditTrailBusiness AuditTrailBusiness
        {
            get
            {
                var auditTrailDbAccess = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface.IAuditTrailDBAccess>(new List<object>{false});
                return DIContainerAccess.Instance.Resolve<IAuditTrailBusiness>(new List<object> {auditTrailDbAccess});
            }
        }

        /// <summary>
        /// Submit Gateway
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ESGNextGenResult SubmitDossier(ESGNextGenRequest request)
        {
            // This configuration comes from the app service and is used only for the check below;
            // the API calls later in this class use the admin gateway model instead.
            var setting = DIContainerAccess.Instance.ResolveFunc<IESGNextGenAppService, ESGNextGenConfig>(e => e.GetESGNextGenConfig(ESG_CONFIG_KEY));
            // Fails if the config is missing or if any of host, secret, client id or email is null
            // or empty; this runs before the request check, so both cases return the same message.
            if (setting == null || new[] {setting.ApiHost, setting.SecretKey, setting.ClientId, setting.Email}.Any(string.IsNullOrEmpty))
            {
                return new ESGNextGenResult() {Success = false, Message = "Submission failed. Please contact system administrator"};
            }

            if (request == null)
            {
                return new ESGNextGenResult() { Success = false,  Message = "Submission failed. Please contact system administrator"};
            }

            // Both timestamps use server local time; the read methods later convert them from the
            // local zone to the user's zone.
            var esgSubmission = new ESGNextGenSubmission
            {
                SubmissionKey = request.SubmissionKey,
                DossierKey = request.DossierKey,
                DossierName = request.DossierName,
                Center = request.Center,
                Description = request.Note,
                SequenceNumbers = request.Sequence,
                SubmissionType = request.SubmissionType,
                CreatedBy = this._apiLoginService.User.Name,
                Status = "Wait",
                TestSubmission = request.IsTestSubmission,
                LastUpdated = DateTime.Now,
                SubmittedDate = DateTime.Now
            };

            try
            {
                // The returned int is ignored; only an exception marks the submission as failed.
                DIContainerAccess.Instance.ResolveFunc<IESGNextGenAppService, int>(e =>
                    e.AddESGNextGenSubmission(esgSubmission));

                // The audit entry is written only after the insert succeeds; if the audit write
                // throws, the stored submission remains but the caller still gets a failure.
                LogAuditTrail(request.ArchivePath);
            }
            catch (Exception)
            {
                return new ESGNextGenResult() { Success = false,  Message = "Submission failed. Please contact system administrator"};
            }

            return new ESGNextGenResult() { Success = true, Message = "Submission has been sent to the FDA successfully" };
        }

        /// <summary>
        /// Log log AuditTrail after begin submission gateway successfully
        /// </summary>
        /// <param name="dossierPath"></param>
        public void LogAuditTrail(string dossierPath)
        {
            // Parameters holds the archive path from the request, and the user comes from the base
            // class CurrentUser rather than the login service.
            AuditTrailEntity auditTrail = new AuditTrailEntity()
            {
                ActionType = ActionType.USER,
                AuditDateTime = DateTime.Now,
                Description = "submit-to-esg-nextgen",
                ObjectType = ObjectType.SUBMISSION_GATEWAY_NEXT_GEN,
                UserName = CurrentUser.Name,
                Parameters = dossierPath,
            };
            AuditTrailBusiness.Add(auditTrail);
        }

        /// <summary>
        /// Get submission gateways
        /// </summary>
        /// <returns></returns>
        public List<ESGNextGenSubmission> GetSubmissionGateways()
        {
            var user = _apiLoginService.User;
            var timeZone = _apiUserService.GetCurrentTimeZoneUser(user);
            var dateFormatOption = _apiUserService.GetUserDateTimeFormat(user);
            List<ESGNextGenSubmission> submissionList = new List<ESGNextGenSubmission>();
            try
            {
                // Any exception is swallowed. If the third item has a null LastUpdated, .Value
                // throws, so the first two items are already converted, the rest are not, and the
                // list is still returned.
                submissionList =
                    DIContainerAccess.Instance.ResolveFunc<IESGNextGenAppService, List<ESGNextGenSubmission>>(e =>
                        e.GetSubmissionGateways());
                foreach (var item in submissionList)
                {
                    item.SubmittedDate =
                        DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(item.SubmittedDate, timeZone);
                    item.LastUpdated = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(item.LastUpdated.Value, timeZone);
                }
            }
            catch (Exception)
            {
            }

            return submissionList;
        }

        /// <summary>
        /// Get Submission gateways
        /// </summary>
        /// <param name="coreId"></param>
        /// <returns></returns>
        public ESGNextGenSubmission GetSubmissionGateways(string coreId)
        {
            // Starting with an empty object means a failure returns an empty submission rather
            // than null.
            var submission = new ESGNextGenSubmission();
            var user = _apiLoginService.User;
            var timeZone = _apiUserService.GetCurrentTimeZoneUser(user);
            var dateFormatOption = _apiUserService.GetUserDateTimeFormat(user);
            try
            {
                submission =
                    DIContainerAccess.Instance.ResolveFunc<IESGNextGenAppService, ESGNextGenSubmission>(e =>
                        e.GetSubmissionDetail(coreId));

                // The API is skipped only when the status is "Center's Response Sent" and at least
                // three status details exist. With that status and 3 details there is no call;
                // with 2 details the call still happens.
                var skipAPI = submission.Status == "Center's Response Sent"; 
                if (submission.StatusDetails.Count < 3 || !skipAPI)
                {
                    AdminSubmissionGatewayModel config = _submissionGateway.GetAdminSubmissionGateway();

                    // Settings are read from the admin gateway model each time; empty strings fill
                    // the two unused constructor arguments.
                    InvokeESGNextGenApi invokeEsgNextGenApi = new InvokeESGNextGenApi(config.APIHost, "", config.ClientId, config.ClientSecret, config.Email, "");

                    // A token is requested on this instance before the acknowledgement call; its
                    // result is not read here.
                    var tokenResult = invokeEsgNextGenApi.GetAccessToken();

                    // This returns a task; the .Result below blocks until it completes and
                    // rethrows any failure, which the catch then swallows.
                    var statusDetails = invokeEsgNextGenApi.GetAcknowledgementsAsync(coreId, submission.Id);

                    if (statusDetails != null)
                    {
                        // The fetched acknowledgements replace the stored list and are saved, so
                        // later calls can meet the skip condition above.
                        submission.StatusDetails = statusDetails.Result;

                        DIContainerAccess.Instance.ResolveFunc<IESGNextGenAppService, long>(e =>
                            e.AddAcknowleges(submission.StatusDetails));
                    }
                }

                submission.SubmittedDate =
                    DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(submission.SubmittedDate, timeZone);
                submission.LastUpdated = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(submission.LastUpdated.Value, timeZone);

                // Each acknowledgement's receipt and origination times are converted to the user's
                // zone, in the same way as the submission's own dates.
                foreach (var item in submission.StatusDetails)
                {
                    item.CenterReceiptDateTime =
                        DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(item.CenterReceiptDateTime, timeZone);
                    item.OriginationDateTime =
                        DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(item.OriginationDateTime, timeZone);
                }
            }
            catch (Exception)
            {
            }

            return submission;
        }

        /// <summary>
        /// Splits a comma-separated config value into lowercase, trimmed, non-empty entries. For
        /// example, " A, b ,," gives ["a","b"], and a missing key gives an empty list.
        /// </summary>
        public List<string> GetConfigList(string key)
        {
            var value = ViewerAppSettings.GetViewerConfigValue<string>(key, string.Empty);
            var values = value?.Split(',').Select(v => v.Trim().ToLower()).Where(v => !string.IsNullOrEmpty(v)).ToList();
            return values ?? new List<string>();
        }

        public ACK3DownloadResult DownloadACK3(VELTATIA.TRS.API.Viewer.Plugin.Models.ACK3RequestModel model)
        {
            // A new result has Success false and a null FilePath, and that is what the caller gets
            // if anything below throws.
            var result = new ACK3DownloadResult();
            try
            {
                AdminSubmissionGatewayModel config = _submissionGateway.GetAdminSubmissionGateway();
                InvokeESGNextGenApi invokeEsgNextGenApi = new InvokeESGNextGenApi(config.APIHost, "", config.ClientId, config.ClientSecret, config.Email, "");
                var tokenResult = invokeEsgNextGenApi.GetAccessToken();

                // A null path means no ACK3 file was found, so Success stays false.
                var path = invokeEsgNextGenApi.GetPathACK3(model.CoreId, model.Message);
                if (path != null)
                {
                    result.FilePath = path;
                    result.Success = true;
                }

                else
                {
                    result.Success = false;
                }
            }
            catch (Exception)
            {

            }
            return result;
        }
    }

    /// <summary>
    /// Result of DownloadACK3: FilePath is set only when Success is true.
    /// </summary>
    public class ACK3DownloadResult
    {
        public bool Success { get; set; }
        public string FilePath { get; set; }
    }

}
