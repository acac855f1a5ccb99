using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Viewer.AuditTrail.Service.Contract
{
    public interface IAuditTrailService
    {
        int Add(AuditTrailEntity auditTrail);

        /// <summary>The description format configured for an audit action ("repository-add", ...).</summary>
        string GetConfiguration(string action);

        AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition);

        /// <summary>The DMS path of a leaf of the eCTD dossier; empty when the dossier or the leaf is not found.</summary>
        string GetDmsFilePath(EctdApplication application, string leafId, string sequenceNumber);

        /// <summary>"path|objectId" of a document: an eCTD leaf, or the selected node of another dossier.</summary>
        string GetDmsFilePath(EctdApplication application, string dmsObjectId, string leafId, string sequenceNumber, string selectedNodePath, bool isEctdApplication, DmsCredential dmsCredential);

        List<Property> GetDmsProperties(string fullPath, IDmsMetaRepository dmsMetaRepository);

        /// <summary>The DMS audit trail of a document of the repository, newest first.</summary>
        DataTable BindAllAuditTrailInfo(string objectId, long repositoryKey, DmsCredential dmsCredential);

        DataTable GetChangeStatusAuditTrail(DataTable auditTrail);

        DataTable GetSystemGeneratedAuditTrail(DataTable auditTrail);
    }
}
