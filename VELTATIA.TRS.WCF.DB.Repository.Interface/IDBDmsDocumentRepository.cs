/*
 * Declares VelvovoDmsdocument writes and finds, either by key or by DMS, volume and initial id. It
 * also declares DataSet reads scoped by application and template node, and DataTable report
 * queries filtered by strings and date ranges.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBDmsDocumentRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoDmsdocument param);
        VelvovoDmsdocument Find(Int64 param);
        long? Update(VelvovoDmsdocument param);
        long? Delete(long param);
        VelvovoDmsdocument FindDmsDocumenByContent(String dms, String volume, String initialId);
        DataSet GetAllDocumentsbyApplication(long applicationId);
        DataSet GetDocumentsIncludePrimaryByApplication(long applicationId);
        DataSet GetAllDocumentsbyParentTemplate(long applicationId, String parentTemplateNodeId);
        DataSet GetAllDocumentsbyTemplate(long applicationId, String templateNodeId);
        /// <summary>
        /// Report filters are plain strings and DateTime bounds. GetDmsDocumentStatusForReport
        /// instead takes an int leaf status and no dates.
        /// </summary>
        DataTable GetDmsDocumentsForReport(String application, String sequence, String dms, String fileId, DateTime startDate, DateTime endDate);
        DataTable GetDmsDocumentStatusForReport(String application, String sequence, int leafStatus, String dms);
        DataTable GetSpecificEctdDmsDocumentDMSsForReport(String fileID, String dms, DateTime startDate, DateTime endDate);
        DataTable GetSpecificPubDmsDocumentDMSsForReport(String fileID, String dms, DateTime startDate, DateTime endDate);
        /// <summary>
        /// Returns a non-nullable DateTime, so an implementation must return some value even when
        /// no documents exist.
        /// </summary>
        DateTime GetDmsDocumentMinCreateDate();
    }
}
