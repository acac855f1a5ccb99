/*
 * Data access contract implemented by ESGNextGenDBAccess. Inserts return the generated key, and a
 * core id lookup returns the highest-Id match or null. Saving an acknowledgement replaces any
 * existing one of the same type, and configuration values come back as strings or null.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;

namespace VELTATIA.TRS.Viewer.SubmissionGateway.DataAccess.Interface
{
    /// <summary>The gateway's submissions, their acknowledgements and the gateway settings row.</summary>
    public interface IESGNextGenDBAccess
    {
        long AddSubmission(ESGNextGenSubmission submission);

        List<ESGNextGenSubmission> GetSubmissions();

        ESGNextGenSubmission GetSubmissionByCoreId(string coreId);

        List<ESGNextGenStatusDetail> GetStatusDetails(long submissionGatewayId);

        bool SaveStatusDetail(ESGNextGenStatusDetail detail);

        bool UpdateStatus(long submissionGatewayId, string status, DateTime lastUpdated);

        string GetConfigValue(string configEntry);
    }
}
