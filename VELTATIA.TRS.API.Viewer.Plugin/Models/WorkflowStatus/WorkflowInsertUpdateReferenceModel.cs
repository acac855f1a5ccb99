/*
 * Groups a list of WorkflowStatusInsertUpdate entries under one dossier key and submission number.
 * ReferenceList has no initializer, so it is null until it is set.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowInsertUpdateReferenceModel
    {
        public long DossierKey { get; set; }
        public string SummissionNumber { get; set; }
        public List<WorkflowStatusInsertUpdate> ReferenceList { get; set; }
    }
}
