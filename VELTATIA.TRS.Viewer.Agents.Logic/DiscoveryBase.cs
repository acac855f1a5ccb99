/*
 * Runs an agent's discovery pass and, optionally, a repository-watcher pass on one-shot timers,
 * and brings eCTD submissions read from the document store in line with the dossier records in the
 * database. ProccessTask arms the timers. Each tick stops its timer, takes a place in a
 * process-wide queue keyed by agent type, runs the subclass's ProcessDiscovery or ProcessWatcher,
 * then re-arms unless StopTask has set _stopped. Subclasses call InsertSubmissions,
 * UpdateSubmissions and ProccessDeleteDossiers. These share a per-instance retry counter that
 * delays reporting a failing submission, and a static per-dossier list that stops the same failure
 * being reported twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;
using System.Timers;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using VELTATIA.TRS.Viewer;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

	public abstract class DiscoveryBase : Agent
	{
        /// <summary>
        /// ExtractSubmissionInfo matches these names with or without the extension, so a path
        /// ending in "index" is handled the same as one ending in "index.xml".
        /// </summary>
        private const string INDEX_XML = "index.xml";
        private const string INDEX_ECTD4_XML = "submissionunit.xml";

        /// <summary>
        /// Loaded lazily from the application settings and cached. If the setting comes back empty,
        /// the cache stays empty and the settings are read again on every access.
        /// </summary>
        protected string EAEUIndexFilename
        {
            get
            {
                if (string.IsNullOrEmpty(_eaeuIndexFileName))
                {
                    _eaeuIndexFileName = ViewerAppSettings.GetEAEUIndexFileName();
                }

                return _eaeuIndexFileName;
            }
        }

		static readonly ILog _log = LogManager.GetLogger(typeof(DiscoveryBase));
		
		/// <summary>
		/// Static, so every DiscoveryBase subclass in the process shares it. It holds runtime type
		/// names, which means two instances of the same agent type share one entry. Access is
		/// guarded by locking the list itself.
		/// </summary>
		public static List<string> DiscoveryQueues = new List<string>();
        public static List<string> WatcherQueues = new List<string>();

        /// <summary>
        /// Read from the job's additional config with a default of false. Besides arming the
        /// watcher timer, it also makes ProccessDeleteDossiers skip most dossiers after the first
        /// run.
        /// </summary>
        protected bool EnableRepositoryWatchers;

        /// <summary>
        /// Both timers are one-shot and are replaced by a new instance after every tick. Runs
        /// therefore never overlap, and the interval counts from the end of the previous run.
        /// </summary>
        private System.Timers.Timer _docoverTimer = null;
        private System.Timers.Timer _watcherTimer = null;
        private string _eaeuIndexFileName = string.Empty;
        /// <summary>
        /// Volatile because timer callbacks read it on pool threads while StopTask writes it from
        /// another thread.
        /// </summary>
        protected volatile bool _stopped;

        /// <summary>
        /// Static and locked on itself. It maps a dossier key to the sequence numbers already
        /// reported as failed, so UpdateSubmissions does not log the same invalid submission on
        /// every pass.
        /// </summary>
        private static Dictionary<long, List<string>> _failLogSequences = new Dictionary<long, List<string>>();

        /// <summary>
        /// Keyed by dossier name plus "\" plus sequence number. The value counts how many failing
        /// passes have been skipped silently before the failure gets reported.
        /// </summary>
        private Dictionary<string, int> MaxTryFailSubmisson = new Dictionary<string, int>();

		public DiscoveryBase(JobSettingsConfiguration jobSettingsConfiguration) : base(jobSettingsConfiguration) 
		{
            EnableRepositoryWatchers = JobSettings.GetAdditionConfig<bool>("enableRepositoryWatchers", false);
		}

		/// <summary>
		/// Arms the timers on the first call, and re-arms them when resuming after StopTask. If it
		/// is called again while already running, the existing timers are left alone.
		/// </summary>
		public override void ProccessTask()
		{
            // Captures whether StopTask ran before this call. In that case the timer fields are
            // non-null but stopped, so new timers must be created despite the null checks.
            var resumed = _stopped;
            _stopped = false;
            if (EnableRepositoryWatchers && (_watcherTimer == null || resumed))
            {
                _log.Info("ProccessTask: starting process watcher.");

                _watcherTimer = new System.Timers.Timer(JobSettings.TimeInterval);
                _watcherTimer.Elapsed += new ElapsedEventHandler(OnProcessWatcher);
                _watcherTimer.AutoReset = false;
                _watcherTimer.Enabled = true;
                _watcherTimer.Start();
            }

            if (_docoverTimer == null || resumed)
            {
                _log.Info("ProccessTask: starting process discovery.");

                _docoverTimer = new System.Timers.Timer(JobSettings.TimeInterval);
                _docoverTimer.Elapsed += new ElapsedEventHandler(OnProcessDiscovery);
                _docoverTimer.AutoReset = false;
                _docoverTimer.Enabled = true;
                _docoverTimer.Start();
            }
		}

        /// <summary>
        /// Creates a zero entry for an unseen key. SetMaxTryFailSubmisson only updates keys that
        /// already exist, so this must be called first.
        /// </summary>
        public int GetMaxTryFailSubmisson(string submission)
        {
            if (!MaxTryFailSubmisson.ContainsKey(submission))
            {
                MaxTryFailSubmisson[submission] = 0;
            }

            return MaxTryFailSubmisson[submission];
        }

        /// <summary>
        /// Does nothing for a key that GetMaxTryFailSubmisson has not created yet.
        /// </summary>
        public void SetMaxTryFailSubmisson(string submission, int maxTryFail)
        {
            if (MaxTryFailSubmisson.ContainsKey(submission))
            {
                MaxTryFailSubmisson[submission] = maxTryFail;
            }
        }

        private void RemoveFailMaxTrySubmission(string key)
        {
            if (MaxTryFailSubmisson.ContainsKey(key))
            {
                MaxTryFailSubmisson.Remove(key);
            }
        }

        /// <summary>
        /// Timer callback for discovery. The agent runs only when its type name sits at position 0
        /// or 1 of DiscoveryQueues, so at most two agent types run discovery at once.
        /// </summary>
        void OnProcessDiscovery(object sender, System.Timers.ElapsedEventArgs args)
		{
			try
			{
                // Stopping the one-shot timer first keeps this tick from firing again while the
                // pass runs; the finally block arms a fresh timer instead.
                StopTimer(_docoverTimer);
			    var agentType = this.GetType().Name;
			    var indexOfAgents = int.MaxValue;

			    lock (DiscoveryQueues)
			    {
                    indexOfAgents = DiscoveryQueues.IndexOf(agentType);
			        // Example: with the queue [A, B, C], A and B run now. C's entry stays in
			        // place, so C moves up and runs on a later tick once A or B removes its own
			        // entry.
			        if (indexOfAgents < 0)
			        {
                        DiscoveryQueues.Add(agentType);
			            indexOfAgents = DiscoveryQueues.IndexOf(agentType);
			        }
			    }

				if (indexOfAgents <= 1)
				{
                    try
				    {
                        // Runs before every discovery pass, but only when this agent is allowed to
                        // run.
                        FixUnFinishedJobs();

				        _log.Info("Processing Discover in Agent " + agentType);
                        
					    ProcessDiscovery();
				    }
				    finally
				    {
				        // The entry is removed even when the pass throws, so a failing agent does
				        // not keep its slot in the queue.
				        lock (DiscoveryQueues)
				        {
                            DiscoveryQueues.Remove(agentType);
				        }
				    }
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
            finally
            {
                // Re-arms only if StopTask has not been called. A stop requested during a pass
                // therefore takes effect once the pass ends.
                if (!_stopped)
                {
                    _docoverTimer = new System.Timers.Timer(JobSettings.TimeInterval);
                    _docoverTimer.Elapsed += new ElapsedEventHandler(OnProcessDiscovery);
                    _docoverTimer.AutoReset = false;
                    _docoverTimer.Enabled = true;
                    _docoverTimer.Start();
                }
            }

		}

        void OnProcessWatcher(object sender, System.Timers.ElapsedEventArgs args)
        {
            try
            {
                StopTimer(_watcherTimer);
                var agentType = this.GetType().Name;
                var indexOfAgents = int.MaxValue;

                // When a subclass turns queue mode off, the watcher runs on every tick and never
                // touches WatcherQueues.
                if (!RunningInQueueMode)
                {
                    _log.Info("Processing Watcher in Agent " + agentType);
                    ProcessWatcher();
                    return;
                }

                lock (WatcherQueues)
                {
                    indexOfAgents = WatcherQueues.IndexOf(agentType);
                    if (indexOfAgents < 0)
                    {
                        WatcherQueues.Add(agentType);
                        indexOfAgents = WatcherQueues.IndexOf(agentType);
                    }
                }

                // Same two-slot rule as discovery, but counted over WatcherQueues, which is a
                // separate list.
                if (indexOfAgents <= 1)
                {
                    try
                    {
                        _log.Info("Processing Watcher in Agent " + agentType);
                        ProcessWatcher();
                    }
                    finally
                    {
                        lock (WatcherQueues)
                        {
                            WatcherQueues.Remove(agentType);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            finally
            {
                if (!_stopped)
                {
                    _watcherTimer = new System.Timers.Timer(JobSettings.TimeInterval);
                    _watcherTimer.Elapsed += new ElapsedEventHandler(OnProcessWatcher);
                    _watcherTimer.AutoReset = false;
                    _watcherTimer.Enabled = true;
                    _watcherTimer.Start();
                }
            }
        }

		/// <summary>
		/// Sets _stopped before stopping the timers, so a callback that is already running will not
		/// re-arm. Any exception is logged and not rethrown.
		/// </summary>
		public override void StopTask()
        {
            try
            {
                _log.Info("Stop Viewer Job Service " + JobType);
                _stopped = true;
                if (_docoverTimer != null)
                {
                    StopTimer(_docoverTimer);
                }

                if (_watcherTimer != null)
                {
                    StopTimer(_watcherTimer);
                }

                // Asks the administration service to reset the repositories and connections marked
                // as updating by this machine.
                DIContainerAccess.Instance.ResolveFunc<IAdministrationService>(e => e.ResetRepositoriesAndConnectionsUpdatingBy(MachineName));
            }
            catch (Exception ex)
            {
                _log.Error("Error when stopping the job service " + JobType + ". Error message: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the sequence at most once per dossier, creating the dossier's list on first use.
        /// </summary>
        public void AddFailLogSubmission(long dossierKey, string sequenceNumber)
        {
            lock (_failLogSequences)
            {
                if (!_failLogSequences.ContainsKey(dossierKey))
                {
                    _failLogSequences.Add(dossierKey, new List<string>());
                }

                var sequences = _failLogSequences[dossierKey];
                if (!sequences.Any(s => s.Equals(sequenceNumber)))
                {
                    sequences.Add(sequenceNumber);
                }
            }
        }

        /// <summary>
        /// Removing an unknown dossier or sequence has no effect.
        /// </summary>
        public void RemoveFailLogSubmmision(long dossierKey, string sequenceNumber)
        {
            lock (_failLogSequences)
            {
                if (_failLogSequences.ContainsKey(dossierKey))
                {
                    var sequences = _failLogSequences[dossierKey];
                    if (sequences.Any(s => s.Equals(sequenceNumber)))
                    {
                        sequences.Remove(sequenceNumber);
                    }
                }
            }
        }

        /// <summary>
        /// UpdateSubmissions uses this to skip reporting a failure that is already recorded.
        /// </summary>
        public bool CheckExistFailSeqquenceLog(long dossierKey, string sequenceNumber)
        {
            lock (_failLogSequences)
            {
                if (!_failLogSequences.ContainsKey(dossierKey))
                {
                    return false;
                }

                var sequences = _failLogSequences[dossierKey];
                return sequences.Any(s => s.Equals(sequenceNumber));
            }
        }

        /// <summary>
        /// Splits an index file path into the parent folder, the dossier folder and the sequence
        /// folder. Outputs stay empty when no pattern applies or the match fails. Example:
        /// "C:\repo\DossierA\0003\index.xml" gives dossierPath "C:\repo\", dossierName "DossierA",
        /// seqNumber "0003". The greedy ParentPath group backtracks until what follows is exactly
        /// "\&lt;digits&gt;\index".
        /// </summary>
        public void ExtractSubmissionInfo(string indexFile, out string dossierPath, out string dossierName, out string seqNumber)
        {
            Regex regex = null;
            dossierName = string.Empty;
            seqNumber = string.Empty;
            dossierPath = string.Empty;

            // eCTD and EAEU sequence folders must be exactly four digits, while the submissionunit
            // pattern accepts any run of digits. The EAEU pattern is built from the configured
            // file name without its extension.
            if (indexFile.EndsWith(INDEX_XML) || indexFile.EndsWith("index"))
                regex = new Regex(@"(?<ParentPath>.*\\+)?(?<Dossier>.*)\\(?<Sequence>\d{4})\\index");
            else if (indexFile.EndsWith(INDEX_ECTD4_XML) || indexFile.EndsWith("submissionunit"))
                regex = new Regex(@"(?<ParentPath>.*\\+)?(?<Dossier>.*)\\(?<Sequence>\d+)\\submissionunit");
            else if (indexFile.EndsWith(EAEUIndexFilename) || indexFile.EndsWith(Path.GetFileNameWithoutExtension(EAEUIndexFilename)))
                regex = new Regex(@"(?<ParentPath>.*\\+)?(?<Dossier>.*)\\(?<Sequence>\d{4})\\" + @Path.GetFileNameWithoutExtension(EAEUIndexFilename));


            if (regex != null)
            {
                var match = regex.Match(indexFile);
                if (match.Success)
                {
                    dossierPath = match.Groups["ParentPath"].Value;
                    dossierName = match.Groups["Dossier"].Value;
                    seqNumber = match.Groups["Sequence"].Value;
                }
            }
        }

        /// <summary>
        /// Records the sequence in the fail log first, which makes later UpdateSubmissions passes
        /// skip it. It then writes the caching job and a failed-submission entry whose reason code
        /// depends on ErrorCode. For an error code not listed, only the fail log and the job are
        /// written, and nothing is logged.
        /// </summary>
        protected void AddReportAndLogSubmissionInvalid(CachingJob job, Dossier ectdDossier, Submission sub)
        {
            AddFailLogSubmission(ectdDossier.DossierKey, sub.SequenceNumber);
            BusinessLogger.AddCachingJob(job);
            string message = string.Empty;
            

            if (sub.ErrorCode == (int)XmlValidationError.CanNotReadXml)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, "InvalidXml", "", "", "", "");
                message = string.Format("The submission {0} (Dossier: {1}; Dossier stage: Archive) is invalid XML ", sub.SequenceNumber, ectdDossier.Name);
            }
            else if (sub.ErrorCode == (int)XmlValidationError.CanNotReadXmlRegion)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, "InvalidXml", "", "", "", "");
                message = string.Format("Can't read M1 node/Region.xml for dossier '{0}' submission  '{1}'.", ectdDossier.Name, sub.SequenceNumber);
            }
            else if (sub.ErrorCode == (int)XmlValidationError.DtdNotSupported)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, "DtdNotSupportXml", "", "", "", "");
                message = string.Format("Unable to register sequence  '{1}' of the dossier '{0}' due to an Unsupported DTD.", ectdDossier.Name, sub.SequenceNumber);
            }
            else if (sub.ErrorCode == (int)XmlValidationError.InvalidSequenceNumber)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, "InvalidSeqNumber", "", "", "", "");
                message = string.Format("The sequence number: {1} (Dossier: {0}; Dossier stage: Archive) in the XML backbone file is not matched with the physical folder ", ectdDossier.Name, sub.SequenceNumber);
            }
            else if (sub.ErrorCode == (int)CachingError.BusinessLogicErrors)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, "Create", "", "", "", "");
                message = string.Format("There is an error during process sequence number: {1} of the dossier: {0}; See the log file for details", ectdDossier.Name, sub.SequenceNumber);
            }
            else if (sub.ErrorCode == (int)CachingError.DossierNameContainsSpecialChars)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, "ContainsSpecialChars", "", "", "", "");
                message = string.Format("Unable to register sequence  '{1}' of the dossier '{0}' due to dossier name contains special charaters.", ectdDossier.Name, sub.SequenceNumber);
            }

            if (!string.IsNullOrEmpty(message))
            {
                _log.Error(message);
            }
        }
        
        /// <summary>
        /// Inserts every valid submission of an eCTD dossier into the database. Returns true if at
        /// least one insert ran. It returns false when the DMS dossier is not an EctdApplication,
        /// when dbDossier is null, or when any exception occurs, even if earlier inserts succeeded.
        /// </summary>
        protected bool InsertSubmissions(Dossier dmsDossier, Dossier dbDossier, CachingJob job, int MaxTryFailByConfig = 0)
        {
            var added = false;
            if (dmsDossier is EctdApplication && dbDossier != null)
            {
                try
                {
                    _log.InfoFormat("Start inserting all submissions of '{0} - {1}' dossier.", dbDossier.Stage, dbDossier.Name);

                    var ectdApplication = dmsDossier as EctdApplication;

                    foreach (var sub in ectdApplication.Submissions.Values)
                    {
                        if (sub.ErrorCode != 0)
                        {
                            // Retry example with MaxTryFailByConfig = 2: the counter goes 0→1, 1→2
                            // and 2→3 over three silent skips. On the fourth failing pass 3 > 2,
                            // so the failure is reported. A value of 0 reports on the first
                            // failure.
                            if (MaxTryFailByConfig > 0)
                            {
                                var key = dbDossier.Name + "\\" + sub.SequenceNumber;
                                var maxTryFail = GetMaxTryFailSubmisson(key);
                                if (maxTryFail <= MaxTryFailByConfig)
                                {
                                    maxTryFail = maxTryFail + 1;
                                    SetMaxTryFailSubmisson(key, maxTryFail);
                                    continue;
                                }
                            }
                            AddReportAndLogSubmissionInvalid(job, dbDossier, sub);
                            var msg = string.Empty;
                            if (sub.ErrorCode == (int)XmlValidationError.CanNotReadXml)
                            {
                                msg = string.Format("The submission {0} (Dossier: {1}; Dossier stage: Archive) is invalid XML file", sub.SequenceNumber, dbDossier.Name);
                            }
                            else if (sub.ErrorCode == (int)XmlValidationError.InvalidSequenceNumber)
                            {
                                msg = string.Format("The sequence number: {1} (Dossier: {0}; Dossier stage: Archive) is invalid in XML file", dbDossier.Name, sub.SequenceNumber);
                            }
                            _log.Error(msg);
                            continue;
                        }

                        // Submissions are linked to the database dossier key before insertion.
                        sub.DossierKey = dbDossier.DossierKey;

                        if (dbDossier.Stage == DossierStage.Archive)
                        {
                            JobDossierManager.InsertArchivedSubmission(sub, ectdApplication, dbDossier.Repository, job, "Create");
                            // A successful archived insert clears the retry counter, so a later
                            // failure starts counting from zero.
                            RemoveFailMaxTrySubmission(dbDossier.Name + "\\" + sub.SequenceNumber);
                            added = true;

                        }
                        else if (dbDossier.Stage == DossierStage.InProgress)
                        {
                            // In-progress dossiers skip TapeBackup submissions and take the
                            // application name and connection key from the dossiers.
                            if (sub.GroupedSubmissionType != GroupedSubmissionType.TapeBackup)
                            {   
                                sub.ApplicationName = ectdApplication.Name;
                                sub.ConnectionKey = dbDossier.ConnectionKey;
                                JobDossierManager.InsertInprogressSubmission(sub, ectdApplication, dbDossier.Connection, job, "Create");
                                added = true;
                            }
                        }

                    }

                    _log.InfoFormat("End inserting all submissions of '{0} - {1}' dossier.", dbDossier.Stage, dbDossier.Name);
                }
                catch (Exception ex)
                {
                    added = false;
                    _log.ErrorFormat("Failed to insert Submissions of Dossier '{0}'. Error message: '{1}'", dmsDossier.Name, ex.Message);
                }
            }

            return added;
        }

        /// <summary>
        /// Reconciles the DMS submissions with the database ones. dbEctdApplication.Submissions
        /// serves as a working set: each DMS submission that is matched, skipped or failed is
        /// removed from it. Whatever is left at the end exists only in the database and gets
        /// deleted for archived dossiers. The passed-in database dossier's collection is changed in
        /// the process. Returns true when an archived submission was inserted or a leftover was
        /// deleted; in-progress inserts and metadata updates do not set it.
        /// </summary>
        protected bool UpdateSubmissions(Dossier dmsDossier, Dossier dbDossier, CachingJob job, int MaxTryFailByConfig = 0)
        {
            var modified = false;
            if (dmsDossier is EctdApplication && dbDossier is EctdApplication)
            {
                _log.InfoFormat("Start updating new or modified submission of '{0}' dossier.", dmsDossier.Name);

                var ectdApplication = dmsDossier as EctdApplication;
                var dbEctdApplication = dbDossier as EctdApplication;
                // An empty collection is taken to mean it has not been loaded, so it is filled
                // from the database before matching.
                if (dbEctdApplication.Submissions.Count <= 0)
                {
                    FillSubmissionsToDossier(dbEctdApplication);
                }

                foreach (var sub in ectdApplication.Submissions.Values)
                {
                    if (dbEctdApplication.Submissions.ContainsKey(sub.SequenceNumber))
                    {
                        var dbSub = dbEctdApplication.Submissions[sub.SequenceNumber];

                        // An inactive database submission is dropped from the working set so that
                        // the cleanup loop below does not delete it, and it is not updated.
                        if (dbSub.Inactive)
                        {
                            if (dbEctdApplication.Submissions.ContainsKey(sub.SequenceNumber))
                                dbEctdApplication.Submissions.Remove(sub.SequenceNumber);
                            continue;
                        }

                        // && binds tighter than ||, so this reads: (newer than both the cached and
                        // the stored modified date) OR the index object id differs OR the regional
                        // object id differs, with ids compared case-insensitively. A changed id
                        // alone triggers the update even when the dates are older.
                        if (sub.LastModifiedDate > dbSub.LastCachedDate &&
                            sub.LastModifiedDate > dbSub.LastModifiedDate
                            || String.Compare(dbSub.IndexObjectId, sub.IndexObjectId, true) != 0
                            || String.Compare(dbSub.RegionalObjectId, sub.RegionalObjectId, true) != 0)
                        {
                            _log.InfoFormat($@"Update LastModifiedDate of submission *{sub.SequenceNumber}*
								- dossier *{dbEctdApplication.Name}* - sub last modified: *{sub.LastModifiedDate}*
								- db last modified: *{dbSub.LastModifiedDate}* - sub index: *{sub.IndexObjectId}*
								- db index: *{dbSub.IndexObjectId}* - sub regional: *{sub.RegionalObjectId}*
								- db regional: *{dbSub.RegionalObjectId}* - db cached date: *{dbSub.LastCachedDate}*");

                            // The new values are copied onto dbSub before validation. A submission
                            // that then fails validation keeps these values in memory but is not
                            // written.
                            dbSub.LastModifiedDate = sub.LastModifiedDate;
                            dbSub.RegionalObjectId = sub.RegionalObjectId;
                            dbSub.IndexObjectId = sub.IndexObjectId;
                            var values = 0;

                            // The stored submission's own dossier type takes precedence over the
                            // application's, and is used to pick the manager that rebuilds the
                            // submission.
                            var dossierType = !string.IsNullOrEmpty(dbSub.DossierType) ? dbSub.DossierType : ectdApplication.DossierType;
                            var newSub = GetEctdManagerBusiness(ectdApplication.Region, dossierType).BuildSubmission(sub, ectdApplication);

                            sub.ErrorCode = (int)JobDossierManager.ValidateSubmission(newSub, ectdApplication, false);
                            if (sub.ErrorCode != 0)
                            {
                                if (MaxTryFailByConfig > 0)
                                {
                                    var key = dbDossier.Name + "\\" + sub.SequenceNumber;
                                    var maxTryFail = GetMaxTryFailSubmisson(key);
                                    if (maxTryFail <= MaxTryFailByConfig)
                                    {
                                        maxTryFail = maxTryFail + 1;
                                        SetMaxTryFailSubmisson(key, maxTryFail);
                                        // Removing it from the working set during a silent retry
                                        // keeps the cleanup loop from deleting a submission that
                                        // still exists in the DMS.
                                        dbEctdApplication.Submissions.Remove(sub.SequenceNumber);
                                        continue;
                                    }
                                }

                                if (dbEctdApplication.Submissions.ContainsKey(sub.SequenceNumber))
                                    dbEctdApplication.Submissions.Remove(sub.SequenceNumber);

                                if (!CheckExistFailSeqquenceLog(dbDossier.DossierKey, sub.SequenceNumber))
                                {
                                    AddReportAndLogSubmissionInvalid(job, dbDossier, sub);
                                }
                                continue;
                            }

                            BusinessLogger.AddCachingJob(job);
                            // Chooses which update to run based on whether both object ids are
                            // present on dbSub.
                            if (!string.IsNullOrEmpty(dbSub.RegionalObjectId) && !string.IsNullOrEmpty(dbSub.IndexObjectId))
                            {
                                values = JobDossierManager.UpdateSubmissionLastModifiedDateAndRegionalObjectId(dbSub);
                            }
                            else
                            {
                                values = JobDossierManager.UpdateSubmissionLastModifiedDate(dbSub);
                            }

                            // A positive return value is treated as success: the failure markers
                            // for this sequence are cleared and the modification is logged as
                            // completed.
                            if (values > 0)
                            {
                                BusinessLogger.AddCachingLogSubmissionCompleted(ectdApplication, dbSub, job.Id, "Modify");
                                RemoveFailLogSubmmision(dbDossier.DossierKey, sub.SequenceNumber);
                                RemoveFailMaxTrySubmission(dbDossier.Name + "\\" + sub.SequenceNumber);
                            }
                            else
                            {
                                BusinessLogger.AddCachingLogSubmissionFailed(ectdApplication, dbSub, job.Id, "Modify", "", "", "", "");
                            }
                        }

                        // Reached for every existing submission that was not inactive and did not
                        // fail validation, whether it changed or not.
                        dbEctdApplication.Submissions.Remove(sub.SequenceNumber);
                        continue;
                    }

                    _log.InfoFormat("Insert new submission {0} - dossier {1}", sub.SequenceNumber, dbEctdApplication.Name);
                    sub.DossierKey = dbDossier.DossierKey;

                    // New submissions of an archived dossier are built and validated before
                    // insert. New in-progress submissions are inserted without validation unless
                    // they are TapeBackup.
                    if (dbDossier.Stage == DossierStage.Archive)
                    {
                        var submission = GetEctdManagerBusiness(ectdApplication.Region, ectdApplication.DossierType).BuildSubmission(sub, ectdApplication);

                        sub.ErrorCode = (int)JobDossierManager.ValidateSubmission(submission, ectdApplication, false);
                        if (sub.ErrorCode != 0)
                        {
                            if (MaxTryFailByConfig > 0)
                            {
                                var key = dbDossier.Name + "\\" + sub.SequenceNumber;
                                var maxTryFail = GetMaxTryFailSubmisson(key);
                                if (maxTryFail <= MaxTryFailByConfig)
                                {
                                    maxTryFail = maxTryFail + 1;
                                    SetMaxTryFailSubmisson(key, maxTryFail);
                                    continue;
                                }
                            }

                            if (dbEctdApplication.Submissions.ContainsKey(sub.SequenceNumber))
                                dbEctdApplication.Submissions.Remove(sub.SequenceNumber);

                            if (!CheckExistFailSeqquenceLog(dbDossier.DossierKey, sub.SequenceNumber))
                            {
                                BusinessLogger.AddCachingJob(job);
                                AddReportAndLogSubmissionInvalid(job, dbDossier, sub);
                            }
                        }
                        else
                        {
                            BusinessLogger.AddCachingJob(job);

                            JobDossierManager.InsertArchivedSubmission(sub, ectdApplication, dbDossier.Repository, job, "Create");
                            RemoveFailMaxTrySubmission(dbDossier.Name + "\\" + sub.SequenceNumber);
                            modified = true;
                        }                       
                    }
                    else
                    {
                        if (sub.GroupedSubmissionType != GroupedSubmissionType.TapeBackup)
                        {
                            sub.ApplicationName = ectdApplication.Name;
                            sub.ConnectionKey = dbDossier.ConnectionKey;
                            JobDossierManager.InsertInprogressSubmission(sub, ectdApplication, dbDossier.Connection, job, "Create");
                        }
                    }
                }

                // Leftovers are database submissions with no DMS counterpart. For archived
                // dossiers, each active one has its cache cleaned, is deleted, and has its user
                // privileges revoked. TapeBackup entries are always kept.
                foreach (var submission in dbEctdApplication.Submissions.Values)
                {
                    if (submission.GroupedSubmissionType == GroupedSubmissionType.TapeBackup)
                    {
                        continue;
                    }

                    if (dbDossier.Stage == DossierStage.Archive && !submission.Inactive)
                    {
                        JobDossierManager.CleanSubmissionCache(dbEctdApplication, submission);
                        JobDossierManager.DeleteSubmission(submission, dbEctdApplication, job.JobType, false);
                        DIContainerAccess.Instance.ResolveFunc<IUserManagementService>(e => e.RevokeSubmissionPrivileges(submission));
                        modified = true;
                    }
                }

                _log.InfoFormat("END updating new or modified submission of '{0}' dossier.", dmsDossier.Name);
            }

            return modified;
        }

        /// <summary>
        /// Replaces the dossier's submission dictionary with one built from the database, keyed by
        /// sequence number. If two rows share a sequence number, the last one wins.
        /// </summary>
        protected void FillSubmissionsToDossier(EctdApplication dbEctApplication)
        {
            _log.InfoFormat("Fill submission data into eCTD '{0}' dossier from database.", dbEctApplication.Name);

            var segments = new Dictionary<string, Submission>();

            foreach (var sub in JobDossierManager.GetAllSubmissionsInfo(dbEctApplication))
            {
                segments[sub.SequenceNumber] = sub;
            }

            dbEctApplication.Submissions = segments;
        }

        /// <summary>
        /// Deletes each given database dossier and its submissions under a caching job that is
        /// marked completed afterwards. TMF dossiers and inactive dossiers are skipped. When
        /// watchers are enabled and this is not the first run, every type other than "Non-eCTD" is
        /// skipped as well.
        /// </summary>
        protected void ProccessDeleteDossiers(Dictionary<string, Dossier> dbDossiers, bool isFirstTimeRunning, JobType jobType)
        {
            foreach (string name in dbDossiers.Keys)
            {
                var dbDossier = dbDossiers[name];

                if (dbDossier.DossierType == "TMF")
                    continue;

                if (dbDossier.DossierType != "Non-eCTD" && !isFirstTimeRunning && EnableRepositoryWatchers)
                    continue;

                if (dbDossier.Inactive)
                {
                    _log.Debug("Skip deleting inactive dossier: " + dbDossier.Name + " in " + dbDossier.ArchiveLocation);
                    continue;
                }

                _log.Debug("Processing delete dossier: " + dbDossier.Name + " in " + dbDossier.ArchiveLocation);

                var job = BusinessLogger.CreateCachingJob(dbDossier, MachineName, jobType, false);
                BusinessLogger.AddCachingJob(job);
                JobDossierManager.DeleteAllSubmissions(dbDossier.Repository, dbDossier.Name, jobType);
                JobDossierManager.DeleteDossierByAgent(dbDossier, job.Id);
                BusinessLogger.UpdateCachingJob(job.Id, JobStatus.Completed);
            }

            // The caller's dictionary is emptied, including the dossiers that were skipped.
            dbDossiers.Clear();
        }

        /// <summary>
        /// Resolves the eCTD manager registered under the name formed by the upper-cased region,
        /// the sentence-cased dossier type and "Manager". It first builds the ACL access object
        /// (constructor argument false) and the granted-object business that the manager takes
        /// along with AgentUser.
        /// </summary>
        protected IEctdManagerBusiness GetEctdManagerBusiness(string regionName, string ectdType)
        {
            var aclEntryDBAccess =  DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface.IAclEntryDBAccess>(new List<object> { false });
            var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.Interface.IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + StringHelper.ToSentenceCase(ectdType) + "Manager", new List<object> { grantedObjectBusiness, AgentUser });
        }

        public abstract void ProcessDiscovery();
        public abstract void ProcessWatcher();

        /// <summary>
        /// Defaults to true. A subclass can override it to false so that its watcher bypasses the
        /// shared queue.
        /// </summary>
        protected virtual bool RunningInQueueMode
        {
            get { return true; }
        }
    }
}
