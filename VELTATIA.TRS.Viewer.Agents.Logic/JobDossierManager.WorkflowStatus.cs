/*
 * Sets workflow statuses when leaves are added to submissions that already exist in a dossier. The
 * public UpdateWorkflowStatusNewLeafs matches the old and updated dossier's submissions by
 * sequence number and gets the added leaves from GetAddNewLeafs. It passes them to the private
 * overload, which loads the dossier's workflow status cache once and checks each leaf and its
 * parent. UpdateWorkflowStatusNewLeaf then writes the leaf as Complete and every ancestor as
 * InProgress, and moves the submission and dossier to InProgress while they are still Default. All
 * writes go through the IEctdManagerBusiness chosen by region and dossier type, under
 * CurrentUser.ID.
 */
using System;
using System.Collections.Generic;
using System.IO;


using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;


using log4net;


using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public partial class JobDossierManager : JobBusiness, IJobDossierManager
    {
        private static ILog _log = LogManager.GetLogger(typeof(JobDossierManager));

        /// <summary>
        /// Cache lookups use keys of the form sequence number, "#", path, and every lookup reads
        /// the same wfCacheDict passed in by the caller.
        /// </summary>
        private void UpdateWorkflowStatusNewLeaf(long dossierKey, string wfLeafKey, string parentKey, string region, string dossierType, string sequenceNumber, Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            IEctdManagerBusiness ectdBusiness = GetEctdManagerBusiness(region, dossierType);

            // eCTD paths separate levels with '/' and other dossier types with '.'. This delimiter
            // drives both the module-or-folder choice and the walk up the tree.
            var delimiter = (dossierType == "eCTD" ? '/' : '.');

            string wfParentKey = parentKey;

            var newLeaf = WorkflowUtil.GetWorkflowStatus((sequenceNumber + "#" + wfLeafKey), dossierType, sequenceNumber, wfCacheDict, WorkflowType.Leaf, (sequenceNumber + "#" + parentKey));
            WorkflowStatusEnum newLeafStatus = newLeaf.Status;

            var wfLeafStatus = new WorkflowStatusInsertUpdate()
            {
                DossierKey = dossierKey,
                SubmissionNumber = sequenceNumber,
                WorkflowKey = wfLeafKey,
                WorkflowType = WorkflowType.Leaf,
                WorkflowStatus = WorkflowStatusEnum.Complete,
                OldStatus = WorkflowStatusEnum.Default,
                IsAutoTransition = true
            };

            // The leaf is written only when the cache does not already report it Complete. Its
            // ancestors below are updated either way.
            if (newLeafStatus != WorkflowStatusEnum.Complete)
                ectdBusiness.InsertUpdateWorkflowStatus(wfLeafStatus, CurrentUser.ID);

            // Walks from the direct parent up to the top level. For the eCTD key "m2/23/231" it
            // writes m2/23/231 and m2/23 as Folder, then m2 as Module, and breaks because "m2" has
            // no '/'. An empty parent key writes no ancestors.
            while (!string.IsNullOrEmpty(wfParentKey))
            {
                // A key without the delimiter is treated as a top-level module.
                var wfFolderType = (wfParentKey.IndexOf(delimiter) < 0 ? WorkflowType.Module : WorkflowType.Folder);

                var wfFolderStatus = new WorkflowStatusInsertUpdate()
                {
                    DossierKey = dossierKey,
                    SubmissionNumber = sequenceNumber,
                    WorkflowType = wfFolderType,
                    WorkflowKey = wfParentKey,
                    WorkflowStatus = WorkflowStatusEnum.InProgress,
                    OldStatus = WorkflowStatusEnum.Default,
                    IsAutoTransition = true
                };

                ectdBusiness.InsertUpdateWorkflowStatus(wfFolderStatus, CurrentUser.ID);

                var position = wfParentKey.LastIndexOf(delimiter);

                if (position < 0)
                    break;
                
                wfParentKey = wfParentKey.Substring(0, position);
            }

            var updatedSubmission = WorkflowUtil.GetWorkflowStatus((sequenceNumber), dossierType, sequenceNumber, wfCacheDict, WorkflowType.Submission, "");
            WorkflowStatusEnum subStatus = updatedSubmission.Status;

            // Only a submission still at Default moves to InProgress. The dossier is checked only
            // in that branch, so a Default dossier under a submission already past Default is left
            // unchanged.
            if (subStatus == WorkflowStatusEnum.Default)
            {
                var wfSubmissionStatus = new WorkflowStatusInsertUpdate()
                {
                    DossierKey = dossierKey,
                    SubmissionNumber = sequenceNumber,
                    WorkflowType = WorkflowType.Submission,
                    WorkflowStatus = WorkflowStatusEnum.InProgress,
                    OldStatus = WorkflowStatusEnum.Default,
                    IsAutoTransition = true
                };

                ectdBusiness.InsertUpdateWorkflowStatus(wfSubmissionStatus, CurrentUser.ID);

                // The dossier's status is looked up by the dossier key rendered as a string, with
                // no parent key.
                var updatedDossier = WorkflowUtil.GetWorkflowStatus(dossierKey.ToString(), dossierType, sequenceNumber, wfCacheDict, WorkflowType.Dossier, "");
                WorkflowStatusEnum dossierStatus = updatedDossier.Status;

                if (dossierStatus == WorkflowStatusEnum.Default)
                {
                    var wfDossierStatus = new WorkflowStatusInsertUpdate()
                    {
                        DossierKey = dossierKey,
                        SubmissionNumber = sequenceNumber,
                        WorkflowType = WorkflowType.Dossier,
                        WorkflowStatus = WorkflowStatusEnum.InProgress,
                        OldStatus = WorkflowStatusEnum.Default,
                        IsAutoTransition = true
                    };

                    ectdBusiness.InsertUpdateWorkflowStatus(wfDossierStatus, CurrentUser.ID);
                }
            }
        }

        private void UpdateWorkflowStatusNewLeafs(EctdApplication ectdApplication, Submission submission, List<Leaf> newLeafs)
        {
            IEctdManagerBusiness ectdBusiness = GetEctdManagerBusiness(ectdApplication.Region, ectdApplication.DossierType);

            // The cache is loaded once and shared by every leaf of this submission.
            var wfCacheDict = ectdBusiness.GetWorkflowStatusForReport(ectdApplication.DossierKey);

            foreach (var leaf in newLeafs)
            {
                // The leaf key joins the parent path and the file name of the href with '/'. For
                // parent "m1/us" and href "docs/cover.pdf" this gives "m1/us/cover.pdf".
                var wfLeafKey = leaf.TreeParentFullPath + "/" + Path.GetFileName(leaf.XlinkHref);
                // Delete operations append the LeafId, so their key differs from that of a leaf
                // with the same file under the same parent.
                if (leaf.Operation == "delete") 
                { 
                    wfLeafKey = wfLeafKey + "/" + leaf.LeafId; 
                }
                // A null parent path becomes empty, so Split and concatenation operate on a
                // string, and the helper then walks no ancestors.
                var currentLeafParentKey = leaf.TreeParentFullPath ?? "";

                // The submission's own dossier type wins, and the application's type is used when
                // it is null or empty.
                string typeOfSubmission = (string.IsNullOrEmpty(submission.DossierType) ? ectdApplication.DossierType : submission.DossierType);
                var newLeaf = WorkflowUtil.GetWorkflowStatus((submission.SequenceNumber + "#" + wfLeafKey), typeOfSubmission, submission.SequenceNumber, wfCacheDict, WorkflowType.Leaf, (submission.SequenceNumber + "#" + currentLeafParentKey));
                WorkflowStatusEnum newLeafStatus = newLeaf.Status;

                var delimiter = (typeOfSubmission == "eCTD" ? '/' : '.');
                // A split length of 1 means no delimiter, which matches the helper's IndexOf test
                // for a module.
                var wfFolderType = (currentLeafParentKey.Split(delimiter).Length == 1 ? WorkflowType.Module : WorkflowType.Folder);

                var currentParentStatus = WorkflowUtil.GetWorkflowStatus((submission.SequenceNumber + "#" + currentLeafParentKey), typeOfSubmission, submission.SequenceNumber, wfCacheDict, wfFolderType, "");
                WorkflowStatusEnum currentParentLeafStatus = currentParentStatus.Status;

                // The helper runs when the leaf is not yet Complete or its parent is still
                // Default. A complete leaf under a parent already past Default is skipped
                // entirely.
                if (newLeafStatus != WorkflowStatusEnum.Complete || currentParentLeafStatus == WorkflowStatusEnum.Default)
                    UpdateWorkflowStatusNewLeaf(ectdApplication.DossierKey, wfLeafKey, currentLeafParentKey, ectdApplication.Region, typeOfSubmission, submission.SequenceNumber, wfCacheDict);

            }
        }

        public void UpdateWorkflowStatusNewLeafs(EctdApplication oldDossier, EctdApplication updatedDossier)
        {
            var ectdBusiness = GetEctdManagerBusiness(oldDossier.Region, oldDossier.DossierType);

            foreach (var newSubmission in updatedDossier.Submissions.Values)
            {
                // Only submissions present in both dossiers are compared. A sequence number found
                // only in the updated dossier is skipped.
                if (!oldDossier.Submissions.ContainsKey(newSubmission.SequenceNumber))
                    continue;

                var oldSubmission = oldDossier.Submissions[newSubmission.SequenceNumber];

                var newLeafs = GetAddNewLeafs(oldSubmission, newSubmission);

                // The private overload, and with it the cache load, runs only when at least one
                // new leaf was found.
                if (newLeafs.Count > 0)
                    UpdateWorkflowStatusNewLeafs(updatedDossier, newSubmission, newLeafs);

            }
        }
    }
}
