/*
 * Extends IRepository for EctdNodegroup with DataSet queries that select the node groups of one
 * application, either by template node id, by parent template, or as primary groups.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface INodeGroupDBAccess : IRepository<EctdNodegroup>
    {
        DataSet GetNodeGroups(long applicationId, string templateNodeId);
        /// <summary>
        /// These three queries take the includeParent flag before applicationId; the others take
        /// applicationId first, followed by a template node id string.
        /// </summary>
        DataSet GetPrimaryNodeGroups(bool includeParent, long applicationId);
        DataSet GetNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId);
        DataSet GetSpecialNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId);
        DataSet GetPrimaryNodeGroupsbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetPrimaryNodeGroupsByTemplate(long applicationId, string templateNodeId);
    }
}
