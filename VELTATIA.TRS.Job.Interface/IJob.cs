/*
 * Contract for a job-queue entry. It wraps a data model with type, status, priority and options,
 * persists itself, runs between StartJob and EndJob, and queries the queue. The insert and update
 * overloads can set the status that is written, and the renewOptions flag is the same one that
 * IJobOptions.ToString takes.
 */
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using System;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface.Enums;
using JobQueueType = VELTATIA.TRS.Job.Interface.Enums.JobQueueType;
using JobQueueStatus = VELTATIA.TRS.Job.Interface.Enums.JobQueueStatus;
using JobQueuePriority = VELTATIA.TRS.Job.Interface.Enums.JobQueuePriority;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Job.Interface
{
    public interface IJob : IIdObject
    {
        Common.Data.Domain.VelvovoJobqueue DataModel { get; set; }
        JobQueueType JobType { get; set; }
        JobQueueStatus Status { get; set; }
        JobQueuePriority Priority { get; set; }
        IProperty Property { get; }
        /// <summary>
        /// The job carries two option sets in separate slots, Options and PubOptions.
        /// </summary>
        IJobOptions Options { get; set; }
        IJobOptions PubOptions { get; set; }
        IPrincipal Principal { get; }
        string UserName { get; set; }
        AgentProcessType DefaultProcessType { get; }
        void InsertDb();
        /// <summary>
        /// productKey is nullable and defaults to null, so callers can pass only the status.
        /// </summary>
        void InsertDb(JobQueueStatus jobStatus, int? productKey = null);
        void DeleteDb();
        void UpdateDb();
        void UpdateDb(bool renewOptions);
        void UpdateDb(JobQueueStatus jobStatus, bool renewOptions);
        Common.Data.Domain.VelvovoJobqueue Data2Object(DataRow row);
        void StartJob();
        void EndJob(bool success);
        bool Dequeue();
        /// <summary>
        /// viewDate is optional. The other overloads filter by a date, or by one or several types
        /// combined with one or several statuses.
        /// </summary>
        IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(JobQueueType jobType, DateTime? viewDate = null);
        IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(DateTime date);
        IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(JobQueueType jobType, JobQueueStatus status);
        IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(JobQueueType[] jobTypes, JobQueueStatus status);
        IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(JobQueueType[] jobTypes, JobQueueStatus[] statuses);
        VELTATIA.TRS.Job.Interface.IJob GetJobWithID(long id);
        ITrsLogger GetLogger(Type type);
        IList<VELTATIA.TRS.Job.Interface.IJob> DirtyJobQueueList(JobQueueType[] jobTypes, string serverName);
        IList<VELTATIA.TRS.Job.Interface.IJob> GetJobs(JobQueueType jobType, string itemname);
        /// <summary>
        /// Compress and Uncompress both map a string to a string, so compressed data travels as
        /// text.
        /// </summary>
        string Compress(string xml);
        string Uncompress(string xml);
        /// <summary>
        /// These widget and report queries each take an int day argument and return a DataTable.
        /// </summary>
        DataTable GetTimeProcessJobQueueWidgetByJobType(int day);
        DataTable GetTimeProcessJobQueueWidgetByRegion(int day);
        DataTable GetDossiersProcessedByRegion(int day);
        DataTable GetTopApplicationTypesThatTakeLongTime(int day);
    }
}
