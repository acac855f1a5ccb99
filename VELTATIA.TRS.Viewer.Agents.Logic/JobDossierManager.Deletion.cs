/*
 * Deletes archived eCTD submissions and their dossier, queues alerts for closed tasks, and
 * rebuilds dossier and submission data from the database or from DMS folders. DeleteAllSubmissions
 * loads an archived dossier and passes each submission to DeleteSubmission. Inside one caching
 * job, DeleteSubmission clears dependent records, deletes the submission, then either deletes the
 * whole dossier or re-saves it. It ends by revoking access grants. The closed-task alert path
 * gathers participant IDs, renders one message and upserts one queue entry per recipient. The DMS
 * path matches each index file to a regional file by checksum to find the submission sequences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using log4net;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;


namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public partial class JobDossierManager : JobBusiness, IJobDossierManager
    {
        /// <summary>
        /// Participant IDs are resolved before the guard because ResolveTaskParticipantIds copes
        /// with a null taskDetails through null-conditionals and then returns nothing. The method
        /// does nothing when there is no service, no task or no positive recipient ID. The
        /// "noti-close" message is rendered once and shared by every recipient's queue item.
        /// </summary>
        private void EnqueueTaskClosedNotification(IDossierService dossierService, TaskDetailsResult taskDetails, string updatedBy)
        {
            List<long> participantIds = ResolveTaskParticipantIds(taskDetails).ToList();
            if (dossierService == null || taskDetails?.Task == null || participantIds.Count == 0)
            {
                return;
            }

            TaskAlertTemplateContext templateContext = BuildTaskClosedTemplateContext(taskDetails, updatedBy);
            string message = TaskAlertTemplateService.Instance.Render("noti-close", templateContext);
            foreach (long userId in participantIds)
            {
                // The dedup key is built from the task and recipient, so task 42 and user 7 give
                // "TaskClosed:42:7". Closing the same task again yields the same key for each
                // user.
                TaskNotificationQueueItem queueItem = new TaskNotificationQueueItem
                {
                    EventType = TaskNotificationEventType.Closed,
                    NotificationType = TaskNotificationType.Alert,
                    TaskId = taskDetails.Task.TaskId,
                    RecipientUserId = userId,
                    Message = message,
                    ExecuteAt = DateTime.Now,
                    Status = TaskNotificationQueueStatus.Pending,
                    AttemptCount = 0,
                    DedupKey = $"TaskClosed:{taskDetails.Task.TaskId}:{userId}",
                    CreatedBy = updatedBy,
                    UpdatedBy = updatedBy
                };

                // Each recipient gets its own upsert call; a failure for one recipient propagates
                // and leaves later recipients unqueued.
                dossierService.UpsertTaskNotificationQueue(queueItem);
            }
        }

        /// <summary>
        /// Candidates are collected in this order: creator, leader, delegator, then every assignee.
        /// Null or non-positive IDs are dropped and duplicates removed; creator 5, leader 5 and
        /// assignees 9 and 0 give {5, 9}. A null Assignments list is treated as empty, and null
        /// entries in it add nothing.
        /// </summary>
        private static IEnumerable<long> ResolveTaskParticipantIds(TaskDetailsResult taskDetails)
        {
            List<long> result = new List<long>();
            AddIfValid(result, taskDetails?.Task?.Creator);
            AddIfValid(result, taskDetails?.Task?.Leader);
            AddIfValid(result, taskDetails?.Task?.Delegator);

            foreach (TaskAssignmentModel assignment in taskDetails?.Assignments ?? new List<TaskAssignmentModel>())
            {
                AddIfValid(result, assignment?.AssignTo);
            }

            return result.Distinct();
        }

        /// <summary>
        /// Only positive IDs are kept, so null, zero and negative values never become recipients.
        /// </summary>
        private static void AddIfValid(List<long> result, long? userId)
        {
            if (userId.HasValue && userId.Value > 0)
            {
                result.Add(userId.Value);
            }
        }

        /// <summary>
        /// Task fields come from the task itself and module fields come only from the first
        /// assignment; any further assignments are ignored. A blank task status is shown as
        /// "Closed". Missing IDs or dates become empty strings, and present dates use the
        /// "yyyy-MM-dd HH:mm" format.
        /// </summary>
        private static TaskAlertTemplateContext BuildTaskClosedTemplateContext(TaskDetailsResult taskDetails, string updatedBy)
        {
            TaskModel task = taskDetails?.Task;
            TaskAssignmentModel assignment = taskDetails?.Assignments?.FirstOrDefault();
            return new TaskAlertTemplateContext
            {
                TaskId = task?.TaskId.ToString() ?? string.Empty,
                TaskStatus = string.IsNullOrWhiteSpace(task?.Status) ? "Closed" : task.Status,
                DossierName = task?.DossierName,
                SequenceId = task?.SubmissionNumber,
                TaskTitle = task?.Title,
                ModuleName = assignment?.AssignModule,
                ModuleStatus = assignment?.Status,
                DueDate = task?.DueDate?.ToString("yyyy-MM-dd HH:mm") ?? string.Empty,
                ModuleDueDate = assignment?.DueDate?.ToString("yyyy-MM-dd HH:mm") ?? string.Empty,
                UpdatedBy = updatedBy
            };
        }
        /// <summary>
        /// Only runs when the archived dossier is an EctdApplication. The try wraps the whole loop,
        /// so an exception from one submission is logged and the remaining submissions are left
        /// undeleted. Each call passes false for isManualCache.
        /// </summary>
        public void DeleteAllSubmissions(ArchiveRepository archiveRepository, string dossierName, JobType jobType)
        {
            try
            {
                if (GetArchivedDossierFromDB(archiveRepository, dossierName) is EctdApplication dossier)
                {
                    foreach (Submission submission in dossier.Submissions.Values)
                    {
                        DeleteSubmission(submission, dossier, jobType, false);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        public void DeleteSubmission(Submission deletedSub, EctdApplication dossier, JobType jobType, bool isManualCache = false)
        {
            // All steps run inside one caching job registered for this machine; isManualCache is
            // handed on to that job.
            BusinessLogger.ExecuteActionInOneCacheJob(dossier, jobType, Environment.MachineName, job =>
            {
                _log.InfoFormat("**START: Delete submission '{0}' of dossier '{1}'.", deletedSub.SequenceNumber, dossier.Name);

                ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e =>
                {
                    // Documents linked by source, documents linked by reference (dossier name plus
                    // sequence) and gateway records are cleared before the submission itself is
                    // deleted through the data-access overload.
                    RemoveDocsRelatedBySourceInfo(deletedSub.SubmissionKey);
                    RemoveDocsRelatedByReferenceInfo(dossier.Name,
                                                     deletedSub.SequenceNumber);
                    RemoveSubmissionGatewayBySubmssion(deletedSub.SubmissionKey);
                    DeleteSubmission(e, deletedSub, dossier, job);
                    // Counts the entries still in dossier.Submissions after the deletion whose
                    // grouped type is NotGroupType or HideInNavigation. Other grouped types do not
                    // keep the dossier alive. If only grouped entries remain, the count is 0 and
                    // the whole dossier is deleted.
                    int count =
                     dossier.Submissions.Count(
                         seq =>
                             seq.Value.GroupedSubmissionType ==
                             GroupedSubmissionType.NotGroupType ||
                             seq.Value.GroupedSubmissionType ==
                             GroupedSubmissionType.HideInNavigation);
                    if (count == 0)
                    {
                        DeleteEctdDossier(e, dossier, job);
                    }
                    else
                    {
                        // With visible submissions left, the dossier is kept and its caching date
                        // refreshed before saving.
                        dossier.LastCachingDate = DateTime.Now;
                        e.UpdateDossier(dossier);
                    }
                });

                // Access grants for the submission key are revoked in a separate data-access call,
                // after the dossier work has finished.
                ExecuteActionWithoutDbTransaction<IAclEntryDBAccess>(e =>
                    e.RevokeUserGrantAccess(deletedSub.SubmissionKey, ObjectType.Submission,
                        (int)PermissionType.eCTDDossierSubmission));

                _log.InfoFormat("**END: Delete submission '{0}' of dossier '{1}'.", deletedSub.SequenceNumber, dossier.Name);

            }, isManualCache);
        }

        /// <summary>
        /// Returns null when no dossier matches the connection and name. Otherwise IsFirstDoc and
        /// HasCorrespondence are forced to false and Submissions is rebuilt from the service, keyed
        /// by sequence number.
        /// </summary>
        public Dossier GetInProgressDossierFromDB(EctdConnection connection, string dossierName)
        {
            Dossier dbDossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(e =>
            e.GetDossierWithConnection(connection, dossierName));
            if (dbDossier != null)
            {
                dbDossier.IsFirstDoc = false;
                dbDossier.HasCorrespondence = false;
                Dictionary<string, Submission> submissions = new Dictionary<string, Submission>();
                foreach (Submission submission in DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<Submission>>(e => e.GetAllSubmissionsInfo(dbDossier)))
                {
                    // When two submissions share a sequence number, the later one in the list
                    // overwrites the earlier.
                    submissions[submission.SequenceNumber] = submission;
                }
                (dbDossier as EctdApplication).Submissions = submissions;

            }
            return dbDossier;
        }

        public void UpdateCTDConnectionUpdatingBy(int connectionKey, string machineName)
        {
            DIContainerAccess.Instance.ResolveFunc<IAdministrationService>(e =>
            e.UpdateCTDConnectionUpdatingBy(connectionKey, machineName));
        }

        public Dictionary<string, Dossier> GetInProgressDossierListFromDB(EctdConnection connection)
        {
            return DIContainerAccess.Instance.ResolveFunc<IDossierService, Dictionary<string, Dossier>>(e =>
             e.GetDossierDictionaryWithConnection(connection));
        }


        /// <summary>
        /// Builds an archived dossier purely from DMS content. It returns null when the information
        /// folder is missing, when no submission is recognised, or when any exception occurs. The
        /// dossier path is ArchivePath and dossierName joined directly, so ArchivePath has to end
        /// with a separator.
        /// </summary>
        public Dossier GetNonHierarchyArchivedDossierInformation(long dossierKey, string dossierName, ArchiveRepository repository)
        {
            try
            {
                DmsCredential dmsCredential = CreateDmsCredential();
                string dossierPath = repository.ArchivePath + dossierName;
                var dossier = new EctdApplication()
                {
                    DossierKey = dossierKey,
                    DossierType = "eCTD",
                    Repository = repository,
                    Name = dossierName,
                    IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(repository),
                    Stage = DossierStage.Archived,
                    RelativePath = GetRelativePath(dossierPath, repository),
                    HasCorrespondence = false
                };

                DmsFolder informationFolder = DmsAccessUtil.GetInformationDmsFolder(dossierPath, dmsCredential);
                if (informationFolder == null)
                {
                    return null;
                }

                string m1FilePath = dossierPath + "\\m1-administrative-information-and-prescribing-information";
                DmsFolder m1Folder = DmsAccessUtil.GetInformationDmsFolder(m1FilePath, dmsCredential);

                // Both lists keep only files named index.xml or dossier-metadata.xml, one from the
                // dossier folder and one from the m1 folder.
                List<DmsFile> indexes = informationFolder.ChildFiles.Where(file => file.Name == "index.xml" || file.Name == "dossier-metadata.xml").ToList();
                List<DmsFile> regionalFiles = m1Folder.ChildFiles.Where(file => file.Name == "index.xml" || file.Name == "dossier-metadata.xml").ToList();

                List<string> fileChecksums = new List<string>();
                // fileChecksums is filled in the same order as regionalFiles, so a matching index
                // j points straight back to its regional file.
                for (int i = 0; i < regionalFiles.Count; i++)
                {
                    fileChecksums.Add(DmsAccessUtil.GetFileCheckSum(regionalFiles[i].ReferenceDmsFile, dmsCredential,"TortenexVault"));
                }
                // The region is taken from the first index whose region can be read. Every
                // submission created later uses that first region.
                string regionName = "";
                for (int i = 0; i < indexes.Count; i++)
                {
                    string checksum = null;
                    XDocument indexDoc = DmsAccessUtil.GetDmsFileContentInXml(indexes[i].ReferenceDmsFile, dmsCredential, "TortenexVault");
                    string subRegionName = GetEctdRegion(indexDoc);
                    // Index files without a readable region are skipped entirely.
                    if (string.IsNullOrEmpty(subRegionName))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(regionName))
                    {
                        regionName = subRegionName;
                        dossier.Region = regionName;
                    }

                    // Get checksum
                    XElement headerElement = indexDoc.XPathSelectElement("//m1-administrative-information-and-prescribing-information/leaf");
                    // Without an m1 leaf in the index, nothing is recorded for that index and the
                    // fallback below is not run.
                    if (headerElement != null)
                    {
                        checksum = Util.GetAttributeValueInXmlNode(headerElement, "checksum");

                        // Get regional subregion name
                        bool isRegionRegexSuccess = false;
                        for (int j = 0; j < fileChecksums.Count; j++)
                        {
                            // Checksums are compared case-insensitively, and the first regional
                            // file that matches is used; the break below stops the search.
                            if (string.Compare(checksum, fileChecksums[j], true) == 0)
                            {
                                isRegionRegexSuccess = true;
                                XDocument regionalDoc = DmsAccessUtil.GetDmsFileContentInXml(regionalFiles[j].ReferenceDmsFile, dmsCredential, "TortenexVault");
                                string submissionName = "";
                                submissionName = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, string>(e => e.GetSubmissionName(regionalDoc, subRegionName));
                                // An unreadable submission name is logged and the search moves on
                                // to the next regional file. The match flag is already set, so the
                                // fallback below will not run for this index.
                                if (string.IsNullOrEmpty(submissionName))
                                {
                                    _log.Error("GetNonHierarchyArchivedDossierInformation: Can't read submission for dossier " + dossierName + " submission " + regionalFiles[j].ReferenceDmsFile.FullPath + "[" + regionalFiles[j].ReferenceDmsFile.ObjectID + "]");
                                    continue;
                                }
                                // For a sequence already found, object IDs are only replaced when
                                // this index is newer. An existing 10:00 entry is updated by an
                                // 11:00 index but kept when the index is from 09:00.
                                var availableSubmission = dossier.Submissions.Values.FirstOrDefault(e => e.SequenceNumber == submissionName);
                                DateTime lastModifiedDate = GetLocalDateTime(indexes[i].ReferenceDmsFile.LastWriteTime);
                                if (availableSubmission == null)
                                {
                                    var submission = new Submission(regionName);
                                    submission.DossierKey = dossierKey;
                                    submission.SequenceNumber = submissionName;
                                    submission.LastModifiedDate = lastModifiedDate;
                                    submission.RegionalObjectId = regionalFiles[j].ReferenceDmsFile.ObjectID;
                                    submission.IndexObjectId = indexes[i].ReferenceDmsFile.ObjectID;

                                    dossier.Submissions[submission.SequenceNumber] = submission;
                                }
                                else
                                {
                                    if (availableSubmission.LastModifiedDate < lastModifiedDate)
                                    {
                                        availableSubmission.LastModifiedDate = lastModifiedDate;
                                        availableSubmission.RegionalObjectId = regionalFiles[j].ReferenceDmsFile.ObjectID;
                                        availableSubmission.IndexObjectId = indexes[i].ReferenceDmsFile.ObjectID;
                                    }
                                }
                                break;
                            }
                        }
                        // When no regional checksum matches the index leaf, the index file goes to
                        // CreateApprovedLetterRelatedFiles instead of becoming a submission.
                        if (!isRegionRegexSuccess)
                        {
                            DIContainerAccess.Instance.ResolveFunc<IDossierService>(e => e.CreateApprovedLetterRelatedFiles(indexes[i]));
                        }
                    }
                }

                if (dossier.Submissions == null || dossier.Submissions.Count == 0)
                {
                    return null;
                }

                return dossier;
            }
            catch (Exception ex)
            {
                _log.Error("GetNonHierarchyArchivedDossierInformation", ex);
                return null;
            }
        }

        /// <summary>
        /// Only UTC values are converted; Local and Unspecified values are returned unchanged.
        /// </summary>
        public DateTime GetLocalDateTime(DateTime dateTime)
        {
            DateTime result = dateTime;
            if (dateTime.Kind == DateTimeKind.Utc)
            {
                result = dateTime.ToLocalTime();
            }

            return result;
        }

        /// <summary>
        /// Logs a completed or failed "Delete" entry for the job depending on the data-access
        /// result. On an exception it logs the message as a failure and rethrows, so the caller's
        /// caching job sees the error.
        /// </summary>
        private void DeleteEctdDossier(IDossierDBAccess dbAccess, EctdApplication dossier, CachingJob job)
        {
            try
            {
                if (dbAccess.DeleteEctdDossier(dossier.DossierKey))
                {
                    BusinessLogger.AddCachingLogDossierCompleted(dossier, job.Id, "Delete");
                }
                else
                {
                    _log.InfoFormat("Failed to delete '{0}' dossier.", dossier.Name);
                    BusinessLogger.AddCachingLogDossierFailed(dossier, job.Id, "Delete", "");
                }
            }
            catch (Exception e)
            {
                BusinessLogger.AddCachingLogDossierFailed(dossier, job.Id, "Delete", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// A missing name falls back to dossierName, and a missing relative path is derived from
        /// the index file location. Recognised dossiers run a caching job whose action does nothing
        /// and then return IsNotEctd. Unrecognised ones return DossierNeedsToBeReCached.
        /// </summary>
        private ValidateSubmissionEnum AddEntireEctdApplication(ArchiveRepository archiveRepository, string indexFile, JobType jobType, string dossierName)
        {
            var dossier = RecognizeEctdApplication(archiveRepository, indexFile, jobType);
            if (dossier != null)
            {
                if (string.IsNullOrEmpty(dossier.Name))
                {
                    dossier.Name = dossierName;
                }

                if (string.IsNullOrEmpty(dossier.RelativePath))
                {
                    _log.InfoFormat("RelativePath of dossier : '{0}' is empty.", dossierName);
                    dossier.RelativePath = GetEctdDossierRelativePath(archiveRepository, indexFile);
                }
                BusinessLogger.ExecuteActionInOneCacheJob(dossier, jobType, Environment.MachineName,
                    job =>
                    {
                    }, false);
                return ValidateSubmissionEnum.IsNotEctd;
            }
            _log.InfoFormat("Cannot recognize dossier with submission path '{0}'.", indexFile);
            return ValidateSubmissionEnum.DossierNeedsToBeReCached;
        }

        private string GetEctdDossierRelativePath(ArchiveRepository repository, string indexFile)
        {
            // Strips the file name and then the last folder: "\\repo\\dossierA\\0001\\index.xml"
            // becomes "\\repo\\dossierA\\0001" and then "\\repo\\dossierA". When no separator
            // follows the first character, the directory is kept as it is.
            string fullPath = Path.GetDirectoryName(indexFile);
            //Remove the last string
            var index = fullPath.LastIndexOf(Path.DirectorySeparatorChar);
            if (index > 0)
            {
                fullPath = fullPath.Substring(0, index);
            }

            return DIContainerAccess.Instance.ResolveFunc<IDossierService, string>(e => e.GetRelativePath(fullPath, repository));
        }
    }

    // Close class JobDossierManager
}
// Close namespace VELTATIA.TRS.Viewer.Agents.Logic
