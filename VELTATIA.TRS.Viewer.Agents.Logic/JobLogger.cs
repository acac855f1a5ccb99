/*
 * Records caching jobs and their per-object log rows in the database through IJobDBAccess and
 * ILogDBAccess, making each call through the inherited ExecuteActionWithoutDbTransaction. A job
 * row is inserted first, and its Id is written as CachingJobId on every log row for that job.
 * UpdateCachingJob then sets the final status; for Processed it defers to UpdateJobFinished, so
 * the job ends Failed if any of its logs is not a success. ExecuteActionInOneCacheJob runs that
 * insert, a caller's action and the status update as one sequence. The constant classes at the end
 * supply the strings stored in the log fields.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Logic;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using System.Configuration;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    /// <summary>
    /// This Job Business class also will provide the common actions for job handling.
    /// </summary>
    public class JobLogger : JobBusiness, IJobLogger
    {
        /// <summary>
        /// log4net logger for this class; most of the database log methods write here instead of
        /// throwing when their own insert fails.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(JobLogger));

        /// <summary>
        /// Reads the EnableLogToDB app setting on each access; a missing or empty value means
        /// false, and text that Convert.ToBoolean cannot read as true or false throws
        /// FormatException. Of the methods here, it gates just AddCachingJobForRepository and the
        /// two AddCachingLogForMonitoringRepositoryFailed overloads; the other log writers ignore
        /// it.
        /// </summary>
        protected bool IsEnableLog
        {
            get
            {
                bool isEnableLog = false;
                string logSetting = ConfigurationManager.AppSettings["EnableLogToDB"];
                if (!string.IsNullOrEmpty(logSetting))
                {                   
                    isEnableLog = Convert.ToBoolean(logSetting);
                }
                return isEnableLog;
            }
        }

        #region ..................... Public Methods .....................

        /// <summary>
        /// Creates the instance of JobLogger class.
        /// </summary>
        /// <param name="user">User of this job business class</param>
        public JobLogger(TrsVwrUser user)
            : base(user)
        {
        }

        /// <summary>
        /// For each job that GetUnFinishedJobs returns for this machine and job type, adds a failed
        /// "Stop" log with the message "Job aborted", then sets the job itself to Failed. The whole
        /// loop sits in one try, so an exception on any job leaves the remaining ones unchanged and
        /// is logged only at Debug level.
        /// </summary>
        public void FixUnfinishedJobs(string machineName, JobType jobType)
        {
            try
            {
                List<CachingJob> unFinishedJobs = ExecuteActionWithoutDbTransaction<IJobDBAccess, List<CachingJob>>(e => e.GetUnFinishedJobs(machineName, jobType));
                foreach (var job in unFinishedJobs)
                {
                    // Captured by the lambda below, which stores the result of logDB.Add because
                    // this overload of ExecuteActionWithoutDbTransaction is given no result type.
                    bool isInserted = false;
                    ExecuteActionWithoutDbTransaction<ILogDBAccess>(
                        logDB => 
                            { isInserted = logDB.Add
                                (
                                    new CachingLog()
                                    {
                                        AddtionalInfo = string.Empty,
                                        Action = "Stop",
                                        CachingJobId = job.Id,
                                        ErrorMessage = "Job aborted",
                                        ObjectName = string.Format("{0}", jobType),
                                        ObjectType = "Agent:",
                                        StartDateTime = DateTime.Now,
                                        Status = JobStatus.Failed,
                                        Param0 = string.Empty,
                                        Param1 = string.Empty,
                                        Param2 = string.Empty,
                                        Param3 = string.Empty,
                                        StringResourceID = string.Empty
                                    }
                                ); 
                            }
                    );

                    // The job is marked Failed only after its abort entry was stored, so a job
                    // never shows Failed here without that log row; if Add returns false the job
                    // is left as it was.
                    if (isInserted)
                    {
                        ExecuteActionWithoutDbTransaction<IJobDBAccess>(jobDB => jobDB.Update(job.Id, DateTime.Now, JobStatus.Failed));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format("Failed to fix un-finished job by Machine name: {0}, JobType: {1}", machineName, jobType), ex);
            }
        }
        
        /// <summary>
        /// Builds a job from the dossier and inserts it through AddCachingJob(CachingJob). An
        /// archived dossier takes its RepositoryKey from Repository and any other stage from
        /// Connection, so the matching one must be non-null. The id returned by the insert is
        /// discarded, and the job is returned even when the insert failed;
        /// ExecuteActionInOneCacheJob checks job.Id &gt; 0 before updating it.
        /// </summary>
        public CachingJob AddCachingJob(Dossier dossier, JobType jobType, JobStatus status, string machineName, bool isManualCache = false)
        {
            CachingJob job = new CachingJob();
            Dossier application = dossier;
            job.DossierType = ConvertDossierTypeToApplicationType(application.DossierType);
            job.FolderName = application.Name;
            job.IsArchivedRepository = application.Stage == DossierStage.Archived;
            job.JobType = jobType;
            job.RepositoryKey = application.Stage == DossierStage.Archived ? application.Repository.Key : application.Connection.Key;
            job.UpdatingBy = machineName;
            job.StartDateTime = DateTime.Now;
            job.StatusFlag = status;
            job.isManual = isManualCache;

            AddCachingJob(job);
            
            return job;
        }

        /// <summary>
        /// Inserts the job only while its Id is zero or negative, so passing an already-saved job
        /// does not create a second row; that case writes only a Debug message. Returns the id from
        /// IJobDBAccess.Add, or -1 when the job was skipped or the insert threw; the exception is
        /// logged at Info level and not rethrown.
        /// </summary>
        public long AddCachingJob(CachingJob job)
        {
            long newId = -1;
            try
            {
                //Insert caching job...
                if (job.Id <= 0)
                    newId = ExecuteActionWithoutDbTransaction<IJobDBAccess, long>(e => e.Add(job));
                else
                    _log.Debug(string.Format("CachingJob has been already added with Id as {0}.", job.Id));
            }
            catch (Exception ex)
            {
                _log.InfoFormat("**START - Caching Job is failed with dossier name '{0}' due to error '{1}'", job.FolderName, ex.Message);
            }

            return newId;
        }

        /// <summary>
        /// Does nothing for a non-positive id, which is what the add methods return on failure. The
        /// status is written first; when it is Processed, UpdateJobFinished then rewrites it from
        /// the job's logs. For example, asking for Processed on a job with one failed submission
        /// log leaves the job Failed.
        /// </summary>
        public void UpdateCachingJob(Int64 jobId, JobStatus status)
        {
            if (jobId > 0)
            {
                ExecuteActionWithoutDbTransaction<IJobDBAccess>(e => e.Update(jobId, DateTime.Now, status));
                if (status == JobStatus.Processed)
                {
                    UpdateJobFinished(jobId);
                }                    
            }
        }

        /// <summary>
        /// Sets the job to Processed when IsAllLogSuccess reports every log of the job as
        /// successful, and to Failed otherwise. The check and the update are two separate calls, so
        /// a log written between them is not taken into account; errors in either call are logged
        /// and swallowed.
        /// </summary>
        public void UpdateJobFinished(long jobId)
        {
            if (jobId > 0)
            {
                try
                {
                    bool isAllLogSuccess = ExecuteActionWithoutDbTransaction<ILogDBAccess, bool>(db => db.IsAllLogSuccess(jobId));
                    ExecuteActionWithoutDbTransaction<IJobDBAccess>(db => 
                    {
                      if (isAllLogSuccess)
                      {
                        db.Update(jobId, DateTime.Now, JobStatus.Processed);
                      }
                      else
                      {
                        db.Update(jobId, DateTime.Now, JobStatus.Failed);
                      }});
                }
                catch (Exception ex)
                {
                    _log.Error("There is an error during updating a finished job.", ex);
                }
            }
        }

        /// <summary>
        /// Writes a Processed log row for one submission of the dossier, with the submission's
        /// SequenceNumber in ObjectName and the dossier name in Param0. The action picks the string
        /// resource id; an action with no case here, such as RETRIEVE, still writes a row with an
        /// empty resource id. Returns -1 when jobId is not positive or the insert throws, otherwise
        /// the log's Id as read after the insert.
        /// </summary>
        public long AddCachingLogSubmissionCompleted(Dossier application, Submission submission, long jobId, string action)
        {
            long logId = -1;
            if (jobId > 0)
            {
                try
                {
                    string stringResourceId = string.Empty;

                    switch (action)
                    {
                        case CachingServiceOperationType.CREATE:
                            stringResourceId = "submission.register.completed.1";
                            break;
                        case CachingServiceOperationType.MODIFY:
                            stringResourceId = "submission.modified.register.completed.2";
                            break;
                        case CachingServiceOperationType.UPDATE:
                            stringResourceId = "submission.update.completed.1";
                            break;
                        case CachingServiceOperationType.DELETE:
                            stringResourceId = "submission.remove.completed.1";
                            break;
                        case CachingServiceOperationType.CACHE:
                            stringResourceId = "submission.index.regional.cache.completed.1";
                            break;
                    }

                    CachingLog log = new CachingLog();
                    log.Action = action;
                    log.CachingJobId = jobId;
                    log.ObjectName = submission.SequenceNumber;
                    log.Param0 = application.Name;
                    log.ObjectType = CachingServiceObjectType.SUBMISSION;
                    log.StringResourceID = stringResourceId;
                    log.Status = JobStatus.Processed;
                    log.StartDateTime = DateTime.Now;
                    log.AddtionalInfo = string.Empty;
                    log.Param1 = string.Empty;
                    log.Param2 = string.Empty;
                    log.Param3 = string.Empty;
                    log.ErrorMessage = string.Empty;

                    ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                    logId = log.Id;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to add caching log (Type: submission, Status: Completed). Error message: " + ex.Message, ex);
                }
            }

            return logId;
        }

        /// <summary>
        /// Failed counterpart of AddCachingLogSubmissionCompleted, storing errorMessage and the
        /// three optional parameters with status Failed. It maps more actions than the completed
        /// version, among them INVALID_CHECKSUM, INVALID_XML, DTD_NOT_SUPPORTED and
        /// INVALID_SEQUENCE_NUMBER.
        /// </summary>
        public long AddCachingLogSubmissionFailed(Dossier application, Submission submission, long jobId, string action, string errorMessage = "", string param1 = "", string param2 = "", string param3 = "")
        {
            long logId = -1;
            if (jobId > 0)
            {
                try
                {
                    string stringResourceId = string.Empty;
                    switch (action)
                    {
                        case CachingServiceOperationType.CREATE:
                            stringResourceId = "submission.register.failed.3";
                            break;
                        case CachingServiceOperationType.MODIFY:
                            stringResourceId = "submission.modified.register.failed.3";
                            break;
                        case CachingServiceOperationType.UPDATE:
                            stringResourceId = "submission.update.failed.3";
                            break;
                        case CachingServiceOperationType.DELETE:
                            stringResourceId = "submission.remove.failed.3";
                            break;
                        case CachingServiceOperationType.CACHE:
                            stringResourceId = "submission.index.regional.cache.failed.3";
                            break;
                        case CachingServiceOperationType.INVALID_CHECKSUM:
                            stringResourceId = "submission.index.regional.checksum.failed.4";
                            break;
                        case CachingServiceOperationType.INVALID_XML:
                            stringResourceId = "submission.index.regional.failed.5";
                            break;
                        case CachingServiceOperationType.DTD_NOT_SUPPORTED:
                            stringResourceId = "submission.dtd.not.supported";
                            break;
                        case CachingServiceOperationType.INVALID_SEQUENCE_NUMBER:
                            stringResourceId = "invalid.sequence.number";
                            break;
                        case CachingServiceOperationType.CONTAINS_SPECIAL_CHARS:
                            stringResourceId = "dossier.register.failed.specialchars";
                            // The reassigned action is what log.Action receives below, so these
                            // rows are stored as failed CREATE entries that carry the dossier
                            // special-character resource id.
                            action = CachingServiceOperationType.CREATE;
                            break;

                    }
                    CachingLog log = new CachingLog();
                    log.Action = action;
                    log.CachingJobId = jobId;
                    log.ObjectName = submission.SequenceNumber;
                    log.Param0 = application.Name;
                    log.ObjectType = CachingServiceObjectType.SUBMISSION;
                    log.StringResourceID = stringResourceId;
                    log.Status = JobStatus.Failed;
                    log.ErrorMessage = errorMessage;
                    log.StartDateTime = DateTime.Now;
                    log.AddtionalInfo = string.Empty;
                    // Null and empty both become "", so a caller passing null does not store null
                    // in these fields.
                    log.Param1 = string.IsNullOrEmpty(param1) ? "" : param1;
                    log.Param2 = string.IsNullOrEmpty(param2) ? "" : param2;
                    log.Param3 = string.IsNullOrEmpty(param3) ? "" : param3;

                    ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                    logId = log.Id;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to add caching log. Error message: " + ex.Message, ex);
                }
            }
            return logId;
        }

        /// <summary>
        /// Writes a Failed log row for the dossier itself, with its name in ObjectName and the
        /// Param fields empty. MODIFY and CACHE have no case here, so those actions get an empty
        /// resource id; CONTAINS_SPECIAL_CHARS is stored as CREATE, as in the submission variant.
        /// </summary>
        public long AddCachingLogDossierFailed(Dossier application, long jobId, string action, string errorMessage = "")
        {
            long logId = -1;
            if (jobId > 0)
            {
                try
                {
                    string stringResourceId = string.Empty;

                    switch (action)
                    {
                        case CachingServiceOperationType.CREATE:
                            stringResourceId = "dossier.register.failed.3";
                            break;
                        case CachingServiceOperationType.UPDATE:
                            stringResourceId = "dossier.update.failed.3";
                            break;
                        case CachingServiceOperationType.DELETE:
                            stringResourceId = "dossier.remove.failed.3";
                            break;
                        case CachingServiceOperationType.RETRIEVE:
                            stringResourceId = "dossier.retrieve.failed.3";
                            break;
                        case CachingServiceOperationType.UPDATE_CORRESPONDENCE:
                            stringResourceId = "correspondence.update.failed.3";
                            break;
                        case CachingServiceOperationType.CONTAINS_SPECIAL_CHARS:
                            stringResourceId = "dossier.register.failed.specialchars";
                            action = CachingServiceOperationType.CREATE;
                            break;
                    }

                    CachingLog log = new CachingLog();
                    log.Action = action;
                    log.CachingJobId = jobId;
                    log.ErrorMessage = errorMessage;
                    log.ObjectName = application.Name;
                    log.ObjectType = CachingServiceObjectType.DOSSIER;
                    log.StringResourceID = stringResourceId;
                    log.Status = JobStatus.Failed;
                    log.StartDateTime = DateTime.Now;
                    log.AddtionalInfo = string.Empty;
                    log.Param0 = string.Empty;
                    log.Param1 = string.Empty;
                    log.Param2 = string.Empty;
                    log.Param3 = string.Empty;

                    ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                    logId = log.Id;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to add caching log (Type: Dossier, Status: Failed). Error message: " + ex.Message, ex);
                }
            }

            return logId;
        }

        /// <summary>
        /// Completed counterpart of AddCachingLogDossierFailed. It maps CREATE, UPDATE, DELETE and
        /// UPDATE_CORRESPONDENCE; any other action, including RETRIEVE, leaves the resource id
        /// empty. The same -1 rules apply for a non-positive job id or a failed insert.
        /// </summary>
        public long AddCachingLogDossierCompleted(Dossier application, long jobId, string action)
        {
            long logId = -1;
            if (jobId > 0)
            {
                try
                {
                    string stringResourceId = string.Empty;

                    switch (action)
                    {
                        case CachingServiceOperationType.CREATE:
                            stringResourceId = "dossier.register.completed.1";
                            break;
                        case CachingServiceOperationType.UPDATE:
                            stringResourceId = "dossier.update.completed.1";
                            break;
                        case CachingServiceOperationType.DELETE:
                            stringResourceId = "dossier.remove.completed.1";
                            break;
                        case CachingServiceOperationType.UPDATE_CORRESPONDENCE:
                            stringResourceId = "correspondence.update.completed.1";
                            break;
                    }

                    CachingLog log = new CachingLog();
                    log.Action = action;
                    log.CachingJobId = jobId;
                    log.ObjectName = application.Name;
                    log.ObjectType = CachingServiceObjectType.DOSSIER;
                    log.StringResourceID = stringResourceId;
                    log.Status = JobStatus.Processed;
                    log.StartDateTime = DateTime.Now;
                    log.AddtionalInfo = string.Empty;
                    log.Param0 = string.Empty;
                    log.Param1 = string.Empty;
                    log.Param2 = string.Empty;
                    log.Param3 = string.Empty;
                    log.ErrorMessage = string.Empty;

                    ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                    logId = log.Id;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to add caching log (Type: Dossier, Status: Completed). Error message: " + ex.Message, ex);
                }
            }

            return logId;
        }

        /// <summary>
        /// Unlike the methods above, the caller supplies the resource id directly. The status is
        /// fixed at Processed, and the error and Param fields are empty.
        /// </summary>
        public long AddCachingLogDossier(string objectName, long jobId, string action, string stringResourceId)
        {
            long logId = -1;
            if (jobId > 0)
            {
                try
                {
                    CachingLog log = new CachingLog();
                    log.Action = action;
                    log.CachingJobId = jobId;
                    log.ObjectName = objectName;
                    log.ObjectType = CachingServiceObjectType.DOSSIER;
                    log.StringResourceID = stringResourceId;
                    log.Status = JobStatus.Processed;
                    log.StartDateTime = DateTime.Now;
                    log.AddtionalInfo = string.Empty;
                    log.Param0 = string.Empty;
                    log.Param1 = string.Empty;
                    log.Param2 = string.Empty;
                    log.Param3 = string.Empty;
                    log.ErrorMessage = string.Empty;

                    ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                    logId = log.Id;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to add caching log dossier '" + objectName + "' with stringresourceId '" + stringResourceId + "' due to error: " + ex.Message, ex);
                }
            }

            return logId;
        }

        /// <summary>
        /// Inserts a log the caller has built completely, without setting any field, so ObjectType,
        /// Status and StartDateTime are whatever the caller set. The guard reads CachingJobId from
        /// the log itself; a log without a positive job id is not written, and -1 is returned.
        /// </summary>
        public long AddCachingLogDossier(CachingLog log)
        {
            long logId = -1;            
            if (log.CachingJobId > 0)
            {
                try
                {
                    ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                    logId = log.Id;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to add caching log dossier '" + log.ObjectName + "' with stringresourceId '" + log.StringResourceID + "' due to error: " + ex.Message, ex);
                }
            }

            return logId;
        }


        /// <summary>
        /// Here objectName, not action, chooses the resource id. EXCIPIENT and REGION give
        /// "metadata.insert.failed.3.1"; PRODUCT_METADATA, SUBSTANCE, INDICATION and NOVELEXIPIENT
        /// give "metadata.insert.failed.3.2"; any other name gives an empty id. The action is
        /// stored unchanged.
        /// </summary>
        public long AddCachingLogMetadataFailed(long jobId, string action, string objectName, string errorMessage = "")
        {
            long logId = -1;
            if (jobId > 0)
            {
                try
                {
                    string stringResourceId = string.Empty;

                    switch (objectName)
                    {
                        case MetadataType.EXCIPIENT:
                        case MetadataType.REGION:
                            stringResourceId = "metadata.insert.failed.3.1";
                            break;

                        case MetadataType.PRODUCT_METADATA:
                        case MetadataType.SUBSTANCE:
                        case MetadataType.INDICATION:
                        case MetadataType.NOVELEXIPIENT:
                            stringResourceId = "metadata.insert.failed.3.2";
                            break;
                    }

                    CachingLog log = new CachingLog();
                    log.Action = action;
                    log.CachingJobId = jobId;
                    log.ErrorMessage = errorMessage;
                    log.ObjectName = objectName;
                    log.ObjectType = CachingServiceObjectType.METADATA;
                    log.StringResourceID = stringResourceId;
                    log.Status = JobStatus.Failed;
                    log.StartDateTime = DateTime.Now;
                    log.AddtionalInfo = string.Empty;
                    log.Param0 = string.Empty;
                    log.Param1 = string.Empty;
                    log.Param2 = string.Empty;
                    log.Param3 = string.Empty;

                    ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                    logId = log.Id;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to add caching log. Error message: " + ex.Message, ex);
                }
            }

            return logId;
        }


        /// <summary>
        /// Inserts a NotProcessed job for the dossier, runs invokeMethod with it, and in finally
        /// sets the job to Processed or Failed depending on whether the action threw. The finally
        /// step runs only when the job has a positive Id; otherwise the action still runs, but no
        /// status is written. A Processed request goes through UpdateJobFinished, so the job can
        /// still end Failed when any log written during the action reports a failure.
        /// </summary>
        public void ExecuteActionInOneCacheJob(Dossier dossier, JobType jobType, string machineName, Action<CachingJob> invokeMethod, bool isManualCache = false)
        {
            CachingJob jobCall = null;
            bool isSuccess = true;

            try
            {
                jobCall = AddCachingJob(dossier, jobType, JobStatus.NotProcessed, machineName, isManualCache);
                invokeMethod(jobCall);
            }
            catch (Exception ex)
            {
                _log.Error("There is an error during executing action in one caching job.", ex);
                isSuccess = false;
                // The flag is cleared before rethrowing so the finally block records Failed, while
                // the exception still reaches the caller.
                throw ex;
            }
            finally
            {
                if (jobCall != null && jobCall.Id > 0)
                {
                    UpdateCachingJob(jobCall.Id, isSuccess ? JobStatus.Processed : JobStatus.Failed);
                }
            }
        }

        /// <summary>
        /// Runs the same sequence for a job built by the caller, for example with CreateCachingJob.
        /// A job that already has a positive Id is not inserted again, so the action runs against
        /// the existing row and that row's status is set at the end. A null invokeMethod just
        /// inserts the job and closes it as Processed, subject to its logs.
        /// </summary>
        public void ExecuteActionInOneCacheJob(CachingJob job, Action<CachingJob> invokeMethod)
        {            
            bool isSuccess = true;

            try
            {
                AddCachingJob(job);
                if (invokeMethod != null) invokeMethod(job);
            }
            catch (Exception ex)
            {
                _log.Error("There is an error during executing action in one caching job.", ex);
                isSuccess = false;
                throw ex;
            }
            finally
            {
                if (job != null && job.Id > 0)
                {
                    UpdateCachingJob(job.Id, isSuccess ? JobStatus.Processed : JobStatus.Failed);                   
                }
            }
        }

        #endregion

        /// <summary>
        /// Maps the dossier's type string to ApplicationType by exact, case-sensitive match;
        /// "ectd", null or any other text gives Undefined.
        /// </summary>
        public ApplicationType ConvertDossierTypeToApplicationType(string dossierType)
        {
            ApplicationType type = ApplicationType.Undefined;
            switch (dossierType)
            {
                case "eCTD":
                    type = ApplicationType.Ectd;
                    break;
                case "eCTD4":
                    type = ApplicationType.Ectd4;
                    break;
                case "EAEU":
                    type = ApplicationType.EaEu;
                    break;
                case "Non-eCTD":
                    type = ApplicationType.NonEctd;
                    break;
            }
            return type;
        }
        
        /// <summary>
        /// Builds the same job as the AddCachingJob(Dossier, ...) overload, with status
        /// NotProcessed, but does not insert it; to store it, pass it to AddCachingJob(CachingJob)
        /// or ExecuteActionInOneCacheJob(CachingJob, ...).
        /// </summary>
        public CachingJob CreateCachingJob(Dossier dossier, string machineName, JobType jobType, bool isManual)
        {
            CachingJob job = new CachingJob();
            job.DossierType = ConvertDossierTypeToApplicationType(dossier.DossierType);
            job.FolderName = dossier.Name;
            job.IsArchivedRepository = dossier.Stage == DossierStage.Archived;
            job.JobType = jobType;
            job.RepositoryKey = dossier.Stage == DossierStage.Archived ? dossier.Repository.Key : dossier.Connection.Key;
            job.UpdatingBy = machineName;
            job.StartDateTime = DateTime.Now;
            job.StatusFlag = JobStatus.NotProcessed;
            job.isManual = isManual;
            return job;
        }


        /// <summary>
        /// Creates a job covering a whole repository rather than one dossier: DossierType is All,
        /// FolderName is empty and isManual is left unset. When IsEnableLog is false, nothing is
        /// inserted and -1 is returned. Every log method here skips non-positive job ids, so logs
        /// written with that -1 are skipped too.
        /// </summary>
        public long AddCachingJobForRepository(int repositoryKey, DossierStage dossierStage, JobType jobType, JobStatus status, string machineName)
        {
            long jobID = -1;
            if (IsEnableLog)
            {
                CachingJob job = new CachingJob();
                job.DossierType = ApplicationType.All;
                job.FolderName = string.Empty;
                job.IsArchivedRepository = dossierStage == DossierStage.Archived;
                job.JobType = jobType;
                job.RepositoryKey = repositoryKey;
                job.UpdatingBy = machineName;
                job.StartDateTime = DateTime.Now;
                job.StatusFlag = status;

                jobID = AddCachingJob(job);
            }

            return jobID;
        }

        /// <summary>
        /// Writes a Failed RETRIEVE log against the archive repository, named by ArchiveName, only
        /// when the job id is positive and IsEnableLog is true. Unlike the dossier and submission
        /// log methods it has no try/catch, so an exception from the insert reaches the caller.
        /// </summary>
        public long AddCachingLogForMonitoringRepositoryFailed(Int64 cachingJobId, ArchiveRepository archiveRepository, string errorMessage)
        {
            long logId = -1;
            if (cachingJobId > 0 && IsEnableLog)
            {
                CachingLog log = new CachingLog();
                log.Action = CachingServiceOperationType.RETRIEVE;
                log.CachingJobId = cachingJobId;
                log.ObjectName = archiveRepository.ArchiveName;
                log.ObjectType = CachingServiceObjectType.REPOSITORY;
                log.StringResourceID = "repository.monitor.failed.2";
                log.Status = JobStatus.Failed;
                log.ErrorMessage = errorMessage;
                log.StartDateTime = DateTime.Now;
                log.AddtionalInfo = string.Empty;
                log.Param0 = string.Empty;
                log.Param1 = string.Empty;
                log.Param2 = string.Empty;
                log.Param3 = string.Empty;

                ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                logId = log.Id;
            }

            return logId;
        }

        /// <summary>
        /// Writes the same log for an eCTD connection, named by connection.Name, with the
        /// REPOSITORY object type and the same resource id as the archive overload.
        /// </summary>
        public long AddCachingLogForMonitoringRepositoryFailed(Int64 cachingJobId, EctdConnection connection, string errorMessage)
        {
            long logId = -1;
            if (cachingJobId > 0 && IsEnableLog)
            {
                CachingLog log = new CachingLog();
                log.Action = CachingServiceOperationType.RETRIEVE;
                log.CachingJobId = cachingJobId;
                log.ObjectName = connection.Name;
                log.ObjectType = CachingServiceObjectType.REPOSITORY;
                log.StringResourceID = "repository.monitor.failed.2";
                log.Status = JobStatus.Failed;
                log.ErrorMessage = errorMessage;
                log.StartDateTime = DateTime.Now;
                log.AddtionalInfo = string.Empty;
                log.Param0 = string.Empty;
                log.Param1 = string.Empty;
                log.Param2 = string.Empty;
                log.Param3 = string.Empty;

                ExecuteActionWithoutDbTransaction<ILogDBAccess>(e => e.Add(log));
                logId = log.Id;
            }

            return logId;
        }
    }


    /// <summary>
    /// Action names written to CachingLog.Action and matched by the switch statements in JobLogger.
    /// </summary>
    public class CachingServiceOperationType
    {
        public const string CREATE = "Create";
        public const string MODIFY = "Modify";
        public const string DELETE = "Delete";
        public const string UPDATE = "Update";
        public const string RETRIEVE = "Retrieve";
        public const string CACHE = "Cache";
        public const string INVALID_CHECKSUM = "InvalidChecksum";
        public const string UPDATE_CORRESPONDENCE = "UpdateCorrespondence";
        public const string INVALID_XML = "InvalidXml";
        public const string DTD_NOT_SUPPORTED = "DtdNotSupportXml";
        public const string INVALID_SEQUENCE_NUMBER = "InvalidSeqNumber";
        public const string MISSING_M1 = "MissingM1";
        public const string CONTAINS_SPECIAL_CHARS = "ContainsSpecialChars";
    }

    /// <summary>
    /// Values written to CachingLog.ObjectType, telling whether a log row concerns a repository,
    /// connection, dossier, submission or metadata.
    /// </summary>
    public class CachingServiceObjectType
    {
        public const string REPOSITORY = "Repository";
        public const string ECTD_CONNECTION = "eCTD Connection";
        public const string DOSSIER = "Dossier";
        public const string SUBMISSION = "Submission";
        public const string METADATA = "Metadata";
    }

    /// <summary>
    /// Labels for the archived and in-progress dossier stages.
    /// </summary>
    public class CachingServiceDossierType
    {
        public const string ARCHIVED = "Archived";
        public const string INPROGRESS = "In progress";
    }

    /// <summary>
    /// Metadata kinds passed as objectName to AddCachingLogMetadataFailed, which groups them under
    /// two resource ids.
    /// </summary>
    public class MetadataType
    {
        public const string PRODUCT_METADATA = "ProductMetaData";
        public const string SUBSTANCE = "Substance";
        public const string INDICATION = "Indication";
        public const string REGION = "Region";
        public const string NOVELEXIPIENT = "NovelExcipient";
        public const string EXCIPIENT = "Excipient";
    }
}
