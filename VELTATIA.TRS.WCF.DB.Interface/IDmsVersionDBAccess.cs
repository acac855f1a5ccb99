/*
 * Repository over VelvovoDmsversion with a listing by document key, single-version lookups by
 * document key plus either a version id or a version label, and the versions of an application.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IDmsVersionDBAccess : IRepository<VelvovoDmsversion>
    {
        DataSet GetAllDmsVersionByDocumentKey(long documentkey);
        VelvovoDmsversion GetDmsVersionByDocumentWithVersionId(long documentKey, string versionId);
        VelvovoDmsversion GetDmsVersionByDocumentWithLabel(long documentKey, string versionLabel);
        DataSet GetVersionsIncludePrimarybyApplication(long applicationId);
    }
}
