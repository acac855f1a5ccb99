/*
 * Helpers for a partial JobDossierManager that read archived dossiers from DMS, decide whether a
 * stored eCTD application needs updating, and work out sequence folders, dossier types and
 * submission backbone paths. Administration settings and dossier items come from services resolved
 * through DIContainerAccess. Database reads and writes go through
 * ExecuteActionWithoutDbTransaction, and most of those wrappers log and swallow their exceptions.
 * The remaining helpers report failed submissions to the caching job log, remove duplicate
 * dossiers each under its own caching job, and list the leaves a re-synced submission has added.
 */
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.EU.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.US.Entity;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using static VELTATIA.TRS.Viewer.Ectd4.Region.US.Entity.Enums;
using static VELTATIA.TRS.Viewer.Ectd4.Region.EU.Entity.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Viewer.Ectd4.Logic;
using System.Data;
using System.Data.SqlClient;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public partial class JobDossierManager : JobBusiness, IJobDossierManager
    {
        /// <summary>
        /// Get archived dossier from dms
        /// </summary>
        /// <param name="dbDossier">Dossier in databsse</param>
        /// <returns></returns>
        private Dossier GetArchivedDossierWithoutMetadata(Dossier dbDossier)
        {
            // Without a repository there is no archive path to measure the searching level
            // against, so null is returned before any DMS call is made.
            if (dbDossier.Repository == null)
            {
                return null;
            }
            DmsFolder archivedDossierFolder = null;

            string archiveFolder = dbDossier.ArchiveLocation;
            // Fresh credentials are built for each lookup; a null folder means nothing was found
            // at the dossier's ArchiveLocation, and that is treated the same as having no archived
            // dossier.
            archivedDossierFolder = DmsAccessUtil.GetInformationDmsFolder(archiveFolder, CreateDmsCredential());

            if (archivedDossierFolder == null)
            {
                return null;
            }

            // Manually classified dossiers are returned exactly as stored in the database, because
            // their structure is not rebuilt from the archive folder.
            if (dbDossier.IsManualClassify)
            {
                return dbDossier;
            }
            else
            {
                // The searching level passed on is derived from where the archive folder sits
                // relative to the repository's ArchivePath.
                Dossier ectdDossierFromCTD = GetArchivedDossierInformation(archivedDossierFolder, dbDossier.Repository, GetSearchingLevel(dbDossier.Repository?.ArchivePath, archiveFolder));
                return ectdDossierFromCTD;
            }
        }
        private Dossier GetDossierFromeCTD(Dossier sourceDossier)
        {
            return null;
        }


        /// <summary>
        /// Check updated ectd application
        /// </summary>
        /// <param name="dmsEctdApp"></param>
        /// <param name="dbEctdApp"></param>
        private bool CheckUpdatingEctdApplication(EctdApplication dmsEctdApp, EctdApplication dbEctdApp)
        {
            // Returns true as soon as one DMS submission is missing from the database or is newer
            // than its stored copy. For example, if the database holds 0000 modified at 10:00 and
            // DMS holds 0000 modified at 11:00, the result is true. Submissions present only in
            // the database never set the flag, and an empty DMS submission set gives false.
            bool isUpdateOk = false;
            foreach (var dmsSub in dmsEctdApp.Submissions.Values)
            {
                if (dbEctdApp.Submissions.ContainsKey(dmsSub.SequenceNumber))
                {
                    var dbSub = dbEctdApp.Submissions[dmsSub.SequenceNumber];
                    if (dmsSub.LastModifiedDate > dbSub.LastModifiedDate)
                    {
                        isUpdateOk = true;
                        break;
                    }
                }
                else
                {
                    isUpdateOk = true;
                    break;
                }
            }
            return isUpdateOk;
        }
        private EctdApplication ConvertToNewDossier(EctdApplication eCTDApp, EctdApplication dbDossier)
        {
            // Starting from a copy of the database application keeps its keys and stored values;
            // only the name, modified date and relative path are taken from the DMS application.
            EctdApplication newAppl = dbDossier.CopyTo<EctdApplication, EctdApplication>();
            newAppl.Name = eCTDApp.Name;
            newAppl.ModifiedDate = eCTDApp.ModifiedDate;
            // Every occurrence of the old name in the path is replaced, so with old name "ABC" and
            // new name "XYZ", "Archive\ABC" becomes "Archive\XYZ".
            newAppl.RelativePath = newAppl.RelativePath.Replace(dbDossier.Name, eCTDApp.Name);
            return newAppl;
        }
        private string GetEctdRegion(XDocument doc)
        {
            string ectdRegion = string.Empty;

            // The detector is resolved with the XML document as a construction argument; if no
            // detector is resolved, the region stays an empty string.
            IEctdRegionDetector ectdRegionDetector = DIContainerAccess.Instance.Resolve<IEctdRegionDetector>(new List<object>() { doc });
            if (ectdRegionDetector != null)
            {
                ectdRegion = ectdRegionDetector.GetRegionName();
            }

            return ectdRegion;
        }
        /// <summary>
        /// Get all subtypes
        /// </summary>
        private List<Subtype> GetAllSubTypes()
        {
            // Any service exception becomes null, so callers must tell a failed lookup (null)
            // apart from an empty list.
            try
            {
                return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<Subtype>>(e => e.GetSubtypes());
            }
            catch (Exception)
            {
                return null;
            }
        }

        private List<CorrespondenceSetting> GetCorrespondenceSetting()
        {
            try
            {
                // As with subtypes, a failure returns null instead of throwing.
                return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<CorrespondenceSetting>>(e => e.GetCorrespondenceSettings());
            }
            catch (Exception)
            {
                return null;
            }
        }

        private List<CorrespondenceTortenex> GetCorrespondenceSettingVV()
        {
            try
            {
                // Reads the Tortenex configuration settings through the same administration
                // service and uses the same rule of null on failure.
                return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<CorrespondenceTortenex>>(e => e.GetTortenexConfigSettings());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the current list of dossier items for a given repository.
        /// </summary>
        /// <param name="repo">Archive repository</param>
        /// <returns>List of dossier items</returns>
        public List<DossierItem> GetDossierItems(ArchiveRepository repo)
        {
            // Unlike the neighbouring lookups, this has no try/catch, so service exceptions reach
            // the caller.
            return DIContainerAccess.Instance.ResolveFunc<IDossierService, List<DossierItem>>(e => e.GetDossierItems(repo));
        }

        public string GetSubmissionPath(string dossierName, string region, string dossierType, string sequenceNumber, ArchiveRepository repo)
            {
            // The application built here is transient and never stored; it exists only so the
            // region's manager can compute paths, with Stage Archive and a RelativePath equal to
            // the dossier name.
            Ectd.Entity.EctdApplication eCTDApp = new Ectd.Entity.EctdApplication {
                               DossierType = dossierType,
                               Region = region,
                Repository = repo,
                               IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(repo),
                Name = dossierName, Stage = Entity.DossierView.DossierStage.Archive, RelativePath = dossierName
            };

            // The submission takes the application's DossierKey and the requested sequence number
            // before BuildSubmission fills in its paths.
            Submission newSubmission = new Ectd.Entity.Submission(region)
            {
                DossierKey = eCTDApp.DossierKey,
                SequenceNumber = sequenceNumber
            };

            // The manager is chosen by region and dossier type, so the same sequence number can
            // resolve to different paths in different regions.
            var manager = this.GetEctdManagerBusiness(region, dossierType);
            newSubmission = manager.BuildSubmission(newSubmission, eCTDApp);
            // A Mixed grouped submission has no single backbone to point at, so the result is an
            // empty string rather than a path.
            if (newSubmission.GroupedSubmissionType == GroupedSubmissionType.Mixed) { return ""; }
            // The path is joined with a backslash; for example, a SubmissionPath of "D1\0001" and
            // a backbone path of "index.xml" give "D1\0001\index.xml".
            return newSubmission.SubmissionPath + "\\" + newSubmission.IchBackboneFilePath;
        }

        /// <summary>
        /// Add log and job when the submission is invalid
        /// </summary>
        /// <param name="job"></param>
        /// <param name="ectdDossier"></param>
        /// <param name="sub"></param>
        private void AddReportAndLogSubmissionInvalid(CachingJob job, Dossier ectdDossier, Submission sub)
        {
            // Log job for failed submission
            BusinessLogger.AddCachingJob(job);
            // The job is recorded first whatever the error code; for codes not handled below, log
            // stays empty and neither a failed-submission entry nor an error line is written.
            string log = string.Empty;
            if (sub.ErrorCode == (int)Submission.ErrorType.Invalid_Xml)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, JobError.InvalidXml);
                log = "The submission " + sub.SequenceNumber + " (Dossier: " + ectdDossier.Name + "; Dossier stage: Archive) is invalid XML ";
            }
            else if (sub.ErrorCode == (int)Submission.ErrorType.Cannot_Read_M1_Node)
            {
                // An unreadable M1 node is reported with the same InvalidXml job error as
                // malformed XML, so only the log text tells the two apart.
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, JobError.InvalidXml);
                log = "Can't read M1 node/Region.xml for dossier '" + ectdDossier.Name + "' submission  '" + sub.SequenceNumber + "'.";
            }
            else if (sub.ErrorCode == (int)Submission.ErrorType.Not_Supported_DTD)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, JobError.DtdNotSupportXml);
                log = "Unable to register sequence  '" + sub.SequenceNumber + "' of the dossier '" + ectdDossier.Name + "' due to an Unsupported DTD.";
            }
            else if (sub.ErrorCode == (int)Submission.ErrorType.SequenceNumber_Not_Match_With_Physical)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, JobError.InvalidSeqNumber);
                log = "The sequence number: " + sub.SequenceNumber + " (Dossier: " + ectdDossier.Name + "; Dossier stage: Archive) in the XML backbone file is not matched with the physical folder ";
            }
            else if (sub.ErrorCode == (int)Submission.ErrorType.Error_Getting_Value_From_Xml)
            {
                // A value-read failure shares the InvalidSeqNumber job error with a mismatched
                // sequence number.
                BusinessLogger.AddCachingLogSubmissionFailed(ectdDossier, sub, job.Id, JobError.InvalidSeqNumber);
                log = "There is an error during process sequence number: " + sub.SequenceNumber + " of the dossier: " + ectdDossier.Name + "; See the log file for details";
            }
            if (!string.IsNullOrEmpty(log))
            {
                _log.Error(log);
            }
        }

        public List<string> GetMetadataAttributeNames()
        {
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<string>>(e => e.GetMetadataAttributeNames());
        }

        public List<DocumentReference> GetListDocumentReferenceBySubmssion(long SubmissionKey)
        {
            // Starting with an empty list means a failed query also returns an empty list, which
            // callers cannot tell apart from a submission with no references.
            var result = new List<DocumentReference>();
            try
            {
                result = ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<DocumentReference>>(e => e.GetListDocumentReferenceBySubmssion(SubmissionKey));
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while GetListDocumentReferenceBySubmssion function", ex);
            }
            return result;
        }
        /// <summary>
        /// Insert document reference submission/dossier to database.
        /// </summary>
        /// <param name="documentReferenceEntity"></param>
        public void InsertDocumentReferenceDossier(DocumentReference documentReferenceEntity)
        {
            try
            {
                // Insert failures are only logged; the caller gets no signal that the row was not
                // written.
                ExecuteActionWithoutDbTransaction<IDossierDBAccess>(access => access.InsertDocumentReferenceDossier(documentReferenceEntity));
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while inserting document reference in submission to database.", ex);
            }
        }
        /// <summary>
        /// Remove all document in source submission.
        /// </summary>
        ///  <param name="SubmissionKey"></param>
        public void RemoveDocsRelatedBySourceInfo(long SubmissionKey)
        {
            try
            {
                // As with the insert, a failed delete is logged and swallowed.
                ExecuteActionWithoutDbTransaction<IDossierDBAccess>(access => access.RemoveDocsRelatedBySourceInfo(SubmissionKey));
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while removing all document in source submission to database.", ex);
            }
        }
        /// <summary>
        /// Remove all submission gateway file assoicate with submission .
        /// </summary>
        ///  <param name="SubmissionKey"></param>
        public void RemoveSubmissionGatewayBySubmssion(long SubmissionKey)
        {
            try
            {
                // Removes gateway rows by submission key; errors are logged and not rethrown.
                ExecuteActionWithoutDbTransaction<IDossierDBAccess>(access => access.RemoveSubmissionGatewayBySubmssion(SubmissionKey));
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while removing all submission gateway in submission to database.", ex);
            }
        }
        
        /// <summary>
        /// Remove all document reference in submission.
        /// </summary>
        ///  <param name="ReferenceDossierName"></param>
        ///  <param name="ReferenceSequenceNumber"></param>
        public void RemoveDocsRelatedByReferenceInfo(string ReferenceDossierName, string ReferenceSequenceNumber)
        {
            try
            {
                // Deletes by the referenced dossier name and sequence number instead of by
                // submission key; failures are only logged.
                ExecuteActionWithoutDbTransaction<IDossierDBAccess>(access => access.RemoveDocsRelatedByReferenceInfo(ReferenceDossierName, ReferenceSequenceNumber));
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while removing all document reference in submission to database.", ex);
            }
        }

        /// <summary>
        /// Get all sequence folder
        /// </summary>
        /// <param name="dmsFolders"></param>
        /// <returns></returns>
        public List<DmsFolder> GetSequenceFolders(List<DmsFolder> dmsFolders, string dossierType, DiscoveryMode discoveryMode = DiscoveryMode.Incremental)
        {
            List<DmsFolder> sequenceFolders = new List<DmsFolder>();

            // eCTD and eCTD4 share one finder and EAEU has its own; any other type, such as
            // Non-eCTD, gets an empty list.
            if (dossierType == DTDDossierType.eCTD.ToString() || dossierType == DTDDossierType.eCTD4.ToString())
            {
                sequenceFolders = GetAllSequenceFolders(dmsFolders, discoveryMode);
            }
            else if (dossierType == DTDDossierType.EAEU.ToString())
            {
                sequenceFolders = GetEAEUSequenceFolders(dmsFolders, discoveryMode);
            }
            return sequenceFolders;
        }

        /// <summary>
        /// Get all sequence folder for partial
        /// </summary>
        /// <param name="dmsFolders"></param>
        /// <returns></returns>
        public List<DmsFolder> GetPartialSequenceFolders(List<DmsFolder> dmsFolders, EctdApplication dossier)
        {
            try
            {
                var sequenceFolders = new List<DmsFolder>();

                // eCTD and EAEU sequences must be exactly four digits: "0003" is kept, while "003"
                // and "0003a" are dropped. A null entry gives a null length, which is not 4, so it
                // is skipped.
                if (dossier.DossierType == DTDDossierType.eCTD.ToString() || dossier.DossierType == DTDDossierType.EAEU.ToString())
                    sequenceFolders = dmsFolders.FindAll(dmsObject =>
                                                            dmsObject?.Name.Length == 4
                                                            && RegularExpressionMatch("^\\d{4}$", dmsObject.Name));

                else if (dossier.DossierType == DTDDossierType.eCTD4.ToString())
                    sequenceFolders = dmsFolders.FindAll(dmsObject => RegularExpressionMatch("^\\d+$", dmsObject.Name));

                return sequenceFolders;
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into an empty list, which looks the same as a
                // dossier with no sequence folders.
                _log.Error($"There is an error during attempting sequence folders.", ex);
                return new List<DmsFolder>();
            }
        }

        /// <summary>
        /// Get the last modified dates of eCopy and eStar for a repository
        /// </summary>
        /// <param name="rep">Archive repository</param>
        /// <returns></returns>
        public (DateTime, DateTime) GetECopyAndEStarLastModifiedDate(ArchiveRepository rep)
        {
            // The tuple is passed straight through from the data access layer, with no error
            // handling.
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, (DateTime, DateTime)>(e => e.GetECopyAndEStarLastModifiedDate(rep));
        }

        /// <summary>
        /// Check whether the dossier or the sequence of an index file is inactive
        /// </summary>
        /// <param name="archiveRepository">Archive repository</param>
        /// <param name="indexFile">Index file path</param>
        /// <returns></returns>
        public bool IsInactiveDossierOrSequence(ArchiveRepository archiveRepository, string indexFile)
        {
            // Only paths ending in one of the three index file names are examined; anything else
            // counts as active.
            if (string.IsNullOrEmpty(indexFile)
                || !(indexFile.EndsWith(EAEUIndexFilename) || indexFile.EndsWith(INDEX_XML) || indexFile.EndsWith(INDEX_ECTD4_XML)))
            {
                return false;
            }

            // If either the dossier name or the sequence number cannot be extracted from the path,
            // the file is treated as active.
            ExtractSubmissionInfo(indexFile, out string dossierName, out string sequenceNumber);
            if (string.IsNullOrEmpty(dossierName) || string.IsNullOrEmpty(sequenceNumber))
            {
                return false;
            }

            Dossier dbDossier = GetArchivedDossierFromDB(archiveRepository, dossierName);
            // Non-eCTD dossiers, and dossiers not found in the repository, are never reported
            // inactive here.
            if (dbDossier == null || dbDossier.DossierType == "Non-eCTD")
            {
                return false;
            }
            // An inactive dossier makes each of its sequences inactive, so this check comes before
            // the sequence lookup.
            if (dbDossier.Inactive)
            {
                return true;
            }

            var ectdApp = dbDossier as EctdApplication;
            // A sequence not yet recorded in the database counts as active.
            if (!ectdApp.Submissions.ContainsKey(sequenceNumber))
            {
                return false;
            }
            var submission = ectdApp.Submissions[sequenceNumber];
            return submission.Inactive;
        }

        /// <summary>
        /// Remove all duplicate dossiers
        /// </summary>
        /// <param name="machineName">Machine name</param>
        public void RemoveDuplicateDossier(string machineName)
        {
            try
            {
                // If this query throws, the outer catch logs only the exception message, and no
                // dossier is touched.
                var duplicateDossiers = ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<Dossier>>(e => e.GetDuplicateDossier());
                _log.Info($"RemoveDuplicateDossier: Found {duplicateDossiers.Count} duplicate dossiers to remove.");
                foreach (var dossier in duplicateDossiers)
                {
                    // Each dossier gets its own try block, so one failed deletion does not stop
                    // the rest; the failed dossier's job is left without the Completed status.
                    try
                    {
                        _log.Info($"RemoveDuplicateDossier: Removing duplicate dossier '{dossier.Name}' with DossierKey {dossier.DossierKey}.");
                        // The job is created and stored before deletion so that
                        // DeleteDossierByAgent can attach its work to job.Id.
                        CachingJob job = BusinessLogger.CreateCachingJob(dossier, machineName, JobType.Caching, false);
                        BusinessLogger.AddCachingJob(job);
                        DeleteDossierByAgent(dossier, job.Id);
                        BusinessLogger.UpdateCachingJob(job.Id, JobStatus.Completed);
                        _log.Info($"RemoveDuplicateDossier: Successfully removed duplicate dossier '{dossier.Name}' with DossierKey {dossier.DossierKey}.");
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"RemoveDuplicateDossier: Error removing duplicate dossier '{dossier.Name}' with DossierKey {dossier.DossierKey}.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("RemoveDuplicateDossier: " + ex.Message);
            }
        }

        /// <summary>
        /// Get dossier type via index file
        /// </summary>
        /// <param name="folder"></param>
        public string GetDossierType(DmsFolder folder)
        {
            // The order of checks decides ties: a folder holding both eCTD and eCTD4 index files
            // is typed "eCTD". StartsWith also matches names that merely begin with the index file
            // name. A bare "index" counts as well, and "index.txt" counts only when
            // _compatibleFirstDoc is set.
            if (folder.ChildFiles.Any(dmsFile => dmsFile.Name.StartsWith(INDEX_XML) || dmsFile.Name.Equals("index") || (_compatibleFirstDoc && dmsFile.Name.Equals("index.txt"))))
            {
                return "eCTD";
            }
            else if (folder.ChildFiles.Any(dmsFile => dmsFile.Name.StartsWith(INDEX_ECTD4_XML) || dmsFile.Name.Equals("submissionunit") || (_compatibleFirstDoc && dmsFile.Name.Equals("submissionunit.txt"))))
            {
                return "eCTD4";
            }
            else if (folder.ChildFiles.Any(dmsFile => dmsFile.Name.StartsWith(EAEUIndexFilename) || dmsFile.Name.Equals(Path.GetFileNameWithoutExtension(EAEUIndexFilename)) || (_compatibleFirstDoc && dmsFile.Name.Equals(Path.GetFileNameWithoutExtension(EAEUIndexFilename) + ".txt"))))
            {
                return "EAEU";
            }
            // An empty string means no known index file was found among the folder's direct child
            // files.
            return string.Empty;
        }

        /// <summary>
        /// This method used to compare the submission between new syncing time with old syncing time.
        /// </summary>
        /// <param name="oldSubmission"></param>
        /// <param name="newSubmission"></param>
        private List<Leaf> GetAddNewLeafs(Submission oldSubmission, Submission newSubmission)
        {
            // Leaves are collected from the whole flattened node tree, not only from top-level
            // nodes.
            List<Leaf> oldLeafs = oldSubmission.AllNodeContent.GetAllNodeContents().Where(l => l is Leaf).Cast<Leaf>().ToList();
            // When the old submission has no leaves, the result is empty rather than every leaf of
            // the new submission.
            if (oldLeafs == null || oldLeafs.Count == 0) return new List<Leaf>();

            List<Leaf> newLeafs = newSubmission.AllNodeContent.GetAllNodeContents().Where(l => l is Leaf).Cast<Leaf>().ToList();
            // A new leaf is reported when no old leaf has both the same TreeParentFullPath and the
            // same XlinkHref. For example, with an old leaf at "m1/1.2" pointing to "a.pdf", a new
            // leaf at "m1/1.2" pointing to "b.pdf" is returned, and so is "a.pdf" moved under
            // "m2". Leaves that were removed are not reported.
            List<Leaf> difLeafs = newLeafs.Where(l => !oldLeafs.Any(ol => ol.TreeParentFullPath == l.TreeParentFullPath && ol.XlinkHref == l.XlinkHref)).ToList(); // This is new Leaf(s) added or replace
            return difLeafs;
        }
    }
}
