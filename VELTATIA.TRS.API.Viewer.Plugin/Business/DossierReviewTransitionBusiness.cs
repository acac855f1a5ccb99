/*
 * Applies manual workflow status changes to eCTD dossiers, sequences and the section, module and
 * document nodes of a review tree, then rolls each change up and down the hierarchy. Each public
 * update loads the dossier, takes the cached status lists keyed by dossier key, checks locks and
 * per-sequence rights, writes statuses through the eCTD manager, and recalculates parents,
 * sequences and the dossier from those lists. Grouped submissions read from their primary dossier,
 * and grouping sequences trigger a recalculation of the linked dossier. The cache is cleared after
 * the writes, and an audit entry is added last.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business.Outline;
using VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using Unity;
using ActionType = VELTATIA.TRS.Viewer.Entity.ActionType;


namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Holds the workflow transition logic. It relies on CurrentUser from ViewerBaseBusiness for
    /// rights, lock ownership, write attribution and audit names. Apart from the dossier manager,
    /// it resolves its services from DIContainerAccess on each call.
    /// </summary>
    public class DossierReviewTransitionBusiness : ViewerBaseBusiness
    {

        /// <summary>
        /// Source of dossier loads, of the per-dossier status lists and of their cache; every
        /// update path reads statuses through it and clears its cache when done.
        /// </summary>
        private DossierManager _dossierManager;
        protected const string NODE_3_2_R_1_2 = "3.2.R.1.2 Reference product/s (local and foreign)";
        protected const string NODE_3_2_R_6 = "3.2.R.6 Materials of animal and/or human origin";
        [Dependency]
        protected Func<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Static logger shared by all instances; it records errors from linked-dossier
        /// recalculation, which are caught so the main update still completes.
        /// </summary>
        private static ILog Log = LogManager.GetLogger(typeof(OutlineTreeBusiness));


        /// <summary>
        /// DossierManager must be registered in the container before this class is constructed,
        /// because it is resolved here once and kept for the instance's lifetime.
        /// </summary>
        public DossierReviewTransitionBusiness() : base()
        {
            _dossierManager = DIContainerAccess.Instance.Resolve<DossierManager>();
        }

        /// <summary>
        /// Builds the eCTD manager used for every status write: an ACL entry accessor is resolved
        /// with a false argument and passed into a granted-object business, which is passed with
        /// CurrentUser into the manager. The chain is resolved again on every call, and every
        /// caller in this class passes an empty region.
        /// </summary>
        private IEctdManagerBusiness GetEctdManagerBusiness( string regionName ="")
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false});
            IGrantedObjectBusiness grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclEntryDBAccess });
            // The manager is resolved by name from the upper-cased region name plus "EctdManager",
            // and with an empty region by "EctdManager" alone.
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + "EctdManager", new List<object>() { grantedObjectBusiness, CurrentUser });
        }

        /// <summary>
        /// Writes one audit entry for a status transition, and only the workflow type chooses the
        /// description key. For example, a dossier entry with an empty title, name "D1", key 42 and
        /// a change from Active to Completed gets the Parameters ",D1,42,Active,Completed", since
        /// enum values format as their names.
        /// </summary>
        public void AuditTrail(long dossierKey, string dossierName, string sequenceNumber, WorkflowType workflowType, string workflowTitle, WorkflowStatusEnum fromStatus, WorkflowStatusEnum toStatus, string treeView, ActionType actionType, ObjectType objectType)
        {
            var translator = DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e => e.GetConfiguration("update-document-transition-successful-by-interactive-rules"));

            string auditTypeTitle = "update-document-transition-successful-by-interactive-rules";
            // Dossier entries list title, dossier name, key, old and new status; sequence-level
            // entries add the sequence number after the key.
            string auditParameters = string.Format("{0},{1},{2},{3},{4}", workflowTitle, dossierName, dossierKey, fromStatus, toStatus);
            // Every type other than Dossier, including Section and Document changes, takes the
            // sequence-level key. For example, a Document change in sequence "0003" yields
            // "title,D1,42,0003,Active,Completed".
            if (workflowType != WorkflowType.Dossier)
            {
                translator = DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e => e.GetConfiguration("sequence-update-document-transition-successful-by-interactive-rules"));

                auditTypeTitle = "sequence-update-document-transition-successful-by-interactive-rules";
                auditParameters = string.Format("{0},{1},{2},{3},{4},{5}", workflowTitle, dossierName, dossierKey, sequenceNumber, fromStatus, toStatus);
            }
            // The entry stores the description key rather than translated text, and the time comes
            // from the server's local clock.
            AuditTrailEntity audit = new AuditTrailEntity
            {
                ActionType = actionType,
                AuditDateTime = DateTime.Now,
                Description = auditTypeTitle,
                ObjectType = objectType,
                UserName = CurrentUser.FullName,
                Parameters = auditParameters
            };
            // ResolveFunc resolves the audit service and runs Add on it; the integer that Add
            // returns is discarded.
            DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e => e.Add(audit));
        }

        /// <summary>
        /// Tells whether any section is locked by someone other than the current user. With an
        /// empty sequenceNumber it checks every sequence; otherwise it checks only the sequence
        /// with that number. LockSections values are compared with CurrentUser.ID through Equals.
        /// </summary>
        private bool IsContainLockSection(EctdApplication ectdApp, string sequenceNumber = "")
        {
            bool bContainLockSection = false;
            // Locks are read from a freshly loaded full dossier in View mode; the passed
            // application supplies only its key and type.
            EctdApplication dossier = _dossierManager.GetFullEctdDossier(ectdApp.DossierKey, EctdProcessMode.View, ectdApp.DossierType, "");
            if (string.IsNullOrEmpty(sequenceNumber))
            {
                // The loop returns true at the first sequence that holds a foreign lock, so later
                // sequences are not inspected.
                foreach (Submission submission in dossier.Submissions.Values)
                {
                    // Only locks held by another user count; the current user's own locks do not
                    // block the change.
                    if ((submission.LockSections != null) && 
                        (submission.LockSections.Any(l => !l.Value.Equals(this.CurrentUser.ID)))) // Lock bởi user khác
                    {
                        return true;
                    }
                }
            }
            else
            {
                // A sequence number that matches no submission yields false, so this check does
                // not block the request.
                return dossier.Submissions.Values.Any(i => i.SequenceNumber == sequenceNumber 
                                                        && i.LockSections != null 
                                                        && i.LockSections.Any(l => !l.Value.Equals(this.CurrentUser.ID))); // Lock bởi user khác);
            }
            // Reached only after the scan of all sequences finds no foreign lock, so this returns
            // false.
            return bContainLockSection;
        }

        /// <summary>
        /// Changes the status of a whole dossier or of one sequence. It rejects the request on
        /// foreign locks or missing rights, writes the new status to each targeted sequence, rolls
        /// up linked dossiers and this dossier, clears the status cache and writes an audit entry.
        /// The result starts as Success and is changed only by the early rejections and by the
        /// sequence-level details.
        /// </summary>
        public WorkflowDossierSequenceResult UpdateDossierSequenceStatus(WorkflowDossierSequenceStatusRequest model)
        {
            WorkflowDossierSequenceResult updateWorkflowStatusResult = new WorkflowDossierSequenceResult() { Result = WorkflowResult.Success };
           
            var eCTDApplication = _dossierManager.GetDBEctdApplication(model.DossierKey); 
            if (eCTDApplication == null)
            {
                // A dossier key that is not found returns the initial Success result, and nothing
                // is written or audited.
                return updateWorkflowStatusResult;
            }

            // Status lists are cached per dossier key; the current dossier's list is loaded from
            // the database when missing.
            Dictionary<long, Dictionary<string, WorkflowStatus>> wfCacheDict = _dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApplication);
            if (!wfCacheDict.ContainsKey(eCTDApplication.DossierKey))
            {
                wfCacheDict[eCTDApplication.DossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, eCTDApplication.DossierKey);
            }

            // Maps each sequence number of this dossier to its status. It is filled from the
            // cache, overwritten with the written values, and feeds the dossier recalculation at
            // the end.
            Dictionary<string, WorkflowStatusEnum> SeqUpdatedWorkflowStatus = new Dictionary<string, WorkflowStatusEnum>();
            if (model.WorkflowType == WorkflowType.Dossier)
            {
                // The lock check runs only for dossiers in the Dossier stage that are linked to
                // the publishing tool in integration mode; otherwise sections locked by other
                // users do not block the change.
                if (eCTDApplication.Stage == DossierStage.Dossier
                    && DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, bool>(e => e.IsIntegrationMode(eCTDApplication.Connection)) 
                    && IsContainLockSection(eCTDApplication, "") )
                {
                    updateWorkflowStatusResult.Result = WorkflowResult.LockSection;
                    return updateWorkflowStatusResult;
                }

                // Besides checking rights, this pass preloads the status list of each grouped
                // submission's primary dossier, so the writing loop can read those lists from the
                // cache.
                foreach (var submission in eCTDApplication.Submissions.Values)
                {
                    long dossierKey = eCTDApplication.DossierKey;
                    if (submission is IGroupSubmission)
                    {
                        IGroupSubmission iGroupSubmission = submission as IGroupSubmission;
                        if (iGroupSubmission != null && iGroupSubmission.PrimarySubmission != null)
                        {
                            dossierKey = iGroupSubmission.PrimarySubmission.DossierKey;
                            if (!wfCacheDict.ContainsKey(dossierKey))
                            {
                                wfCacheDict[dossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, dossierKey);
                            }
                        }
                    }    
                    // A dossier-wide change needs access and rights to all five modules on every
                    // sequence; one missing right on any sequence rejects the whole request before
                    // anything is written.
                    if ( submission.CanAccess == false 
                      || submission.ModulePrivilege.M1 == false
                      || submission.ModulePrivilege.M2 == false
                      || submission.ModulePrivilege.M3 == false
                      || submission.ModulePrivilege.M4 == false
                      || submission.ModulePrivilege.M5 == false
                      )
                    { 
                        // The check stops at the first sequence that lacks a right, so the client
                        // gets NotHavePermission without learning which sequence failed.
                        updateWorkflowStatusResult.Result = WorkflowResult.NotHavePermission;
                        return updateWorkflowStatusResult;
                    }
                }
            }
            else
            {
                // For a sequence request the lock check covers only the requested sequence, so
                // locks in other sequences do not block it.
                if (eCTDApplication.Stage == DossierStage.Dossier
                    && DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, bool>(e => e.IsIntegrationMode(eCTDApplication.Connection)) 
                    && IsContainLockSection(eCTDApplication, model.SequenceNumber))
                {
                    updateWorkflowStatusResult.Result = WorkflowResult.LockSection;
                    return updateWorkflowStatusResult;
                }

                // The sequence must exist in this dossier, or the request fails before any status
                // is written.
                if (!eCTDApplication.Submissions.ContainsKey(model.SequenceNumber))
                {
                    updateWorkflowStatusResult.Result = WorkflowResult.Failed;
                    return updateWorkflowStatusResult;
                }

                // Even a single-sequence change needs access and all five module rights on that
                // sequence, not only the right for one module.
                var submission = eCTDApplication.Submissions[model.SequenceNumber];
                if ((submission.CanAccess == false) 
                 || (submission.ModulePrivilege.M1 == false) 
                 || (submission.ModulePrivilege.M2 == false)
                 || (submission.ModulePrivilege.M3 == false)
                 || (submission.ModulePrivilege.M4 == false)
                 || (submission.ModulePrivilege.M5 == false))
                { 
                    updateWorkflowStatusResult.Result = WorkflowResult.NotHavePermission;
                    return updateWorkflowStatusResult;
                }
             }

            // Submission keys are sequence numbers. sNodeKey is the number that gets written,
            // while sequenceNumber and dossierKey may be redirected below to the primary
            // submission for reading.
            foreach (var sNodeKey in eCTDApplication.Submissions.Keys)
            {
                var sequenceNumber = sNodeKey;
                var dossierKey = eCTDApplication.DossierKey;
                // A sequence with no dossier type of its own uses the dossier's type for the
                // status lookup.
                string dossierType = string.IsNullOrEmpty(eCTDApplication.Submissions[sNodeKey].DossierType) ? eCTDApplication.DossierType : eCTDApplication.Submissions[sNodeKey].DossierType;

                var submission = eCTDApplication.Submissions[sNodeKey];
                // Only grouped children are redirected; a grouping sequence keeps reading its own
                // status from this dossier.
                if (submission.GroupedSubmissionType == GroupedSubmissionType.GroupedChild)
                {
                    IGroupSubmission iGroupSubmission = submission as IGroupSubmission;
                    dossierKey = iGroupSubmission.PrimarySubmission.DossierKey;
                    sequenceNumber = iGroupSubmission.PrimarySubmission.SequenceNumber;
                    if (iGroupSubmission != null && iGroupSubmission.PrimarySubmission != null)
                    {
                        // Grouped children read their status from the primary submission's
                        // dossier, so that dossier's status list is loaded into the shared cache
                        // on first use.
                        if (!wfCacheDict.ContainsKey(iGroupSubmission.PrimarySubmission.DossierKey) && !wfCacheDict.ContainsKey(dossierKey)) 
                        {
                            wfCacheDict[dossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, dossierKey);
                        }
                    }

                }
                // The status is read first for every sequence, including ones skipped below, so
                // the dossier recalculation sees the full set and not only the sequences changed
                // here.
                SeqUpdatedWorkflowStatus[sNodeKey] = WorkflowUtil.GetWorkflowStatus(sequenceNumber,
                                                                                    dossierType,
                                                                                    sequenceNumber,
                                                                                    wfCacheDict[dossierKey], GetWorkflowApplyLevel(WorkflowType.Sequence),
                                                                                    "").Status;
                // Only the requested sequence, or every sequence for a dossier request, is
                // written; grouped children are never written here because their status lives
                // under the primary dossier.
                if (((model.WorkflowType == WorkflowType.Sequence) && (model.SequenceNumber != sNodeKey))
                 || (submission.GroupedSubmissionType == GroupedSubmissionType.GroupedChild))
                {
                    // Any skipped sequence sets the flag. A sequence request on a dossier with
                    // more than one sequence therefore sets it too, not only a dossier with
                    // grouped children.
                    updateWorkflowStatusResult.IsContainSequencesNonPrimary = true;
                    continue;
                }

                // Each targeted sequence is written at Sequence level with the requested new and
                // old statuses, whether the request is for the dossier or for one sequence.
                WorkflowStatusInsertUpdate workflowStatus = new WorkflowStatusInsertUpdate
                {
                    DossierKey = model.DossierKey,
                    SubmissionNumber = sNodeKey,
                    WorkflowType = WorkflowType.Sequence,
                    WorkflowStatus = model.NewStatus,
                    OldStatus = model.OldStatus,
                    IsAutoTransition = false
                };

                if ((model.WorkflowType == WorkflowType.Dossier) && (model.NewStatus == WorkflowStatusEnum.Discard))
                {
                    // The rule is looked up at Dossier level from the requested old status to
                    // Discard, and its first Sequence-level trigger is taken. With no rule, or no
                    // such trigger, the sequence is written as Discard itself.
                    var rule = GetTransitionRule(WorkflowType.Dossier, workflowStatus.OldStatus, workflowStatus.WorkflowStatus)?.TriggerTransitions.FirstOrDefault(x => x.Level == WorkflowType.Sequence);
                    // A dossier-level discard is written to each sequence as the status that the
                    // dossier rule's sequence trigger names, and the old status is reset to
                    // Undefined so the sequence-level write is not matched against the sequence's
                    // real prior status.
                    workflowStatus.WorkflowStatus = rule != null ? rule.Status : workflowStatus.WorkflowStatus;

                    workflowStatus.OldStatus = WorkflowStatusEnum.Undefined;
                }

                // The map is overwritten with the value actually written, so the dossier
                // recalculation sees the statuses after the change.
                SeqUpdatedWorkflowStatus[sNodeKey] = workflowStatus.WorkflowStatus;

                // UpdateManualStatus runs before the write so that the manual status string and
                // the level statuses are stored with the record. For a discard, it looks up the
                // Sequence rule from Undefined to the mapped status.
                UpdateManualStatus(workflowStatus);
                // The write is attributed to the current user's ID.
                GetEctdManagerBusiness("").InsertUpdateWorkflowStatus(workflowStatus, CurrentUser.ID);

                // When the sequence groups another dossier, that dossier's sequence statuses are
                // gathered and its dossier status is recalculated. Errors there are logged and do
                // not undo the change already written here.
                if ((submission.GroupedSubmissionType == GroupedSubmissionType.GroupingGroup))
                {
                    try
                    {
                        IGroupSubmission group = submission as IGroupSubmission;

                        if (group != null)
                        {
                            if (group.NonPrimarySubmission != null)
                            {
                                // The linked dossier is the one that holds the non-primary side of
                                // the group; it is loaded from the database so its sequences can
                                // be walked.
                                var dossierKeyGSub = group.NonPrimarySubmission.DossierKey;

                                EctdApplication dossierGSub = _dossierManager.GetDBEctdApplication(dossierKeyGSub);

                                if (!wfCacheDict.ContainsKey(dossierKeyGSub))
                                {
                                    wfCacheDict[dossierKeyGSub] = _dossierManager.GetListWorklowStatusFromDB(dossierGSub, dossierKeyGSub);
                                }

                                // This map plays the same role for the linked dossier that
                                // SeqUpdatedWorkflowStatus plays for this one.
                                Dictionary<string, WorkflowStatusEnum> SeqUpdatedWorkflowStatusGSub = new Dictionary<string, WorkflowStatusEnum>();
                                foreach (Submission gSubmission in dossierGSub.Submissions.Values)
                                {
                                    IGroupSubmission groupSub = gSubmission as IGroupSubmission;
                                    // Sequences of the linked dossier that point to a primary
                                    // submission read their status from the primary dossier,
                                    // loaded into the cache on first use.
                                    if ((gSubmission is IGroupSubmission) && groupSub.PrimarySubmission != null)
                                    {
                                        if (!wfCacheDict.ContainsKey(groupSub.PrimarySubmission.DossierKey))
                                        {
                                            wfCacheDict[groupSub.PrimarySubmission.DossierKey] = _dossierManager.GetListWorklowStatusFromDB(dossierGSub, groupSub.PrimarySubmission.DossierKey);
                                        }
                                        // The linked dossier's sequences are read with the dossier
                                        // type of the sequence being written here, not with the
                                        // linked dossier's own type.
                                        SeqUpdatedWorkflowStatusGSub[gSubmission.SequenceNumber] = WorkflowUtil.GetWorkflowStatus(groupSub.PrimarySubmission.SequenceNumber,
                                                                                                                                  dossierType,
                                                                                                                                  groupSub.PrimarySubmission.SequenceNumber,
                                                                                                                                  wfCacheDict[groupSub.PrimarySubmission.DossierKey], GetWorkflowApplyLevel(WorkflowType.Sequence),
                                                                                                                                  "").Status;
                                    }
                                    else
                                    {
                                        SeqUpdatedWorkflowStatusGSub[gSubmission.SequenceNumber] = WorkflowUtil.GetWorkflowStatus(gSubmission.SequenceNumber, 
                                                                                                                                  dossierType, 
                                                                                                                                  gSubmission.SequenceNumber, 
                                                                                                                                  wfCacheDict[dossierKeyGSub], GetWorkflowApplyLevel(WorkflowType.Sequence), 
                                                                                                                                  "").Status;
                                    }
                                }
                                // The returned status is not kept; the call matters for its write,
                                // which happens only when the linked dossier's stored status
                                // differs.
                                RecucalateDossierLevel(dossierKeyGSub, dossierType, SeqUpdatedWorkflowStatusGSub, wfCacheDict[dossierKeyGSub]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                // For a single sequence the result carries the level statuses set from the
                // transition rule by UpdateManualStatus.
                if (model.WorkflowType == WorkflowType.Sequence)
                {
                    // Success is set on each pass, but for a sequence request only the requested
                    // sequence reaches this point, so the level statuses come from that sequence's
                    // write.
                    updateWorkflowStatusResult.Result = WorkflowResult.Success;
                    updateWorkflowStatusResult.SectionStatus = workflowStatus.SectionStatus;
                    updateWorkflowStatusResult.ModuleStatus = workflowStatus.ModuleStatus;
                    updateWorkflowStatusResult.Document = workflowStatus.DocumentStatus;
                }

            }
            // A dossier-level discard is written straight to the dossier instead of being
            // recalculated from the sequences, so the dossier ends up Discard even if some
            // sequences were mapped to another status by the trigger rule.
            if (model.NewStatus != WorkflowStatusEnum.Discard
                || model.WorkflowType == WorkflowType.Sequence)
            {
                // For every request except a dossier discard, the dossier status is recalculated
                // from the map, which holds every sequence of this dossier, including the skipped
                // ones.
                updateWorkflowStatusResult.DossierStatus = RecucalateDossierLevel(eCTDApplication.DossierKey
                                                                               , eCTDApplication.DossierType
                                                                               , SeqUpdatedWorkflowStatus
                                                                               , wfCacheDict[eCTDApplication.DossierKey]);
            }
            else // model.NewStatus == WorkflowStatusEnum.Discard
            {
                updateWorkflowStatusResult.DossierStatus = model.NewStatus;
                // The dossier row is written as an auto transition, so UpdateManualStatus leaves
                // ManualStatus null. The dossier key as text goes in as the workflow key, with no
                // sequence number.
                this.ProcessUpdateWorkflowStatus(eCTDApplication.DossierKey
                                                               , null
                                                               , eCTDApplication.DossierKey.ToString()
                                                               , WorkflowType.Dossier
                                                               , model.NewStatus
                                                               , model.OldStatus
                                                               , true);
            }
            // The status cache is cleared after the writes so later reads load the new values from
            // the database.
            _dossierManager.ClearListWorklowStatusCache(eCTDApplication);
            // The audit title is empty here. Sequence requests are logged as sequence transitions,
            // and dossier requests as document transitions.
            AuditTrail(model.DossierKey, eCTDApplication.Name, model.SequenceNumber, model.WorkflowType, "", model.OldStatus, model.NewStatus, "", ActionType.Update, model.WorkflowType == WorkflowType.Sequence ? ObjectType.SequenceTransitionStatus : ObjectType.DocumentTransitionStatus);

            return updateWorkflowStatusResult;
        }

        /// <summary>
        /// Changes the status of one section, module or document node across the dossier's
        /// sequences. For each sequence it builds the review tree with current statuses. It then
        /// either writes the new status and recalculates the tree and the sequence, or only copies
        /// the node's existing path to the output. Afterwards it recalculates the dossier, clears
        /// the cache and writes an audit entry. The returned trees are flat clones, each tagged
        /// with its sequence number.
        /// </summary>
        public WorkflowSectionDocumentResult UpdateSectionDocumentStatus(WorkflowSectionDocumentRequest model)
        {
            if (!string.IsNullOrEmpty(model.ModuleNumber))
            {
                // Enum.Parse throws when the module number is not a ModuleType name, so such a
                // request fails before any data is read.
                var moduleNumber = (ModuleType)Enum.Parse(typeof(ModuleType), model.ModuleNumber.ToUpper());
            }

            WorkflowSectionDocumentResult updateWorkflowStatusResult = new WorkflowSectionDocumentResult();
            // The dossier is loaded with no sequence filter and the request's dossier type. A
            // missing dossier returns an empty result, with no writes and no audit entry.
            var eCTDApplication = _dossierManager.GetDBEctdApplication(model.DossierKey,null, false, model.DossierType);
            if (eCTDApplication == null)
            {
                return updateWorkflowStatusResult;
            }

            // Flat output list of cloned nodes from every sequence. The helper methods merge a
            // repeated node and sequence pair through CompileStatus instead of adding it twice;
            // the exception is the direct children that RecalculateWorkflowTree adds.
            var workflowTrees = new List<WorkflowItem>();

            Dictionary<long, Dictionary<string, WorkflowStatus>> wfCacheDict = _dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApplication);
            if (!wfCacheDict.ContainsKey(eCTDApplication.DossierKey))
            {
                wfCacheDict[eCTDApplication.DossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, eCTDApplication.DossierKey);
            }

            Dictionary<string, WorkflowStatusEnum> SeqUpdatedWorkflowStatus = new Dictionary<string, WorkflowStatusEnum>();
            // The name holds whether the publishing tool is in integration mode; it decides below
            // whether leaf acceptance is synced.
            bool bContainLockSection = DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, bool>(e => e.IsIntegrationMode(eCTDApplication.Connection));
            // Tree kept only to build the audit title. It stays null when a non-empty list matches
            // no sequence or when the dossier has no sequences.
            WorkflowItem[] selectedTrees = null;
            foreach (var submission in eCTDApplication.Submissions.Values)
            {
                // dossierKey and sequence pick the status list and the lookup sequence; they start
                // at this dossier and this submission.
                long dossierKey = eCTDApplication.DossierKey;
                string sequence = submission.SequenceNumber;
                if (submission is IGroupSubmission)
                {
                    IGroupSubmission iGroupSubmission = submission as IGroupSubmission;
                    if (iGroupSubmission != null && iGroupSubmission.PrimarySubmission != null)
                    {
                        // The key and sequence switch to the primary submission only when its
                        // dossier is not yet cached; once cached, the submission's own sequence
                        // and this dossier's list are used.
                        if (!wfCacheDict.ContainsKey(iGroupSubmission.PrimarySubmission.DossierKey))
                        {
                            sequence = iGroupSubmission.PrimarySubmission.SequenceNumber;
                            dossierKey = iGroupSubmission.PrimarySubmission.DossierKey;
                            wfCacheDict[dossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, dossierKey);
                        }
                    }
                }

                // The first sequence argument selects the tree nodes and the submission that
                // supplies the dossier type, so it must be a key of this dossier's submissions.
                // The submission's own number prefixes each "sequence#workflowKey" status lookup.
                var workflowOutputTree = BuildWorkflowTree(model, eCTDApplication, sequence, submission.SequenceNumber, model.WorkflowKey, wfCacheDict[dossierKey]);
                // The first tree whose sequence is in the requested list is kept for the audit
                // title.
                if (selectedTrees == null)
                { 
                    // SequenceNumbers is split on commas and matched exactly, without trimming:
                    // "0001,0002" selects "0002", while "0001, 0002" does not. An empty list
                    // selects every sequence.
                    if (string.IsNullOrEmpty(model.SequenceNumbers) || Array.Exists(model.SequenceNumbers.Split(','), e => e == submission.SequenceNumber))
                    { 
                        selectedTrees = workflowOutputTree;
                    }
                }
                // This cached value stands for sequences that are not written below; for the
                // written ones it is replaced after recalculation.
                SeqUpdatedWorkflowStatus[submission.SequenceNumber] = WorkflowUtil.GetWorkflowStatus(sequence,
                                                                                                     model.DossierType,
                                                                                                     sequence,
                                                                                                     wfCacheDict[dossierKey]
                                                                                                     , GetWorkflowApplyLevel(WorkflowType.Sequence),
                                                                                                     "").Status;

                // Sequences that are grouped children, lack rights for the requested module, or
                // are outside the requested list are not written; their existing tree path is
                // still added to the output so the client sees current statuses.
                if (submission.GroupedSubmissionType == GroupedSubmissionType.GroupedChild)
                {
                    // A grouped child's path is only copied, because its status belongs to the
                    // primary dossier.
                    RecaculateEmptyWorkflowOutputTree(model, submission.SequenceNumber, workflowOutputTree, workflowTrees);
                }
                else if (  (submission.CanAccess == false)
                        || ((submission.ModulePrivilege.M1 == false) && (model.ModuleNumber == "M1"))
                        || ((submission.ModulePrivilege.M2 == false) && (model.ModuleNumber == "M2"))
                        || ((submission.ModulePrivilege.M3 == false) && (model.ModuleNumber == "M3"))
                        || ((submission.ModulePrivilege.M4 == false) && (model.ModuleNumber == "M4"))
                        || ((submission.ModulePrivilege.M5 == false) && (model.ModuleNumber == "M5"))
                       )
                {
                    RecaculateEmptyWorkflowOutputTree(model, submission.SequenceNumber, workflowOutputTree, workflowTrees);
                }
                else if ((!string.IsNullOrEmpty(model.SequenceNumbers)) &&
                         (!Array.Exists(model.SequenceNumbers.Split(','), e => e == submission.SequenceNumber)))
                {
                    RecaculateEmptyWorkflowOutputTree(model, submission.SequenceNumber, workflowOutputTree, workflowTrees);
                }
                else
                {
                    // The record uses the request's own level, such as Section or Document, and
                    // carries the node's workflow key, so it is stored under that sequence and
                    // key.
                    WorkflowStatusInsertUpdate workflowStatus = new WorkflowStatusInsertUpdate
                    {
                        DossierKey = model.DossierKey,
                        SubmissionNumber = submission.SequenceNumber,
                        WorkflowType = model.WorkflowType,
                        WorkflowStatus = model.NewStatus,
                        OldStatus = model.OldStatus,
                        IsAutoTransition = false,
                        WorkflowKey = model.WorkflowKey
                    };
                    // With no matching transition rule, ManualStatus stays unset on this record
                    // and on the cache entry built below.
                    UpdateManualStatus(workflowStatus);

                    GetEctdManagerBusiness("").InsertUpdateWorkflowStatus(workflowStatus, CurrentUser.ID);
                    // The cache entry holds only the new status and the manual status string
                    // produced by UpdateManualStatus.
                    WorkflowStatus workItem = new WorkflowStatus();
                    workItem.Status = model.NewStatus;
                    workItem.ManualStatus = workflowStatus.ManualStatus;

                    // The new status is put in the cache under "sequence#workflowKey" so the
                    // recalculation below sees it without a new database read.
                    wfCacheDict[dossierKey][submission.SequenceNumber + "#" + model.WorkflowKey] = workItem;
                    // The tree is recalculated against the current dossier's status list; the new
                    // entry was just placed there when dossierKey is this dossier.
                    RecalculateWorkflowTree(model,
                                            submission.SequenceNumber,
                                            workflowOutputTree, workflowTrees, wfCacheDict[eCTDApplication.DossierKey]);
                    // This writes the sequence's recalculated status and replaces its map entry,
                    // so the dossier recalculation below uses it.
                    SeqUpdatedWorkflowStatus[submission.SequenceNumber] = RecaculateSequenceStatus(model,
                                                                                        submission.SequenceNumber,
                                                                                        workflowOutputTree, wfCacheDict[eCTDApplication.DossierKey]);
                    #region Update leaf status

                    // Leaf acceptance in the publishing tool is synced only for document changes
                    // in integration mode, and only on completion or on reopening a completed
                    // document.
                    if (bContainLockSection && (model.WorkflowType == WorkflowType.Document))
                    {
                        if ((model.NewStatus == WorkflowStatusEnum.Completed)
                         || ((model.OldStatus == WorkflowStatusEnum.Completed) && (model.NewStatus == WorkflowStatusEnum.Active)))
                        {
                            // TrsLeafNodeId from the request identifies the leaf in the publishing
                            // tool. An empty string comes back when the tool call does not
                            // succeed.
                            string leafNewStatus = UpdateLeafObjectStatus(eCTDApplication, submission.SequenceNumber, model.OldStatus, model.NewStatus, model.TrsLeafNodeId);
                            // The returned leaf status is set on the output node of the changed
                            // document so the client can show it.
                            var leafNode = workflowTrees.Where(e => e.WorkflowKey == model.WorkflowKey).FirstOrDefault();
                            if (leafNode != null)
                            {
                                leafNode.LeafStatus = leafNewStatus;
                            }
                        }
                    }
                    #endregion
                    #region Update reference module
                    if (submission.GroupedSubmissionType == GroupedSubmissionType.GroupingGroup)
                    {
                        try
                        {
                            IGroupSubmission iGroupSubmission = submission as IGroupSubmission;

                            if (iGroupSubmission != null)
                            {
                                if (iGroupSubmission.NonPrimarySubmission != null)
                                {
                                    // Same walk as in UpdateDossierSequenceStatus, except that the
                                    // linked dossier's sequences are read with the request's
                                    // dossier type.
                                    var dossierKeyRef = iGroupSubmission.NonPrimarySubmission.DossierKey;

                                    EctdApplication dossierRef = _dossierManager.GetDBEctdApplication(dossierKeyRef);

                                    if (!wfCacheDict.ContainsKey(dossierKeyRef))
                                    {
                                        wfCacheDict[dossierKeyRef] = _dossierManager.GetListWorklowStatusFromDB(dossierRef, dossierKeyRef);
                                    }
                                    Dictionary<string, WorkflowStatusEnum> SeqUpdatedWorkflowStatusRef = new Dictionary<string, WorkflowStatusEnum>();
                                    foreach (Submission refSubmission in dossierRef.Submissions.Values)
                                    {
                                        IGroupSubmission groupSub = refSubmission as IGroupSubmission;
                                        if ((refSubmission is IGroupSubmission) && groupSub.PrimarySubmission != null)
                                        {
                                            if (!wfCacheDict.ContainsKey(groupSub.PrimarySubmission.DossierKey))
                                            {
                                                wfCacheDict[groupSub.PrimarySubmission.DossierKey] = _dossierManager.GetListWorklowStatusFromDB(dossierRef, groupSub.PrimarySubmission.DossierKey);
                                            }
                                            SeqUpdatedWorkflowStatusRef[refSubmission.SequenceNumber] = WorkflowUtil.GetWorkflowStatus(groupSub.PrimarySubmission.SequenceNumber,
                                                                                                                                      model.DossierType,
                                                                                                                                      groupSub.PrimarySubmission.SequenceNumber,
                                                                                                                                      wfCacheDict[groupSub.PrimarySubmission.DossierKey], GetWorkflowApplyLevel(WorkflowType.Sequence),
                                                                                                                                      "").Status;
                                        }
                                        else
                                        {
                                            SeqUpdatedWorkflowStatusRef[refSubmission.SequenceNumber] = WorkflowUtil.GetWorkflowStatus(refSubmission.SequenceNumber,
                                                                                                                                      model.DossierType,
                                                                                                                                      refSubmission.SequenceNumber,
                                                                                                                                      wfCacheDict[dossierKeyRef], GetWorkflowApplyLevel(WorkflowType.Sequence),
                                                                                                                                      "").Status;
                                        }
                                    }
                                    // An error anywhere in this block is caught below and logged,
                                    // so the change already written for this sequence stays in
                                    // place.
                                    RecucalateDossierLevel(dossierKeyRef, model.DossierType, SeqUpdatedWorkflowStatusRef, wfCacheDict[dossierKeyRef]);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                    #endregion
                }
            }
            // The output holds nodes from every sequence, both the written ones and the ones only
            // copied.
            updateWorkflowStatusResult.UpdatedTrees = workflowTrees.ToArray();

            // ReviewSequenceNumber must be one of the dossier's sequences, or this lookup throws
            // after the writes are done.
            updateWorkflowStatusResult.SequenceStatus = SeqUpdatedWorkflowStatus[model.ReviewSequenceNumber];
            // The recalculated dossier status is written when it changes, but unlike in
            // UpdateDossierSequenceStatus it is not placed in the result.
            RecucalateDossierLevel(eCTDApplication.DossierKey
                                 , eCTDApplication.DossierType
                                 , SeqUpdatedWorkflowStatus
                                 , wfCacheDict[eCTDApplication.DossierKey]);

            // The cache is cleared before the title is built; the title reads only the in-memory
            // tree, not the cache.
            _dossierManager.ClearListWorklowStatusCache(eCTDApplication);
            // The title is built before the audit entry from the first selected tree; it is empty
            // when no tree was selected.
            var workflowTitle = GetWorkflowTitle(selectedTrees, model.WorkflowKey);

            // Unlike the dossier method, this entry carries the built title and the review
            // sequence number, and it is logged as a chapter transition.
            AuditTrail(model.DossierKey, eCTDApplication.Name, model.ReviewSequenceNumber, model.WorkflowType, workflowTitle, model.OldStatus, model.NewStatus, model.TreeView, ActionType.Update, ObjectType.ChapterTransitionStatus);
            return updateWorkflowStatusResult;
        }

        /// <summary>
        /// Joins node descriptions from the root down to the node with the given key, separated by
        /// "/". For a node "B" under "A" under the root "R" it returns "R/A/B". A null tree array,
        /// or a key that is not found, gives an empty string.
        /// </summary>
        private string GetWorkflowTitle(WorkflowItem[] trees, string workflowKey)
        {
            var currentTreeItem = trees == null ? null : GetWorkflowTreeStatus(workflowKey, trees);
            if (currentTreeItem==null)
            {
                return string.Empty;
            }
            string workflowTitle = currentTreeItem.NodeDescription;
            while (currentTreeItem.Parent != null)
            {
                currentTreeItem = currentTreeItem.Parent;
                workflowTitle = currentTreeItem.NodeDescription + "/" + workflowTitle; 
            }
            return workflowTitle;
        }

        /// <summary>
        /// Collects tree node titles per key across an eCTD4 dossier's sequences. For each key it
        /// keeps the list from the highest-numbered sequence that has that key; for example, when
        /// sequences 1 and 3 both list key K, the list from 3 is kept.
        /// </summary>
        private Dictionary<string, List<DescriptionTitle>> MergeTreeNodeTitleId(VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication ectdApplication)
        {
            var treeNodeTitleIdList = new Dictionary<string, List<DescriptionTitle>>();
            // A null dossier, null submissions or no submissions all give an empty dictionary.
            if(ectdApplication == null || ectdApplication.Submissions == null || ectdApplication.Submissions.Count == 0)
            {
                return treeNodeTitleIdList;
            }
            // Title merging applies only to eCTD4 dossiers; other types get an empty dictionary.
            if(ectdApplication.DossierType != "eCTD4")
            {
                return treeNodeTitleIdList;
            }
            // Sequences are walked from highest to lowest number, so the newest sequence's titles
            // win; sequence numbers must parse as long values.
            var submissionsOrder = ectdApplication.Submissions.Values.OrderByDescending(e => long.Parse( e.SequenceNumber));
            foreach(var submission  in submissionsOrder)  
            {                
                foreach(var treeNodeTitleId in submission.TreeNodeTitleIdList)
                {
                    // Because sequences come newest first, a key already present is not
                    // overwritten by an older sequence.
                    if(!treeNodeTitleIdList.ContainsKey(treeNodeTitleId.Key))
                    {
                        treeNodeTitleIdList[treeNodeTitleId.Key] = treeNodeTitleId.Value;
                    }
                }
            }
            return treeNodeTitleIdList;
        }
        /// <summary>
        /// Adds to the output the node for the requested key in this sequence's tree, or its
        /// nearest existing ancestor, along with that node's parents. It uses their current
        /// statuses and writes nothing.
        /// </summary>
        private void RecaculateEmptyWorkflowOutputTree(WorkflowSectionDocumentRequest model, string sequenceNumber, WorkflowItem[] workflowTrees
                                                      , List<WorkflowItem> outputTree)
        {
            // When the key is not in this sequence's tree, the lookup falls back to its ancestors:
            // for eCTD4 documents first to the part before "/", then by cutting at the last "."
            // for eCTD4 or "/" otherwise, until a node is found or no separator is left.
            var lastChildren = GetWorkflowTreeStatus(model.WorkflowKey, workflowTrees);
            var tempWorkflowKey = model.WorkflowKey; 
            if ((lastChildren == null)
             && (model.WorkflowType == WorkflowType.Document)
             && (model.DossierType == "eCTD4"))
            {
                // For an eCTD4 document key such as "a.b.c/d", the first attempt is "a.b.c"; if
                // that is not found, the loop below tries "a.b" and then "a".
                int i = tempWorkflowKey.IndexOf("/");
                if (i > 0)
                {
                    tempWorkflowKey = tempWorkflowKey.Substring(0, i);
                }
                lastChildren = GetWorkflowTreeStatus(tempWorkflowKey, workflowTrees);
            }
            while (lastChildren == null)
            {
                var separator = model.DossierType == "eCTD4" ? "." : "/";
                int i = tempWorkflowKey.LastIndexOf(separator);

                // A separator at position 0, or no separator at all, ends the search with no node,
                // and then nothing is added to the output.
                if (i > 0)
                {
                    tempWorkflowKey = tempWorkflowKey.Substring(0, i);
                    lastChildren = GetWorkflowTreeStatus(tempWorkflowKey, workflowTrees);
                    continue;
                }
                break;
            }

            if (lastChildren != null)
            {
                // Only section or module nodes are added themselves; a document found here is
                // skipped, but its parents are still added below.
                if ((lastChildren.WorkflowType == WorkflowType.Section)
                 || (lastChildren.WorkflowType == WorkflowType.Module))
                {
                    var existItem = outputTree.FirstOrDefault(e => e.WorkflowKey == lastChildren.WorkflowKey
                                                          && e.SequenceNumber == sequenceNumber);
                    if (existItem == null)
                    {
                        outputTree.Add(lastChildren.Clone());
                    }
                    else
                    {
                        // When the same node and sequence are already in the output, the two
                        // statuses are merged with CompileStatus instead of adding a duplicate.
                        existItem.WorkflowStatus = WorkflowUtil.CompileStatus(lastChildren.WorkflowStatus, existItem.WorkflowStatus);
                    }
                }
            }

            // Every ancestor up to the root is added or merged, even when the starting node was a
            // document that was skipped above.
            if (lastChildren != null)
            {
                while (lastChildren.Parent != null)
                {
                    lastChildren = lastChildren.Parent;
                    var existItem = outputTree.FirstOrDefault(e => e.WorkflowKey == lastChildren.WorkflowKey &&
                                                   e.SequenceNumber == sequenceNumber);
                    if (existItem == null)
                    {
                        outputTree.Add(lastChildren.Clone());
                    }
                    else
                    {
                        existItem.WorkflowStatus = WorkflowUtil.CompileStatus(lastChildren.WorkflowStatus, existItem.WorkflowStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates trees, sequence and dossier statuses for the same request shape as
        /// UpdateSectionDocumentStatus, without writing the requested node status, syncing leaves
        /// or writing an audit entry.
        /// </summary>
        public WorkflowSectionDocumentResult ExecuteRecaculcate(WorkflowSectionDocumentRequest model)
        {
            // Module number validation is the same as in UpdateSectionDocumentStatus and throws on
            // an unknown name.
            if (!string.IsNullOrEmpty(model.ModuleNumber))
            {
                var moduleNumber = (ModuleType)Enum.Parse(typeof(ModuleType), model.ModuleNumber.ToUpper());
            }

            WorkflowSectionDocumentResult updateWorkflowStatusResult = new WorkflowSectionDocumentResult();
            var eCTDApplication = _dossierManager.GetDBEctdApplication(model.DossierKey, null, false, model.DossierType);
            if (eCTDApplication == null)
            {
                return updateWorkflowStatusResult;
            }

            var workflowTrees = new List<WorkflowItem>();

            Dictionary<long, Dictionary<string, WorkflowStatus>> wfCacheDict = _dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApplication);
            if (!wfCacheDict.ContainsKey(eCTDApplication.DossierKey))
            {
                wfCacheDict[eCTDApplication.DossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, eCTDApplication.DossierKey);
            }

            Dictionary<string, WorkflowStatusEnum> SeqUpdatedWorkflowStatus = new Dictionary<string, WorkflowStatusEnum>();
            // Uses the same per-sequence tree building and skip rules as
            // UpdateSectionDocumentStatus, without tracking a selected tree.
            foreach (var submission in eCTDApplication.Submissions.Values)
            {
                long dossierKey = eCTDApplication.DossierKey;
                string sequence = submission.SequenceNumber;
                if (submission is IGroupSubmission)
                {
                    IGroupSubmission iGroupSubmission = submission as IGroupSubmission;
                    if (iGroupSubmission != null && iGroupSubmission.PrimarySubmission != null)
                    {
                        if (!wfCacheDict.ContainsKey(iGroupSubmission.PrimarySubmission.DossierKey))
                        {
                            sequence = iGroupSubmission.PrimarySubmission.SequenceNumber;
                            dossierKey = iGroupSubmission.PrimarySubmission.DossierKey;
                            wfCacheDict[dossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, dossierKey);
                        }
                    }
                }

                var workflowOutputTree = BuildWorkflowTree(model, eCTDApplication, sequence, submission.SequenceNumber, model.WorkflowKey, wfCacheDict[dossierKey]);

                SeqUpdatedWorkflowStatus[submission.SequenceNumber] = WorkflowUtil.GetWorkflowStatus(sequence,
                                                                                                     model.DossierType,
                                                                                                     sequence,
                                                                                                     wfCacheDict[dossierKey]
                                                                                                     , GetWorkflowApplyLevel(WorkflowType.Sequence),
                                                                                                     "").Status;

                if (submission.GroupedSubmissionType == GroupedSubmissionType.GroupedChild)
                {
                    RecaculateEmptyWorkflowOutputTree(model, submission.SequenceNumber, workflowOutputTree, workflowTrees);
                }
                else if (submission.CanAccess == false
                        || ((submission.ModulePrivilege.M1 == false) && (model.ModuleNumber == "M1"))
                        || ((submission.ModulePrivilege.M2 == false) && (model.ModuleNumber == "M2"))
                        || ((submission.ModulePrivilege.M3 == false) && (model.ModuleNumber == "M3"))
                        || ((submission.ModulePrivilege.M4 == false) && (model.ModuleNumber == "M4"))
                        || ((submission.ModulePrivilege.M5 == false) && (model.ModuleNumber == "M5"))
                       )
                {
                    RecaculateEmptyWorkflowOutputTree(model, submission.SequenceNumber, workflowOutputTree, workflowTrees);
                }
                else if ((!string.IsNullOrEmpty(model.SequenceNumbers)) &&
                         (!Array.Exists(model.SequenceNumbers.Split(','), e => e == submission.SequenceNumber)))
                {
                    RecaculateEmptyWorkflowOutputTree(model, submission.SequenceNumber, workflowOutputTree, workflowTrees);
                }
                else
                {
                    // Here the tree is recalculated against the status list chosen for this
                    // sequence, and the recalculation still writes each parent node along the
                    // path.
                    RecalculateWorkflowTree(model,
                                            submission.SequenceNumber,
                                            workflowOutputTree, workflowTrees, wfCacheDict[dossierKey]);
                    // The sequence status is recalculated and written as in the update method, so
                    // this path also writes sequence rows.
                    SeqUpdatedWorkflowStatus[submission.SequenceNumber] = RecaculateSequenceStatus(model,
                                                                                        submission.SequenceNumber,
                                                                                        workflowOutputTree, wfCacheDict[eCTDApplication.DossierKey]);
                }
            }
            updateWorkflowStatusResult.UpdatedTrees = workflowTrees.ToArray();

            // As in the update method, ReviewSequenceNumber must be a key of the map, or this
            // lookup throws.
            updateWorkflowStatusResult.SequenceStatus = SeqUpdatedWorkflowStatus[model.ReviewSequenceNumber];
            RecucalateDossierLevel(eCTDApplication.DossierKey
                                 , eCTDApplication.DossierType
                                 , SeqUpdatedWorkflowStatus
                                 , wfCacheDict[eCTDApplication.DossierKey]);

            // No audit entry follows; clearing the cache makes the next read load the rows written
            // by the recalculation.
            _dossierManager.ClearListWorklowStatusCache(eCTDApplication);
            return updateWorkflowStatusResult;
        }

        /// <summary>
        /// Syncs one leaf's acceptance in the publishing tool for a document transition and returns
        /// the name of the leaf status to show. Completion sets the leaf Accepted and returns the
        /// Current name. Going from Completed back to Active sets it New and returns the Amendment
        /// name. Other transitions make no call and return an empty string.
        /// </summary>
        public string UpdateLeafObjectStatus(EctdApplication ectdApplication, string sequenceNumber, WorkflowStatusEnum fromStatus, WorkflowStatusEnum toStatus, long trsLeafNodeId)
        {
            string returnStatus = string.Empty;
            // The sequence must exist in both the given dossier and the fully loaded view dossier,
            // or the lookups throw.
            var submission = ectdApplication.Submissions[sequenceNumber];


            // The full dossier, loaded in View mode with the "en" language and the Outline_2 read
            // mode, supplies the application key and the submission's eCTD key for the tool call.
            // A null result returns before the cache is cleared.
            EctdApplication cacheDossier = _dossierManager.GetFullEctdDossier(ectdApplication.DossierKey, EctdProcessMode.View, ectdApplication.DossierType, "en", null, "", "", ReadModeType.Outline_2, false);
            if (cacheDossier == null)
            {
                return returnStatus;
            }
            if (toStatus == WorkflowStatusEnum.Completed)
            {
                // Completing a document marks its leaf Accepted in the publishing tool; the
                // returned status is set only when the tool reports success.
                var leafIDs = new List<UpdateLeafStatus>() { new UpdateLeafStatus() 
                                                         { LeafID = trsLeafNodeId, 
                                                           UpdateStatus = LeafStatus.Accepted } };
                // The tool call uses the dossier's connection, one leaf entry and the keys above;
                // only a true result sets the return value.
                if (DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, bool>(e => e.UpdateLeavesStatus(ectdApplication.Connection 
                                                                                     , cacheDossier.ApplicationKey
                                                                                     , cacheDossier.Submissions[sequenceNumber].EctdSubmissionKey
                                                                                     , leafIDs)))
                {
                    returnStatus =  LeafEctdStatus.Current.ToString();
                }
            }
            else if ((fromStatus == WorkflowStatusEnum.Completed)
                  && (toStatus == WorkflowStatusEnum.Active))
            {
                var leafIDs = new List<UpdateLeafStatus>() { new UpdateLeafStatus() 
                                                         { LeafID = trsLeafNodeId, 
                                                           UpdateStatus = LeafStatus.New} };
                if (DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, bool>(e => e.UpdateLeavesStatus(ectdApplication.Connection
                                                                                                         , cacheDossier.ApplicationKey
                                                                                                         , cacheDossier.Submissions[sequenceNumber].EctdSubmissionKey
                                                                                                         , leafIDs)))
                {
                    returnStatus = LeafEctdStatus.Amendment.ToString();
                }
            }
            // The cache is cleared after either branch, including when the tool call returns false
            // or no call was made.
            _dossierManager.ClearListWorklowStatusCache(ectdApplication);
            return returnStatus;
        }
        public WorkflowStatusEnum RecucalateDossierLevel(long dossierKey, string dossierType, Dictionary<string, WorkflowStatusEnum> seqStatus, Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            // Dossier status is derived from the sequence statuses: Completed only when every
            // sequence is Completed, Discard when every one is Discard, otherwise Active. An empty
            // dictionary satisfies both All checks, so Discard wins in that case.
            WorkflowStatusEnum updateStatus = seqStatus.All(s => s.Value == WorkflowStatusEnum.Completed)
                                                 ? WorkflowStatusEnum.Completed
                                                 : WorkflowStatusEnum.Active;
            // The stored dossier status is read with the dossier key as text and the numeric
            // Dossier level, with no sequence.
            WorkflowStatusEnum storedStatus = WorkflowUtil.GetWorkflowStatus(dossierKey.ToString(),
                                                                                          dossierType,
                                                                                          "",
                                                                                          wfCacheDict,
                                                                                          (int)WorkflowType.Dossier,
                                                                                          "").Status;
            // For sequence statuses {Completed, Active} the result is Active; for {Discard,
            // Discard} it is Discard; for {Completed, Discard} it is Active.
            if (seqStatus.All(s => s.Value == WorkflowStatusEnum.Discard))
            {
                updateStatus = WorkflowStatusEnum.Discard;
            }

            // The dossier row is written only when the derived status differs from the stored one,
            // which keeps repeated recalculations from adding writes.
            if (storedStatus != updateStatus)
            {
                // The write is an auto transition from the stored status, so no manual status
                // string is built; it carries no sequence number and no workflow key.
                ProcessUpdateWorkflowStatus(dossierKey
                                            , null
                                            , null
                                            , WorkflowType.Dossier
                                            , updateStatus
                                            , storedStatus
                                            , true);
            }
            return updateStatus;
        }

        /// <summary>
        /// Refreshes the changed node's status and adds the node to the output. When the node is a
        /// section or module, it pushes the new status onto the node's direct children. It then
        /// walks up the tree and writes each ancestor. The node is found by key in this sequence's
        /// tree, and a key that is not found leaves the output unchanged.
        /// </summary>
        private void RecalculateWorkflowTree(WorkflowSectionDocumentRequest model,
                                             string sequenceNumber,
                                             WorkflowItem[] workflowTrees,
                                             List<WorkflowItem> outputTree,
                                             Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            var lastChildren = GetWorkflowTreeStatus(model.WorkflowKey, workflowTrees);
            if (lastChildren != null)
            {
                // The changed node's status is read back from the cache, which already holds the
                // value written by the caller.
                lastChildren.WorkflowStatus = WorkflowUtil.GetWorkflowStatus(sequenceNumber + "#" + lastChildren.WorkflowKey,
                                                                                              model.DossierType,
                                                                                              sequenceNumber,
                                                                                              wfCacheDict, GetWorkflowApplyLevel(lastChildren.WorkflowType),
                                                                                              "").Status;
                // A node that is already in the output for this sequence is merged through
                // CompileStatus instead of being added again.
                var existItem = outputTree.FirstOrDefault(e => e.WorkflowKey == lastChildren.WorkflowKey &&
                                                   e.SequenceNumber == sequenceNumber);

                if (existItem == null)
                {
                    outputTree.Add(lastChildren.Clone());
                }
                else
                {
                    existItem.WorkflowStatus = WorkflowUtil.CompileStatus(lastChildren.WorkflowStatus, existItem.WorkflowStatus);
                }

                if (lastChildren.Children != null)
                {
                    // Changing a section or module sets every direct child to the new status in
                    // the output; deeper descendants are not changed here.
                    if (lastChildren.WorkflowType == WorkflowType.Section
                        || lastChildren.WorkflowType == WorkflowType.Module)
                    {
                        foreach (var item in lastChildren.Children)
                        {
                            // The child's in-tree status changes along with its clone. No row is
                            // written for the children here, and they are added without the
                            // duplicate check.
                            item.WorkflowStatus = model.NewStatus;
                            outputTree.Add(item.Clone());
                        }
                    } 
                }

                // When the parent and all its children are still Undefined, the parent chain is
                // not recalculated, so untouched parts of the tree stay Undefined.
                if (lastChildren.Parent != null &&
                    lastChildren.Parent.WorkflowStatus == WorkflowStatusEnum.Undefined)
                {
                    // For example, a parent whose three children are all Undefined returns here,
                    // while one child with any other status lets the walk continue.
                    if (lastChildren.Parent.Children.Count(e => e.WorkflowStatus == WorkflowStatusEnum.Undefined) == lastChildren.Parent.Children.Length)
                    {
                        return;
                    }
                }

                if (lastChildren.Parent != null)
                {
                    // The recursive call writes each ancestor up to the root.
                    RecalculateWorkflowStatusTreeNode(model, sequenceNumber, lastChildren.Parent, outputTree);
                }
            }
        }

        private WorkflowStatusEnum RecaculateSequenceStatus(
                                                            WorkflowSectionDocumentRequest model,
                                                            string sequenceNumber,
                                                            WorkflowItem[] workflowTrees,
                                                            Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            // The sequence's stored status is read first only to decide whether to return early on
            // Undefined.
            WorkflowStatusEnum updateStatus = WorkflowUtil.GetWorkflowStatus(sequenceNumber,
                                                                            model.DossierType,
                                                                            sequenceNumber,
                                                                            wfCacheDict, GetWorkflowApplyLevel(WorkflowType.Sequence),
                                                                            "").Status;
            // A sequence with no stored status and an all-Undefined tree stays Undefined and
            // nothing is written.
            if (updateStatus == WorkflowStatusEnum.Undefined)
            {
                if (workflowTrees.All(e => e.WorkflowStatus == WorkflowStatusEnum.Undefined))
                {
                    return updateStatus;
                }
            }
            // The sequence is Completed only when every top-level node is Completed, otherwise
            // Active; an empty tree array counts as Completed.
            updateStatus = workflowTrees.All(e => e.WorkflowStatus == WorkflowStatusEnum.Completed) ? WorkflowStatusEnum.Completed : WorkflowStatusEnum.Active;

            // The sequence row is written as an auto transition with the same value as old and new
            // status, even when nothing changed. For example, top-level nodes Completed and Active
            // give Active.
            ProcessUpdateWorkflowStatus(model.DossierKey,
                                        sequenceNumber,
                                        null,
                                        WorkflowType.Sequence,
                                        updateStatus,
                                        updateStatus,
                                        true);
            return updateStatus;
        }

        /// <summary>
        /// Writes one status row through the eCTD manager, attributed to the current user. A manual
        /// write first gets its manual status string and level statuses from the matching
        /// transition rule; an auto write goes in without them.
        /// </summary>
        public bool ProcessUpdateWorkflowStatus(long dossierKey, string sequenceNumber, string workflowKey, WorkflowType workflowType, WorkflowStatusEnum workflowStatus, WorkflowStatusEnum oldStatus, bool isAutoTransition)
        {
            var workflowStatusUpdate = new WorkflowStatusInsertUpdate()
            {
                DossierKey = dossierKey,
                SubmissionNumber = sequenceNumber,
                WorkflowType = workflowType,
                WorkflowStatus = workflowStatus,
                OldStatus = oldStatus,
                IsAutoTransition = isAutoTransition,
                WorkflowKey = workflowKey
            };
            UpdateManualStatus(workflowStatusUpdate);
            // True only when the write reports at least one affected row.
            return GetEctdManagerBusiness("").InsertUpdateWorkflowStatus(workflowStatusUpdate, CurrentUser.ID) > 0;
        }


        /// <summary>
        /// The rule settings are loaded again, with a true argument, on every call.
        /// </summary>
        public TransitionRule GetTransitionRule(WorkflowType level, WorkflowStatusEnum fromStatus, WorkflowStatusEnum toStatus)
        {
            // Returns the first rule matching level and both statuses, or null when none matches.
            return new ViewerTransitionRulesSetting().GetTransitionRulesSetting(true)
                                                     .Where(x => x.Level == level && x.FromStatus == fromStatus && x.ToStatus == toStatus).FirstOrDefault();
        }

        /// <summary>
        /// 3.6.8.4.2 Update manual workflow status of documents and sections
        /// </summary>
        /// <param name="workflowStatus"></param>
        private void UpdateManualStatus(WorkflowStatusInsertUpdate workflowStatus)
        {
            string manualStatus = "";
            // Auto transitions skip the rule lookup, which leaves manualStatus empty, so
            // ManualStatus is set to null.
            if (!workflowStatus.IsAutoTransition)
            {
                var transitionRule = GetTransitionRule(workflowStatus.WorkflowType, workflowStatus.OldStatus, workflowStatus.WorkflowStatus);
                if(transitionRule==null)
                {
                    // With no matching rule, the method returns before ManualStatus is assigned,
                    // so the status objects keep whatever level values they already had.
                    return;
                }
                // The order of this list fixes the slot positions in ManualStatus, so reordering
                // it changes how stored values are read back.
                foreach (WorkflowType workflowType in new List<WorkflowType>() { WorkflowType.Sequence, WorkflowType.Module, WorkflowType.Section, WorkflowType.Document })
                {
                    // When a rule has several triggers for the same level, only the first is used.
                    var trans = transitionRule.TriggerTransitions.FirstOrDefault(x => x.Level == workflowType);
                    if (trans != null)
                    {
                        // Each status is stored as its integer enum value followed by a comma.
                        manualStatus += $"{(int)trans.Status},";
                        // The same trigger statuses are also set on the record's level fields,
                        // which UpdateDossierSequenceStatus returns to the client.
                        switch (trans.Level)
                        {
                            case WorkflowType.Sequence:
                                workflowStatus.SequenceStatus = trans.Status;
                                break;
                            case WorkflowType.Module:
                                workflowStatus.ModuleStatus = trans.Status;
                                break;
                            case WorkflowType.Section:
                                workflowStatus.SectionStatus = trans.Status;
                                break;
                            case WorkflowType.Document:
                                workflowStatus.DocumentStatus = trans.Status;
                                break;
                        }
                    }
                    else
                        manualStatus += ",";
                }
            }
            
            // ManualStatus is a comma-joined list of four slots in the fixed order Sequence,
            // Module, Section, Document, with an empty slot where the rule has no trigger for that
            // level; for example, triggers for Sequence=2 and Document=3 give "2,,,3" after the
            // trailing comma is trimmed. Auto transitions keep it null.
            workflowStatus.ManualStatus = string.IsNullOrEmpty(manualStatus) ? null : manualStatus.TrimEnd(',');
        }


        // common function
        private int GetWorkflowApplyLevel(WorkflowType type)
        {
            // These numbers are the apply levels passed to WorkflowUtil.GetWorkflowStatus; unknown
            // types map to 0.
            switch (type)
            {
                case WorkflowType.Sequence:
                    return 1;
                case WorkflowType.Module:
                    return 2;
                case WorkflowType.Section:
                    return 3;
                case WorkflowType.Document:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Copies the request's tree nodes that belong to one sequence into new WorkflowItem
        /// objects, with parent links and statuses read from the cache. The node whose key equals
        /// the requested key gets the new status directly, but only at the top level; nested nodes
        /// always get their cached status.
        /// </summary>
        private WorkflowItem[] BuildWorkflowTree(WorkflowSectionDocumentRequest model, EctdApplication eCTDApplication, string ReviewsequenceNumber, string sequence, string seletectWorkflowKey, Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            List<WorkflowItem> workFlowTrees = new List<WorkflowItem>();
            // The review sequence must be a submission key of this dossier, or this lookup throws.
            Submission reviewSequences = eCTDApplication.Submissions[ReviewsequenceNumber];
            string dossierType = !string.IsNullOrEmpty(reviewSequences.DossierType) ? reviewSequences.DossierType : eCTDApplication.DossierType;

            foreach (var item in model.treeNodes)
            {
                // A node belongs to a sequence when its comma-separated SequenceNumber list
                // contains that sequence; nodes without one are left out along with their
                // children.
                if (!string.IsNullOrEmpty(item.SequenceNumber) && Array.Exists(item.SequenceNumber.Split(','), e => e == ReviewsequenceNumber))
                {
                    var rootItem = new WorkflowItem()
                    {
                        WorkflowKey = item.WorkflowKey,
                        WorkflowStatus = item.WorkflowKey.CompareTo(model.WorkflowKey) == 0 ? model.NewStatus : WorkflowUtil.GetWorkflowStatus(sequence + "#" + item.WorkflowKey, dossierType, ReviewsequenceNumber, wfCacheDict, GetWorkflowApplyLevel(item.WorkflowType), "").Status,
                        WorkflowType = item.WorkflowType,
                        SequenceNumber = ReviewsequenceNumber,
                        NodeDescription = item.NodeDescription
                    };
                    workFlowTrees.Add(rootItem);
                    if (item.Children != null && item.Children.Any() && item.Children.Any())
                    {
                        BuildChildrentTree(model, rootItem, item.Children, ReviewsequenceNumber, sequence, dossierType, wfCacheDict);
                    }
                }
            }
            return workFlowTrees.ToArray();
        }

        /// <summary>
        /// Rebuilds a parent's children from the request nodes, recursing into each, and keeps only
        /// the children listed for the review sequence. It sets each child's Parent so that later
        /// walks can climb the tree.
        /// </summary>
        private void BuildChildrentTree(WorkflowSectionDocumentRequest model, WorkflowItem parentItem, WorkflowItem[] childItems, 
                                                        string ReviewsequenceNumber, string sequence, string dossierType, Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            List<WorkflowItem> workFlowTrees = new List<WorkflowItem>();
            foreach (var item in childItems)
            {
                if (!string.IsNullOrEmpty(item.SequenceNumber) && Array.Exists(item.SequenceNumber.Split(','), e => e == ReviewsequenceNumber))
                {
                    var rootItem = new WorkflowItem()
                    {
                        WorkflowKey = item.WorkflowKey,
                        WorkflowStatus = WorkflowUtil.GetWorkflowStatus(sequence + "#" + item.WorkflowKey, dossierType, ReviewsequenceNumber, wfCacheDict, GetWorkflowApplyLevel(item.WorkflowType), "").Status,
                        WorkflowType = item.WorkflowType,
                        SequenceNumber = ReviewsequenceNumber,
                        NodeDescription = item.NodeDescription
                    };
                    rootItem.Parent = parentItem;
                    workFlowTrees.Add(rootItem);
                    if (item.Children != null && item.Children.Any() && item.Children.Any())
                    {
                        BuildChildrentTree(model, rootItem, item.Children, ReviewsequenceNumber, sequence, dossierType, wfCacheDict);
                    }
                }
            }
            // The parent's children are replaced by the filtered list, which can be empty.
            parentItem.Children = workFlowTrees.ToArray();
        }

        /// <summary>
        /// Searches the forest depth-first and returns the first node whose key matches exactly, or
        /// null. For example, for the key "3.2.S.1" a root "3.2" is searched because the key
        /// contains it, while a root "3.3" is skipped.
        /// </summary>
        public WorkflowItem GetWorkflowTreeStatus(string workflowKey, WorkflowItem[] workflowTrees)
        {
            foreach (var tree in workflowTrees)
            {
                if (tree.WorkflowKey == workflowKey)
                {
                    return tree;
                }
                // Only subtrees whose key is a substring of the wanted key are searched, so child
                // keys must contain their parent's key.
                if (workflowKey.Contains(tree.WorkflowKey))
                {
                    if(tree.Children != null && tree.Children.Any() )
                    {
                        WorkflowItem child = GetWorkflowTreeStatus(workflowKey, tree.Children);
                        if (child != null)
                        {
                            return child;
                        }
                    }    
                }
            }
            return null;
        }

        /// <summary>
        /// Sets one ancestor to Completed or Active from its children's in-memory statuses and
        /// writes it as an auto transition from its previous in-memory status. It then merges the
        /// ancestor into the output and repeats for the next parent up to the root. Every ancestor
        /// is written, even when its status does not change.
        /// </summary>
        private void RecalculateWorkflowStatusTreeNode(WorkflowSectionDocumentRequest model,
                                                       string sequenceNumber,
                                                       WorkflowItem workflowTree,
                                                       List<WorkflowItem> outputTree)
        {
            // A parent becomes Completed only when all its children are Completed, otherwise
            // Active; it is written and then the walk continues to the root.
            WorkflowStatusEnum updateStatus = workflowTree.Children.All(e => e.WorkflowStatus == WorkflowStatusEnum.Completed) ? WorkflowStatusEnum.Completed : WorkflowStatusEnum.Active;
            ProcessUpdateWorkflowStatus(model.DossierKey,
                                        sequenceNumber,
                                        workflowTree.WorkflowKey,
                                        workflowTree.WorkflowType,
                                        updateStatus,
                                        workflowTree.WorkflowStatus,
                                        true);
            // The in-tree status is updated so that the next ancestor's All check sees the new
            // value.
            workflowTree.WorkflowStatus = updateStatus;

            var existItem = outputTree.FirstOrDefault(e => e.WorkflowKey == workflowTree.WorkflowKey &&
                                                   e.SequenceNumber == workflowTree.SequenceNumber);
            if (existItem == null)
            {
                outputTree.Add(workflowTree.Clone());
            }
            else
            {
                existItem.WorkflowStatus = WorkflowUtil.CompileStatus(workflowTree.WorkflowStatus, existItem.WorkflowStatus);
            }

            if (workflowTree.Parent != null)
            {
                RecalculateWorkflowStatusTreeNode(model, sequenceNumber, workflowTree.Parent, outputTree);
            }
        }

        /// <summary>
        /// Returns the stored status of one sequence. When the sequence is a grouped submission
        /// with a primary, the status is read from the primary dossier. The dossier is loaded with
        /// only that sequence, which must be present or the lookup throws.
        /// </summary>
        public async Task<WorkflowStatusForDossier> GetWorkflowStatusForSubmission(long dossierKey, string submissionNumber)
        {
            var returnResult = new WorkflowStatusForDossier();
            EctdApplication eCTDApplication = _dossierManager.GetDBEctdApplication(dossierKey, new string[] {submissionNumber});
            Dictionary<long, Dictionary<string, WorkflowStatus>> wfCacheDict = _dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApplication);

            // The dossier type comes from the requested sequence, even when the read is redirected
            // to the primary.
            string dossierType = string.IsNullOrEmpty(eCTDApplication.Submissions[submissionNumber].DossierType) ? eCTDApplication.DossierType : eCTDApplication.Submissions[submissionNumber].DossierType;

            var submission = eCTDApplication.Submissions[submissionNumber];
            // A grouped submission reads the status of its primary submission in the primary
            // dossier.
            if (submission != null && submission is IGroupSubmission)
            {
                if ((submission as IGroupSubmission)?.PrimarySubmission != null)
                {
                    dossierKey = (submission as IGroupSubmission).PrimarySubmission.DossierKey;
                    submissionNumber = (submission as IGroupSubmission).PrimarySubmission.SequenceNumber;
                }
            }
            // The cache is filled for whichever dossier the read now targets.
            if (!wfCacheDict.ContainsKey(dossierKey))
            {
                wfCacheDict[dossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, dossierKey);
            }

            // The lookup passes the raw WorkflowType.Sequence value as the level and an empty
            // review sequence.
            returnResult.Status = WorkflowUtil.GetWorkflowStatus(submissionNumber,
                                                                               dossierType,
                                                                               "",
                                                                               wfCacheDict[dossierKey],
                                                                               (int)WorkflowType.Sequence,
                                                                               "").Status;

            // The work is synchronous; the result is wrapped in a completed task.
            return await Task.FromResult(returnResult);
        }

        /// <summary>
        /// Returns the dossier status as stored, without recalculating it from the sequences. The
        /// status list is loaded from the database when the cache lacks it.
        /// </summary>
        public async Task<WorkflowStatusForDossier> GetWorkflowStatusForDossier(long dossierKey, string dossierType)
        {
            var returnResult = new WorkflowStatusForDossier();
            EctdApplication eCTDApplication = _dossierManager.GetDBEctdApplication(dossierKey,null, false, dossierType);
            Dictionary<long, Dictionary<string, WorkflowStatus>> wfCacheDict = _dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApplication);

            if (!wfCacheDict.ContainsKey(dossierKey))
            {
                wfCacheDict[dossierKey] = _dossierManager.GetListWorklowStatusFromDB(eCTDApplication, dossierKey);
            }

            returnResult.Status = WorkflowUtil.GetWorkflowStatus(dossierKey.ToString(),
                                                                               dossierType,
                                                                               "",
                                                                               wfCacheDict[dossierKey],
                                                                               (int)WorkflowType.Dossier,
                                                                               "").Status;

            return await Task.FromResult(returnResult);

        }
    }
}
