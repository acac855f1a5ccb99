/*
 * Recognizes dossiers from index files in an archive repository and keeps their database records
 * in step with what is found on disk. RecognizeEctdApplication walks from an index file up to its
 * dossier folder through the DMS, builds and validates one Submission per sequence folder, and
 * returns an EctdApplication. InsertDossier persists a new one, while UpdateDossier reconciles it
 * against the stored copy loaded by GetArchivedDossierFromDB, modifying, adding and removing
 * submissions. Database work runs through ExecuteActionWithoutDbTransaction on IDossierDBAccess,
 * and writes are wrapped in BusinessLogger.ExecuteActionInOneCacheJob so each submission outcome
 * is logged against a caching job id. Submissions are matched by sequence number, the key of each
 * dossier's Submissions dictionary.
 */
namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
    using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
    using VELTATIA.TRS.Viewer.Agents.Interface;
    using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
    using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
    using VELTATIA.TRS.Viewer.Ectd.Entity;
    using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
    using VELTATIA.TRS.Viewer.Ectd.Region.US.V3_3.Entity;
    using VELTATIA.TRS.Viewer.Ectd4.Region.EU.Entity;
    using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
    using VELTATIA.TRS.Viewer.Entity;
    using VELTATIA.TRS.Viewer.Entity.DossierView;
    using VELTATIA.TRS.Viewer.Entity.Job;
    using VELTATIA.TRS.Viewer.JobView.Entity;
    using VELTATIA.TRS.Viewer.Plugin;
    using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
    using VELTATIA.TRS.Viewer.Utilities;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using VELTATIA.TRS.Viewer.DmsUtility;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.Viewer.Configuration;
    using VELTATIA.TRS.Viewer.Ectd4.Region.US.Entity;

    public partial class JobDossierManager : JobBusiness, IJobDossierManager
    {
        #region Methods

        /// <summary>
        /// Builds an in-memory dossier from one index file. It returns null when the file is deeper
        /// than the repository's SearchingLevel, is not a known index file, has an unsupported
        /// region or no parent folder, yields no submissions, or when every submission fails
        /// validation. Any exception is logged and also turned into null, so callers cannot tell an
        /// error from a rejected dossier.
        /// </summary>
        private EctdApplication RecognizeEctdApplication(ArchiveRepository rep, string indexFilePath, JobType jobType)
        {
            try
            {
                EctdApplication ctdApp = null;
                string[] separator = new string[] { "\\" };

                // Depth is counted from the archive root. Example: archive "D:\Arch" and index
                // "D:\Arch\DossierA\0001\x.xml" give ["DossierA","0001","x.xml"], a depth of 2,
                // accepted only when SearchingLevel is at least 2.
                string[] relFile = indexFilePath.Replace(rep.ArchivePath, string.Empty).Split(separator, StringSplitOptions.RemoveEmptyEntries);
                if ((relFile.Length - 1) <= rep.SearchingLevel)
                {
                    DmsCredential dmsCredential = this.CreateDmsCredential();

                    DmsFolder dmsFolder = null;
                    var dossierType = "";
                    // The three suffix checks are independent, so if more than one matched, the
                    // last one would win. Removing the index file name from the path leaves the
                    // sequence folder that holds it.
                    if (indexFilePath.EndsWith(INDEX_XML))
                    {
                        dossierType = "eCTD";
                        dmsFolder = DmsAccessUtil.GetInformationDmsFolder(indexFilePath.Replace(INDEX_XML, string.Empty), dmsCredential);
                    }
                    if (indexFilePath.EndsWith(INDEX_ECTD4_XML))
                    {
                        dossierType = "eCTD4";
                        dmsFolder = DmsAccessUtil.GetInformationDmsFolder(indexFilePath.Replace(INDEX_ECTD4_XML, string.Empty), dmsCredential);
                    }
                    if (indexFilePath.EndsWith(EAEUIndexFilename))
                    {
                        dossierType = "EAEU";
                        dmsFolder = DmsAccessUtil.GetInformationDmsFolder(indexFilePath.Replace(EAEUIndexFilename, string.Empty), dmsCredential);
                    }

                    if (dmsFolder == null)
                    {
                        // No index file for supported type found.
                        return null;
                    }

                    // EAEU needs no region lookup. eCTD4 reads its region with GetEctd4Region, and
                    // eCTD uses GetEctdRegion.
                    string region = "EAEU";
                    if (dossierType != "EAEU")
                        region = dossierType == "eCTD4" ? this.GetEctd4Region(dmsFolder) : this.GetEctdRegion(dmsFolder);
                    _log.InfoFormat("Recognize new '{0}' dossier from '{1}' path.", region, indexFilePath);
                    // Check whether current region is supported or not.
                    var isSupprted = dossierType == "eCTD"? this.SupportedEctdRegions.Contains(region) : !string.IsNullOrEmpty(region);
                    // eCTD regions must be listed in SupportedEctdRegions, while eCTD4 only needs
                    // a non-empty region. EAEU always passes because its region is fixed above.
                    if (isSupprted)
                    {
                        // The dossier is the folder above the sequence folder. Its name becomes
                        // the application name and the lookup key for the stored dossier.
                        DmsFolder parentFolder = dmsFolder.Parent;

                        if(parentFolder != null)
                        {
                            ctdApp = new EctdApplication();
                            ctdApp.DossierType = dossierType;
                            ctdApp.Region = region;
                            ctdApp.Repository = rep;
                            ctdApp.Name = parentFolder.Name;
                            // Stage decides later how InsertDossier stores the submissions:
                            // Completed uses InsertSubmission, InProgress uses the in-progress
                            // path.
                            ctdApp.Stage = DossierStage.Completed;
                            ctdApp.RelativePath = this.GetRelativePath(parentFolder.FullPath, rep);

                            Dossier dbDossier = this.GetArchivedDossierFromDB(rep, parentFolder.Name);

                            List<DmsFolder> sequenceFolders = null;

						    // eCTD and eCTD4 share one folder discovery routine, and EAEU has its
						    // own. Both are asked for DiscoveryMode.DELTA.
						    if (dossierType == "eCTD" || dossierType == "eCTD4")
						    {
                                sequenceFolders = GetAllSequenceFolders(parentFolder.ChildFolders, DiscoveryMode.DELTA);
                            }
						    else if(dossierType == "EAEU")
						    {
                                sequenceFolders = this.GetEAEUSequenceFolders(parentFolder.ChildFolders, DiscoveryMode.DELTA);
                            }

                            foreach (var dmsFolderSequence in sequenceFolders)
                            {
                                DmsFile dmsSubFile = null;
                                // Each sequence folder's type is detected on its own, so its
                                // submission can carry a type different from the dossier's. Its
                                // index file is then found by a case-insensitive name match.
                                var subDossierType = GetDossierType(dmsFolderSequence);
                                if (subDossierType == "eCTD")
                                    dmsSubFile = dmsFolderSequence.ChildFiles.FirstOrDefault(e => string.Equals(e.Name, INDEX_XML, StringComparison.InvariantCultureIgnoreCase));
                                else if (subDossierType == "eCTD4")
                                    dmsSubFile = dmsFolderSequence.ChildFiles.FirstOrDefault(e => string.Equals(e.Name, INDEX_ECTD4_XML, StringComparison.InvariantCultureIgnoreCase));
                                else if (subDossierType == "EAEU")
                                    dmsSubFile = dmsFolderSequence.ChildFiles.FirstOrDefault(e => string.Equals(e.Name, EAEUIndexFilename, StringComparison.InvariantCultureIgnoreCase));

                                // Folders without a matching index file, or with an empty name,
                                // are skipped and add no submission.
                                if (dmsSubFile != null && !string.IsNullOrEmpty(dmsFolderSequence.Name))
                                {
                                    // Parse index
                                    Submission submission = new Submission(ctdApp.Region);
                                    submission.ApplicationName = ctdApp.Name;
                                    submission.LastModifiedDate = dmsSubFile.ModifiedDateTime;
                                    submission.SequenceNumber = dmsFolderSequence.Name;
                                    submission.Dossier = ctdApp;
                                    submission.RegionName = ctdApp.Region;
                                    submission.DossierType = subDossierType;
                                    // The manager is chosen from the dossier's region and this
                                    // sequence's type. Its returned Submission replaces the one
                                    // prepared above.
                                    submission =this.GetEctdManagerBusiness(region, subDossierType).BuildSubmission(submission, ctdApp);

                                    // Validation does not remove the submission: the enum value is
                                    // kept as an int ErrorCode and the entry is stored under the
                                    // folder name. A repeated name overwrites the earlier entry.
                                    var errorValue = this.ValidateSubmission(submission, ctdApp);
                                    submission.ErrorCode = (int)errorValue;
                                    ctdApp.Submissions[dmsFolderSequence.Name] = submission;
                                }
                            }

                            _log.InfoFormat("*** There are {0} submissions of {1} dossiers added to Database.", ctdApp.Submissions.Count, ctdApp.Name);
                        }
                        else
                        {
                            _log.InfoFormat("Dms Agent cannot retrieve parent folder of '{0}' at '{1}'.", dmsFolder.Name, dmsFolder.FullPath);
                        }
                    }
                }

                // Example: with 3 submissions of which 3 failed validation, count 3 >= 3 and null
                // is returned. If only 2 failed, the dossier is returned with all 3 entries,
                // failed ones included.
                if(ctdApp != null && ctdApp.Submissions != null && ctdApp.Submissions.Count > 0)
                {
                    int count = ctdApp.Submissions.Values.Count(s => s.ErrorCode != (int)ValidateSubmissionEnum.Success);
                    if (count >= ctdApp.Submissions.Values.Count)
                    {
                        return null;
                    }

                    return ctdApp;
                }

                return null;
            }
            catch (Exception exc)
            {
                _log.Error("Error When Recognize EctdApplication", exc);
                return null;
            }
        }

        /// <summary>
        /// get info dossier from database
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="dossierName"></param>
        /// <returns></returns>
        public Dossier GetArchivedDossierFromDB(ArchiveRepository repository, string dossierName)
        {
            // The dossier service is resolved from the container for this single call. A null
            // result is passed straight back.
            var dbDossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(e => e.GetDossierWithRepository(repository, dossierName));
            if (dbDossier != null)
            {
                dbDossier.IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(dbDossier.Repository);
                // Any type other than "Non-eCTD" is handled as an EctdApplication. Its Submissions
                // are replaced by a dictionary keyed by sequence number, where a later duplicate
                // sequence overwrites an earlier one.
                if (dbDossier.DossierType != "Non-eCTD")
                {
                    var dicSubmissions = new Dictionary<string, Submission>();
                    foreach (var sub in DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<Submission>>(e => e.GetAllSubmissionsInfo(dbDossier as Dossier)))
                    {
                        dicSubmissions[sub.SequenceNumber] = sub;
                    }
                    (dbDossier as EctdApplication).Submissions = dicSubmissions;
                }
            }
            return dbDossier;
        }

        /// <summary>
        /// Inserts the dossier and, only if it received a positive DossierKey, inserts each
        /// submission linked to that key. It returns null when no key was assigned. For a stage
        /// other than Completed or InProgress, the submissions get the key but are not inserted.
        /// </summary>
        public Dossier InsertDossier(Dossier dossier, JobType jobType, string machineName)
        {
            this.BusinessLogger.ExecuteActionInOneCacheJob(dossier, jobType, machineName, job =>
            {
                this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e =>
                {
                    e.InsertDossier(dossier);
                    if (dossier.DossierKey > 0)
                    {
                        EctdApplication ctdApp = dossier as EctdApplication;
                        if (ctdApp != null)
                        {
                            foreach (var sub in ctdApp.Submissions.Values)
                            {
                                sub.DossierKey = dossier.DossierKey;
                                switch (ctdApp.Stage)
                                {
                                    case DossierStage.Completed:
                                        // Completed submissions get a database row, a caching log
                                        // entry under the job id, and a registration notification,
                                        // in that order.
                                        e.InsertSubmission(sub, this.CurrentUser.ID);
                                        this.BusinessLogger.AddCachingLogSubmissionCompleted(ctdApp, sub, job.Id, "Create");
                                        NotificationPublisher.NotifySubmissionRegistered(ctdApp, sub, this.CurrentUser, isCachingAction: true);
                                        break;
                                    case DossierStage.InProgress:
                                        // In-progress submissions also carry the dossier's
                                        // ConnectionKey before they are stored.
                                        sub.ConnectionKey = dossier.ConnectionKey;
                                        e.InsertInprogressSubmission(sub, this.CurrentUser.ID);
                                        this.BusinessLogger.AddCachingLogSubmissionCompleted(ctdApp, sub, job.Id, "Create");
                                        NotificationPublisher.NotifySubmissionRegistered(ctdApp, sub, this.CurrentUser, isCachingAction: true);
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The captured variable is what the method returns, so setting it to null
                        // tells the caller the insert produced no key.
                        dossier = null;
                    }
                });
            });

            return dossier;
        }

        /// <summary>
        /// Reconciles a freshly recognized dossier with its stored copy. It acts only when the
        /// stored dossier is an EctdApplication, the new one has submissions, and
        /// CheckUpdatingEctdApplication agrees. Shared sequences that changed are updated, new ones
        /// are inserted as in-progress, and stored ones no longer present are removed.
        /// </summary>
        public void UpdateDossier(Dossier dbDossier, EctdApplication eCTDApp, string machineName, JobType jobType)
        {
            var dbEctApplication = dbDossier as EctdApplication;

            if (dbEctApplication != null && eCTDApp.Submissions.Values.Count > 0)
            {
                if (this.CheckUpdatingEctdApplication(eCTDApp, dbEctApplication))
                {
                    this.BusinessLogger.ExecuteActionInOneCacheJob(eCTDApp, jobType, machineName, job =>
                    {
                        foreach (var updatedSub in eCTDApp.Submissions.Values)
                        {
                            updatedSub.DossierKey = dbEctApplication.DossierKey;
                            if (dbEctApplication.Submissions.ContainsKey(updatedSub.SequenceNumber))
                            {
                                Submission dbSub = dbEctApplication.Submissions[updatedSub.SequenceNumber];
                                // Only a strictly newer modification date triggers an update.
                                // Equal or older dates leave the stored row untouched.
                                if (updatedSub.LastModifiedDate > dbSub.LastModifiedDate)
                                {
                                    dbSub.LastModifiedDate = updatedSub.LastModifiedDate;
                                    // LastCachedDate is reset to a fixed constant and saved first.
                                    // Only the row count from the modified-date update then
                                    // decides between a Completed and a Failed log entry.
                                    dbSub.LastCachedDate = new DateTime(1990, 01, 01);
                                    this.UpdateSubmissionLastCachedDate(dbSub);
                                    if (this.UpdateSubmissionLastModifiedDate(dbSub) > 0)
                                    {
                                        this.BusinessLogger.AddCachingLogSubmissionCompleted(dbEctApplication, dbSub, job.Id, "Modify");
                                    }
                                    else
                                    {
                                        this.BusinessLogger.AddCachingLogSubmissionFailed(dbEctApplication, dbSub, job.Id, "Modify");
                                    }
                                }
                            }
                            else
                            {
                                updatedSub.ConnectionKey = dbEctApplication.ConnectionKey;
                                // The new dossier takes the stored DossierKey so the inserted
                                // in-progress submission links to the existing dossier row.
                                eCTDApp.DossierKey = dbEctApplication.DossierKey;
                                //we will insert every sequences for newly added dossier
                                this.InsertInprogressSubmission(updatedSub, eCTDApp, eCTDApp.Connection, job, "Create");
                            }
                        }

                        // Removal failures are logged and not rethrown. The modify and insert
                        // steps above sit outside this try.
                        try
                        {
                            // Removed means stored but absent from the new set. Example: stored
                            // {0000,0001,0002} and new {0000,0002,0003} give 0003 inserted above
                            // and 0001 removed here. ToList takes a copy, so deleting from the
                            // dictionary in the loop does not disturb the enumeration.
                            var removedSubmissions = dbEctApplication.Submissions.Values.Where(s => eCTDApp.Submissions.Values.FirstOrDefault(x => x.SequenceNumber == s.SequenceNumber) == null).ToList();
                            if (removedSubmissions != null && removedSubmissions.Count > 0)
                            {
                                foreach (Submission submission in removedSubmissions)
                                {
                                    // revoke access to the submission being deleted.
                                    // NOTE. we don't have dms access to the deleted submission.
                                    DIContainerAccess.Instance.ResolveFunc<IUserManagementService>(e => e.RevokeSubmissionPrivileges(submission));

                                    // RemoveSubmission swallows its own errors, so the in-memory
                                    // entry is dropped even if the database delete failed.
                                    this.RemoveSubmission(dbEctApplication, submission, job.Id, "Delete");
                                    if (dbEctApplication.Submissions.ContainsKey(submission.SequenceNumber))
                                        dbEctApplication.Submissions.Remove(submission.SequenceNumber);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            _log.Error("Error when processes to remove submissions which are not in eCTDApp Submissions", exc);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Applies a dossier rename. It runs only when the stored dossier is an EctdApplication
        /// with submissions, and always under JobType.UpdateDossierName.
        /// </summary>
        public void UpdateDossierName(Dossier dossier, EctdApplication eCTDApp, string machineName, JobType jobType)
        {
            var dbDossier = dossier as EctdApplication;
            if (dbDossier != null && dbDossier.Submissions.Count > 0)
            {
                this.BusinessLogger.ExecuteActionInOneCacheJob(dossier, JobType.UpdateDossierName, machineName, job =>
                {
                    try
                    {
                        // The merged dossier drives the loop. Each submission's application name
                        // is updated by SubmissionKey, and the boolean result chooses the log
                        // entry.
                        var updatedDossier = this.ConvertToNewDossier(eCTDApp, dbDossier);

                        foreach (var sub in updatedDossier.Submissions.Values)
                        {
                            var result = this.ExecuteActionWithoutDbTransaction<IDossierDBAccess, bool>(e => e.UpdateSubmissionApplicationName(sub.SubmissionKey, eCTDApp.Name));
                            if (result)
                            {
                                this.BusinessLogger.AddCachingLogSubmissionCompleted(updatedDossier, sub, job.Id, "Modify");
                            }
                            else
                            {
                                this.BusinessLogger.AddCachingLogSubmissionFailed(updatedDossier, sub, job.Id, "Modify");
                            }
                        }

                        // The dossier row is updated only after all submissions were processed.
                        // Any exception in this block logs a dossier failure and is rethrown to
                        // the caching job.
                        this.UpdateDossier(updatedDossier);
                        this.BusinessLogger.AddCachingLogDossierCompleted(updatedDossier, job.Id, "Update");
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("There is an error during updating information for '{0}' dossier. {1}", dossier.Name, ex);
                        this.BusinessLogger.AddCachingLogDossierFailed(dossier, job.Id, "Update", ex.Message);
                        throw ex;
                    }
                });
            }
        }

        /// <summary>
        /// Deletes one submission row and logs the outcome under the given job id. No exception
        /// leaves this method; a failure is logged with the id of its failed-log entry.
        /// </summary>
        public void RemoveSubmission(EctdApplication dossier, Submission dbSubmission, long jobId, string actionType)
        {
            try
            {
                this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e => e.RemoveSubmission(dbSubmission));
                this.BusinessLogger.AddCachingLogSubmissionCompleted(dossier, dbSubmission, jobId, actionType);
            }
            catch (Exception exc)
            {
                var logId = this.BusinessLogger.AddCachingLogSubmissionFailed(dossier, dbSubmission, jobId, actionType, exc.Message);
                // actionType is joined directly to the text, for example "Delete" with sequence
                // 0001, dossier "X" and log 42 gives "DeleteRemove Submission: 0001 of Dossier:
                // 'X' Failed,Log Id:42".
                string errorMessage = string.Format(actionType
                                + string.Format("Remove Submission: {0} of Dossier: '{1}' Failed,Log Id:{2}",
                                    dbSubmission.SequenceNumber, dossier.Name, logId));

                _log.Error(errorMessage, exc);
            }
        }

        /// <summary>
        /// These metadata methods pass straight through to IDossierDBAccess, keyed by the
        /// submission's integer key, and return whatever the data layer returns.
        /// </summary>
        public List<KeyValuePair<string, string>> InsertMetadataGroup(MetaDataGroup metadataGroup, int submissionKey)
        {
            return this.ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<KeyValuePair<string, string>>>(e => e.InsertMetadata(metadataGroup, submissionKey));
        }

        public bool InsertMetadata(Metadata metadata, int submissionKey)
        {
            return this.ExecuteActionWithoutDbTransaction<IDossierDBAccess, bool>(e => e.InsertMetadata(metadata, submissionKey));
        }

        public void ClearMetadata(int submissionKey)
        {
            this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e => e.ClearMetadata(submissionKey));
        }

        /// <summary>
        /// Splits an index file path into dossier folder name and sequence folder name. eCTD and
        /// EAEU need a sequence of exactly four digits, while eCTD4 accepts any number of digits.
        /// Example: "C:\Archive\DossierA\0003\" followed by the eCTD index name gives "DossierA"
        /// and "0003". A path that does not match gives two empty strings.
        /// </summary>
        private void ExtractSubmissionInfo(string indexFile, out string dossierName, out string seqNumber)
        {
            Regex regexObj = null;
            if (indexFile.EndsWith(INDEX_XML))
                regexObj = new Regex(@"(?<ParentPath>.*\\+)?(?<Dossier>.*)\\(?<Sequence>\d{4})\\" + INDEX_XML);
            else if(indexFile.EndsWith(INDEX_ECTD4_XML))
                regexObj = new Regex(@"(?<ParentPath>.*\\+)?(?<Dossier>.*)\\(?<Sequence>\d+)\\" + INDEX_ECTD4_XML);
            else if(indexFile.EndsWith(EAEUIndexFilename))
                regexObj = new Regex(@"(?<ParentPath>.*\\+)?(?<Dossier>.*)\\(?<Sequence>\d{4})\\" + EAEUIndexFilename);
            Match matchResults = regexObj.Match(indexFile);
            if (matchResults.Success)
            {
                dossierName = matchResults.Groups["Dossier"].Value;
                seqNumber = matchResults.Groups["Sequence"].Value;
            }
            else
            {
                dossierName = string.Empty;
                seqNumber = string.Empty;
            }
        }

        /// <summary>
        /// Adds a sequence only if the dossier does not hold it yet, and returns Success without
        /// doing anything when it does. A new sequence is built and validated, and a failed
        /// validation is returned before any database write. Otherwise the submission is inserted
        /// inside a caching job.
        /// </summary>
        private ValidateSubmissionEnum AddNewSubmission(EctdApplication dossier, string sequence, DmsFile dmsFile, JobType jobType)
        {
            // Because Result COLLECTION does not update Dossier/Submission Instance to Dictionary (arbitrary)
            // So we have to add the fixed Submission(sequence) to the Dossier
            // Check if (Key_Sequence) do not exist, then It is a newly added sequence WHATMORE IT IS THE LASTEST SEQUENCE
            if (!dossier.Submissions.ContainsKey(sequence))
            {
                Submission createdSub = new Submission(dossier.Region);
                createdSub.DossierKey = dossier.DossierKey;
                createdSub.SequenceNumber = sequence;
                createdSub.Dossier = dossier;
                createdSub.RegionName = dossier.Region;
                // The type comes from the index file name prefix, compared case-insensitively:
                // "index" means eCTD, "submissionunit" means eCTD4, and anything else EAEU.
                createdSub.DossierType = dmsFile.Name.StartsWith("index", StringComparison.InvariantCultureIgnoreCase)
                    ? "eCTD"
                    : dmsFile.Name.StartsWith("submissionunit", StringComparison.InvariantCultureIgnoreCase)
                        ? "eCTD4"
                        : "EAEU";
                createdSub.LastModifiedDate = dmsFile.ModifiedDateTime;
                // The entry is stored before building, so it stays in the dictionary even if
                // validation then fails.
                dossier.Submissions[sequence] = createdSub;
                createdSub = this.GetEctdManagerBusiness(dossier.Region, createdSub.DossierType).BuildSubmission(createdSub, dossier);
                // Checking sum
                var validateResult = this.ValidateSubmission(createdSub, dossier);
                if (validateResult != ValidateSubmissionEnum.Success)
                {
                    return validateResult;
                }

                this.BusinessLogger.ExecuteActionInOneCacheJob(dossier, jobType, Environment.MachineName, job =>
                {
                    this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e =>
                    {
                        try
                        {
                            createdSub.LastModifiedDate = dmsFile.ModifiedDateTime;
                            // The built instance is stored again, because BuildSubmission's return
                            // value replaced the local object stored earlier.
                            dossier.Submissions[sequence] = createdSub;
                            _log.InfoFormat("**START: Add submission '{0}' for Dossier '{1}' to the system.", sequence, dossier.Name);
                            this.InsertSubmission(e, dossier, createdSub, job);
                        }
                        catch (Exception ex)
                        {
                            // A failure is logged against the job and then rethrown out of the
                            // database action.
                            this.BusinessLogger.AddCachingLogSubmissionFailed(dossier, createdSub, job.Id, "Create", ex.Message);
                            throw ex;
                        }
                    });
                    _log.InfoFormat("**END: Add submission '{0}' for Dossier '{1}' to the system.", sequence, dossier.Name);
                });                
            }
            return ValidateSubmissionEnum.Success;
        }

        /// <summary>
        /// A positive row count from the date update logs Completed, zero logs Failed. An exception
        /// logs Failed with its message and is rethrown.
        /// </summary>
        private void UpdateSubmissionLastModifiedDate(IDossierDBAccess dbAccss, Submission updatedSub, EctdApplication dossier, CachingJob job)
        {
            try
            {
                if (dbAccss.UpdateSubmissionLastModifiedDate(updatedSub.SubmissionKey, updatedSub.LastModifiedDate) > 0)
                {
                    this.BusinessLogger.AddCachingLogSubmissionCompleted(dossier, updatedSub, job.Id, "Modify");
                }
                else
                {
                    this.BusinessLogger.AddCachingLogSubmissionFailed(dossier, updatedSub, job.Id, "Modify");
                }
            }
            catch (Exception ex)
            {
                this.BusinessLogger.AddCachingLogSubmissionFailed(dossier, updatedSub, job.Id, "Modify", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Links the submission to the dossier's key before inserting it. A positive result logs
        /// Completed and publishes a registration notification; otherwise a Failed entry is
        /// written. Exceptions are logged and not rethrown, so callers continue.
        /// </summary>
        private void InsertSubmission(IDossierDBAccess dbAccess, Dossier dossier, Submission sub, CachingJob job)
        {
            try
            {
                sub.DossierKey = dossier.DossierKey;

                if (dbAccess.InsertSubmission(sub, this.CurrentUser.ID) > 0)
                {
                    this.BusinessLogger.AddCachingLogSubmissionCompleted(dossier, sub, job.Id, "Create");
                    NotificationPublisher.NotifySubmissionRegistered(dossier as EctdApplication, sub, this.CurrentUser, isCachingAction: true);                    
                }
                else
                {
                    _log.InfoFormat("Failed to insert '{0}' submission of '{1}' dossier", sub.SequenceNumber, dossier.Name);
                    this.BusinessLogger.AddCachingLogSubmissionFailed(dossier, sub, job.Id, "Create");
                }
            }
            catch (Exception exc)
            {
                this.BusinessLogger.AddCachingLogSubmissionFailed(dossier, sub, job.Id, "Create", exc.Message);
                _log.Error(string.Format("Cannot insert submission {0} for dossier {1} to database.", sub.SequenceNumber, sub.ApplicationName), exc);
            }            
        }

        /// <summary>
        /// The pattern is not anchored, so this is true when it matches anywhere in the string. A
        /// new Regex is built on each call, and an invalid pattern throws ArgumentException.
        /// </summary>
        private bool RegularExpressionMatch(string regularExpression, string stringNeedValidate)
        {
            Regex regexObj = new Regex(regularExpression);
            Match matchResults = regexObj.Match(stringNeedValidate);
            return matchResults.Success;
        }
        #endregion
    }
}
