using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Agents.Logic;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;

namespace VELTATIA.TRS.Viewer.Agents.Discovery.FS.Logic
{
    /// <summary>
    /// Discovers the dossiers of the File System repositories (the dossier folders below a
    /// repository's folder, down to its searching level) and records them. Its watcher looks over
    /// the sequences' index files of the repositories a first discovery went through and queues those
    /// that were added, changed or removed since they were recorded.
    /// </summary>
    public class DiscoveryFSAgent : FileWatcherAgentBase
    {
        public DiscoveryFSAgent(JobSettingsConfiguration jobSettingsConfiguration)
            : base(jobSettingsConfiguration)
        {
        }

        public override JobType JobType => JobType.DiscoveryFS;

        public override string ArchiveType => "File System";

        /// <summary>
        /// A watcher pass: the active repositories already discovered once, but those of
        /// noneWatcherRepositories (left to the full discovery), then the queue of their index files.
        /// </summary>
        public override void ProcessWatcher()
        {
            MonitoredRepositories = GetArchiveRepositories()?.Where(rep => rep.Status == 1 && !rep.IsDeleted && !IsFirstTimeDiscovery(rep)
                && !NoneWatcherRepositories.Any(r => r.ToLower() == rep.ArchiveName.ToLower())
                && DmsAccessUtil.IsPathAccessible(rep.ArchivePath, GetDmsCredential(), ArchiveType)).ToList() ?? new List<ArchiveRepository>();
            foreach (var repo in MonitoredRepositories)
            {
                ProcessWatcher(repo);
            }

            ProccessJobQueue();
        }

        /// <summary>
        /// Queues an index file (dossier\sequence\index file) whose sequence is not recorded as
        /// created, one newer than its recorded sequence as updated, and the index file of a recorded
        /// sequence the folder no longer holds as deleted. A path already queued keeps its item.
        /// </summary>
        public override void ProcessWatcher(ArchiveRepository repo)
        {
            var dossiers = JobDossierManager.GetArchivedDossierListFromDB(repo).Values.OfType<EctdApplication>().Where(d => !d.Inactive).ToList();
            dossiers.Where(d => d.Submissions.Count <= 0).ToList().ForEach(FillSubmissionsToDossier);
            var foundSequences = new HashSet<string>();
            foreach (var indexFile in DmsAccessUtil.GetFolderContentRecursive(GetDmsCredential(), repo.ArchivePath, repo.SearchingLevel + 1, true).OfType<DmsFile>()
                .Where(f => f.Name == "index.xml" || f.Name == "submissionunit.xml" || f.Name == EAEUIndexFilename))
            {
                ExtractSubmissionInfo(indexFile.FullPath, out _, out var dossierName, out var sequenceNumber);
                if (string.IsNullOrEmpty(sequenceNumber))
                    continue;
                foundSequences.Add(dossierName + "\\" + sequenceNumber);
                var submission = dossiers.FirstOrDefault(d => d.Name == dossierName)?.Submissions.Values.FirstOrDefault(s => s.SequenceNumber == sequenceNumber);
                if (submission == null || indexFile.ModifiedDateTime > submission.LastModifiedDate)
                {
                    ItemsQueues.TryAdd(indexFile.FullPath, new JobQueueItem { JobDiscoverType = submission == null ? JobDiscoverType.Created : JobDiscoverType.Updated, ArchiveRepository = repo, FilePath = indexFile.FullPath });
                }
            }

            foreach (var dossier in dossiers)
            {
                dossier.Repository = repo;
                var indexFileName = dossier.DossierType == EntityConsts.ECTD4 ? "submissionunit.xml" : dossier.DossierType == EntityConsts.EAEU ? EAEUIndexFilename : "index.xml";
                foreach (var submission in dossier.Submissions.Values.Where(s => !s.Inactive && s.GroupedSubmissionType != GroupedSubmissionType.Grouped && !foundSequences.Contains(dossier.Name + "\\" + s.SequenceNumber)))
                {
                    var indexFile = dossier.ArchiveLocation.Replace("/", "\\").TrimEnd('\\') + "\\" + submission.SequenceNumber + "\\" + indexFileName;
                    ItemsQueues.TryAdd(indexFile, new JobQueueItem { JobDiscoverType = JobDiscoverType.Deleted, ArchiveRepository = repo, FilePath = indexFile });
                }
            }
        }
    }
}
