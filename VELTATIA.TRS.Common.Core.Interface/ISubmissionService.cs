/*
 * Declares a service that returns the EctdSubmission list for an application id.
 */
using VELTATIA.TRS.Common.Data.Domain;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ISubmissionService
    {
        List<EctdSubmission> GetSubmissions(long applicationId);
    }
}
