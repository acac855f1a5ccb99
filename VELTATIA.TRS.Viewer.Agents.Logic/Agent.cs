/*
 * Abstract base for job agents that run one kind of job. RunTask first forces the agent user to be
 * looked up. It aborts with a log entry if that lookup yields null; otherwise it hands control to
 * the subclass's ProccessTask. The user is fetched from the user-management service by the
 * configured user name and cached. The job dossier manager is resolved once with that user, and
 * both the DMS credential and the business logger come from it. Subclasses also get timer helpers,
 * a CPU-load gate and a call that passes unfinished jobs of this machine and JobType to the
 * business logger.
 */
using System;
using System.Timers;
using System.Diagnostics;
using System.Collections.Generic;

using log4net;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public abstract class Agent: IAgent
    {
        #region Private Member Variables

        /// <summary>
        /// Stays null until a lookup succeeds, so a failed or empty lookup is attempted again on
        /// the next AgentUser access.
        /// </summary>
        TrsVwrUser _agentUser = null;
        #endregion

        #region Constructor/Destructor

        #region Constructor
        public Agent(JobSettingsConfiguration jobSettingsConfiguration)
        {
            JobSettings = jobSettingsConfiguration;
        }
        #endregion

        #endregion

        #region Member Variables

        static readonly ILog _log = LogManager.GetLogger(typeof(Agent));
        protected string MachineName = Environment.MachineName;

        #endregion

        #region Public Accessor Properties

        public abstract JobType JobType { get; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Reading AgentUser here triggers the lazy lookup; a null result, whether the user was not
        /// found or the lookup threw, skips ProccessTask entirely.
        /// </summary>
        public void RunTask()
        {
            //Get the AgentAdmin User Token since Web Service is running on the impersonation
            if (AgentUser == null)
            {
                _log.Error("END: Authenticating AgentAdmin User is failed.");
                return;
            }

            ProccessTask();
        }
        #endregion

        #region Protected Methods
        protected virtual JobSettingsConfiguration JobSettings { get; private set; }
        public abstract void ProccessTask();

        protected virtual TrsVwrUser AgentUser
        {
            get
            {
                if (_agentUser == null)
                {
                    try
                    {
                        // Exceptions are logged and swallowed, leaving the field null so RunTask
                        // can report the failure.
                        _agentUser = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, TrsVwrUser>(e => e.GetUserByName(JobSettings.UserName));
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Get AgentUser Error: ", ex);
                    }
                }

                return _agentUser;
            }
        }

        protected DmsCredential GetDmsCredential()
        {
            return JobDossierManager.CreateDmsCredential(AgentUser);
        }

        public bool IsDmsTypeSupported(string dmsDriverName)
        {
            return DmsUtility.DmsAccessUtil.IsDmsTypeSupported(dmsDriverName);
        }

        IJobDossierManager _jobDossierManager;
        protected virtual IJobDossierManager JobDossierManager
        {
            // Resolved only once, with whatever AgentUser returns at first access as the
            // constructor argument; the cached manager keeps that user afterwards.
            get { return _jobDossierManager ?? (_jobDossierManager = DIContainerAccess.Instance.Resolve<IJobDossierManager>(new List<object> { AgentUser })); }
        }

        /// <summary>
        /// Any use of the logger goes through JobDossierManager, so the first access also triggers
        /// the user and manager resolution.
        /// </summary>
        protected virtual IJobLogger BusinessLogger { get => JobDossierManager.BusinessLogger; }

        protected void StartTimer(Timer timer)
        {
            // A null timer is ignored rather than raising an exception.
            if (timer != null)
            {
                timer.Enabled = true;
                timer.Start();
            }
        }

        protected void StopTimer(Timer timer)
        {
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Stop();
            }
        }

        public virtual void StopTask()
        {
        }
        #endregion

        #region ValidateUsageCPU using PerfMon Counter
        /// <summary>
        /// Check the percentage of CPU usage to make sure it's not higher than 80%.
        /// </summary>
        /// <returns>bool</returns>
        public bool ValidateUsageCPU()
        {
            // using PerfMon Counter
            PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            float firstValue = cpuCounter.NextValue();
            // The first NextValue on a new counter always returns 0, so only the second sample is
            // used; the counter's one-second sample interval passes between the calls.
            System.Threading.Thread.Sleep(1000);
            float cpuPercent = cpuCounter.NextValue();
            // The threshold is inclusive: a reading of 80 or 85.3 is logged (as 80 or 85) and
            // returns false, while 79.9 returns true without logging.
            if (cpuPercent >= 80)
            {
                _log.Error(String.Format("CPU has high usage {0}%. The JobType {1} is skipped running and resumed back on the next interval of times.", Math.Round(cpuPercent), this.JobType));
            }

            return cpuPercent < 80;
        }
        #endregion

        #region FixUnFinishedJobs
        protected void FixUnFinishedJobs()
        {
            // The call is scoped by the current machine name and by the subclass's JobType.
            BusinessLogger.FixUnfinishedJobs(Environment.MachineName, this.JobType);
        }
        #endregion
    }
}
