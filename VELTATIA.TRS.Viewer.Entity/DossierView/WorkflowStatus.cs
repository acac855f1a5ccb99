/*
 * Shapes workflow status data at several levels: a tree of per-node statuses, a stored status row,
 * a status for a whole dossier, a request to insert or change a status, and a slim status
 * read-out. WorkflowStatusNodeData ties a status back to a tree node through the same leaf node id
 * and eCTD submission key that LeafNode carries. WorkflowStatusInsertUpdate has three constructors
 * that fill different subsets of its fields.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System;
using System.Collections.Generic;



namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Children is not initialized, so a node may hold null there; ParentNode and Children link in
    /// both directions.
    /// </summary>
    public class WorkflowStatusTreeNode
    {
        public WorkflowStatusForNode WorkflowStatus { get; set; }

        public WorkflowStatusTreeNode ParentNode { get; set; }

        public List<WorkflowStatusTreeNode> Children { get; set; }
    }

    public class WorkflowStatusForNode
    {
        public int WorkflowStatusId { get; set; }
        public string Submission { get; set; }
        public string WorkflowKey { get; set; }
        public string WorkflowKeyWithoutSubmission { get; set; }
        public WorkflowStatusEnum WorkflowStatus { get; set; }
        public WorkflowType WorkflowType { get; set; }
        public string GroupSubmissionType { get; set; }
        public bool JustCheckStatus { get; set; }

        /// <summary>
        /// Left null until set, so code must check it before reading the leaf node id or submission
        /// key.
        /// </summary>
        public WorkflowStatusNodeData WorkflowStatusNodeData { get; set; }

        public bool UpdateNodeStatus { get; set; }
    }

    public class WorkflowStatusNodeData
    {
        public long TrsLeafNodeId { get; set; }
        public long EctdSubmissionKey { get; set; }

    }

    public class WorkflowStatus
    {
        /// <summary>
        /// A const, so its value NotStarted is compiled into each assembly that uses it, and
        /// changing it needs those assemblies rebuilt.
        /// </summary>
        public const WorkflowStatusEnum NoWhereWorkflowStatus = WorkflowStatusEnum.NotStarted;
        public int WorkflowStatusId { get; set; }
        public string DossierId { get; set; }
        public string ReviewSequence { get; set; }
        public string SectionPath { get; set; }
        public string ModifiedBy { get; set; }
        public WorkflowStatusEnum Status { get; set; }

        public string ManualStatus { get; set; }
        public string Type { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    public class WorkflowStatusForDossier
    {
        public int Id { get; set; }
        public long DossierKey { get; set; }
        public WorkflowStatusEnum Status { get; set; }
    }

    /// <summary>
    /// OldStatus starts at NotStarted and IsAutoTransition at false under every constructor,
    /// because property initializers run before each constructor body.
    /// </summary>
    public class WorkflowStatusInsertUpdate
    {
        public long DossierKey { get; set; }
        public string WorkflowKey { get; set; }
        public WorkflowStatusEnum WorkflowStatus { get; set; }
        public WorkflowStatusEnum OldStatus { get; set; } = WorkflowStatusEnum.NotStarted;
        public WorkflowType WorkflowType { get; set; }
        public string SubmissionNumber { get; set; }
        public string Comment { get; set; }
        public int WorkflowStatusId { get; set; }
        public string ManualStatus { get; set; }
        public string DossierName { get; set; }

        /// <summary>
        /// Separate statuses for the sequence, module, section and document levels, each left at
        /// enum value 0 unless set.
        /// </summary>
        public WorkflowStatusEnum SequenceStatus { get; set; }
        public WorkflowStatusEnum ModuleStatus { get; set; }
        public WorkflowStatusEnum SectionStatus { get; set; }
        public WorkflowStatusEnum DocumentStatus { get; set; }

        public bool IsAutoTransition { get; set; } = false;

        /// <summary>
        /// Only this constructor sets SubmissionNumber to an empty string; the last overload leaves
        /// it null.
        /// </summary>
        public WorkflowStatusInsertUpdate()
        {
            SubmissionNumber = string.Empty;
        }

        /// <summary>
        /// Only this overload sets WorkflowKey. The comment defaults to an empty string, and
        /// WorkflowStatusId, ManualStatus, DossierName and the four level statuses keep their
        /// defaults.
        /// </summary>
        public WorkflowStatusInsertUpdate(long dossierKey, string workflowKey, WorkflowStatusEnum status, WorkflowType workflowType, string submissionReview, string comment = "")
        {
            this.DossierKey = dossierKey;
            this.WorkflowKey = workflowKey;
            this.WorkflowStatus = status;
            this.WorkflowType = workflowType;
            this.SubmissionNumber = submissionReview;
            this.Comment = comment;
        }
        /// <summary>
        /// Leaves WorkflowKey and SubmissionNumber null, and sets only the dossier, workflow type,
        /// status and comment.
        /// </summary>
        public WorkflowStatusInsertUpdate(long dossierKey, WorkflowType workflowType, WorkflowStatusEnum status, string comment = "")
        {
            this.DossierKey = dossierKey;
            this.WorkflowStatus = status;
            this.WorkflowType = workflowType;
            this.Comment = comment;
        }
    }
    /// <summary>
    /// Holds the manual status as a raw string beside the WorkflowStatus enum.
    /// </summary>
    public class WorkflowData
    {
        public int WorkflowStatusId { get; set; }
        public string WorkflowKey { get; set; }
        public WorkflowStatusEnum WorkflowStatus { get; set; }
        public string ManualStatusRaw { get; set; }
        public WorkflowType WorkflowType { get; set; }
        public string ReviewSequence { get; set; }
    }



}
