/*
 * Adds to the VelvovoDmsrendition repository reads by DMS version key and a single-entity find by
 * version key and content type. It also adds DataSet reads scoped by application, with or without
 * primary rows, and by template or parent template node id.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBDmsRenditionRepository : IDBAccess, IDisposable, IRepository<VelvovoDmsrendition>
    {
        DataSet GetAllDmsRenditionByDmsVersionkey(long dmsverionkey);
        VelvovoDmsrendition GetDmsRenditionByVersionWithContentType(long dmsVersionKey, string contentType);
        DataSet GetAllRenditionsbyApplication(long applicationId);
        DataSet GetAllRenditionsIncludePrimarybyApplication(long applicationId);
        DataSet GetAllRenditionsbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetAllRenditionsbyTemplate(long applicationId, string templateNodeId);
    }
}
