/*
 * Business contract for gateway submissions: adding one and reporting success, listing them,
 * looking one up by core id, saving acknowledgements as a batch and reading a configuration entry.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;

namespace VELTATIA.TRS.Viewer.SubmissionGateway.ESGNextGen.Interface
{
    /// <summary>Submissions sent through the FDA ESG NextGen gateway and their acknowledgements.</summary>
    public interface IESGNextGenBusiness
    {
        bool AddESGSubmission(ESGNextGenSubmission esgSubmission);

        List<ESGNextGenSubmission> GetSubmissionGateways();

        ESGNextGenSubmission GetSubmissionDetail(string coreId);

        long AddAcknowleges(List<ESGNextGenStatusDetail> items);

        ESGNextGenConfig GetESGNextGenConfig(string configEntry);
    }
}
