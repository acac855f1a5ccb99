/*
 * Declares the region managers of eCTD dossiers: loading a dossier as an EctdApplication by key,
 * by name or for caching, listing and building its submissions, applying access privileges, and
 * keeping workflow statuses, comments and comment history. EctdDossierService resolves an
 * implementation by the name "{REGION}{Type}Manager" and passes a granted-object business and the
 * current user. It loads a dossier through GetEctdDossierByDossierKey with null submission
 * numbers. It calls BuildSubmission to set a submission's paths before processing the submission
 * or deleting its cache. It also calls GetAllSubmissionsInfo, GetSupportedEctdRegions and
 * GetNonPRSequenceNumberNotCached directly.
 */
using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
using ObjectType = VELTATIA.TRS.Viewer.Entity.ObjectType;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public interface IEctdManagerBusiness
    {
        void FillEctdApplication(EctdApplication application, string sequenceNumber);
        /// <summary>
        /// Three overloads load by dossier key: with no submission filter, with the listed sequence
        /// numbers, and with a flag on building privileges.
        /// </summary>
        EctdApplication GetEctdDossierByDossierKey(long dossierKey);
        EctdApplication GetEctdDossierByDossierKey(long dossierKey, string[] submissionNumbers);
        EctdApplication GetEctdDossierByDossierKey(long dossierKey, string[] submissionNumbers, bool buildPriviledge);
        /// <summary>
        /// topSubmissionRecord is optional and defaults to 0.
        /// </summary>
        EctdApplication GetEctdDossierForCaching(Dossier dossier, int topSubmissionRecord = 0);
        EctdApplication GetEctdDossierByDossierKeySkipPrivilege(long dossierKey);
        List<EctdApplication> GetAllEctdDossiers();
        List<EctdApplication> GetEctdDossiersWithCachedMode();
        EctdApplication GetEctdDossier(long dossierKey, List<Submission> submissions);
        EctdApplicationInfo GetEctdDossierInfoByDossierKey(long dossierKey);
        bool IsDossierCached(EctdApplicationInfo ectdApplicationInfo);
        List<Submission> GetGrantedAccessSubmissions(long dossierId, TrsVwrUser user);
        /// <summary>
        /// Unlike GetGrantedAccessSubmissions, this also takes the loaded application and the
        /// dossier type, and it returns SubmissionValidation entries.
        /// </summary>
        List<SubmissionValidation> GetGrantedAccessSubmissionsWithDtdVersion(EctdApplication eCTDApplication, long dossierId, TrsVwrUser user, string dossierType);
        List<string> GetNonPRSequenceNumberNotCached(long dossierKey, List<string> appNums);
        int UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenDate);
        /// <summary>
        /// Returns submissions keyed by string; EctdDossierService keys an application's
        /// Submissions by sequence number.
        /// </summary>
        Dictionary<string, Submission> BuildSubmissionsFromCache(EctdApplication ectdApplication);
        string GetDefaultTemplateVersion(string templateName);
        List<string> GetSupportedEctdRegions();
        void ApplyPrivilege(EctdApplication dossier);
        /// <summary>
        /// DownloadSubmission takes the sequence number as a string and returns a single
        /// Submission.
        /// </summary>
        Submission DownloadSubmission(EctdApplication application, string sequenceNumber);
        List<Submission> GetAllSubmissionsInfo(EctdApplication eCTD);
        List<Submission> GetAllSubmissionsInfoByDossierKey(long dossierKey);
        /// <summary>
        /// EctdDossierService calls this first, both before processing a single submission and
        /// before deleting its local cache folder, and relies on the result's SequenceNumber and
        /// SubmissionVdLocalPath.
        /// </summary>
        Submission BuildSubmission(Submission dbSubmission, EctdApplication application);
        void UpdateAdditionalInfo(EctdApplication application);
        void ProcessNovelExipientOfDeletedNode(EctdApplication application);
        List<Dossier> GetEctdDossiersWithEmptySubmisionDescription(int topRecord);
        EctdApplication GetEctdDossierWithEmptySubmisionDescription(Dossier dossier, int topSubmissionRecord);
        bool UpdateSubmissionDescription(long submmissionKey, string description);
        /// <summary>
        /// isPrimaryStatus defaults to false and dossierType to empty. Workflow keys are passed
        /// together as one string.
        /// </summary>
        List<LeafNode> GetWorkflowStatusForNodes(List<LeafNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, bool isPrimaryStatus = false, string dossierType = "");
        List<LeafNode> GetWorkflowStatusInheritNodes(List<LeafNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, bool isPrimaryStatus = false);
        /// <summary>
        /// Returns whether the given nodes meet checkStatus for the dossier and submission.
        /// </summary>
        bool CheckWorkflowStatusForNodes(List<WorkflowStatusForNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, WorkflowStatusEnum checkStatus);
        /// <summary>
        /// Two overloads: with a submission number, a status enum per key; without one, a full
        /// WorkflowStatus per key for the whole dossier.
        /// </summary>
        Dictionary<string, WorkflowStatusEnum> GetWorkflowStatusForReport(long dossierKey, string submissionNumber);
        Dictionary<string, WorkflowStatus> GetWorkflowStatusForReport(long dossierKey);
        /// <summary>
        /// The insert-or-update methods return an int and take the acting user's id.
        /// </summary>
        int InsertUpdateWorkflowStatus(WorkflowStatusInsertUpdate workflowStatus, long userId);
        WorkflowStatusForDossier GetWorkflowStatusForDossier(long dossierKey);
        WorkflowStatusForDossier GetWorkflowStatusForSubmission(long dossierKey, string submissionKey);
        int InsertUpdateWorkflowStatusForNode(WorkflowStatusInsertUpdate workflowStatus, long userId);
        int InsertUpdateWorkflowStatusForDossier(long dossierKey, WorkflowType type, WorkflowStatusEnum status, string comment, long userId);
        int InsertUpdateWorkflowStatusForSubmission(long dossierKey, string submissionNumber, WorkflowType type, WorkflowStatusEnum status, string comment, long userId);
        List<WorkflowHistory> GetWorkflowHistory(long workflowId);
        List<WorkflowHistory> GetWorkflowHistoryWithReviewSequence(long workflowId, List<string> sequenceNumbers);
        /// <summary>
        /// Every comment method takes the dossier stage and the isInteration flag. InsertComment
        /// returns the new comment's key as a long.
        /// </summary>
        long InsertComment(NewCommentViewerModel input, DossierStage dossierStage, bool isInteration);
        int UpdateComment(NewCommentViewerModel input, DossierStage dossierStage, bool isInteration);
        /// <summary>
        /// GetComments and GetDeletedComments return a DataTable rather than typed rows; isUser and
        /// combined choose whose comments are included.
        /// </summary>
        DataTable GetComments(long userid, long dossierKey, bool isUser, bool combined, DossierStage dossierStage, bool isInteration, string appName, bool isDeleted);
        CommentViewer GetComment(long commentKey, DossierStage dossierStage, bool isInteration);
        int DeleteComment(long commentKey, DossierStage dossierStage, bool isInteration);
        int InsertCommentHistory(CommentHistory input);
        DataTable GetHistory(long historyKey, DossierStage dossierStage, bool isInteration);
        DataTable GetDeletedComments(long userid, long dossierKey, bool isUser, bool combined, DossierStage dossierStage, bool isInteration, string appName);
        /// <summary>
        /// Restores the comments whose keys are listed and reports the outcome as a bool.
        /// </summary>
        bool RestoreComment(List<long> listchild, DossierStage dossierStage, bool isInteration);
        List<CommentViewer> FilterLeavesHaveComment(List<string> leafIDs, EctdApplication eCTDApp, bool isIntegration);
        /// <summary>
        /// submissions defaults to null.
        /// </summary>
        EctdApplication GetEctdApplicationByName(ArchiveRepository repository, string name, string[] submissions = null);
    }
}
