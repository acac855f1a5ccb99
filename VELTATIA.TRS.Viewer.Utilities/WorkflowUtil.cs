using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Utilities
{
    /// <summary>
    /// Reads the review status of a tree node from a dossier's statuses (keyed as the workflow
    /// report keys them: the dossier key, the sequence number, or "sequence#path"). A dossier,
    /// sequence or submission has only its own status; a module, section, folder or leaf without
    /// one takes the status of the parent key given, or of the nearest folder above that. With no
    /// status anywhere the node is WorkflowStatus.NoWhereWorkflowStatus.
    /// </summary>
    public static class WorkflowUtil
    {
        private static readonly char[] PathSeparators = { '/', '\\', '.' };

        public static WorkflowStatus GetWorkflowStatus(string workflowKey, string dossierType, string sequenceNumber,
            Dictionary<string, WorkflowStatus> workflowStatuses, WorkflowType workflowType, string parentKey = "")
        {
            return GetWorkflowStatus(workflowKey, dossierType, sequenceNumber, workflowStatuses, (int)workflowType, parentKey);
        }

        public static WorkflowStatus GetWorkflowStatus(string workflowKey, string dossierType, string sequenceNumber,
            Dictionary<string, WorkflowStatus> workflowStatuses, int workflowType, string parentKey = "")
        {
            if (workflowStatuses != null && !string.IsNullOrEmpty(workflowKey) && workflowStatuses.TryGetValue(workflowKey, out var own) && own != null)
            {
                return own;
            }
            var type = (WorkflowType)workflowType;
            bool inherits = type != WorkflowType.Dossier && type != WorkflowType.DOSSIER && type != WorkflowType.Sequence
                            && type != WorkflowType.Submission && type != WorkflowType.SUBMISSION;
            if (inherits && workflowStatuses != null)
            {
                for (var key = parentKey; !string.IsNullOrEmpty(key); key = ParentOf(key))
                {
                    if (workflowStatuses.TryGetValue(key, out var inherited) && inherited != null)
                    {
                        return inherited;
                    }
                }
            }
            return new WorkflowStatus
            {
                Status = WorkflowStatus.NoWhereWorkflowStatus,
                ReviewSequence = sequenceNumber,
                SectionPath = workflowKey
            };
        }

        /// <summary>
        /// The status a node shown once for several sequences (or for its children) gets: one status
        /// when all agree, NA and Undefined counting for nothing; Completed and Complete agree;
        /// otherwise Active.
        /// </summary>
        public static WorkflowStatusEnum CompileStatus(WorkflowStatusEnum first, WorkflowStatusEnum second)
        {
            if (IsEmpty(first)) return second;
            if (IsEmpty(second)) return first;
            if (first == second) return first;
            if (IsCompleted(first) && IsCompleted(second)) return WorkflowStatusEnum.Completed;
            return WorkflowStatusEnum.Active;
        }

        /// <summary>"0001#m1/m1-2" gives "0001#m1"; a key with no folder left after the '#' gives null.</summary>
        private static string ParentOf(string key)
        {
            int hash = key.IndexOf('#');
            int cut = key.LastIndexOfAny(PathSeparators);
            return cut > hash + 1 ? key.Substring(0, cut) : null;
        }

        private static bool IsEmpty(WorkflowStatusEnum status)
        {
            return status == WorkflowStatusEnum.NA || status == WorkflowStatusEnum.Undefined;
        }

        private static bool IsCompleted(WorkflowStatusEnum status)
        {
            return status == WorkflowStatusEnum.Completed || status == WorkflowStatusEnum.Complete;
        }
    }
}
