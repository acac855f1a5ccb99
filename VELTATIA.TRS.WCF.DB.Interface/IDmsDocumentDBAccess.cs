/*
 * Repository over VelvovoDmsdocument. It adds a lookup by dms, volume and initial id, two per-dms
 * report queries bounded by a date range, the earliest create date, and documents for an
 * application. GetDmsDocumentMinCreateDate returns a plain DateTime, not a nullable one.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IDmsDocumentDBAccess : IRepository<VelvovoDmsdocument>
    {
        VelvovoDmsdocument FindDmsDocumenByContent(string dms, string volume, string initialId);
        DataTable GetSpecificEctdDmsDocumentDMSsForReport(string fileID, string dms, DateTime startDate, DateTime endDate);
        DataTable GetSpecificPubDmsDocumentDMSsForReport(string fileID, string dms, DateTime startDate, DateTime endDate);
        DateTime GetDmsDocumentMinCreateDate();
        DataSet GetDocumentsIncludePrimaryByApplication(long applicationId);
    }
}
