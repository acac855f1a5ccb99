/*
 * Adds to the EctdTemplate repository lookups of regional name and template type by application,
 * and the region template for a submission. It also adds full and related-submission listings and
 * per-submission template info by category.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBEctdTemplateRepository : IDBAccess, IDisposable, IRepository<EctdTemplate>
    {
        string GetRegionalNamebyApplicationId(long applicationId);
        EctdTemplate GetRegionTemplateForSubmission(long submissionKey);
        DataSet RetrieveAll();
        DataTable GetTemplateType(string applicationName);
        DataSet GetRelatedSubmissionTemplates();
        string GetRegionalTemplateTypeUsingByApplication(long applicationId);
        DataTable GetTemplateInfo(long submissionKey, string category);
    }
}
