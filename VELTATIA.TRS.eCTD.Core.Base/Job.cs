/*
 * Wraps a job-queue job behind the eCTD IJob interface. It forwards start, end, id, options and
 * user data to the wrapped job and maps the job's queue type to an agent process type.
 */
namespace VELTATIA.TRS.eCTD.Core.Base
{
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using System;

public class Job : IJob, ICloneable
{
    protected VELTATIA.TRS.Job.Interface.IJob _job = null;

    public Job(VELTATIA.TRS.Job.Interface.IJob job)
    {
        _job = job;
    }

    /// <summary>
    /// Casts the wrapped job to ICloneable, so a job that does not implement it throws
    /// InvalidCastException; the copy wraps the cloned job, not the same instance.
    /// </summary>
    public virtual object Clone()
    {
        return new Job((VELTATIA.TRS.Job.Interface.IJob)((ICloneable)_job).Clone());
    }

    /// <summary>
    /// The application name and the user name both come from the wrapped job's data model.
    /// </summary>
    public virtual string ApplicationName { get { return _job.DataModel.ItemName; } }

    public virtual long Id { get { return _job.ID; } }

    public virtual void Start()
    {
        _job.StartJob();
    }

    public virtual void End(bool success)
    {
        _job.EndJob(success);
    }

    public VELTATIA.TRS.Common.Data.Interface.Enums.AgentProcessType DefaultProcessType
    {
        get
        {
            // Each queue type maps to the like-named process type, except Validate, which maps to
            // Validation; any other queue type falls back to Import.
            switch (_job.JobType)
            {
                case VELTATIA.TRS.Job.Interface.Enums.JobQueueType.Import:
                    return VELTATIA.TRS.Common.Data.Interface.Enums.AgentProcessType.Import;

                case VELTATIA.TRS.Job.Interface.Enums.JobQueueType.Export:
                    return VELTATIA.TRS.Common.Data.Interface.Enums.AgentProcessType.Export;

                case VELTATIA.TRS.Job.Interface.Enums.JobQueueType.Compile:
                    return VELTATIA.TRS.Common.Data.Interface.Enums.AgentProcessType.Compile;

                case VELTATIA.TRS.Job.Interface.Enums.JobQueueType.Validate:
                    return VELTATIA.TRS.Common.Data.Interface.Enums.AgentProcessType.Validation;

                case VELTATIA.TRS.Job.Interface.Enums.JobQueueType.CompileHtml:
                    return VELTATIA.TRS.Common.Data.Interface.Enums.AgentProcessType.CompileHtml;

                case VELTATIA.TRS.Job.Interface.Enums.JobQueueType.ExportList:
                    return VELTATIA.TRS.Common.Data.Interface.Enums.AgentProcessType.ExportList;
            }

            return VELTATIA.TRS.Common.Data.Interface.Enums.AgentProcessType.Import;
        }
    }

    public virtual VELTATIA.TRS.Job.Interface.IJobOptions Options { get { return _job.Options; } }
    public virtual string UserName { get { return _job.DataModel.UserName; } }
    public virtual VELTATIA.TRS.Job.Interface.IJob Handle { get { return _job; } }
}
}
