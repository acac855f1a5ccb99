/*
 * Keeps archived dossier data in step with changes to submission index files in a document
 * management store, and finds which numbered subfolders of a dossier folder hold submissions. The
 * three folder-discovery methods filter digit-named folders by the index files they contain. In
 * Quick mode they only check that at least one folder qualifies; in Full mode they keep just the
 * qualifying folders and write debug entries when none do. The public create, update and delete
 * methods each split an index file path into an archive location and a submission number, load the
 * archived dossier from the database, then add, rebuild or remove that submission, catching their
 * own exceptions and reporting the outcome as a ValidateSubmissionEnum or a bool. The remaining
 * methods pass reads straight to the dossier database layer or dossier service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using System.IO;
using VELTATIA.TRS.Common.Win.IO;
using Path = System.IO.Path;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public partial class JobDossierManager : JobBusiness, IJobDossierManager
    {
        #region Methods

        /// <summary>
        /// Returns the sequence folders of an EAEU dossier, that is folders whose name is exactly
        /// four digits and that hold an index file. A null entry in the input list is skipped by
        /// the first filter, because its length test compares null with 4. An empty input gives an
        /// empty result in both modes.
        /// </summary>
        public List<DmsFolder> GetEAEUSequenceFolders(List<DmsFolder> dmsFolders, DiscoveryMode discoveryMode = DiscoveryMode.Full)
        {
            //Get folders with name '0000', '0001', '0002', ..., '9999'
            //ex: '0000',...
            var sequenceFolders = dmsFolders.FindAll(dmsObject => dmsObject?.Name.Length == 4 && RegularExpressionMatch("^\\d{4}$", dmsObject.Name));

            // Swaps the extension of the EAEU index name for ".txt", so a name such as "x.xml"
            // becomes "x.txt". This name only counts in Full mode, and only when
            // _compatibleFirstDoc is set.
            string EAEUIndexTXTFilename = Path.GetFileNameWithoutExtension(EAEUIndexFilename) + ".txt";
            List<DmsFolder> result;

            // Quick mode stops at the first four-digit folder that holds an index file. It then
            // returns every four-digit folder, including ones without an index file, so callers
            // must not assume each returned folder is a real sequence.
            if (discoveryMode == DiscoveryMode.Quick)
            {
                // A child file matches when its name equals the index name without extension, or
                // starts with the full index name. If no folder has such a file, the result is a
                // new empty list.
                result = sequenceFolders.FirstOrDefault(sequenceFolder => sequenceFolder.ChildFiles
                                                        .Any(dmsFile => dmsFile.Name.Equals(Path.GetFileNameWithoutExtension(EAEUIndexFilename)) ||
                                                        dmsFile.Name.StartsWith(EAEUIndexFilename))) != null ?
                      sequenceFolders : new List<DmsFolder>();
            }
            else
            {
                //First check:the sub-folders which name are 4 number and have index.xml, index.txt files
                //ex: '000X', '00XX', '0XXX', 'XXXX'
                sequenceFolders = sequenceFolders.Where(sequenceFolder => sequenceFolder.ChildFiles
                                                        .Any(dmsFile => dmsFile.Name.Equals(Path.GetFileNameWithoutExtension(EAEUIndexFilename)) ||
                                                        dmsFile.Name.StartsWith(EAEUIndexFilename) ||
                                                        (_compatibleFirstDoc && dmsFile.Name.Equals(EAEUIndexTXTFilename))))
                                                        .ToList();

                //Second check:the sub-folders which name are 4 number and no have index.xml, index.txt files
                //Log error info to Debug file run Job Space.
                if (sequenceFolders == null || sequenceFolders.Count == 0)
                {
                    // The four-digit filter is applied again to the original list, because the
                    // filtered list is empty at this point. The debug entries then show what each
                    // candidate folder held in place of an index file.
                    var has4NumberDmsFolders = dmsFolders.FindAll(dmsObject => dmsObject?.Name.Length == 4 && RegularExpressionMatch("^\\d{4}$", dmsObject.Name));

                    foreach (var has4NumberDmsFolder in has4NumberDmsFolders)
                    {
                        // An empty folder gets one entry. Otherwise there is one entry per child
                        // file, giving its name and path.
                        if (has4NumberDmsFolder.ChildFiles.Count == 0)
                        {
                            _log.Debug("File under " + has4NumberDmsFolder.FullPath + ": empty folder");
                        }
                        else
                        {
                            foreach (var childFile in has4NumberDmsFolder.ChildFiles)
                            {
                                _log.Debug("Index file not found: " + "File under " + has4NumberDmsFolder.FullPath + " --> name: " + childFile.Name + ", path: " + childFile.FullPath);
                            }
                        }
                    }
                }

                // In Full mode the result holds only folders that passed the index-file test, in
                // input order. It may be empty, but it is never null.
                result = sequenceFolders;
            }

            return result;
        }

        /// <summary>
        /// Function for Get Ectd4 Sequence Folders
        /// </summary>
        /// <param name="dmsFolders"></param>
        /// <param name="discoveryMode"></param>
        /// <returns></returns>
        public List<DmsFolder> GetEctd4SequenceFolders(List<DmsFolder> dmsFolders, DiscoveryMode discoveryMode = DiscoveryMode.Full)
        {
            //Get folders with name '0000', '0001', '0002', ..., '9999'
            //ex: '0000',...
            var sequenceFolders = dmsFolders.FindAll(dmsObject => RegularExpressionMatch("^\\d+$", dmsObject.Name));

            // Unlike the EAEU variant, the name filter here accepts digit-only names of any
            // length, such as "7" or "00012". A null entry in the list would be dereferenced.
            List<DmsFolder> result;

            // Quick mode returns every digit-named folder once any one of them holds a
            // "submissionunit" file or a file starting with INDEX_ECTD4_XML. Otherwise it returns
            // an empty list.
            if (discoveryMode == DiscoveryMode.Quick)
            {
                // The same two file tests are used in Full mode below, but there they decide which
                // folder by folder is kept. There is no ".txt" compatibility case for this format.
                result = sequenceFolders.FirstOrDefault(sequenceFolder => sequenceFolder.ChildFiles
                                                        .Any(dmsFile => dmsFile.Name.Equals("submissionunit") ||
                                                        dmsFile.Name.StartsWith(INDEX_ECTD4_XML))) != null ?
                      sequenceFolders : new List<DmsFolder>();
            }
            else
            {
                //First check:the sub-folders which name are 4 number and have index.xml, index.txt files
                //ex: '000X', '00XX', '0XXX', 'XXXX'
                sequenceFolders = sequenceFolders.Where(sequenceFolder => sequenceFolder.ChildFiles
                                                        .Any(dmsFile => dmsFile.Name.Equals("submissionunit") ||
                                                        dmsFile.Name.StartsWith(INDEX_ECTD4_XML))).ToList();

                //Second check:the sub-folders which name are 4 number and no have index.xml, index.txt files
                //Log error info to Debug file run Job Space.
                if (sequenceFolders == null || sequenceFolders.Count == 0)
                {
                    // When no folder qualifies, debug entries are written for the folders matched
                    // by this pattern. The returned result stays the empty filtered list.
                    var has4NumberDmsFolders = dmsFolders.FindAll(dmsObject => RegularExpressionMatch("^\\d$", dmsObject.Name));

                    foreach (var has4NumberDmsFolder in has4NumberDmsFolders)
                    {
                        if (has4NumberDmsFolder.ChildFiles.Count == 0)
                        {
                            _log.Debug("File under " + has4NumberDmsFolder.FullPath + ": empty folder");
                        }
                        else
                        {
                            foreach (var childFile in has4NumberDmsFolder.ChildFiles)
                            {
                                _log.Debug("Index file not found: " + "File under " + has4NumberDmsFolder.FullPath + " --> name: " + childFile.Name + ", path: " + childFile.FullPath);
                            }
                        }
                    }
                }

                // Full-mode result: only digit-named folders that contain an eCTD 4 index file,
                // kept in input order.
                result = sequenceFolders;
            }

            return result;
        }

        /// <summary>
        /// Function for Get All Sequence Folders
        /// </summary>
        /// <param name="dmsFolders"></param>
        /// <param name="discoveryMode"></param>
        /// <returns></returns>
        public List<DmsFolder> GetAllSequenceFolders(List<DmsFolder> dmsFolders, DiscoveryMode discoveryMode = DiscoveryMode.Full)
        {
            //Get folders with name '0000', '0001', '0002', ..., '9999'
            //ex: '0000',...
            var sequenceFolders = dmsFolders.FindAll(dmsObject => RegularExpressionMatch("^\\d+$", dmsObject.Name));

            List<DmsFolder> result;
            // Combines the classic and eCTD 4 index tests. Unlike the two methods above, both
            // modes sort the result by folder name, so "0002", "0000", "0001" come back as "0000",
            // "0001", "0002".
            if (discoveryMode == DiscoveryMode.Quick)
            {
                // Quick mode uses exact name matches here, while Full mode below also accepts
                // names that start with INDEX_XML or INDEX_ECTD4_XML. A folder whose index file
                // only has a longer name therefore counts in Full mode but not in Quick mode.
                result = sequenceFolders.FirstOrDefault(sequenceFolder => sequenceFolder.ChildFiles
                                                        .Any(dmsFile => dmsFile.Name.Equals(INDEX_XML) || dmsFile.Name.Equals("index") ||
                                                        dmsFile.Name.Equals(INDEX_ECTD4_XML) || dmsFile.Name.Equals("submissionunit"))) != null ?
                      sequenceFolders.OrderBy(s => s.Name).ToList() : new List<DmsFolder>();
            }
            else
            {
                //First check:the sub-folders which name are 4 number and have index.xml, index.txt files
                //ex: '000X', '00XX', '0XXX', 'XXXX'
                sequenceFolders = sequenceFolders.Where(sequenceFolder => sequenceFolder.ChildFiles
                                                        .Any(dmsFile => dmsFile.Name.StartsWith(INDEX_XML) || dmsFile.Name.Equals("index") ||
                                                        (_compatibleFirstDoc && dmsFile.Name.Equals("index.txt")) ||
                                                        dmsFile.Name.StartsWith(INDEX_ECTD4_XML) || dmsFile.Name.Equals("submissionunit") ||
                                                        (_compatibleFirstDoc && dmsFile.Name.Equals("submissionunit.txt")))).ToList();
                //Second check:the sub-folders which name are 4 number and no have index.xml, index.txt files
                //Log error info to Debug file run Job Space.
                if (sequenceFolders == null || sequenceFolders.Count == 0)
                {
                    // Runs only when no folder passed the Full-mode test. It writes the debug
                    // entries for the folders matched by this pattern and leaves the empty result
                    // unchanged.
                    var has4NumberDmsFolders = dmsFolders.FindAll(dmsObject => RegularExpressionMatch("^\\d$", dmsObject.Name));

                    foreach (var has4NumberDmsFolder in has4NumberDmsFolders)
                    {
                        if (has4NumberDmsFolder.ChildFiles.Count == 0)
                        {
                            _log.Debug("File under " + has4NumberDmsFolder.FullPath + ": empty folder");
                        }
                        else
                        {
                            foreach (var childFile in has4NumberDmsFolder.ChildFiles)
                            {
                                _log.Debug("Index file not found: " + "File under " + has4NumberDmsFolder.FullPath + " --> name: " + childFile.Name + ", path: " + childFile.FullPath);
                            }
                        }
                    }
                }
                // ToList always yields a list, so the Full-mode result is an ordered, possibly
                // empty list.
                result = sequenceFolders?.OrderBy(s => s.Name).ToList();
            }

            return result;
        }

        /// <summary>
        /// Resolves the dossier service from the DI container and returns its dictionary of
        /// dossiers for the repository. No database transaction is opened here.
        /// </summary>
        public Dictionary<string, Dossier> GetArchivedDossierListFromDB(ArchiveRepository repository)
        {
            return DIContainerAccess.Instance.ResolveFunc<IDossierService, Dictionary<string, Dossier>>(e => e.GetDictionaryDossier(repository));
        }

        public bool HasCorrespondence(EctdApplication ectdApplication, TrsVwrUser currentUser = null)
        {
            // Without a user, the manager's own credential is used; otherwise a credential is
            // built for that user. The choice affects which DMS content the folder lookup below
            // can see.
            TRS.WCF.DMS.Domain.DmsCredential credential = currentUser == null ? CreateDmsCredential() : DmsAccessUtil.CreateDmsCredential(currentUser);
            // Fetches the dossier folder at the application's archive location, and its child
            // folders feed the folder-based overload below.
            DmsFolder dossierFolder = DmsAccessUtil.GetInformationDmsFolder(ectdApplication.ArchiveLocation, credential);
            return HasCorrespondence(ectdApplication, dossierFolder);
        }

        public bool HasCorrespondence(EctdApplication ectdApplication, DmsFolder dossierFolder)
        {
            bool result = false;

            try
            {
                // Only archived dossiers with a repository are checked. Every other stage returns
                // false without touching the folder.
                if (ectdApplication.Repository != null && ectdApplication.Stage == DossierStage.Archived)
                {
                    // Sequence folders are collected only for the "FirstDoc" archive type. Any
                    // other type passes an empty list along with the type name to the
                    // three-argument overload.
                    List<DmsFolder> sequenceFolders = (ectdApplication.Repository != null && ectdApplication.Repository.ArchiveType == "FirstDoc") ?
                                             GetSequenceFolders(dossierFolder.ChildFolders) :
                                             new List<DmsFolder>();

                    // The decision itself is made by the three-argument overload, which receives
                    // the folders and the archive type.
                    result = HasCorrespondence(ectdApplication, sequenceFolders, ectdApplication.Repository.ArchiveType);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed check reads as "no correspondence"
                // (false) to the caller.
                _log.Error("There is an error during checking Correspondence.", ex);
            }

            return result;
        }

        public ValidateSubmissionEnum CreateSubmission(ArchiveRepository archiveRepository, string indexFile, JobType jobType)
        {
            try
            {
                // Only paths ending in one of the three recognised index file names are handled.
                // Any other path falls through to Valid without any change.
                if (!string.IsNullOrEmpty(indexFile) && ((indexFile.EndsWith(EAEUIndexFilename) || (indexFile.EndsWith(INDEX_XML)) || indexFile.EndsWith(INDEX_ECTD4_XML))))
                {
                    // Splits the index path into the dossier's archive location and the submission
                    // number. If either comes back empty, nothing is created.
                    ExtractSubmissionInfo(indexFile, out string archiveLocation, out string submissionNumber);

                    TRS.WCF.DMS.Domain.DmsCredential credential = CreateDmsCredential();
                    DmsFile newSubFile = null;
                    // The index file must still exist in the DMS. Its metadata is handed to
                    // AddNewSubmission when the dossier is already archived.
                    newSubFile = DmsAccessUtil.GetFile(indexFile, credential);

                    // Both parts of the path must be non-empty and the DMS file must be found.
                    // Otherwise the method returns Valid without creating anything.
                    if (!(string.IsNullOrEmpty(archiveLocation) || string.IsNullOrEmpty(submissionNumber)) && newSubFile != null)
                    {
                        Dossier archivedDossier = GetArchivedDossierFromDB(archiveRepository, archiveLocation);

                        // A known eCTD dossier gets just the new submission added. A "Non-eCTD"
                        // dossier matches neither branch and falls through to Valid.
                        if (archivedDossier != null && archivedDossier.DossierType != "Non-eCTD")
                        {
                            EctdApplication ectdApplication = archivedDossier as EctdApplication;

                            return AddNewSubmission(ectdApplication, submissionNumber, newSubFile, jobType);
                        }
                        else if (archivedDossier == null)
                        {
                            // The dossier is not in the database yet, so the whole application is
                            // built from this index file instead of a single submission.
                            return AddEntireEctdApplication(archiveRepository, indexFile, jobType, archiveLocation);
                        }
                    }
                }

                // Valid is also returned when nothing was done, so callers cannot tell "created"
                // from "ignored" by the result alone.
                return ValidateSubmissionEnum.Valid;
            }
            catch (Exception e)
            {
                _log.Error(String.Format("There is an error during creating a submission from '{0}'.", indexFile), e);
                // Failures are logged but still reported as Valid. UpdateSubmission reports
                // failures as Unknown instead.
                return ValidateSubmissionEnum.Valid;
            }
        }

        public ValidateSubmissionEnum UpdateSubmission(ArchiveRepository archiveRepository, string indexFile, JobType jobType)
        {
            try
            {
                // Same entry checks as CreateSubmission. Here, though, an unrecognised path,
                // missing path parts, a missing file or a Non-eCTD dossier all end in Unknown
                // rather than Valid.
                if (!string.IsNullOrEmpty(indexFile) && ((indexFile.EndsWith(EAEUIndexFilename) || (indexFile.EndsWith(INDEX_XML)) || indexFile.EndsWith(INDEX_ECTD4_XML))))
                {
                    ExtractSubmissionInfo(indexFile, out string archiveLocation, out string submissionNumber);

                    TRS.WCF.DMS.Domain.DmsCredential credential = CreateDmsCredential();
                    DmsFile newSubFile = null;
                    newSubFile = DmsAccessUtil.GetFile(indexFile, credential);

                    if (!(string.IsNullOrEmpty(archiveLocation) || string.IsNullOrEmpty(submissionNumber)) && newSubFile != null)
                    {
                        Dossier archivedDossier = GetArchivedDossierFromDB(archiveRepository, archiveLocation);

                        if (archivedDossier != null && archivedDossier.DossierType != "Non-eCTD")
                        {
                            EctdApplication ectdApplication = archivedDossier as EctdApplication;

                            // An existing submission is rebuilt and checked. A submission number
                            // not yet in the dossier is added as new instead.
                            if (ectdApplication.Submissions.ContainsKey(submissionNumber))
                            {
                                Submission updatedSub = ectdApplication.Submissions[submissionNumber];
                                // Inactive submissions are left untouched and still reported as
                                // Valid.
                                if (updatedSub.Inactive)
                                {
                                    return ValidateSubmissionEnum.Valid;
                                }
                                // The region is copied from the dossier before rebuilding, so the
                                // region-specific manager sees matching data.
                                updatedSub.RegionName = archivedDossier.Region;
                                // From EUSH v2020_06 file, the new leaf added: eu-regional.dossier-type
                                string dossierType = !string.IsNullOrEmpty(updatedSub.DossierType) ? updatedSub.DossierType : ectdApplication.DossierType;
                                // The submission's own dossier type wins when set. For example, a
                                // submission typed "A" in an application typed "B" is built by the
                                // manager for region plus "A".
                                updatedSub = GetEctdManagerBusiness(ectdApplication.Region, dossierType).BuildSubmission(updatedSub, ectdApplication);

                                // Should REJECT the submission if the submission is invalid otherwise the changes of SubmissionLastModifiedDate will be saved into DB
                                ValidateSubmissionEnum result = ValidateSubmission(updatedSub, ectdApplication, false);
                                // Any result other than Valid stops the update here, so a
                                // rejected submission does not have its last-modified date
                                // refreshed.
                                bool isRejected = result != ValidateSubmissionEnum.Valid;
                                if (isRejected)
                                    return result;

                                // The update is written only when the DMS file is newer than the
                                // stored last-modified date and the submission has been cached
                                // before (LastCachedDate above DateTime.MinValue). Otherwise the
                                // method returns Valid without writing.
                                if ((newSubFile.ModifiedDateTime > updatedSub.LastModifiedDate) && updatedSub.LastCachedDate > DateTime.MinValue)
                                {
                                    _log.InfoFormat("**START: Update submission '{0}' of dossier '{1}'.", submissionNumber, archiveLocation);

                                    // The write runs inside one cache job for the dossier, which
                                    // supplies the job passed to the date update.
                                    BusinessLogger.ExecuteActionInOneCacheJob(ectdApplication, jobType, Environment.MachineName,
                                                                                (job) =>
                                                                                {
                                                                                    ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                                                                                    {
                                                                                        // The new date is set on the submission just before
                                                                                        // it is saved without a database transaction, so it
                                                                                        // is changed in memory only inside this job.
                                                                                        updatedSub.LastModifiedDate = newSubFile.ModifiedDateTime;
                                                                                        UpdateSubmissionLastModifiedDate(dbAccess, updatedSub, ectdApplication, job);
                                                                                    });
                                                                                });

                                    _log.InfoFormat("**END: Update submission '{0}' of dossier '{1}'.", submissionNumber, archiveLocation);
                                }
                            }
                            else
                            {
                                // A number not in the dossier's submissions is handled as a newly
                                // arrived submission.
                                return AddNewSubmission(ectdApplication, submissionNumber, newSubFile, jobType);
                            }

                            return ValidateSubmissionEnum.Valid;
                        }
                        else if (archivedDossier == null)
                        {
                            return AddEntireEctdApplication(archiveRepository, indexFile, jobType, archiveLocation);
                        }
                    }

                    // Reached when path parts or the DMS file are missing, or the dossier is
                    // "Non-eCTD".
                    return ValidateSubmissionEnum.Unknown;
                }

                // Reached when the path is empty or does not end in a recognised index file name.
                return ValidateSubmissionEnum.Unknown;
            }
            catch (Exception e)
            {
                _log.Error(String.Format("Unknow error: There is an error during updating a submission from '{0}'.", indexFile), e);
                // Any exception during the update is logged and reported as Unknown.
                return ValidateSubmissionEnum.Unknown;
            }
        }

        public bool DeleteSubmission(ArchiveRepository archiveRepository, string indexFile, JobType jobType)
        {
            try
            {
                // Unlike create and update, the index file is not fetched from the DMS here, so a
                // delete is processed even when the file no longer exists.
                if (!string.IsNullOrEmpty(indexFile) && (indexFile.EndsWith(EAEUIndexFilename) || indexFile.EndsWith(INDEX_XML) || indexFile.EndsWith(INDEX_ECTD4_XML)))
                {
                    // Without both an archive location and a submission number there is nothing to
                    // delete, and the method returns false.
                    ExtractSubmissionInfo(indexFile, out string archiveLocation, out string submissionNumber);

                    if (!(string.IsNullOrEmpty(archiveLocation) || string.IsNullOrEmpty(submissionNumber)))
                    {
                        // A dossier that is missing, or that is not an EctdApplication, gives null
                        // here and leads to false.
                        EctdApplication dossier = GetArchivedDossierFromDB(archiveRepository, archiveLocation) as EctdApplication;

                        if (dossier != null)
                        {
                            if (dossier.Submissions.ContainsKey(submissionNumber))
                            {
                                Submission submission = dossier.Submissions[submissionNumber];
                                // Submissions grouped as CLM are never deleted this way; the
                                // method returns false for them.
                                if(submission.GroupedSubmissionType != GroupedSubmissionType.CLM)
                                {
                                    // The submission is removed from the loaded dossier's
                                    // dictionary before the three-argument DeleteSubmission runs,
                                    // so that call sees the dossier without it.
                                    dossier.Submissions.Remove(submissionNumber);
                                    DeleteSubmission(submission, dossier, jobType);
                                    return true;
                                }
                            }
                        }
                    }
                }

                // False covers every case where nothing was deleted, and also any exception.
                return false;
            }
            catch (Exception e)
            {
                _log.Error(String.Format("There is an error during deleting a submission from '{0}'.", indexFile), e);
                return false;
            }
        }

        /// <summary>
        /// Function for Get Submission Last Modified Date
        /// </summary>
        /// <param name="rep"></param>
        /// <returns></returns>
        public DateTime GetSubmissionLastModifiedDate(ArchiveRepository rep)
        {
            // Reads the repository's submission last-modified date through the dossier database
            // layer without a transaction.
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, DateTime>(e => e.GetSubmissionLastModifiedDate(rep));
        }

        /// <summary>
        /// Function for Get Dossiers
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="dossierType"></param>
        /// <returns></returns>
        public List<Dossier> GetDossiers(ArchiveRepository repository, string dossierType)
        {
            // Passes the repository and dossier type straight to the database layer, again without
            // a transaction.
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<Dossier>>(e => e.GetDossiers(repository, dossierType));
        }

        public List<Submission> GetSubmissionsWithoutNonPriSubmission(long dossierKey)
        {
            // Database read for one dossier key. The filtering implied by the name is done by the
            // database layer.
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<Submission>>(e => e.GetSubmissionsWithoutNonPriSubmission(dossierKey));
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Deletes one submission row within a caching job and records the outcome in the caching
        /// log under "Delete".
        /// </summary>
        private void DeleteSubmission(IDossierDBAccess dbAccess, Submission deletedSub, EctdApplication dossier, CachingJob job)
        {
            try
            {
                dbAccess.RemoveSubmission(deletedSub);
                BusinessLogger.AddCachingLogSubmissionCompleted(dossier, deletedSub, job.Id, "Delete");
                // Task closing catches its own exceptions, so a failure there still leaves the
                // deletion logged as completed.
                CloseOpenTasksForDeletedSubmission(dossier, deletedSub, job);
            }
            catch (Exception ex)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(dossier, deletedSub, job.Id, "Delete", ex.Message);
                // The failure is logged as "Delete" failed in the caching log, then the exception
                // is thrown again so the surrounding job sees it.
                throw ex;
            }
        }

        private void CloseOpenTasksForDeletedSubmission(EctdApplication dossier, Submission deletedSub, CachingJob job)
        {
            // Tasks are looked up by dossier key and sequence number. Without a positive key or a
            // non-blank sequence number there is nothing to match, so nothing is closed.
            if (dossier == null || deletedSub == null || dossier.DossierKey <= 0 || string.IsNullOrWhiteSpace(deletedSub.SequenceNumber))
            {
                return;
            }

            try
            {
                // The current user's name is passed as the closer. It is null when no user is set.
                string userName = CurrentUser?.Name;
                IDossierService dossierService = DIContainerAccess.Instance.Resolve<IDossierService>();
                // The service closes the open tasks for this submission and returns the closed
                // ones. A null return is treated as no tasks.
                List<TaskDetailsResult> completedTasks = dossierService.CloseOpenTasksBySubmission(dossier.DossierKey, deletedSub.SequenceNumber, userName) ?? new List<TaskDetailsResult>();
                // Entries that are null, have a null task, or have a TaskId of zero or less are
                // skipped, because the null-conditional comparison with 0 is then false.
                foreach (TaskDetailsResult item in completedTasks.Where(t => t?.Task?.TaskId > 0))
                {
                    EnqueueTaskClosedNotification(dossierService, item, userName);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failure here never undoes or fails the
                // submission deletion.
                _log.Error($"Failed to auto close task(s) for deleted submission {dossier.DossierKey}/{deletedSub.SequenceNumber}.", ex);
            }
        }
        #endregion
    }
}
