/*
 * Scans DMS archive repositories of the subclass's ArchiveType, finds dossiers in their folder
 * trees and keeps the database in step: new folders are inserted, known dossiers are refreshed,
 * and database dossiers not found again are passed on for deletion. ProccessTask checks the
 * license and arms a one-shot timer that runs ProcessUpdateCorrespondence and re-arms itself until
 * the task stops. ProcessDiscovery may refresh one most-recently-used dossier first, then purges
 * deleted repositories and walks each active one through ProcesssArchiveDossier and the recursive
 * DiscoverArchiveDossier, which share DBDossiers, failDossiers and _folderReadFailed as per-scan
 * state. A repository's UpdatingBy marker claims it for this machine during a scan. Repositories
 * that finished a scan are remembered, so later passes skip full scans of watched eCTD
 * repositories.
 */
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Agents.Discovery.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    /// <summary>
    /// Subclasses supply ArchiveType and ProcessWatcher. Settings are read once in the constructor.
    /// All other state lives for the life of the instance and is reused across discovery passes.
    /// </summary>
    public abstract class ArchiveDiscoveryBase : DiscoveryBase, IDiscoveryAgent
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ArchiveDiscoveryBase));
        /// <summary>
        /// From the "priorityMRU" setting; when true, each ProcessDiscovery pass first refreshes
        /// one most-recently-used dossier through ProcessMRUDossier.
        /// </summary>
        private bool _priorityMRU = false;
        /// <summary>
        /// From "skipDiscoverArchivedSubmissions"; when true, known eCTD dossiers are read with the
        /// partial reader, which takes _maxSkipFaiArchivedSubmission, instead of the full one.
        /// </summary>
        private bool _skipDiscoverArchivedSubmissions = false;
        private List<string> _noneCTDRepositories = new List<string>();

        /// <summary>
        /// Keyed by dossier name and looked up by DMS folder name. The dictionary is replaced at
        /// the start of every repository scan, so it only ever holds one repository's dossiers.
        /// </summary>
        protected Dictionary<string, Dossier> DBDossiers = new Dictionary<string, Dossier>();
        /// <summary>
        /// Maps a folder's full path to its folder name. An entry is added whenever ProcessDossier
        /// returns false for that folder, and this class never removes one.
        /// </summary>
        protected Dictionary<string, string> failDossiers = new Dictionary<string, string>();
        /// <summary>
        /// Set by any exception caught in DiscoverArchiveDossier and reset at the start of each
        /// repository scan; while true, the deletion step for that repository is skipped.
        /// </summary>
        private bool _folderReadFailed = false;

        /// <summary>
        /// Repositories whose scan has run at least once, compared by Key. IsFirstTimeDiscovery
        /// stays true for a repository until it is added here.
        /// </summary>
        private List<ArchiveRepository> _firstTimeProccessedRepositories = new List<ArchiveRepository>();
        /// <summary>
        /// DossierKeys of MRU dossiers whose repository or connection was found deleted, so later
        /// MRU picks pass over them.
        /// </summary>
        private Collection<long> _excludedDossierKeys = new Collection<long>();

        /// <summary>
        /// Archive names from the comma-separated "noneWatcherRepositories" setting, matched
        /// case-insensitively. These repositories keep full scans and the full dossier reader even
        /// when repository watchers are enabled.
        /// </summary>
        protected List<string> NoneWatcherRepositories = new List<string>();
        /// <summary>
        /// From "maxSkipFaiArchivedSubmission", default 2; passed only to the partial eCTD reader.
        /// </summary>
        private int _maxSkipFaiArchivedSubmission = 2;
        /// <summary>
        /// Repository Key to "eCTD" or "Non-eCTD", filled while dossiers are discovered. Finding an
        /// eCTD-family dossier always writes "eCTD", while "Non-eCTD" is only written when no entry
        /// exists, so a repository once marked "eCTD" keeps that mark for the instance.
        /// </summary>
        private Dictionary<int, string> repoTypes = new Dictionary<int, string>();
        /// <summary>
        /// InitialData rethrows any settings error, so a bad configuration makes construction
        /// itself fail.
        /// </summary>
        public ArchiveDiscoveryBase(JobSettingsConfiguration jobSettingsConfiguration)
            : base(jobSettingsConfiguration)
        {
            InitialData();
        }
        #region Implement Abstract function
        /// <summary>
        /// Selects which repositories are fetched, which license check applies and how DMS access
        /// is tested.
        /// </summary>
        public abstract string ArchiveType { get; }
        public abstract void ProcessWatcher(ArchiveRepository repo);
        #endregion

        #region DiscoveryMRUTaskImp
        /// <summary>
        /// True until AddRepositoryToCheckedList records this repository's Key.
        /// RemoveRepositoryFromCheckedList makes it true again, which brings back full scans and
        /// the full dossier reader.
        /// </summary>
        public bool IsFirstTimeDiscovery(ArchiveRepository repo)
        {
            return _firstTimeProccessedRepositories.FirstOrDefault(rep => rep.Key == repo.Key) == null;
        }

        /// <summary>
        /// One-shot timer. Each cycle builds a new instance rather than restarting the old one.
        /// </summary>
        Timer _updateCorrespondenceTimer = null;

        #endregion

        /// <summary>
        /// Example: a "noneWatcherRepositories" value of " RepoA,,RepoB " splits into " RepoA" and
        /// "RepoB " because empty entries are dropped, and trimming yields "RepoA" and "RepoB".
        /// </summary>
        private void InitialData()
        {
            try
            {
                _priorityMRU = JobSettings.GetAdditionConfig<bool>("priorityMRU", false);
                _skipDiscoverArchivedSubmissions = JobSettings.GetAdditionConfig<bool>("skipDiscoverArchivedSubmissions", false);
                var watchersStr = JobSettings.GetAdditionConfig<string>("noneWatcherRepositories", "");
                _maxSkipFaiArchivedSubmission = JobSettings.GetAdditionConfig<int>("maxSkipFaiArchivedSubmission", 2);
                if (!string.IsNullOrEmpty(watchersStr))
                {
                    NoneWatcherRepositories.AddRange(watchersStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList());
                }
                
            }
            catch (Exception ex)
            {
                _log.Error("Cannot initial Discovery Agent.", ex);
                throw;
            }
        }
        #region DirectoryTaskImp
        /// <summary>
        /// _stopped is read before base.ProccessTask runs, so resumed reflects whether the task was
        /// stopped when this call began. The correspondence timer is created when none exists yet
        /// or when resuming, and only when repository watchers are enabled.
        /// </summary>
        public override void ProccessTask()
        {
            if (!IsDmsTypeSupported(ArchiveType))
            {
                _log.Error("The license doesn't support " + ArchiveType + ". Please contact Administrator.");
                return;
            }
            var resumed = _stopped;
            base.ProccessTask();
			if ((_updateCorrespondenceTimer == null || resumed) && EnableRepositoryWatchers)
			{
				// The default interval is 1800000 ms, which is 30 minutes.
				var milliseconds = JobSettings.GetAdditionConfig<int>("CorrespondenceIntervalTime", 1800000);
				_updateCorrespondenceTimer = new Timer(milliseconds);
				_updateCorrespondenceTimer.Elapsed += OnProcessUpdateCorrespondence;
				// With AutoReset off the timer fires once. The handler re-arms it only after its
				// work ends, so two correspondence runs never overlap.
				_updateCorrespondenceTimer.AutoReset = false;
				_updateCorrespondenceTimer.Enabled = true;
				_updateCorrespondenceTimer.Start();
			}
        }

        /// <summary>
        /// Fetched through the administration service for this ArchiveType and the configured
        /// repository name.
        /// </summary>
        protected virtual List<ArchiveRepository> GetArchiveRepositories()
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<ArchiveRepository>>(e => e.GetArchiveRepositories(this.ArchiveType, this.JobSettings.RepostoryNameToMonitor, true));
        }

        /// <summary>
        /// A null or empty repository list ends the pass at once, before the MRU step.
        /// </summary>
        public override void ProcessDiscovery()
        {
            List<ArchiveRepository> repositories = GetArchiveRepositories();

            if (repositories == null || repositories.Count <= 0)
            {
                return;
            }

            //Start Job Dossier MRU
            if (_priorityMRU)
            {
                ProcessMRUDossier();
            }

            // Only repositories with Status 1 that are not deleted are scanned. Undeleted
            // repositories with any other status are neither scanned nor purged.
            List<ArchiveRepository> archivedReps = repositories.Where(rep => rep.Status == 1 && !rep.IsDeleted).ToList();
            var deletedReps = repositories.Where(rep => rep.IsDeleted).ToList();
            // Deleted repositories are purged before the scan of the active ones.
            ProcessDeletedArchiveRepository(deletedReps.ToList());
            ProcesssArchiveDossiers(archivedReps);
        }

        /// <summary>
        /// The timer is stopped first so it cannot fire again while this run is in progress. Errors
        /// are logged and swallowed, and the finally block re-arms a fresh timer unless the task
        /// was stopped or watchers are disabled.
        /// </summary>
        private void OnProcessUpdateCorrespondence(object sender, ElapsedEventArgs args)
        {
			try
			{
				StopTimer(_updateCorrespondenceTimer);
				ProcessUpdateCorrespondence();
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
			finally
			{
				if (EnableRepositoryWatchers && !_stopped)
				{
					var milliseconds = JobSettings.GetAdditionConfig<int>("CorrespondenceIntervalTime", 1800000);
					_updateCorrespondenceTimer = new Timer(milliseconds);
					_updateCorrespondenceTimer.Elapsed += OnProcessUpdateCorrespondence;
					_updateCorrespondenceTimer.AutoReset = false;
					_updateCorrespondenceTimer.Enabled = true;
					_updateCorrespondenceTimer.Start();
				}
			}
		}

        /// <summary>
        /// The base task is stopped before the timer. A handler that is already running checks
        /// _stopped in its finally block before re-arming.
        /// </summary>
        public override void StopTask()
        {
            base.StopTask();
            StopTimer(_updateCorrespondenceTimer);
        }

        /// <summary>
        /// Walks the active repositories and, for eCTD repositories that already finished a scan,
        /// records dossiers that have newly gained correspondence. A caching job is opened only for
        /// the first dossier whose flag changes, so repositories with no change leave no job
        /// behind.
        /// </summary>
        protected virtual void ProcessUpdateCorrespondence()
        {
            DmsCredential dmsCredential = this.GetDmsCredential();
            List<ArchiveRepository> repositories = GetArchiveRepositories();
            List<ArchiveRepository> archivedReps = repositories.Where(rep => rep.Status == 1 && !rep.IsDeleted).ToList();
            foreach (ArchiveRepository repo in archivedReps)
            {
                // A volume that cannot be accessed ends the whole run here, and the repositories
                // after it are not visited until the next timer cycle.
                if (!DmsAccessUtil.CanAccessVolume(dmsCredential, repo.ArchivePath, ArchiveType))
                {
                    _log.Error("Can't access to " + repo.ArchivePath + ". Please check the credential mapping for AgentAdmin account.");
                    return;
                }

                // The repository is skipped while another machine holds its UpdatingBy marker and
                // has touched it within the last five minutes.
                if (CanRegisterRepositoryUpdatingBy(repo.Key))
                {
                    // Only repositories that finished a first scan and have been seen holding eCTD
                    // dossiers are checked here.
                    if (!IsFirstTimeDiscovery(repo) && repoTypes.ContainsKey(repo.Key) && repoTypes[repo.Key]=="eCTD")
                    {
                        // -1 means no caching job has been opened yet for this repository.
                        long jobId = -1;
                        try
                        {
                            var dbDossiers = JobDossierManager.GetArchivedDossierListFromDB(repo);
                            foreach (var dossier in dbDossiers.Values)
                            {
                                // Dossiers already flagged are skipped, so this path only ever
                                // changes the flag from false to true.
                                if (dossier.HasCorrespondence)
                                {
                                    continue;
                                }                                

                                dossier.Repository = repo;
                                if (dossier.DossierType != EntityConsts.NONE_ECTD)
                                {
                                    // This check uses the overload that takes a user, passing
                                    // null, rather than the DMS folder overload used by
                                    // UpdateCorrespondence.
                                    var haveCorrespondence = JobDossierManager.HasCorrespondence(dossier as EctdApplication, (TrsVwrUser)null);
                                    if (haveCorrespondence != dossier.HasCorrespondence)
                                    {
                                        if (jobId < 0)
                                        {
                                            // The job row and the UpdatingBy claim are created
                                            // lazily on the first changed dossier, and the START
                                            // log line is written only then.
                                            jobId = BusinessLogger.AddCachingJobForRepository(repo.Key, DossierStage.Tracking, this.JobType, JobStatus.Running, this.MachineName);
                                            JobDossierManager.UpdateRepositoryUpdatingBy(repo.Key, MachineName);
                                            _log.InfoFormat("**START - Process eCTD Correspondences for repository '{0}'", repo.ArchivePath);
                                        }
                                        BusinessLogger.ExecuteActionInOneCacheJob(dossier, this.JobType, this.MachineName, e =>
                                        {
                                            dossier.HasCorrespondence = haveCorrespondence;
                                            dossier.LastCachingDate = DateTime.Now;
                                            try
                                            {
                                                this.JobDossierManager.UpdateDossier(dossier);
                                                BusinessLogger.AddCachingLogDossierCompleted(dossier, e.Id, "UpdateCorrespondence");
                                            }
                                            catch (Exception ex)
                                            {
                                                _log.ErrorFormat("There is an error during updating Correspondence information for '{0}' dossier. {1}", dossier.Name, ex);
                                                BusinessLogger.AddCachingLogDossierFailed(dossier, e.Id, "UpdateCorrespondence", ex.Message);
                                                // Rethrows after logging so the failure leaves the
                                                // action. It then reaches the outer catch, which
                                                // marks the job Completed_With_Error.
                                                throw ex;
                                            }
                                        });
                                    }
                                }                               
                            }
                            // Written even when no dossier changed and no START line was logged.
                            _log.InfoFormat("**END - Process eCTD Correspondences for repository '{0}'", repo.ArchivePath);
                        }
                        catch (Exception ex)
                        {
                            _log.Error("There is an error during processing updating correspondence for eCTD dosssiers.", ex);
                            // The job is marked Completed_With_Error here, and jobId is reset so
                            // the finally block does not overwrite that status with Successful.
                            if (jobId > 0)
                            {
                                BusinessLogger.AddCachingLogForMonitoringRepositoryFailed(jobId, repo, ex.Message);
                                BusinessLogger.UpdateCachingJob(jobId, JobStatus.Completed_With_Error);
                                jobId = -1;
                            }
                        }
                        finally
                        {
                            // Clears the UpdatingBy marker for every repository checked here,
                            // including those where no job was ever started.
                            JobDossierManager.UpdateRepositoryUpdatingBy(repo.Key, null);
                            if (jobId > 0)
                            {
                                BusinessLogger.UpdateCachingJob(jobId, JobStatus.Successful);
                            }
                        }
                    }
                }

                    
                
            }
        }

        /// <summary>
        /// Scans each active repository this machine may claim. A failed access check ends the loop
        /// for all repositories that follow, not just the current one.
        /// </summary>
        protected virtual void ProcesssArchiveDossiers(List<ArchiveRepository> archivedReps)
        {
            // An empty list ends the call here.
            if (archivedReps != null && archivedReps.Count == 0)
                return;

            DmsCredential dmsCredential = this.GetDmsCredential();

            foreach (ArchiveRepository rep in archivedReps)
            {
                if (CanRegisterRepositoryUpdatingBy(rep.Key))
                {
                    if (!DmsAccessUtil.CanAccessVolume(dmsCredential, rep.ArchivePath, ArchiveType) || !DmsAccessUtil.IsPathAccessible(rep.ArchivePath, dmsCredential, ArchiveType))
                    {
                        _log.Error("Can't access to " + rep.ArchivePath + ". Please check the credential mapping for AgentAdmin account.");
                        return;
                    }

                    // Example: with watchers enabled, repository "Main" scanned once before and
                    // marked "eCTD" is skipped and left to watcher handling. If "MAIN" is listed
                    // in noneWatcherRepositories, the case-insensitive match makes it scan fully
                    // again.
                    if (!IsFirstTimeDiscovery(rep) && EnableRepositoryWatchers && !NoneWatcherRepositories.Any(r => r.ToLower() == rep.ArchiveName.ToLower()) && repoTypes.ContainsKey(rep.Key) && repoTypes[rep.Key] == "eCTD")
                    {
                        continue;
                    }

                    ProcesssArchiveDossier(rep, dmsCredential);
                    // The repository counts as scanned whatever ProcesssArchiveDossier returned,
                    // so a failed scan still stops it being treated as first-time.
                    AddRepositoryToCheckedList(rep);

                }

            }
        }

        #region ProccessArchiveDossier
        /// <summary>
        /// Returns false on an access failure, a repository disabled mid-scan, an empty Cara root
        /// or an exception, and true otherwise. The UpdatingBy marker and a repository caching job
        /// bracket the scan, and the finally block releases the marker and marks the job Successful
        /// unless the catch reset jobId.
        /// </summary>
        public virtual bool ProcesssArchiveDossier(ArchiveRepository archivedRep, DmsCredential dmsCredential)
        {
            long jobId = -1;
            try
            {
                // Level 1 is the repository root's direct child folders.
                int searchLevel = 1;
                if (!DmsAccessUtil.CanAccessVolume(dmsCredential, archivedRep.ArchivePath, ArchiveType))
                {
                    _log.Error("Can't access to " + archivedRep.ArchivePath + ". Please check the credential mapping for AgentAdmin account.");
                    return false;
                }

                RegisterDiscoveryAgentName(archivedRep);
                jobId = AddCachingJobForRepository(archivedRep);

                // DBDossiers starts as every dossier in the database for this repository. Each
                // dossier found or deliberately skipped during the scan is removed, and whatever
                // is left is handed to ProccessDeleteDossiers as gone from the DMS, unless a
                // folder could not be read.
                DBDossiers = JobDossierManager.GetArchivedDossierListFromDB(archivedRep);
                // Cleared per repository so a read failure in an earlier repository does not block
                // deletions in this one.
                _folderReadFailed = false;

                // When the folder cannot be read, access is re-checked with the agent's own
                // credential, and the method returns false if the volume or path is not reachable.
                DmsFolder dmsFolder = DmsAccessUtil.GetInformationDmsFolder(archivedRep.ArchivePath, dmsCredential);
                if (dmsFolder != null)
                {
                    foreach (var childFolder in dmsFolder.ChildFolders)
                    {
                        // DiscoverArchiveDossier sets Status to Disabled once it sees the
                        // repository frozen. The repository is then dropped from the scanned list,
                        // so the next pass treats it as first-time.
                        if (archivedRep.Status == (int)RepositoryStatus.Disabled)
                        {
                            RemoveRepositoryFromCheckedList(archivedRep);
                            return false;
                        }

                        DiscoverArchiveDossier(archivedRep, dmsCredential, childFolder, searchLevel);
                    }
                }
                else
                {
                    DmsCredential dmsCredentialOfAgent = this.GetDmsCredential();
                    if (!DmsAccessUtil.CanAccessVolume(dmsCredentialOfAgent, archivedRep.ArchivePath, ArchiveType) || !DmsAccessUtil.IsPathAccessible(archivedRep.ArchivePath, dmsCredential, ArchiveType))
                    {
                        return false;
                    }
                }

                // A Cara repository with no child folders returns before the deletion step, so
                // none of its dossiers are deleted.
                if ((dmsFolder == null || (dmsFolder.ChildFolders == null || dmsFolder.ChildFolders.Count == 0))
                    && (archivedRep.ArchiveType == "Cara"))
                {                  
                    return false;
                }

                // Deletion is skipped when the scan was cancelled or a folder could not be read,
                // because DBDossiers would still hold dossiers that were never visited.
                if (archivedRep.Status != (int)RepositoryStatus.Disabled && !_folderReadFailed)
                {
                    // IsFirstTimeDiscovery is still true here on a first scan, because the caller
                    // adds the repository to the scanned list only after this method returns.
                    ProccessDeleteDossiers(DBDossiers, IsFirstTimeDiscovery(archivedRep), JobType);
                }

                
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                BusinessLogger.AddCachingLogForMonitoringRepositoryFailed(jobId, archivedRep, ex.Message);
                // jobId is reset so the finally block does not mark the failed job Successful.
                BusinessLogger.UpdateCachingJob(jobId, JobStatus.Completed_With_Error);
                jobId = -1;
                return false;
            }
            finally
            {
                // Releases the UpdatingBy marker on every exit path, including the early returns.
                UnRegisterDiscoveryAgentName(archivedRep);
                if (jobId > 0)
                {
                    BusinessLogger.UpdateCachingJob(jobId, JobStatus.Successful);
                }
            }

            return true;
        }

        /// <summary>
        /// Walks one folder. A name found in DBDossiers is refreshed as that dossier, while an
        /// unknown folder is read as a possible new dossier and, if none is found, its subfolders
        /// are tried one level deeper. Example with SearchingLevel 2: root children are level 1,
        /// grandchildren level 2, and level-3 folders return at once.
        /// </summary>
        public virtual void DiscoverArchiveDossier(ArchiveRepository archivedRep, DmsCredential dmsCredential, DmsFolder dmsFolder, int searchLevel, bool isManual = false)
        {
            try
            {
                // Recursion stops below the repository's SearchingLevel. Folders that failed once
                // are keyed by full path in failDossiers and are not tried again for the life of
                // this instance; their dossiers are kept, not taken as gone from the DMS.
                if (failDossiers.ContainsKey(dmsFolder.FullPath)) DBDossiers.Remove(dmsFolder.Name);
                if (searchLevel > archivedRep.SearchingLevel || archivedRep.Status == (int)RepositoryStatus.Disabled || failDossiers.ContainsKey(dmsFolder.FullPath))
                {
                    return;
                }

                // The repository status is re-read from the service for every folder, so a user
                // disabling it stops the walk within one folder. Setting Status on archivedRep
                // also halts the caller's loop over the root's children.
                if (CheckLastestStatusRepoIsFreeze(archivedRep))
                {
                    // cancel job by user
                    archivedRep.Status = (int)RepositoryStatus.Disabled;
                    return;
                }

                // Matching is by folder name alone, so folders with the same name at different
                // depths all map to the same database dossier.
                if (DBDossiers.ContainsKey(dmsFolder.Name))
                {
                    var dbDosser = DBDossiers[dmsFolder.Name];
                    Dossier dmsDossier = null;
                    // Inactive dossiers are removed from DBDossiers so they are neither refreshed
                    // nor treated as deleted.
                    if (dbDosser.Inactive)
                    {
                        _log.Debug("Skip updating inactive dossier: " + dbDosser.Name + ", path: " + dbDosser.ArchiveLocation);
                        DBDossiers.Remove(dmsFolder.Name);
                        return;
                    }

                    switch (dbDosser.DossierType)
                    {
                        case EntityConsts.ECTD:
                        case EntityConsts.ECTD4:
                        case EntityConsts.EAEU:
                            repoTypes[archivedRep.Key] = "eCTD";
                            // A cached eCTD dossier with no submissions gets them filled before
                            // the DMS dossier is read.
                            if (((EctdApplication)dbDosser).Submissions.Count <= 0)
                            {
                                this.FillSubmissionsToDossier((EctdApplication)dbDosser);
                            }

                            if (_skipDiscoverArchivedSubmissions)
                            {
                                try
                                {
                                    dmsDossier = JobDossierManager.GetPartialEctdArchivedDossierInformation(dbDosser, dmsFolder, archivedRep, _maxSkipFaiArchivedSubmission);
                                    // A null result removes the entry, so the dossier is kept in
                                    // the database without being updated.
                                    if (dmsDossier == null)
                                    {
                                        DBDossiers.Remove(dmsFolder.Name);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _log.ErrorFormat(" ### Cannot retrieve  dossier: {0} with exception: {1}", dmsFolder.Name, ex);
                                    DBDossiers.Remove(dmsFolder.Name);
                                }
                            }
                            else
                            {
                                try
                                {
                                    dmsDossier = JobDossierManager.GetFullEctdArchivedDossierInformation(dmsFolder, archivedRep, searchLevel, DiscoveryMode.Full, dbDosser as EctdApplication);
                                    if (dmsDossier == null)
                                    {
                                        DBDossiers.Remove(dmsFolder.Name);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _log.ErrorFormat(" ### Cannot retrieve {0} dossier: {1} with exception: {2}", dbDosser.Stage.ToString(), dbDosser.Name, ex);
                                    // Read errors also remove the entry, so a dossier that cannot
                                    // be read is kept rather than deleted.
                                    DBDossiers.Remove(dmsFolder.Name);
                                }
                            }
                            break;

                        default:
                            // For non-eCTD dossiers a null result leaves the entry in DBDossiers,
                            // unlike the eCTD branch, so the dossier stays a deletion candidate.
                            // Only an exception removes it.
                            if (!repoTypes.ContainsKey(archivedRep.Key)) repoTypes[archivedRep.Key] = "Non-eCTD";
                            try
                            {
                                dmsDossier = JobDossierManager.GetNoneEctdArchivedDossierInformation(dmsFolder, archivedRep, searchLevel);
                            }
                            catch (Exception ex)
                            {
                                _log.ErrorFormat(" ### Cannot retrieve {0} dossier: {1} with exception: {2}", dbDosser.Stage.ToString(), dbDosser.Name, ex);
                                DBDossiers.Remove(dmsFolder.Name);
                            }

                            break;
                    }

                    if (dmsDossier != null)
                    {
                        if (!ProcessDossier(archivedRep, dbDosser, dmsDossier, dmsFolder, isManual))
                        {
                            // A false result records the folder's full path, so the folder is
                            // skipped on every later visit.
                            failDossiers[dmsFolder.FullPath] = dmsFolder.Name;
                        }
                        DBDossiers.Remove(dbDosser.Name);
                    }
                }
                else
                {
                    Dossier dmsDossier = null;

                    // The full reader, which also detects eCTD, runs on a first scan, when
                    // watchers are off, or for repositories in NoneWatcherRepositories. Otherwise
                    // only the non-eCTD reader runs. Example: watchers on, second pass, repository
                    // not listed, so a new eCTD folder is not picked up here.
                    if (!(!IsFirstTimeDiscovery(archivedRep) && EnableRepositoryWatchers) || (EnableRepositoryWatchers && NoneWatcherRepositories.Any(r => r.ToLower() == archivedRep.ArchiveName.ToLower())))
                    {
                        //Try to get eCTD dossier and check if the dossier is eCTD
                        try
                        {
                            dmsDossier = JobDossierManager.GetArchivedDossierInformation(dmsFolder, archivedRep, searchLevel, DiscoveryMode.Full);
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormat(" ### Cannot retrieve  dossier: {0} with exception: {1}", dmsFolder.Name, ex);
                        }
                    }
                    else
                    {
                        //Get non eCTD dossier if exists
                        try
                        {
                            dmsDossier = JobDossierManager.GetNoneEctdArchivedDossierInformation(dmsFolder, archivedRep, searchLevel);
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormat(" ### Cannot retrieve  dossier: {0} with exception: {1}", dmsFolder.Name, ex);
                        }
                    }


                    if (dmsDossier != null)
                    {
                        // A null database dossier makes ProcessDossier insert the DMS dossier as
                        // new.
                        if (!ProcessDossier(archivedRep, null, dmsDossier, dmsFolder, isManual))
                        {
                            failDossiers[dmsFolder.FullPath] = dmsFolder.Name;
                        }

                        // A found eCTD dossier always marks the repository "eCTD", which later
                        // lets watcher mode skip its full scans.
                        if (dmsDossier is EctdApplication) repoTypes[archivedRep.Key] = "eCTD";
                        else if (!repoTypes.ContainsKey(archivedRep.Key)) repoTypes[archivedRep.Key] = "Non-eCTD";
                    }
                    else
                    {
                        List<DmsFolder> dmsSubFolders = new List<DmsFolder>();

                        dmsSubFolders.AddRange(DmsAccessUtil.GetSubFolders(dmsFolder, dmsCredential));
                        foreach (var subFolder in dmsSubFolders)
                        {
                            // Recursive calls use the default isManual of false, whatever this
                            // call received.
                            DiscoverArchiveDossier(archivedRep, dmsCredential, subFolder, searchLevel + 1);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any error while walking this folder blocks the deletion step for the whole
                // repository.
                _log.Error(ex);
                _folderReadFailed = true;
            }
        }

        /// <summary>
        /// Uses the same mode test as DiscoverArchiveDossier. In full mode the dossier is inserted
        /// or updated and known eCTD-family dossiers get their correspondence checked. In watch
        /// mode eCTD dossiers only get the correspondence check, and non-eCTD ones are inserted or
        /// updated as non-manual. A false result makes the caller record the folder in
        /// failDossiers.
        /// </summary>
        private bool ProcessDossier(ArchiveRepository archivedRep, Dossier dbDosser, Dossier dmsDossier, DmsFolder dmsFolder, bool isManual = false)
        {
            bool ret = true;
            try
            {
                if (!(!IsFirstTimeDiscovery(archivedRep) && EnableRepositoryWatchers) ||
                      (EnableRepositoryWatchers && NoneWatcherRepositories.Any(r => r.ToLower() == archivedRep.ArchiveName.ToLower())))
                {
                    // A name with any character invalid in a Windows file name, such as ':' in
                    // "Study:01", is rejected. The rejection is logged as a failed caching job and
                    // nothing is written to the dossier tables.
                    if (dmsDossier.Name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                    {
                        CachingJob cachingJob = BusinessLogger.CreateCachingJob(dmsDossier, this.MachineName, this.JobType, isManual);
                        BusinessLogger.AddCachingJob(cachingJob);
                        BusinessLogger.AddCachingLogDossierFailed(dmsDossier, cachingJob.Id, "ContainsSpecialChars", "");
                        BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Completed_With_Error);
                        return false;
                    }

                    ret = InsertOrUpdateArchivedDossier(dbDosser, dmsDossier, archivedRep, this.JobType, isManual);

                    if (dbDosser != null && dbDosser.DossierType != EntityConsts.NONE_ECTD)
                    {
                        UpdateCorrespondence(dbDosser, dmsFolder, archivedRep);
                    }
                }
                else
                {
                    //Some step to do even there is no update
                    if (dmsDossier.DossierType != EntityConsts.NONE_ECTD)
                    {
                        UpdateCorrespondence(dbDosser, dmsFolder, archivedRep);
                    }
                    else
                    {
                        // Only check and update change for none eCTD dossier
                        if (dmsDossier.Name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                        {
                            CachingJob cachingJob = BusinessLogger.CreateCachingJob(dmsDossier, this.MachineName, this.JobType, false);
                            BusinessLogger.AddCachingJob(cachingJob);
                            BusinessLogger.AddCachingLogDossierFailed(dmsDossier, cachingJob.Id, "ContainsSpecialChars", "");
                            BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Completed_With_Error);
                            return false;
                        }
                        ret = InsertOrUpdateArchivedDossier(dbDosser, dmsDossier, archivedRep, this.JobType, false);                        
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Each deleted repository is purged through the administration service. A failure is
        /// logged and the loop goes on with the next repository.
        /// </summary>
        protected virtual void ProcessDeletedArchiveRepository(List<ArchiveRepository> archivedReps)
        {
            foreach (ArchiveRepository archiveRepository in archivedReps)
            {
                try
                {
                    DIContainerAccess.Instance.ResolveFunc<IAdministrationService>(e => e.DeleteRepositoryByPhysics(archiveRepository.Key));
                    _log.Info("Remove all dossiers of '" + archiveRepository.ArchivePath + "' End.");

                }
                catch (Exception ex)
                {
                    _log.Error("Remove all dossiers of '" + archiveRepository.ArchivePath + "' Failed.", ex);
                }
            }
        }

        /// <summary>
        /// Compares the DMS folder's correspondence state with the stored flag and writes the
        /// dossier only when they differ, in either direction, inside its own caching job.
        /// </summary>
        protected virtual void UpdateCorrespondence(Dossier dossier, DmsFolder dmsDossierFolder, ArchiveRepository archiveRepository)
        {
            dossier.Repository = archiveRepository;
            if (dossier.DossierType != EntityConsts.NONE_ECTD)
            {
                
                var haveCorrespondence = JobDossierManager.HasCorrespondence(dossier as EctdApplication, dmsDossierFolder);
                if (haveCorrespondence != dossier.HasCorrespondence)
                {
                    BusinessLogger.ExecuteActionInOneCacheJob(dossier, this.JobType, this.MachineName, e =>
                    {
                        dossier.HasCorrespondence = haveCorrespondence;
                        dossier.LastCachingDate = DateTime.Now;
                        try
                        {
                            this.JobDossierManager.UpdateDossier(dossier);
                            BusinessLogger.AddCachingLogDossierCompleted(dossier, e.Id, "UpdateCorrespondence");
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormat("There is an error during updating Correspondence information for '{0}' dossier. {1}", dossier.Name, ex);
                            BusinessLogger.AddCachingLogDossierFailed(dossier, e.Id, "UpdateCorrespondence", ex.Message);
                            // Rethrown after the failure is logged, so it leaves the action. If it
                            // reaches ProcessDossier, that method returns false.
                            throw ex;
                        }
                    });
                }
            }           
        }
        #endregion
        #region Private Function

        /// <summary>
        /// Opens a Running caching job at the Tracking stage for the whole repository scan and
        /// returns its Id.
        /// </summary>
        private long AddCachingJobForRepository(ArchiveRepository archiveRepository)
        {
            return BusinessLogger.AddCachingJobForRepository(archiveRepository.Key, DossierStage.Tracking, this.JobType, JobStatus.Running, this.MachineName);
        }

        /// <summary>
        /// Sets the UpdatingBy marker that CanRegisterRepositoryUpdatingBy checks on other
        /// machines.
        /// </summary>
        protected void RegisterDiscoveryAgentName(ArchiveRepository archiveRepository)
        {
            this.JobDossierManager.UpdateRepositoryUpdatingBy(archiveRepository.Key, this.MachineName);
        }

        /// <summary>
        /// Clearing the marker lets other machines claim the repository at once instead of waiting
        /// out the five-minute window.
        /// </summary>
        protected void UnRegisterDiscoveryAgentName(ArchiveRepository archiveRepository)
        {
            this.JobDossierManager.UpdateRepositoryUpdatingBy(archiveRepository.Key, null);
        }

        /// <summary>
        /// Refreshes at most one dossier per discovery pass: the first most-recently-used dossier
        /// of this ArchiveType whose key is not excluded. A dossier whose repository or connection
        /// is deleted is excluded from later picks. One missing from the DMS is deleted from the
        /// database, and an eCTD-family one gets its submissions and caching date refreshed.
        /// </summary>
        private void ProcessMRUDossier()
        {
            var typesToIgnore = new Collection<string>()
            {
                EntityConsts.ECTD, EntityConsts.ECTD4, EntityConsts.EAEU, EntityConsts.NONE_ECTD
            };

            Dossier mruDossier = JobDossierManager.GetMostRecentUsedDossiers(
                this.JobSettings.RepostoryTypeToMonitor,
                this.JobSettings.RepostoryNameToMonitor,
                this.MachineName,
                typesToIgnore)
            .FirstOrDefault(dossier => !_excludedDossierKeys.Contains(dossier.DossierKey) && dossier.ArchiveType == this.ArchiveType);
            if (mruDossier != null)
            {
                _log.InfoFormat("**START - Processing most recently accessed dossier: {0}, DossierType: {1}, ArchivedType: {2} - {3}",
                    mruDossier.Name, mruDossier.DossierType, mruDossier.ArchiveType, mruDossier.ArchiveLocation);

                if ((mruDossier.Repository != null && !mruDossier.Repository.IsDeleted) || (mruDossier.Connection != null && !mruDossier.Connection.IsDeleted))
                {
                    // A null result means the dossier no longer exists in the DMS.
                    Dossier updatedDossier = JobDossierManager.GetDmsDossierFromDBDossier(mruDossier);
                    CachingJob cachingJob = BusinessLogger.CreateCachingJob(mruDossier, this.MachineName, this.JobType, false);
                    if (updatedDossier != null)
                    {
                        // Non-eCTD dossiers are only logged here and are left to the regular scan.
                        if (updatedDossier.DossierType != EntityConsts.NONE_ECTD)
                        {
                            try
                            {
                                UpdateSubmissions(updatedDossier, mruDossier, cachingJob, 0);
                                UpdateLastCachingDate(updatedDossier, mruDossier);
                                BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Successful);
                            }
                            catch (Exception ex)
                            {
                                BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Completed_With_Error);
                                _log.ErrorFormat("Failed to ProcessMRUDossier. Error message '{0}'", ex.Message);
                            }
                        }
                        else
                        {
                            _log.InfoFormat("The system does not process any update to {0} dossier '{1}'.", mruDossier.DossierType, mruDossier.Name);
                        }
                    }
                    else
                    {
                        _log.InfoFormat("{0} Dossier {1} does not exist in DMS.", mruDossier.Stage.ToString(), mruDossier.Name);

                        BusinessLogger.AddCachingJob(cachingJob);
                        // The deletion is recorded under the caching job added just above.
                        JobDossierManager.DeleteDossierByAgent(mruDossier, cachingJob.Id);

                        BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Successful);
                    }
                }
                else
                {
                    _log.InfoFormat("Repository of dossier {0} is deleted.", mruDossier.Name);
                    // Excluded for the rest of this instance's life, so later passes pick the next
                    // MRU dossier.
                    _excludedDossierKeys.Add(mruDossier.DossierKey);
                }
            }
            
            if (mruDossier != null)
            {
                _log.InfoFormat("**END - Processing most recently accessed dossier: {0}, DossierType: {1}, ArchivedType: {2} - {3}",
                    mruDossier.Name, mruDossier.DossierType, mruDossier.ArchiveType, mruDossier.ArchiveLocation);
            }
        }
        #endregion

        protected void AddRepositoryToCheckedList(ArchiveRepository repo)
        {
            if (_firstTimeProccessedRepositories.FirstOrDefault(rep => rep.Key == repo.Key) == null)
            {
                _firstTimeProccessedRepositories.Add(repo);
            }
        }

        /// <summary>
        /// Removing the repository makes IsFirstTimeDiscovery true again, which brings back a full
        /// scan on the next pass.
        /// </summary>
        protected void RemoveRepositoryFromCheckedList(ArchiveRepository repo)
        {
            if (_firstTimeProccessedRepositories.Any(rep => rep.Key == repo.Key))
            {
                _firstTimeProccessedRepositories.RemoveAll(rep => rep.Key == repo.Key);
            }
        }

        /// <summary>
        /// Allowed when no machine holds the marker, when this machine holds it (compared ignoring
        /// case), or when the repository was last modified more than five minutes ago. Example:
        /// held by another machine and modified at 10:00, it is refused at 10:04 and allowed at
        /// 10:06. A null LastModifyDate counts as the minimum date, so it is always stale.
        /// </summary>
        protected virtual bool CanRegisterRepositoryUpdatingBy(int repositoryKey)
        {
            // A missing repository is refused.
            var repository = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, ArchiveRepository>(e => e.GetArchiveRepository(repositoryKey));
            if (repository == null)
            {
                _log.ErrorFormat("Repository with key '{0}' not found.", repositoryKey);
                return false;
            }

            //Allow an agent running more than one process for an other repository. a user can only test one modification
            //par repo. After we limit only one modification for the user and this modification is apply for all repository
            //So the agent need to check more closely. Limit  by the repo
           
            var lastModifyDate = repository.LastModifyDate ?? DateTime.MinValue;
            var updatingBy = repository.UpdatingBy;
            var canRegister =
                      (string.IsNullOrEmpty(updatingBy)
                      || string.Equals(updatingBy, this.MachineName, StringComparison.InvariantCultureIgnoreCase))
                      || lastModifyDate.AddMinutes(5) < DateTime.Now;

            return canRegister;
        }

        /// <summary>
        /// Reads the current status from the service rather than trusting the passed object. A
        /// missing repository or a null status counts as not frozen.
        /// </summary>
        protected bool CheckLastestStatusRepoIsFreeze(ArchiveRepository archiveRepository)
        {
            var repository = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, ArchiveRepository>(e => e.GetArchiveRepository(archiveRepository.Key));
            return repository != null
                   && (repository.Status.HasValue
                       && repository.Status.Value == (int)RepositoryStatus.Disabled);
        }

        /// <summary>
        /// Inserts a new dossier or refreshes an existing one's submissions inside one caching job.
        /// A null DMS dossier does nothing and returns true. Returns false when the insert fails,
        /// when every submission of a new eCTD dossier is invalid, or on any error.
        /// </summary>
        protected bool InsertOrUpdateArchivedDossier(Dossier dbDossier, Dossier dmsDossier, ArchiveRepository archiveRepository, JobType jobType, bool isManual, int MaxTryFailByConfig = 0)
        {
            bool ret = true;
            if (dmsDossier != null)
            {
                CachingJob cachingJob = BusinessLogger.CreateCachingJob(dmsDossier, this.MachineName, jobType, isManual);
                try
                {



                    if (dbDossier == null)
                    {
                        try
                        {
                            // Check if eCTD
                            int invalidErrorCount = 0;
                            var ectdDossier = dmsDossier as EctdApplication;
                            if (ectdDossier != null)
                            {
                                ValidateDossier(ectdDossier);                                
                                invalidErrorCount = ectdDossier.Submissions.Values.Count(w => w.ErrorCode != 0);
                                // An eCTD dossier with no submissions also matches, because 0
                                // equals 0, and is rejected here.
                                if (invalidErrorCount == ectdDossier.Submissions.Count)
                                {
                                    foreach (var sub in ectdDossier.Submissions.Values)
                                    {
                                        // Example with MaxTryFailByConfig 2: the first
                                        // submission's counter goes 0 to 1 on one pass and 1 to 2
                                        // on the next, each returning false before anything is
                                        // logged. On the third pass 2 is not below 2, so the
                                        // failures are logged. Callers in this class use the
                                        // default of 0, which skips the retry counting.
                                        if (MaxTryFailByConfig > 0)
                                        {
                                            // The retry key is the application name and sequence
                                            // number joined by a backslash, for example
                                            // "App1\0001".
                                            var key = sub.ApplicationName + "\\" + sub.SequenceNumber;
                                            var failCurrentTime = GetMaxTryFailSubmisson(key);
                                            if (failCurrentTime < MaxTryFailByConfig)
                                            {
                                                failCurrentTime++;
                                                SetMaxTryFailSubmisson(key, failCurrentTime);
                                                return false;
                                            }
                                        }

                                        // Submissions already logged as failed for this dossier
                                        // are not logged again.
                                        if (CheckExistFailSeqquenceLog(ectdDossier.DossierKey, sub.SequenceNumber))
                                        {
                                            continue;
                                        }
                                        AddReportAndLogSubmissionInvalid(cachingJob, ectdDossier, sub);
                                    }
                                    BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Completed_With_Error);
                                    return false;
                                }
                            }

                            BusinessLogger.AddCachingJob(cachingJob);
                            dbDossier = JobDossierManager.InsertDossier(dmsDossier);

                            if (dbDossier != null)
                            {
                                // A positive key is a successful insert. KEY_IS_EXIST counts as
                                // success without a log entry, and any other key counts as a
                                // failure.
                                if (dbDossier.DossierKey > 0)
                                {
                                    dbDossier.Repository = archiveRepository;
                                    // The agent user gets read privilege on the new dossier, and
                                    // the creation is logged as completed.
                                    JobDossierManager.SetReadPrivilege(dbDossier, AgentUser);
                                    BusinessLogger.AddCachingLogDossierCompleted(dmsDossier, cachingJob.Id, "Create");
                                }
                                else if (dbDossier.DossierKey == EntityConsts.KEY_IS_EXIST)
                                {
                                    //already exists
                                }
                                else
                                {
                                    ret = false;
                                    BusinessLogger.AddCachingLogDossierFailed(dmsDossier, cachingJob.Id, "Create", "");
                                }
                            }
                            else
                            {
                                ret = false;
                                BusinessLogger.AddCachingLogDossierFailed(dmsDossier, cachingJob.Id, "Create", "");
                            }

                            _log.Info(string.Format("Insert Dossier:{0}", dmsDossier.Name));

                        }
                        catch (Exception ex)
                        {
                            ret = false;
                            var logId = BusinessLogger.AddCachingLogDossierFailed(dbDossier, cachingJob.Id, "Create", ex.Message);
                            _log.Error(string.Format("Create Archived Dossier: '{0}' of Repository: '{1}' Failed.Job Id:{2},Log Id:{3}", dmsDossier.Name, archiveRepository.ArchivePath,cachingJob.Id,logId), ex);
                        }
                        // Submissions are inserted for eCTD-family dossiers after the dossier
                        // insert, whether or not that insert succeeded.
                        if (dmsDossier.DossierType != EntityConsts.NONE_ECTD)
                        {
                            InsertSubmissions(dmsDossier, dbDossier, cachingJob, MaxTryFailByConfig);
                        }
                    }
                    //Check if update
                    else
                    {
                        _log.Info(string.Format("Dossier:{0} already existed!", dmsDossier.Name));
                        if (dmsDossier.DossierType != EntityConsts.NONE_ECTD)
                        {
                            UpdateSubmissions(dmsDossier, dbDossier, cachingJob, MaxTryFailByConfig);
                            // The dossier's sequence count is refreshed only while the repository
                            // is still on its first scan.
                            if (IsFirstTimeDiscovery(archiveRepository)) this.JobDossierManager.UpdateSequenceCountDossier(dmsDossier.DossierKey);
                        }                     
                    }

                    BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Successful);
                }
                catch (Exception exc)
                {
                    // Any error marks the caching job Completed_With_Error and the method returns
                    // false.
                    ret = false;
                    BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Completed_With_Error);
                    _log.ErrorFormat("Failed to InsertArchivedDossier. Error message '{0}'", exc.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Stores a validation result code on every submission. The check uses the submission's own
        /// dossier type, or the dossier's type when that is empty, and a non-zero ErrorCode marks
        /// the submission invalid for InsertOrUpdateArchivedDossier.
        /// </summary>
        private void ValidateDossier(EctdApplication ectdDossier)
        {
            foreach (var submission in ectdDossier.Submissions.Values)
            {
                var dossierType = !String.IsNullOrEmpty(submission.DossierType) ? submission.DossierType : ectdDossier.DossierType;
                var submissionViewModel = GetEctdManagerBusiness(ectdDossier.Region, dossierType).BuildSubmission(submission, ectdDossier);
                submission.ErrorCode = (int)this.JobDossierManager.ValidateSubmission(submissionViewModel, ectdDossier, false);
            }
        }

        /// <summary>
        /// The database key and LastOpenedDate are copied onto the DMS version before saving, so
        /// the write targets the existing row and keeps its last-opened date. Errors are only
        /// logged, so ProcessMRUDossier still marks its job Successful.
        /// </summary>
        private void UpdateLastCachingDate(Dossier dmsDossier, Dossier dbDossier)
        {
            try
            {
                dmsDossier.DossierKey = dbDossier.DossierKey;
                dmsDossier.LastCachingDate = DateTime.Now;
                dmsDossier.LastOpenedDate = dbDossier.LastOpenedDate;
                this.JobDossierManager.UpdateDossier(dmsDossier);

                _log.DebugFormat("Updating LastCachingDate of '{0}' dossier.", dmsDossier.Name);
            }
            catch (Exception ex)
            {
                _log.Error("UpdateLastCachingDate failed", ex);
            }
        }

        #endregion
    }
}
