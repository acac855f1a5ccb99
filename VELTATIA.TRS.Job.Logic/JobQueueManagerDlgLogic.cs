namespace VELTATIA.TRS.Job.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VELTATIA.TRS.Common.AuditTrail.Base;
    using VELTATIA.TRS.Common.AuditTrail.Interface;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Core.Logic.Helper;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.Logging.Interface;
    using VELTATIA.TRS.Common.Logging.LogEntry.Helper;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.Job.Interface;
    using VELTATIA.TRS.Job.Interface.Enums;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.WCF.DMS.Repository.Interface;
    using VELTATIA.TRS.WCF.DMS.Utilities;
    using System.Xml;
    using System.IO;
    using System.Threading.Tasks;

    using global::Unity;

    /// <summary>
    /// Handles logic for JobQueueManagerDlg
    /// </summary>
    public class JobQueueManagerDlgLogic
    {
        /// <summary>
        /// Audit trail target for jobs.
        /// </summary>
        private const int JobAuditTarget = 12;

        /// <summary>
        /// Possibly injected by Unity.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Possibly injected by Unity.
        /// </summary>
        [Dependency]
        public Lazy<IProcessLog> ProcessLogService { get; set; }

        /// <summary>
        /// Possibly injected by Unity.
        /// </summary>
        [Dependency]
        public Lazy<TaskLog> TaskLogService { get; set; }

        /// <summary>
        /// Possibly injected by Unity.
        /// </summary>
        [Dependency]
        public Func<IJob> CreateJobQueue { get; set; }

        /// <summary>
        /// Cached job queue instance created on first use of JobQueueService and reused for every
        /// call after that.
        /// </summary>
        private IJob _jobqueue;

        /// <summary>
        /// "Job Queue Service" got from Unity container.
        /// </summary>
        protected IJob JobQueueService
        {
            get
            {
                // If CreateJobQueue was never injected, the cache stays null and this getter
                // returns null on every call.
                if (_jobqueue == null)
                {
                    if (CreateJobQueue != null)
                    {
                        _jobqueue = CreateJobQueue();
                    }
                }

                return _jobqueue;
            }
        }

        /// <summary>
        /// Possibly injected by Unity.
        /// </summary>
        [Dependency]
        public Lazy<Formatter> FormatterService { get; set; }

        /// <summary>
        /// Possibly injected by Unity.
        /// </summary>
        [Dependency]
        public Lazy<IUserService> UserService { get; set; }

        /// <summary>
        /// Validation for job queue view date range
        /// </summary>
        /// <param name="viewDays"></param>
        /// <returns>true: valid - false: invalid</returns>
        public bool IsJobQueueViewDaysValid(string viewDays)
        {
            // Empty or whitespace-only input means no range, so GetJobs lists all jobs; that
            // counts as valid.
            if (StringHelper.IsNullOrEmpty(viewDays, true))
            {
                return true;
            }
            else
            {
                // Digits only, so signs, spaces and decimals are rejected, but a digit string too
                // large for Int16 still passes here and makes GetJobs return an empty list.
                var regex = new System.Text.RegularExpressions.Regex(@"^[0-9]+$");
                if (!regex.IsMatch(viewDays))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// To know whether the job can be deleted by the logged in user
        /// </summary>
        /// <param name="job">Selected job</param>
        public bool CanDeleteJob(IJob job)
        {
            // Privileges are scoped per product, so when the job belongs to a different product
            // the user's privileges are switched to that product for the lookup and switched back
            // afterwards.
            var user = this.ServiceHelper.Value.LoginService.User;

            bool changed = false;

            // If we've been viewing another product - refresh privileges
            if (user.ProductId != job.DataModel.ProductKey)
            {
                user.RefreshPrivileges((long)job.DataModel.ProductKey);
                changed = true;
            }

            // get the job options privileges from the user object
            var privileges = user.GetCombinedPrivileges("DEFAULT", string.Empty, (long)job.DataModel.ProductKey);

            // Restores the privileges of the product the user was viewing. Without this the user
            // would keep the job's product privileges after the check.
            if (changed)
            {
                user.RefreshPrivileges(user.ProductId);
            }

            // A job in Processing can never be deleted, whatever the user's rights are.
            if (privileges == null || job.Status == JobQueueStatus.Processing)
            {
                return false;
            }
            else
            {
                return privileges.GetPrivilege(AdminPrivileges.DeleteJob);
            }
        }

        /// <summary>
        /// To get the job queue list with start date
        /// </summary>
        /// <param name="days">String</param>
        /// <returns> job queue </returns>
        public IList<IJob> GetJobs(string days)
        {
            // All jobs or Date Range
            IList<IJob> jobQueueCol = new List<IJob>();

            // Empty days returns every job; otherwise only jobs from the last N days are returned.
            if (StringHelper.IsNullOrEmpty(days, true))
            {
                // All
                jobQueueCol = JobQueueService.GetJobQueueList(JobQueueType.All);
            }
            else
            {
                // Number of days from the startDate
                int daysNo = 0;
                try
                {
                    // Negated so AddDays moves back in time; "7" gives -7, a start date one week
                    // ago. Values outside Int16 or non-numeric text throw, and an empty list is
                    // returned.
                    daysNo = -System.Convert.ToInt16(days);
                }
                catch
                {
                    return jobQueueCol;
                }

                DateTime startDate = System.DateTime.Now.AddDays(daysNo);
                jobQueueCol = JobQueueService.GetJobQueueList(startDate);
            }

            // get the collection from user service after converting
            ConvertDateTimeFromLocalToUserZone(jobQueueCol);
            return jobQueueCol;
        }

        /// <summary>
        /// To get the process log related to the job
        /// </summary>
        /// <param name="jobId">Long</param>
        /// <returns>process log list</returns>
        public IEnumerable<IProcessLog> GetProcessLogList(long jobId)
        {
            return this.ProcessLogService.Value.GetProcessLogList(jobId);
        }

        /// <summary>
        /// To get the task log related to the job
        /// </summary>
        /// <param name="job">IJob</param>
        /// <returns>task log list</returns>
        public TaskLogCollection GetTaskLogs(IJob job)
        {
            return this.TaskLogService.Value.GetTaskLogs(job) as TaskLogCollection;
        }

        /// <summary>
        /// get description for given object
        /// </summary>
        /// <param name="taskLog">Object</param>
        /// <returns>string</returns>
        public string GetDescription(ITaskLog taskLog)
        {
            return FormatterService.Value.GetDescription(taskLog);
        }

        public IJob GetJobWithID(long id)
        {
            return this.JobQueueService.GetJobWithID(id);
        }

        public void UpdatePriorityByJobId(long jobId, int selectedPriority)
        {
            IJob job = GetJobWithID(jobId);

            // The old name is read before the change so the audit entry can record both the old
            // and the new priority.
            string oldPriority = Enum.GetName(typeof(JobQueuePriority), job.Priority);

            // Index 0 is the highest priority and 4 the lowest. Any other value leaves the
            // priority unchanged, but the job is still saved and audited.
            switch (selectedPriority)
            {
                case 0:
                    job.Priority = JobQueuePriority.High;
                    break;
                case 1:
                    job.Priority = JobQueuePriority.AboveNormal;
                    break;
                case 2:
                    job.Priority = JobQueuePriority.Normal;
                    break;
                case 3:
                    job.Priority = JobQueuePriority.BelowNormal;
                    break;
                case 4:
                    job.Priority = JobQueuePriority.Low;
                    break;
            }

            // Saved before auditing, so the audit entry only follows a successful update.
            job.UpdateDb();

            string selectedPriorityStr = Enum.GetName(typeof(JobQueuePriority), job.Priority);
            string jobType = Enum.GetName(typeof(JobQueueType), job.JobType);

            // Fire and forget: the audit task is not awaited, so a failed audit does not stop the
            // update.
            ServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(
                job.UserName,
                job.ID,
                JobAuditTarget,
                "AuditTrail.Job.Modified.5",
                jobType,
                job.DataModel.ItemName,
                job.DataModel.SubItemName,
                oldPriority,
                selectedPriorityStr));
        }

        /// <summary>
        /// Requeue inserts a new job row built from the old job's data model; the old job is kept.
        /// </summary>
        public void RequeueJobById(long jobId, int productId = -1)
        {
            // If productId is not -1 - job is requeued as a global job
            IJob oldJob = GetJobWithID(jobId);

            IJob job = CreateJobQueue();
            job.DataModel = oldJob.DataModel;

            // Only a positive productId takes the global path, inserted as Pending for that
            // product. The default -1 and 0 both use the plain insert.
            if (productId > 0)
            {
                job.InsertDb(JobQueueStatus.Pending, productId);
            }
            else
            {
                job.InsertDb();
            }

            string jobType = Enum.GetName(typeof(JobQueueType), job.JobType);

            // Audited with the new job's ID, not the ID of the job being requeued.
            ServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(
                job.UserName,
                job.ID,
                JobAuditTarget,
                "AuditTrail.Job.Requeued.3",
                jobType,
                job.DataModel.ItemName,
                job.DataModel.SubItemName));
        }

        public async Task<string> GetFileFromLink(string fullPath)
        {
            // Separators are made uniform so the volume prefix matches whichever slash style the
            // link used.
            fullPath = fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            DmsVolume dmsVolume = ServiceHelper.Value.DmsManager.GetDmsVolumeFromFullPath(fullPath);
            if (dmsVolume == null)
            {
                return null;
            }

            // The extension without its dot is used as the content type, e.g. "a/b.json" gives
            // "json".
            string contentType = Path.GetExtension(fullPath).Replace(".", "");
            string volumeName = dmsVolume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            string fullPathName = fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            // The path inside the volume is whatever follows the volume name. Example: volume "V"
            // in "X\V\d\f.json" gives "\d\f.json".
            var volIdx = fullPathName.IndexOf(volumeName);
            var destPath =
                fullPath.Substring(volIdx + dmsVolume.Name.Length);

            string targetPath;
            string jsonText;
            using (IDmsMetaRepository repo = ServiceHelper.Value.GetDmsMetaRepository())
            {
                DmsFile dmsFile = repo.VolumeGetDmsFileFromPath(dmsVolume, destPath, contentType);

                using (TempFile tempFile = new TempFile())
                {
                    targetPath = tempFile.FullName;
                    // The stored file is fetched into a temp path that carries the file's
                    // extension.
                    if (!targetPath.EndsWith("." + contentType))
                    {
                        targetPath = targetPath + "." + contentType;
                    }

                    // Any failure to fetch or read the file returns null instead of throwing.
                    try
                    {
                        repo.FileGetFileWithContentType(dmsFile, contentType, targetPath, string.Empty);
                        jsonText = File.ReadAllText(targetPath);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            // The body is synchronous; the result is only wrapped as a finished Task.
            return await Task.FromResult(jsonText);
        }

        public void DeleteByJobId(long jobId)
        {
            IJob job = GetJobWithID(jobId);

            // The ID and names are read from the job object in memory, so they are still available
            // for the audit after the row is deleted.
            job.DeleteDb();

            string jobType = Enum.GetName(typeof(JobQueueType), job.JobType);

            ServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(
                job.UserName,
                jobId,
                JobAuditTarget,
                "AuditTrail.Job.Deleted.3",
                jobType,
                job.DataModel.ItemName,
                job.DataModel.SubItemName));
        }

        /// <summary>
        /// Checks whether a job of a source publication is already in the queue
        /// The application name is now the publication alias and the job queue status is one of Pending
        /// or Processing</summary>
        /// <param name="applicationName">The publication name</param>
        /// <param name="sequenceNumber">The source sequence number</param>
        public async Task<bool> IsJobAlreadyQueued(string applicationName, int sequenceNumber)
        {
            // A duplicate is a Pending or Processing publication or PubStop job from the same
            // source application and sequence number. Jobs without options never match.
            Func<IJob, bool> IsIrreconcilable = (IJob job) =>
            {
                IJobOptions jobOptions = job.Options;
                if (jobOptions == null)
                    return false;
                else
                    return jobOptions.SourceApplicationName == applicationName &&
                            jobOptions.SourceSequenceNumber == sequenceNumber;
            };

            var jobs = this.JobQueueService.GetJobQueueList(
                new[] { JobQueueType.Publication, JobQueueType.PubStop },
                new[] { JobQueueStatus.Pending, JobQueueStatus.Processing });

            if (jobs.Any(IsIrreconcilable))
            {
                return await Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }

        public async Task<List<KeyValuePair<string, string>>> PopulateOptions(IJob job)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Assumes PubOptions is a PubJobOptions; any other type gives null here and this line
            // throws.
            xmlDoc.LoadXml((job.PubOptions as PubJobOptions).XmlString);

            var options = xmlDoc.SelectNodes("//JobOptions/*");
            List<KeyValuePair<string, string>> model = new List<KeyValuePair<string, string>>();
            foreach (XmlNode option in options)
            {
                // Every child of JobOptions must have both name and value attributes, or this line
                // throws.
                model.Add(new KeyValuePair<string, string>(option.Attributes["name"].Value, option.Attributes["value"].Value));
            }

            // Cluster names come from the value names under the job's Clustering subkey and are
            // joined into one "Clusters" entry.
            IProperty cluster = job.Property?.OpenSubKey("Clustering");
            if (cluster != null)
            {
                string[] names = cluster.GetValueNames();
                model.Add(new KeyValuePair<string, string>("Clusters", string.Join(", ", names)));
            }

            return await Task.FromResult(model);
        }

        /// <summary>
        /// Checks whether a job of a source publication is already in the queue
        /// The application name is now the publication alias and the job queue status is one of Pending
        /// or Processing</summary>
        /// <param name="applicationName">The publication name</param>
        /// <param name="sequenceNumber">The source sequence number</param>
        /// <param name="selectedNode">The selected node</param>
        /// <param name="selectedNodePath">The selected node path</param>
        public async Task<bool> IsValidationJobAlreadyQueued(string applicationName, int sequenceNumber, string selectedNode, string selectedNodePath)
        {
            // Same check as IsJobAlreadyQueued, limited to Validation jobs and also matching the
            // selected node and its path.
            Func<IJob, bool> IsIrreconcilable = (IJob job) =>
            {
                IJobOptions jobOptions = job.Options;
                if (jobOptions == null)
                    return false;

                return jobOptions.SourceApplicationName == applicationName &&
                        jobOptions.SourceSequenceNumber == sequenceNumber &&
                        jobOptions.SelectedNode == selectedNode &&
                        jobOptions.SelectedNodePath == selectedNodePath;
            };

            var jobs = this.JobQueueService.GetJobQueueList(
                new[] { JobQueueType.Validation },
                new[] { JobQueueStatus.Pending, JobQueueStatus.Processing });

            if (jobs.Any(IsIrreconcilable))
            {
                return await Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }

        #region helper methods

        /// <summary>
        /// To convert the date times in the collection from local zone to user zone
        /// </summary>
        /// <param name="jobCol">IList</param>
        private void ConvertDateTimeFromLocalToUserZone(IList<IJob> jobCol)
        {
            foreach (var item in jobCol)
            {
                // The returned model replaces the old one; the conversion is not assumed to change
                // it in place.
                item.DataModel = UserService.Value.ConvertDateTimeFromLocal2UserBaseonObject<VelvovoJobqueue>(item.DataModel);
            }
        }

        #endregion helper methods
    }
}
