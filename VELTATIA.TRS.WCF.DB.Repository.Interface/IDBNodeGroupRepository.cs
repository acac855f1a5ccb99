/*
 * Extends IRepository<EctdNodegroup> with an int count over node group, submission and template
 * keys. It also adds per-application DataSet reads filtered by template node id or parent template
 * node id, each in plain, primary and include-primary variants. The includeParent flag appears
 * only on the three application-wide reads.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBNodeGroupRepository : IDBAccess, IDisposable, IRepository<EctdNodegroup>
    {
        int TotalNodeGroups(long nodeGroupKey, long submissionKey, long templateKey);
        DataSet GetNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId);
        DataSet GetPrimaryNodeGroups(bool includeParent, long applicationId);
        DataSet GetNodeGroupsbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetNodeGroups(long applicationId, string templateNodeId);
        DataSet GetSpecialNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId);
        DataSet GetPrimaryNodeGroupsbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetPrimaryNodeGroupsByTemplate(long applicationId, string templateNodeId);
    }
}
