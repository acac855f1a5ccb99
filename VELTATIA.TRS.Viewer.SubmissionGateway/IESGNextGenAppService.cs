/*
 * Application service contract for the gateway: adding a submission, listing submissions, getting
 * one by core id, adding a batch of acknowledgements and reading a gateway configuration entry.
 * The veltatia_SGEntity alias names the same namespace as the plain using.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using UserManagement = VELTATIA.TRS.Viewer.UserManagement;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;
using log4net;
using veltatia_SGEntity = VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;

namespace VELTATIA.TRS.Viewer.SubmissionGateway.Service.Contract
{
    public interface IESGNextGenAppService
    {
        int AddESGNextGenSubmission(veltatia_SGEntity.ESGNextGenSubmission esgSubmission);
        List<veltatia_SGEntity.ESGNextGenSubmission> GetSubmissionGateways();
        veltatia_SGEntity.ESGNextGenSubmission GetSubmissionDetail(string coreId);
        long AddAcknowleges(List<ESGNextGenStatusDetail> items);
        ESGNextGenConfig GetESGNextGenConfig(string configEntry);
    }
}
