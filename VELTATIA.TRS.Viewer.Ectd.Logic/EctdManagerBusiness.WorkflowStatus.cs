using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    public partial class EctdManagerBusiness
    {
        /// <summary>Writes one workflow status (dossier, sequence, section or document); the row id, or -1.</summary>
        public virtual int InsertUpdateWorkflowStatus(WorkflowStatusInsertUpdate workflowStatus, long userId)
        {
            return GetDossierDBAccess().InsertUpdateWorkflowStatus(workflowStatus, userId);
        }

        /// <summary>Every workflow status of the dossier, by the report's keys (dossier key, sequence, "sequence#path").</summary>
        public virtual Dictionary<string, WorkflowStatus> GetWorkflowStatusForReport(long dossierKey)
        {
            return GetDossierDBAccess().GetWorkflowStatusForReport(dossierKey);
        }
    }
}
