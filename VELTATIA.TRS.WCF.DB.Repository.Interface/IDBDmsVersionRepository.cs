/*
 * Adds to the VelvovoDmsversion repository reads by document key and single-entity finds by
 * version id or label. It also adds DataSet reads per application, including or excluding primary
 * rows, and per template or parent template node.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBDmsVersionRepository : IDBAccess, IDisposable, IRepository<VelvovoDmsversion>
    {
        DataSet GetAllDmsVersionByDocumentKey(long documentkey);
        VelvovoDmsversion GetDmsVersionByDocumentWithVersionId(long documentkey, string versionId);
        VelvovoDmsversion GetDmsVersionByDocumentWithLabel(long documentKey, string versionLabel);
        DataSet GetVersionsbyApplication(long applicationId);
        DataSet GetVersionsIncludePrimarybyApplication(long applicationId);
        DataSet GetVersionsbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetVersionsbyTemplate(long applicationId, string templateNodeId);
    }
}
