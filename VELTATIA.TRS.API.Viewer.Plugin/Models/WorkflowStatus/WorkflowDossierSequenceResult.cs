/*
 * Gathers workflow statuses at the module, section, document and dossier level with a
 * WorkflowResult, and a flag telling whether non-primary sequences are present.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowDossierSequenceResult
    {
        public WorkflowStatusEnum ModuleStatus { get; set; }
        public WorkflowStatusEnum SectionStatus { get; set; }
        public WorkflowStatusEnum Document { get; set; }
        public WorkflowResult Result { get; set; }
        public WorkflowStatusEnum DossierStatus { get; set; }
        public bool IsContainSequencesNonPrimary { get; set; }
    }
}
