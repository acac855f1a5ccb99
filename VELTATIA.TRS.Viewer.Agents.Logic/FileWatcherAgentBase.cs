/*
 * Turns queued file-system events for an archive into submission changes, and finds non-eCTD
 * dossiers and correspondence folders from lists of DMS object paths. Queue items sit in
 * ItemsQueues keyed by file path. ProccessJobQueue walks a sorted snapshot of them, drops items
 * whose dossier name is invalid, and hands the rest to the create, update or delete handler. A
 * handler removes an item once it succeeds or has used up its retries. For non-eCTD content,
 * GroupFolders buckets paths by the first folder below the repository, GetSubtype matches file
 * names against each auto-match subtype's patterns, and the resulting dossier is inserted unless
 * it is already in DBDossiers or has an invalid name. Failures are recorded as failed caching jobs
 * and in failDossiers.
 */
using System;
using System.Linq;
using System.Collections;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using log4net;
using VELTATIA.TRS.Viewer;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.Agents.Interface;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public abstract class FileWatcherAgentBase : ArchiveDiscoveryBase, IAgent
    {
        private static ILog _log = log4net.LogManager.GetLogger(typeof(FileWatcherAgentBase));
        /// <summary>
        /// Returns a new list on each call, sorted by file path, so callers can remove entries from
        /// ItemsQueues while looping over it; for example D\0001\index.xml is handled before
        /// D\0002\index.xml.
        /// </summary>
        public virtual List<JobQueueItem> WatcherItemQueues
        {
            get
            {
                return ItemsQueues.Values.OrderBy(i => i.FilePath).ToList();
            }
        }
        /// <summary>
        /// Keyed by file path, so the dictionary holds at most one pending item per path.
        /// </summary>
        protected ConcurrentDictionary<string, JobQueueItem> ItemsQueues = new ConcurrentDictionary<string, JobQueueItem>();
        /// <summary>
        /// GetMonitorRepository searches this list; a queue item whose repository path is not found
        /// here stays in the queue untouched.
        /// </summary>
        protected List<ArchiveRepository> MonitoredRepositories { get; set; } = new List<ArchiveRepository>();

        protected FileWatcherAgentBase(JobSettingsConfiguration jobSettingsConfiguration) : base(jobSettingsConfiguration) { }

        /// <summary>
        /// Runs one pass over a snapshot of the queue. Items skipped because their repository is
        /// not monitored or their dossier or sequence is inactive are not removed, so they are
        /// looked at again on the next pass. Items whose handler neither succeeds nor reaches the
        /// retry limit also stay.
        /// </summary>
        protected void ProccessJobQueue()
        {
            var watcherItemQueues = WatcherItemQueues;
            foreach (var item in watcherItemQueues)
            {
                // The path is normalized to backslashes and the dossier name is taken as the third
                // segment from the end, so the path needs at least three segments:
                // R\DossA\0001\index.xml gives [R, DossA, 0001, index.xml] and the name DossA.
                var submissionPathNodes = item.FilePath.Replace("/", "\\").Split('\\');
                var dosssierName = submissionPathNodes[submissionPathNodes.Length - 3];
                // A name that cannot be a file name is reported, put on the fail list and removed
                // from the queue at once, so it never reaches the handlers or their retry
                // counting.
                if (dosssierName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    _log.Error($"Error process watcher  for '{item.FilePath}' in repository '{item.ArchiveRepository.ArchivePath}'.");
                    AddReportAndLogSubmissionInvalid(item, ValidateSubmissionEnum.DossierNameContainsSpecialChars);
                    AddDossierToFailList(item.FilePath, dosssierName);
                    ItemsQueues.TryRemove(item.FilePath, out _);
                    continue;
                }

                var repository = GetMonitorRepository(item.ArchiveRepository.ArchivePath);
                if (repository == null)
                    continue;
                if (JobDossierManager.IsInactiveDossierOrSequence(repository, item.FilePath))
                    continue;

                _log.Info(string.Format("Processing Watcher job: {0} for '{1}' at repository '{2}'", item.JobDiscoverType, item.FilePath, repository.ArchivePath));
                // Any other JobDiscoverType value matches no case, and the item stays queued.
                switch (item.JobDiscoverType)
                {
                    case JobDiscoverType.Created:
                        ProcessSubmissionCreated(item);
                        break;
                    case JobDiscoverType.Updated:
                        ProcessUpdatedSubmissions(item);
                        break;
                    case JobDiscoverType.Deleted:
                        ProcessSubmissionDeleted(item);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the submission against the repository carried by the item itself, not the
        /// monitored-repository entry that the update and delete handlers look up.
        /// </summary>
        protected virtual void ProcessSubmissionCreated(JobQueueItem jobItem)
        {
            _log.InfoFormat("**START: Creating submission related to '{0}' at '{1}' repository.", jobItem.FilePath, jobItem.ArchiveRepository.ArchivePath);
            if (jobItem.ArchiveRepository != null)
            {
                var validationResult =
                    JobDossierManager.CreateSubmission(jobItem.ArchiveRepository, jobItem.FilePath, this.JobType);

                // The item leaves the queue when creation is valid or when MaxTriedFail equals the
                // configured noOfTimesToRescanFailedSubmission (10 if unset). With a limit of 10,
                // an item whose counter is 10 is removed on that pass whatever the result. The
                // test is for equality, so the counter must step up to the limit one pass at a
                // time.
                if (validationResult == ValidateSubmissionEnum.Valid
                    || jobItem.MaxTriedFail == JobSettings.GetAdditionConfig<int>("noOfTimesToRescanFailedSubmission", 10))
                {
                    RemoveQueueItem(jobItem);
                    if (validationResult == ValidateSubmissionEnum.Valid)
                    {
                        _log.InfoFormat("**END: Succeesfully creating submission related to '{0}' at '{1}' repository.", jobItem.FilePath, jobItem.ArchiveRepository.ArchivePath);
                    }
                    else
                    {
                        _log.InfoFormat("**END: Fail creating submission related to '{0}' at '{1}' repository.", jobItem.FilePath, jobItem.ArchiveRepository.ArchivePath);
                        // Only the final failure is reported and fail-listed; the file path serves
                        // as both key and name on the fail list.
                        AddReportAndLogSubmissionInvalid(jobItem, validationResult);
                        AddDossierToFailList(jobItem.FilePath, jobItem.FilePath);
                    }
                }
                else
                {
                    // Nothing is reported yet: the item stays in ItemsQueues with a higher count
                    // and is tried again on the next ProccessJobQueue pass.
                    jobItem.MaxTriedFail += 1;
                }
            }
        }

        /// <summary>
        /// Follows the same retry limit and reporting as ProcessSubmissionCreated, but resolves the
        /// repository through GetMonitorRepository. If the repository is not monitored, nothing is
        /// attempted and the counter is left unchanged.
        /// </summary>
        protected virtual void ProcessUpdatedSubmissions(JobQueueItem jobItem)
        {
            _log.InfoFormat("**START: Updating submission related to '{0}' at '{1}' repository.", jobItem.FilePath, jobItem.ArchiveRepository.ArchivePath);
            var repository = GetMonitorRepository(jobItem.ArchiveRepository.ArchivePath);
            if (repository != null)
            {
                var validationResult =
                    JobDossierManager.UpdateSubmission(repository, jobItem.FilePath, this.JobType);

                if (validationResult == ValidateSubmissionEnum.Valid
                    || jobItem.MaxTriedFail == JobSettings.GetAdditionConfig<int>("noOfTimesToRescanFailedSubmission", 10))
                {
                    RemoveQueueItem(jobItem);
                    if (validationResult == ValidateSubmissionEnum.Valid)
                    {
                        _log.InfoFormat("**END: Succeesfully submission submission related to '{0}' at '{1}' repository.", jobItem.FilePath, jobItem.ArchiveRepository.ArchivePath);
                    }
                    else
                    {
                        _log.InfoFormat("**END: Fail Updating submission related to '{0}' at '{1}' repository.", jobItem.FilePath, jobItem.ArchiveRepository.ArchivePath);
                        AddReportAndLogSubmissionInvalid(jobItem, validationResult);
                        AddDossierToFailList(jobItem.FilePath, jobItem.FilePath);
                    }
                }
                else
                {
                    jobItem.MaxTriedFail += 1;
                }
            }
            _log.Info("End processing updating submissions.");
        }

        /// <summary>
        /// Deletion has no validation result or retry count: once the repository is found among the
        /// monitored ones, DeleteSubmission is called and the item is removed. If the repository is
        /// not found, the item remains queued.
        /// </summary>
        protected virtual void ProcessSubmissionDeleted(JobQueueItem jobItem)
        {
            _log.InfoFormat("**START: Deleting submission related to '{0}' at '{1}' repository.", jobItem.FilePath, jobItem.ArchiveRepository.ArchivePath);
            var repository = GetMonitorRepository(jobItem.ArchiveRepository.ArchivePath);
            if (repository != null)
            {
                JobDossierManager.DeleteSubmission(repository, jobItem.FilePath, this.JobType);
                RemoveQueueItem(jobItem);
            }
            _log.InfoFormat("**END: Deleting submission related to '{0}' at '{1}' repository.", jobItem.FilePath, jobItem.ArchiveRepository.ArchivePath);
        }

        /// <summary>
        /// Compares archive paths with an invariant, case-insensitive comparison and returns the
        /// first hit, or null when none matches.
        /// </summary>
        protected virtual ArchiveRepository GetMonitorRepository(string repositoryPath)
        {
            return MonitoredRepositories.FirstOrDefault(e =>
                string.Equals(e.ArchivePath, repositoryPath, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Any exception from resolving the service or reading the settings is swallowed and turned
        /// into null, which callers treat the same as having no settings.
        /// </summary>
        protected virtual List<CorrespondenceDMS> GetCorrespondenceSetting()
        {
            try
            {
                var correspondenceSettings = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<CorrespondenceDMS>>(e => e.GetDMSCorrespondenceSettings());

                return correspondenceSettings;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false for an empty dossier path, no settings, or an empty object list. Otherwise
        /// each setting's folder name is joined to the dossier path, and the dossier has
        /// correspondence if any object path starts with one of these, ignoring case: dossier R\D1
        /// with folder corr gives R\D1\corr, which R\D1\corr\letter.pdf matches.
        /// </summary>
        protected virtual bool HasCorrespondence(string dossierPath, List<string> dmsObjects, List<CorrespondenceDMS> correspondenceSettings)
        {
            if (string.IsNullOrEmpty(dossierPath) || correspondenceSettings == null || correspondenceSettings.Count == 0
                || dmsObjects?.Count == 0)
                return false;

            var correspondencePaths = correspondenceSettings.Select(s => Path.Combine(dossierPath, s.FolderName));
            foreach (var correspondencePath in correspondencePaths)
            {
                if (dmsObjects.Any(dmsObject => IsCorrespondenceFolder(dmsObject, correspondencePath)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A plain string prefix test using the current culture and ignoring case; it does not
        /// require a separator right after the prefix.
        /// </summary>
        protected virtual bool IsCorrespondenceFolder(string dmsObject, string correspondencePath)
        {
            return dmsObject.StartsWith(correspondencePath, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Recomputes the correspondence flag for each eCTD dossier from the DMS object paths under
        /// its archive location. It writes the flag only when it differs from the stored value.
        /// Non-eCTD dossiers are skipped.
        /// </summary>
        protected virtual void ProcessUpdateCorrespondenceForRepository(ArchiveRepository repository, List<DossierItem> dossierItems, List<string> dmsObjects)
        {
            if (dossierItems == null || dossierItems.Count == 0)
                return;
            var correspondenceSettings = GetCorrespondenceSetting();
            if (correspondenceSettings == null || correspondenceSettings.Count == 0)
                return;
            _log.InfoFormat("**START - Process eCTD Correspondences for repository '{0}'", repository.ArchivePath);
            try
            {
                foreach (var dossierItem in dossierItems)
                {
                    var dossierInDb = DossierItem2DossierEntity(dossierItem);
                    // The entity's Repository is replaced with the repository being processed
                    // before its archive location is used below.
                    dossierInDb.Repository = repository;
                    if (dossierInDb.DossierType == "Non-eCTD")
                        continue;
                    // Narrows the object list to paths starting with this dossier's archive
                    // location before the correspondence check.
                    var dossierDmsObjects = dmsObjects.Where(o => o.StartsWith(dossierInDb.ArchiveLocation, StringComparison.CurrentCultureIgnoreCase)).ToList();
                    var hasCorrespondence = HasCorrespondence(dossierInDb.ArchiveLocation, dossierDmsObjects, correspondenceSettings);
                    // An unchanged flag causes no write and no caching job.
                    if (hasCorrespondence != dossierInDb.HasCorrespondence)
                    {
                        // The flag, the caching date, the service update and the completed or
                        // failed log entry are all handled inside one caching job.
                        BusinessLogger.ExecuteActionInOneCacheJob(dossierInDb, JobType, MachineName, cachingJob =>
                         {
                             dossierInDb.HasCorrespondence = hasCorrespondence;
                             dossierInDb.LastCachingDate = DateTime.Now;
                             try
                             {
                                 DIContainerAccess.Instance.ResolveFunc<IDossierService, int>(s => s.UpdateHasCorrespondenceAndLastCachingDateForDossier(dossierInDb.DossierKey, hasCorrespondence, dossierInDb.LastCachingDate.Value));
                                 BusinessLogger.AddCachingLogDossierCompleted(dossierInDb, cachingJob.Id, "UpdateCorrespondence");
                             }
                             catch (Exception ex)
                             {
                                 _log.ErrorFormat("There is an error during updating Correspondence information for '{0}' dossier. {1}", dossierInDb.Name, ex);
                                 BusinessLogger.AddCachingLogDossierFailed(dossierInDb, cachingJob.Id, "UpdateCorrespondence", ex.Message);
                                 // The exception is rethrown after the failure has been logged
                                 // against the caching job.
                                 throw ex;
                             }
                         }, false);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes the loop ends it, so later dossiers in the list are
                // not checked in this call; the finally block still writes the END line.
                _log.Error("There is an error during processing updating correspondence for eCTD dosssiers.", ex);
            }
            finally
            {
                _log.InfoFormat("**END - Process eCTD Correspondences for repository '{0}'", repository.ArchivePath);
            }
        }

        /// <summary>
        /// Builds an EctdApplication for every item whatever its DossierType, copying the type so
        /// callers can still tell Non-eCTD items apart. It always sets the stage to Archived and
        /// maps Id to DossierKey.
        /// </summary>
        protected Dossier DossierItem2DossierEntity(DossierItem dossierItem)
        {
            var dossier = new EctdApplication()
            {
                Name = dossierItem.Name,
                Repository = dossierItem.Repository,
                RelativePath = dossierItem.RelativePath,
                HasCorrespondence = dossierItem.HasCorrespondence,
                DossierKey = dossierItem.Id,
                Region = dossierItem.Region,
                DossierType = dossierItem.DossierType,
                Stage = DossierStage.Archived
            };
            return dossier;
        }

        /// <summary>
        /// Registers non-eCTD dossiers found among one repository's DMS object paths. A dossier
        /// already in DBDossiers is removed from it, so names matched here no longer remain there.
        /// A new dossier is inserted unless it is fail-listed or its name has invalid characters.
        /// </summary>
        protected virtual void ProcessNonEctdDossiers(ArchiveRepository repo, List<string> dmsObjects)
        {
            var groupedFolders = GroupFolders(repo, dmsObjects);
            foreach (var xPath in groupedFolders.Keys)
            {
                var folderItems = groupedFolders[xPath];
                // Null when no file of the group matches an auto-match subtype; such groups are
                // ignored.
                Dossier archiveDossier = GetNoneEctdArchivedDossier(folderItems, repo);
                if (archiveDossier != null)
                {
                    // A dossier on the fail list here, or with an invalid name below, is skipped
                    // and processing moves on to the next folder group of the repository.
                    if (failDossiers.ContainsKey(archiveDossier.ArchiveLocation))
                    {
                        continue;
                    }
                    if (!this.DBDossiers.ContainsKey(archiveDossier.Name))
                    {
                        if (archiveDossier.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        {
                            _log.Debug($"Processing Non-eCTD Dossier {archiveDossier.ArchiveLocation}.");
                            // Log failed caching job because of the wrong name format
                            var failedCachingJob = BusinessLogger.CreateCachingJob(archiveDossier, MachineName, JobType, false);
                            BusinessLogger.AddCachingJob(failedCachingJob);
                            BusinessLogger.AddCachingLogDossierFailed(archiveDossier, failedCachingJob.Id, "ContainsSpecialChars", "");
                            BusinessLogger.UpdateCachingJob(failedCachingJob.Id, JobStatus.Failed);
                            // With its location on the fail list, the check above skips this
                            // dossier whenever it turns up again while the list still holds it.
                            failDossiers[archiveDossier.ArchiveLocation] = archiveDossier.Name;
                            continue;
                        }

                        InsertOrUpdateArchivedDossier(null, archiveDossier, repo,
                            this.JobType, false, 0);
                    }
                    else
                    {
                        this.DBDossiers.Remove(archiveDossier.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Buckets object paths by the first folder below the repository, keeping only files whose
        /// directory lies from one to SearchingLevel levels under it. Example: repository
        /// \\srv\arch (two segments) with SearchingLevel 2; \\srv\arch\DossA\sub\f.pdf has a
        /// four-segment directory, within 3 to 4, so it goes under \\srv\arch\DossA. A file
        /// directly in \\srv\arch is dropped.
        /// </summary>
        private Dictionary<string, List<string>> GroupFolders(ArchiveRepository repo, List<string> childPaths)
        {
            var groupedFolders = new Dictionary<string, List<string>>();
            var repoPath = repo.ArchivePath;
            foreach (var xPath in childPaths)
            {
                var dir = Path.GetDirectoryName(xPath);
                // The repository prefix test here is case-sensitive; paths outside the repository
                // are skipped.
                if (dir == null || !dir.StartsWith(repoPath))
                {
                    continue;
                }

                // Splitting with RemoveEmptyEntries keeps depths comparable for UNC and drive
                // paths, since leading and doubled separators yield no segments.
                var dirSplitted = dir.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                var repSplitted = repoPath.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                // Generate dossier folder as existing in the database if it is not exist => Construct the dossier folder based on searchinglevel (0,1,2,3...)
                // dossier folder = repo + searchinglevel + 1 (dossierlevel)
                // All documents in the dossierlevel (dossier folder) are files and generate just one dossier folder as first path
                if (dirSplitted.Length <= repSplitted.Length || dirSplitted.Length > (repSplitted.Length + repo.SearchingLevel))
                {
                    continue;
                }
                var level = dirSplitted[repSplitted.Length];

                // Generate the virtual dossier folder (not real dossier folder in DMS)
                var filterPath = Path.Combine(repoPath, level);

                if (!groupedFolders.ContainsKey(filterPath))
                {
                    groupedFolders[filterPath] = new List<string>();
                }
                groupedFolders[filterPath].Add(xPath);
            }
            return groupedFolders;
        }

        /// <summary>
        /// Returns null when GetSubtype finds no matching subtype. The name is the last segment of
        /// the dossier path. ModifiedDate is read from the DMS folder at repository path plus name,
        /// using GetDmsCredential, and is left unset when that folder is not found.
        /// </summary>
        private Dossier GetNoneEctdArchivedDossier(List<string> dmsObjects, ArchiveRepository repository)
        {
            Dossier archivedDossier = null;
            string dossierPath = string.Empty;
            var subtype = GetSubtype(dmsObjects, repository, out dossierPath);
            if (subtype != null)
            {
                // GetSubtype only returns auto-match subtypes, so Subtype always receives the
                // subtype's Type here.
                archivedDossier = new NonEctdApplication()
                {
                    DossierType = "Non-eCTD",
                    Subtype = subtype.IsAutoMatch ? subtype.Type : string.Empty,
                    Repository = repository,
                    Name = dossierPath.Replace("/", "\\").Split('\\').Last(),
                    Stage = DossierStage.Archived,
                    RelativePath = repository == null ? dossierPath.TrimEnd(Path.DirectorySeparatorChar) : DmsAccessUtil.GetRelativePath(dossierPath, repository.ArchivePath, repository.ArchiveType)
                };
                var dossierPathInDms = repository.ArchivePath.TrimEnd('\\') + "\\" + archivedDossier.Name;
                var dmsObject = DmsAccessUtil.GetInformationDmsFolder(dossierPathInDms, GetDmsCredential());
                if (dmsObject != null)
                {
                    archivedDossier.ModifiedDate = DmsAccessUtil.GetEStarECopyModifiedDate(repository, archivedDossier, dmsObject);
                }
            }
            return archivedDossier;
        }

        /// <summary>
        /// Returns the first auto-match subtype, in the order the administration service lists
        /// them, for which some object matches one of its patterns, and sets dossierPath from that
        /// object. Otherwise it returns null and leaves dossierPath empty. Subtypes that are not
        /// auto-match are never considered.
        /// </summary>
        public Subtype GetSubtype(List<string> dmsObjects, ArchiveRepository repository, out string dossierPath)
        {
            var sertypes = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<Subtype>>(e => e.GetSubtypes());
            dossierPath = string.Empty;
            if (sertypes == null || sertypes.Count == 0)
                return null;
            foreach (var setype in sertypes)
            {
                if (!setype.IsAutoMatch) continue;
                // Criteria hold several file-name patterns separated by '|'; each one is rewritten
                // in place into an anchored regex for a PDF name.
                string[] regulareExpressions = setype.Criteria.Split('|');

                for (int i = 0; i < regulareExpressions.Count(); i++)
                {
                    // Text from the last dot onward is dropped as the extension and \.pdf is
                    // required instead, so cover.docx and cover both become ^cover\.pdf$. Other
                    // characters go into the regex as written and keep any regex meaning they
                    // have.
                    if (!regulareExpressions[i].Contains("*"))
                    {
                        if (regulareExpressions[i].LastIndexOf(".") >= 0)
                        {
                            regulareExpressions[i] = regulareExpressions[i].Remove(regulareExpressions[i].LastIndexOf("."));
                        }
                        regulareExpressions[i] = "^" + regulareExpressions[i] + "\\.pdf$";
                    }
                    else
                    {
                        if (regulareExpressions[i].LastIndexOf(".") >= 0)
                        {
                            regulareExpressions[i] = regulareExpressions[i].Remove(regulareExpressions[i].LastIndexOf("."));
                        }
                        // Each * becomes a run of characters other than the listed ones:
                        // cover*.pdf becomes ^cover[^\/<>*?:|"]*\.pdf$, which matches both
                        // cover.pdf and cover_v2.pdf.
                        regulareExpressions[i] = regulareExpressions[i].Replace("*", @"[^\/<>*?:|""]*");
                        regulareExpressions[i] = "^" + regulareExpressions[i] + "\\.pdf$";
                    }
                }

                // Within one subtype, the first object in list order that matches wins.
                var dmsObjec = IsSubtypeMatch(dmsObjects, setype.DNPLevel, regulareExpressions, repository);
                if (dmsObjec != null)
                {
                    dossierPath = GetNonEctdDossierPath(dmsObjec, setype.DNPLevel, repository);
                    return setype;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the Dossier Path based on provided dmsObjectPath, dnpLevel and repository
        /// Returning dossier path consists of the main repository path, and new folder level specified in the dnpLevel.
        /// </summary>
        /// <param name="dmsObject">DmsObject representing the Path of the pdf file.</param>
        /// <param name="dnpLevel">Integer value representing the added folder level for the dossier path.</param>
        /// <param name="repository">ArchiveRepository representing the Main Repotiory reference that contains the pdf files</param>
        /// <returns></returns>
        private string GetNonEctdDossierPath(string dmsObject, int dnpLevel, ArchiveRepository repository)
        {
            // Missing inputs give an empty path, which GetNoneEctdArchivedDossier turns into an
            // empty dossier name.
            if (String.IsNullOrWhiteSpace(dmsObject) || repository == null)
            {
                return string.Empty;
            }

            // Normalize the directory path of the object and the repository path
            var directorySplitted = (Path.GetDirectoryName(dmsObject) ?? string.Empty).Replace('/', '\\');
            var repositorySplitted = (repository.ArchivePath ?? string.Empty).Replace('/', '\\');

            // Determine if UNC path reconstruction is needed
            var isUncPath = directorySplitted.StartsWith("\\\\", StringComparison.Ordinal) || repositorySplitted.StartsWith("\\\\", StringComparison.Ordinal);
            // RemoveEmptyEntries drops the empty segments a leading \\ produces, which is why the
            // UNC flag is computed above and the prefix restored below.
            var directory = directorySplitted.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            var repository_splitted = repositorySplitted.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            // Must be bigger otherwise no dossier found
            if (directory.Length <= repository_splitted.Length)
            {
                return string.Empty;
            }

            var dossierPath = string.Empty;
            // The loop keeps max(repository depth + 1, directory depth - dnpLevel) segments, so
            // the dossier folder lies dnpLevel levels above the file's folder but never above the
            // first level below the repository. With repository \\srv\arch (2 segments) and
            // directory \\srv\arch\A\B (4 segments), dnpLevel 0 gives srv\arch\A\B and dnpLevel 1
            // or more gives srv\arch\A.
            for (int i = repository_splitted.Length; i < directory.Length; i++)
            {
                // Build path at the last folder or once the remaining depth no longer exceeds the dnp level
                if ((i + 1 == directory.Length) || !((i + dnpLevel + 1) < directory.Length))
                {
                    dossierPath = string.Join(Path.DirectorySeparatorChar.ToString(),
                        directory.Take(i + 1).ToArray());
                    break;
                }
            }

            // Reconstruct UNC path only if needed
            if (isUncPath && !string.IsNullOrEmpty(dossierPath) 
                && !dossierPath.StartsWith("\\\\", StringComparison.Ordinal))
            {
                // The joined segments have lost their leading \\, so it is put back when either
                // input was a UNC path.
                dossierPath = @"\\" + dossierPath;
            }

            return dossierPath;
        }

        /// <summary>
        /// Returns the first object path that matches, or null when none does.
        /// </summary>
        private string IsSubtypeMatch(List<string> dmsObjects, int dnpLevel, string[] criterias, ArchiveRepository repository)
        {
            return dmsObjects.FirstOrDefault(dmsObject => IsSubTypeMatchDmsObject(dmsObject, dnpLevel, criterias, repository));
        }

        /// <summary>
        /// Rejects objects whose directory is deeper than the repository depth plus SearchingLevel
        /// or plus dnpLevel; only depth is tested, not the repository prefix. The name is
        /// lowercased and tested with and without its extension. Because every pattern from
        /// GetSubtype ends in \.pdf$, the full name is the test that matches an ordinary file such
        /// as Cover.PDF.
        /// </summary>
        private bool IsSubTypeMatchDmsObject(string dmsObject, int dnpLevel, string[] criterias, ArchiveRepository repository)
        {
            if (String.IsNullOrEmpty(dmsObject)) return false;
            var paths = Path.GetDirectoryName(dmsObject).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            var Repopaths = repository.ArchivePath.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            if ((Repopaths.Length + repository.SearchingLevel) < paths.Length || (Repopaths.Length + dnpLevel) < paths.Length)
            {
                return false;
            }

            if (RegularExpressionListMatch(criterias, Path.GetFileNameWithoutExtension(dmsObject).ToLower()) 
                || RegularExpressionListMatch(criterias, Path.GetFileName(dmsObject).ToLower() ?? ""))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compiles a new Regex for each pattern on every call and stops at the first match; an
        /// empty pattern list gives false.
        /// </summary>
        private bool RegularExpressionListMatch(IEnumerable<string> regularExpressions, string stringNeedValidate)
        {
            foreach (var regularExpression in regularExpressions)
            {
                var regex = new Regex(regularExpression, RegexOptions.IgnoreCase);
                var match = regex.Match(stringNeedValidate);
                if (match.Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a placeholder dossier and submission from the path alone, so a failure can be
        /// logged although nothing was stored. The dossier type follows the file name's ending, and
        /// any other ending stays eCTD. The submission carries the validation result's numeric
        /// value as ErrorCode, and the caching job is marked Failed after the overload call.
        /// </summary>
        private void AddReportAndLogSubmissionInvalid(JobQueueItem jobItem, ValidateSubmissionEnum validateSubmission)
        {
            var dosstype = "eCTD";
            ExtractSubmissionInfo(jobItem.FilePath, out _, out var dossierName, out var sequenceNumber);
            if (jobItem.FilePath.EndsWith("index.xml"))
                dosstype = "eCTD";
            else if (jobItem.FilePath.EndsWith("submissionunit.xml"))
                dosstype = "eCTD4";
            else if (jobItem.FilePath.EndsWith(EAEUIndexFilename))
                dosstype = "EAEU";

            var dossier = new EctdApplication()
            {
                Name = dossierName,
                Repository = jobItem.ArchiveRepository,
                Stage = DossierStage.Archived,
                DossierType = dosstype
            };
            var submission = new Submission() { SequenceNumber = sequenceNumber, ErrorCode = (int)validateSubmission };
            var cachingJob = BusinessLogger.CreateCachingJob(dossier, MachineName, JobType, false);
            AddReportAndLogSubmissionInvalid(cachingJob, dossier, submission);
            // Updating caching Log
            BusinessLogger.UpdateCachingJob(cachingJob.Id, JobStatus.Failed);
        }

        /// <summary>
        /// Follows the same flow as the list overload, but each path comes with a modified time,
        /// and the dossier's ModifiedDate becomes the latest time in its group, overriding the date
        /// read from the DMS folder. This overload only adds to failDossiers and does not check it
        /// before inserting.
        /// </summary>
        protected virtual void ProcessNonEctdDossiers(ArchiveRepository repo, Dictionary<string, DateTime> dmsObjects)
        {
            var groupedFolders = GroupFolders(repo, dmsObjects.Keys.ToList());
            foreach (var xPath in groupedFolders.Keys)
            {
                var folderItems = groupedFolders[xPath];
                var archiveDossier = GetNoneEctdArchivedDossier(folderItems, repo);

                var modifiedFolderPairs = dmsObjects.Where(entry => folderItems.Contains(entry.Key));
                var modifiedDate = DateTime.Now;
                // Every group holds at least one key of dmsObjects, so the maximum is always taken
                // and DateTime.Now is only the starting value. Example: a group with files at
                // 10:00 and 11:30 gets 11:30.
                if (modifiedFolderPairs.Any())
                {
                    modifiedDate = modifiedFolderPairs.Max(entry => entry.Value);
                }
                if (archiveDossier != null)
                {
                    if (!this.DBDossiers.ContainsKey(archiveDossier.Name))
                    {
                        if (archiveDossier.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        {
                            var failedCachingJob = BusinessLogger.CreateCachingJob(archiveDossier, MachineName, JobType, false);
                            BusinessLogger.AddCachingJob(failedCachingJob);
                            BusinessLogger.AddCachingLogDossierFailed(archiveDossier, failedCachingJob.Id, "ContainsSpecialChars", "");
                            BusinessLogger.UpdateCachingJob(failedCachingJob.Id, JobStatus.Failed);
                            failDossiers[archiveDossier.ArchiveLocation] = archiveDossier.Name;
                            continue;
                        }
                        archiveDossier.ModifiedDate = modifiedDate;
                        InsertOrUpdateArchivedDossier(null, archiveDossier, repo,
                            this.JobType, false, 0);
                    }
                    else
                    {
                        this.DBDossiers.Remove(archiveDossier.Name);
                    }
                }
            }
        }

        /// <summary>
        /// The create and update handlers pass the file path as both arguments, while
        /// ProccessJobQueue passes the parsed dossier name.
        /// </summary>
        protected virtual void AddDossierToFailList(string filePath, string dossierName)
        {
            failDossiers[filePath] =  dossierName;
        }

        /// <summary>
        /// Removes by file path; returns false when no entry has that path or when any exception is
        /// thrown.
        /// </summary>
        protected virtual bool RemoveQueueItem(JobQueueItem jobItem)
        {
            try
            {
                return ItemsQueues.TryRemove(jobItem.FilePath, out _);
            }
            catch
            {
                return false;
            }
        }
    }
}
