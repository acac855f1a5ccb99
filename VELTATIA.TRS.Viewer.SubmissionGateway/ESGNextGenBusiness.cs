using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;
using VELTATIA.TRS.Viewer.SubmissionGateway.DataAccess.Interface;
using VELTATIA.TRS.Viewer.SubmissionGateway.ESGNextGen.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.SubmissionGateway.ESGNextGen.Logic
{
    /// <summary>
    /// The submissions sent through the FDA ESG NextGen gateway and the acknowledgements the gateway
    /// returned for them. A submission's status follows its latest acknowledgement: ACK1 (the
    /// gateway received the upload), ACK2 (the center received it), ACK3 (the center answered).
    /// </summary>
    public class ESGNextGenBusiness : IESGNextGenBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly string[] AckTypes = { "ACK1", "ACK2", "ACK3" };
        private static readonly string[] AckStatuses = { ESGNextGenStatus.UploadReceived, ESGNextGenStatus.SubmittedToCenter, ESGNextGenStatus.CenterResponseSent };
        private readonly IESGNextGenDBAccess _dbAccess;
        private readonly TrsVwrUser _user;

        public ESGNextGenBusiness(IESGNextGenDBAccess dbAccess, TrsVwrUser user)
        {
            _dbAccess = dbAccess;
            _user = user;
        }

        #region Submissions
        public bool AddESGSubmission(ESGNextGenSubmission esgSubmission)
        {
            esgSubmission.Id = _dbAccess.AddSubmission(esgSubmission);
            return esgSubmission.Id > 0;
        }

        public List<ESGNextGenSubmission> GetSubmissionGateways()
        {
            return _dbAccess.GetSubmissions();
        }

        /// <summary>The latest submission of the core id with its acknowledgements; null when there is none.</summary>
        public ESGNextGenSubmission GetSubmissionDetail(string coreId)
        {
            var submission = _dbAccess.GetSubmissionByCoreId(coreId);
            if (submission != null)
            {
                submission.StatusDetails = _dbAccess.GetStatusDetails(submission.Id);
            }
            return submission;
        }
        #endregion

        #region Acknowledgements
        /// <summary>
        /// Stores each acknowledgement (one of a type a submission, a later one replaces it) and moves
        /// each submission to the status of its highest acknowledgement. Returns how many were stored.
        /// </summary>
        public long AddAcknowleges(List<ESGNextGenStatusDetail> items)
        {
            long stored = 0;
            foreach (var group in (items ?? new List<ESGNextGenStatusDetail>()).GroupBy(i => i.SubmissionGatewayId))
            {
                stored += group.Count(i => _dbAccess.SaveStatusDetail(i));
                var level = group.Max(i => Array.IndexOf(AckTypes, (i.AckType ?? string.Empty).ToUpperInvariant()));
                if (level >= 0)
                {
                    _dbAccess.UpdateStatus(group.Key, AckStatuses[level], DateTime.Now);
                }
            }
            if (Log.IsDebugEnabled) Log.DebugFormat("{0} gateway acknowledgement(s) stored by {1}", stored, _user?.Name);
            return stored;
        }
        #endregion

        #region Settings
        /// <summary>
        /// The gateway account kept as XML in the settings row (APIHost, ClientId, ClientSecret,
        /// Email); null when the row is missing or empty.
        /// </summary>
        public ESGNextGenConfig GetESGNextGenConfig(string configEntry)
        {
            var value = _dbAccess.GetConfigValue(configEntry);
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            var root = XDocument.Parse(value).Root;
            return new ESGNextGenConfig
            {
                ApiHost = root.Element("APIHost")?.Value?.Trim(),
                ClientId = root.Element("ClientId")?.Value?.Trim(),
                SecretKey = root.Element("ClientSecret")?.Value?.Trim(),
                Email = root.Element("Email")?.Value?.Trim()
            };
        }
        #endregion
    }
}
