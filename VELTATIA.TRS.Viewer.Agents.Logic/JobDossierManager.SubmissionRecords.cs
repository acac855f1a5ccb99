/*
 * Reads and writes dossier and submission records and derives submission details from DMS folder
 * trees. Database work goes through IDossierDBAccess inside ExecuteActionWithoutDbTransaction, and
 * service calls go through DIContainerAccess. Submission inserts also write caching-log entries
 * and a registration notification. Four-digit sequence folders from GetSequenceFolders feed
 * FillArchivedSubmisionInfo, which builds one Submission per folder. Each submission takes its
 * date either from the stored database row or from index file timestamps. Correspondence
 * detection, subtype matching by file-name patterns, and region lookup all inspect the same DMS
 * folder objects.
 */
#region

using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using VELTATIA.TRS.Viewer.Administration.Entity;

using VELTATIA.TRS.Viewer.Agents.Interface;

using VELTATIA.TRS.Common.Security.Base;

using VELTATIA.TRS.Viewer.DmsUtility;

using VELTATIA.TRS.Viewer.Administration.Service.Contract;

using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;

using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;

using VELTATIA.TRS.Viewer.Entity.DossierView;

using VELTATIA.TRS.Viewer.JobView.Entity;

using VELTATIA.TRS.Viewer.UserManagement.Entity;

using VELTATIA.TRS.WCF.DMS.Domain;

using VELTATIA.TRS.Viewer.Entity;

using log4net;

using System.IO.Compression;

using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd4.Logic;

#endregion

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public partial class JobDossierManager : JobBusiness, IJobDossierManager
    {
        #region Public methods

        /// <summary>
        /// Loads dossiers that no machine is currently updating, keeps only those opened after
        /// their last caching, and sorts them newest-opened first.
        /// </summary>
        public List<Dossier> GetMostRecentUsedDossiers(string repositoryTypes, string repositoriesOrder,
                                                       string machineName, Collection<string> dossierTypes)
        {
            List<Dossier> dossiers = ExecuteActionWithoutDbTransaction((IDossierDBAccess e) => e.GetNotUpdatingDossierList(repositoryTypes, repositoriesOrder,
                                                                           machineName, dossierTypes));

            // Null dates become DateTime.MinValue. A dossier opened at 10:00 and cached at 09:00
            // is kept. One that was never opened is dropped, because MinValue > anything is false.
            // One opened but never cached is kept.
            return dossiers.Where(dossier => dossier.LastOpenedDate.GetValueOrDefault() > dossier.LastCachingDate.GetValueOrDefault())
                           .OrderByDescending(dossier => dossier.LastOpenedDate.GetValueOrDefault())
                           .ToList();
        }

        /// <summary>
        /// Inserts the submission under the current user's ID, writes a completion caching-log
        /// entry, then publishes the registration notification. Any exception from these steps is
        /// caught and logged but not rethrown, so the caller gets no signal of failure.
        /// </summary>
        public void InsertArchivedSubmission(Submission submission, EctdApplication ectdApplication, ArchiveRepository repository,
            CachingJob job, string action)
        {
            #region Update db
            try
            {
                ExecuteActionWithoutDbTransaction((IDossierDBAccess e) => e.InsertSubmission(submission, CurrentUser.ID));
                
                // A job Id of zero or less writes no completion entry, but the insert and the
                // notification still happen.
                if (job.Id > 0)
                {
                    BusinessLogger.AddCachingLogSubmissionCompleted(
                        ectdApplication,
                        submission,
                        job.Id,
                        action);
                }
                // Runs only after the insert and logging succeed, so a failed insert sends no
                // notification.
                NotificationPublisher.NotifySubmissionRegistered(ectdApplication, submission, CurrentUser);
            }
            catch (Exception ex)
            {
                // The failure entry's returned id is put in the error message, which lets the log
                // line be matched to the caching-log record.
                var errorId = BusinessLogger.AddCachingLogSubmissionFailed(
                    ectdApplication,
                    submission,
                    job.Id,
                    action,
                    ex.Message);

                _log.Error(
                    string.Format("{0} Submission: {1},of Archived dossier: {2}, in Repository:{3} Failed.Log Id :{4}", action, submission.SequenceNumber, ectdApplication.Name,
                                  repository.ArchivePath, errorId), ex);
            }
            #endregion
        }

        /// <summary>
        /// A null dossier returns null with no database call. Otherwise the same instance passed in
        /// is returned after the insert.
        /// </summary>
        public Dossier InsertDossier(Dossier dossier)
        {
            if (dossier == null)
                return null;

            ExecuteActionWithoutDbTransaction((IDossierDBAccess e) => e.InsertDossier(dossier));

            return dossier;
        }

        /// <summary>
        /// Follows the same insert, completion log, notify and catch-all flow as
        /// InsertArchivedSubmission. It calls the in-progress insert instead and names the eCTD
        /// connection rather than an archive path in the error message.
        /// </summary>
        public void InsertInprogressSubmission(Submission submission, EctdApplication ectdApplication,
                                               EctdConnection connection, CachingJob job, string action)
        {
            #region Update db
            try
            {
                ExecuteActionWithoutDbTransaction((IDossierDBAccess e) => e.InsertInprogressSubmission(submission, CurrentUser.ID));
                if (job.Id > 0)
                {
                    BusinessLogger.AddCachingLogSubmissionCompleted(
                        ectdApplication,
                        submission,
                        job.Id,
                        action);
                }

                NotificationPublisher.NotifySubmissionRegistered(ectdApplication, submission, CurrentUser);
            }
            catch (Exception ex)
            {
                var errorId = BusinessLogger.AddCachingLogSubmissionFailed(
                    ectdApplication,
                    submission,
                    job.Id,
                    action,
                    ex.Message);

                _log.Error(
                    string.Format("{0} Submission: {1},of eCTD In progress dossier: {2}, in eCTD Connection:{3} Failed.Log Id :{4}", action, submission.SequenceNumber,
                                  ectdApplication.Name, connection.Name, errorId), ex);
            }
            #endregion
        }

        /// <summary>
        /// Grants the user the Read viewer privilege on the dossier by saving its flag value
        /// through the user management service. Nothing happens when either argument is null.
        /// </summary>
        public void SetReadPrivilege(Dossier dossier, TrsVwrUser user)
        {
            if (user == null || dossier == null)
                return;

            // The privilege set is built over the ViewerAccessPrivilege enum type.
            // GetPrivilegeFlag turns it into the single flag value that gets stored.
            Privileges priv = new Privileges(typeof(ViewerAccessPrivilege));
            priv.SetPrivilege(ViewerAccessPrivilege.Read, true);

            DIContainerAccess.Instance.ResolveFunc<IUserManagementService>(e => e.SaveViewerAccessPrivilege(
                                                dossier.DossierKey, ObjectType.Dossier, user.ID,
                                                priv.GetPrivilegeFlag(typeof(ViewerAccessPrivilege))
                                                ));
        }

        public void UpdateDossier(Dossier dossier)
        {
            ExecuteActionWithoutDbTransaction((IDossierDBAccess e) => e.UpdateDossier(dossier));
        }

        public void UpdateRepositoryUpdatingBy(int repositoryKey, string machineName)
        {
            DIContainerAccess.Instance.ResolveFunc<IAdministrationService>(e => e.UpdateRepositoryUpdatingBy(repositoryKey, machineName));
        }

        /// <summary>
        /// Writes the submission's LastCachedDate by its key. A database error is logged and
        /// swallowed.
        /// </summary>
        public void UpdateSubmissionLastCachedDate(Submission submission)
        {
            try
            {
                ExecuteActionWithoutDbTransaction((IDossierDBAccess access) => access.UpdateSubmissionLastCachedDate(submission.SubmissionKey,
                submission.LastCachedDate));
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while updating submission to database.", ex);
            }
        }

        /// <summary>
        /// Returns the data access result, or -1 when the update threw, so callers can tell a
        /// failure from a normal result.
        /// </summary>
        public int UpdateSubmissionLastModifiedDate(Submission dbSubmission)
        {
            int result = -1;
            try
            {
                result = ExecuteActionWithoutDbTransaction((IDossierDBAccess e) => e.UpdateSubmissionLastModifiedDate(dbSubmission.SubmissionKey,
                     dbSubmission.LastModifiedDate));
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while updating submission to database.", ex);
            }

            return result;
        }

        /// <summary>
        /// Works like UpdateSubmissionLastModifiedDate, but also stores RegionalObjectId and
        /// IndexObjectId. It returns -1 on error.
        /// </summary>
        public int UpdateSubmissionLastModifiedDateAndRegionalObjectId(Submission dbSubmission)
        {
            int result = -1;
            try
            {
                result = ExecuteActionWithoutDbTransaction((IDossierDBAccess e) => e.UpdateSubmissionLastModifiedDateAndRegionalObjectId(dbSubmission.SubmissionKey,
                     dbSubmission.LastModifiedDate, dbSubmission.RegionalObjectId, dbSubmission.IndexObjectId));
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while updating submission to database.", ex);
            }

            return result;
        }

        /// <summary>
        /// Queries the DMS at archivePath for the active application with this name and its linked
        /// document applications. It returns true as soon as any linked record's type, subtype and
        /// classification all equal one configured correspondence setting.
        /// </summary>
        public bool HasCorrespondenceVV(string dossierName, string archivePath, TrsVwrUser currentUser = null)
        {
            // Without a user, the credential comes from CreateDmsCredential; with a user, it is
            // built from that user.
            DmsCredential trsCredential = currentUser == null ? CreateDmsCredential() :
                                    DmsAccessUtil.CreateDmsCredential(currentUser);

            // Backslashes are escaped before quotes, so the backslashes added for quotes are not
            // doubled again. For example, O'Brien\X becomes O\'Brien\\X. A null name stays null
            // and concatenates as an empty string.
            string safeDossierName = dossierName?.Replace("\\", "\\\\").Replace("'", "\\'");
            // The subquery already excludes the two submission types. The Type == "Submissions"
            // check inside the loop repeats that exclusion on the client side.
            string queryString = @"SELECT name__v, (SELECT type__v, subtype__v, classification__v FROM document_applications__vr WHERE type__v <> 'Submissions Archive' AND type__v <> 'Submissions' ) FROM application__v where name__v = '" + safeDossierName + "' AND status__v = 'active__v' ";
            System.Data.DataTable resultTable = DmsAccessUtil.ExecuteQuery(archivePath, queryString, trsCredential);

            if (resultTable.Rows.Count > 0)
            {
                foreach (DataRow dr in resultTable.Rows)
                {
                    // Each result row carries its linked records as a nested DataTable in this
                    // column. Rows without one are skipped.
                    var applicationDocTable = dr["document_applications__vr"] as DataTable;

                    if (applicationDocTable == null)
                        continue;

                    foreach (DataRow drDocApp in applicationDocTable.Rows)
                    {
                        // The records of each linked entry sit in a nested "data" table. Missing
                        // or empty tables are skipped before the settings are fetched.
                        var data = drDocApp["data"] as DataTable;
                        if (data == null || data.Rows.Count <= 0)
                            continue;

                        // The settings are fetched again for every non-empty linked entry. A null
                        // or empty list means no row can match.
                        var allCorrespondences = GetCorrespondenceSettingVV();

                        foreach (DataRow drData in data.Rows)
                        {
                            // DBNull.Value is not null, and its ToString gives an empty string, so
                            // a missing column value compares as "".
                            string Type = drData["type__v"] != null ? drData["type__v"].ToString() : "";
                            string Subtype = drData["subtype__v"] != null ? drData["subtype__v"].ToString() : "";
                            string Classification = drData["classification__v"] != null ? drData["classification__v"].ToString() : "";

                            if (Type == "Submissions")
                            {
                                continue;
                            }

                            if (allCorrespondences != null && allCorrespondences.Count > 0)
                            {
                                // The comparison is exact and case-sensitive on all three fields.
                                var correspondence = allCorrespondences.Where(w => w.Classification == Classification && w.Type == Type && w.SubType == Subtype).FirstOrDefault();
                                if (correspondence != null)
                                    return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Strips spaces from the repository type and resolves a detector registered as
        /// "&lt;type&gt;Correspondence", passing the dossier, folders and current user. For
        /// example, "Archive Repo" resolves "ArchiveRepoCorrespondence". It returns false when no
        /// detector resolves or when no correspondence settings exist, and in that second case the
        /// detector is never called.
        /// </summary>
        private bool HasCorrespondence(Dossier dmsDossier, List<DmsFolder> sequenceFolders, string repositoryType)
        {
            if (!string.IsNullOrEmpty(repositoryType))
            {
                repositoryType = repositoryType.Replace(" ", string.Empty);
            }
            var correspondenceFinder = DIContainerAccess.Instance.Resolve<ICorrespondenceDetector>(repositoryType + "Correspondence", new List<object> { dmsDossier, sequenceFolders, CurrentUser });
            if (correspondenceFinder != null)
            {
                var allCorrespondences = GetCorrespondenceSetting();
                if (allCorrespondences == null || allCorrespondences.Count == 0)
                    return false;

                return correspondenceFinder.HasCorrespondence(allCorrespondences);
            }
            return false;
        }

        /// <summary>
        /// Builds one Submission per sequence folder, keyed by folder name in
        /// dmsDossier.Submissions, and overwrites any existing entry with the same sequence number.
        /// A null dossier or an empty folder list leaves the dossier untouched, including
        /// SequenceCount.
        /// </summary>
        public void FillArchivedSubmisionInfo(EctdApplication dmsDossier, List<DmsFolder> sequenceFolders,
            DiscoveryMode discoveryMode = DiscoveryMode.Normal, EctdApplication dbDossier = null)
        {
            if (dmsDossier != null)
            {
                #region insert submision entries
                if (sequenceFolders != null && sequenceFolders.Count > 0)
                {
                    dmsDossier.SequenceCount = sequenceFolders.Count;
                    foreach (var sequebceFolder in sequenceFolders)
                    {
                        var submission = new Submission(dmsDossier.Region);
                        submission.DossierKey = dmsDossier.DossierKey;
                        submission.SequenceNumber = sequebceFolder.Name;
                        submission.Dossier = dmsDossier;
                        // MinValue marks the date as unknown, so the steps below can tell whether
                        // it was filled.
                        submission.LastModifiedDate = DateTime.MinValue;
                        submission.DossierType = dmsDossier.DossierType;

                        if (dbDossier != null && dbDossier.Submissions != null && dbDossier.Submissions.Count > 0)
                        {
                            // The stored date is reused when the sequence exists in the database
                            // and either discovery is Online or the stored submission is inactive.
                            // For active submissions in other modes, the date is read from the DMS
                            // instead.
                            if (dbDossier.Submissions.ContainsKey(submission.SequenceNumber) &&
                                (discoveryMode == DiscoveryMode.Online || dbDossier.Submissions[sequebceFolder.Name].Inactive))
                                submission.LastModifiedDate = dbDossier.Submissions[submission.SequenceNumber].LastModifiedDate;
                        }

                        // Outside Online mode, the dossier type comes from the folder itself, and
                        // the date is read from index files only if the database supplied none. In
                        // Online mode, sequences missing from the database keep MinValue.
                        if (discoveryMode != DiscoveryMode.Online)
                        {
                            submission.DossierType = GetDossierType(sequebceFolder);
                            if (submission.LastModifiedDate == DateTime.MinValue)
                                submission.LastModifiedDate = GetSubmissionLastModifiedDate(dmsDossier, sequebceFolder);
                        }

                        dmsDossier.Submissions[submission.SequenceNumber] = submission;
                    }
                }
                #endregion              
            }
        }


        /// <summary>
        /// Picks the first child file matching any accepted index XML name form (eCTD, eCTD 4
        /// submissionunit or EAEU) and the first matching text index. It then hands both, possibly
        /// null, to the overload below.
        /// </summary>
        private DateTime GetSubmissionLastModifiedDate(EctdApplication dossier, DmsFolder sequebceFolder)
        {
            var childFiles = sequebceFolder.ChildFiles;

            var indexXmlFile = childFiles.FirstOrDefault(obj => obj.Name.StartsWith(INDEX_XML) || obj.Name.Equals("index")
                || obj.Name.Equals("submissionunit") || obj.Name.StartsWith(INDEX_ECTD4_XML)
                || obj.Name.Equals(Path.GetFileNameWithoutExtension(EAEUIndexFilename)) || obj.Name.StartsWith(EAEUIndexFilename));

            // The text name is the EAEU index name without its extension plus ".txt".
            string EAEUIndexTXTFilename = Path.GetFileNameWithoutExtension(EAEUIndexFilename) + ".txt";

            var indexTxtFile = childFiles.FirstOrDefault(obj => obj.Name.Equals("index.txt") || obj.Name.Equals("submissionunit.txt") || obj.Name.Equals(EAEUIndexTXTFilename));

            return GetSubmissionLastModifiedDate(dossier, indexXmlFile, indexTxtFile);
        }

        /// <summary>
        /// When _compatibleFirstDoc is set and the dossier IsFirstDoc, the text index timestamp is
        /// preferred and the XML timestamp is the fallback. In every other case, only the XML
        /// timestamp is used. With no usable file, MinValue is passed to GetLocalDateTime.
        /// </summary>
        public DateTime GetSubmissionLastModifiedDate(EctdApplication dossier, DmsFile indexXmlFile, DmsFile indexTxtFile)
        {
            var lastModifiedDate = DateTime.MinValue;
            if (_compatibleFirstDoc)
            {
                if (dossier.IsFirstDoc)
                {
                    if (indexTxtFile != null)
                    {
                        lastModifiedDate = indexTxtFile.ModifiedDateTime;
                    }
                    else
                    {
                        if (indexXmlFile != null)
                        {
                            lastModifiedDate = indexXmlFile.ModifiedDateTime;
                        }
                    }
                }
                else
                {
                    if (indexXmlFile != null)
                    {
                        lastModifiedDate = indexXmlFile.ModifiedDateTime;
                    }
                }
            }
            else
            {
                if (indexXmlFile != null)
                {
                    lastModifiedDate = indexXmlFile.ModifiedDateTime;
                }
            }
            return GetLocalDateTime(lastModifiedDate);
        }

        /// <summary>
        /// Tries only auto-match subtypes, in list order, and returns the first whose criteria
        /// match files in the folder tree. It returns null without testing any pattern once
        /// currentLevel is already beyond searchLevel.
        /// </summary>
        private Subtype GetSubtype(DmsFolder applicationFolder, int currentLevel, int searchLevel)
        {
            var subTypes = GetAllSubTypes();
            if (subTypes == null || subTypes.Count == 0) return null;

            foreach (var subtype in subTypes)
            {
                if (!subtype.IsAutoMatch)
                    continue;

                if (currentLevel > searchLevel)
                {
                    return null;
                }

                // Criteria are '|'-separated file patterns. Any extension is dropped and the
                // pattern is anchored to end in .pdf. For example, "form.pdf" becomes ^form\.pdf$,
                // and "cover*.doc" becomes ^cover[^\/<>*?:|"]*\.pdf$, so a wildcard matches any
                // run of characters allowed in a file name.
                String[] criterias = subtype.Criteria.Split('|');
                for (int i = 0; i < criterias.Count(); i++)
                {

                    if (!criterias[i].Contains("*"))
                    {
                        if (criterias[i].LastIndexOf(".") >= 0)
                        {
                            criterias[i] = criterias[i].Remove(criterias[i].LastIndexOf("."));
                        }
                        criterias[i] = "^" + criterias[i] + "\\.pdf$";
                    }
                    else
                    {
                        if (criterias[i].LastIndexOf(".") >= 0)
                        {
                            criterias[i] = criterias[i].Remove(criterias[i].LastIndexOf("."));
                        }
                        criterias[i] = criterias[i].Replace("*", "[^\\/<>*?:|\"]*");
                        criterias[i] = "^" + criterias[i] + "\\.pdf$";
                    }
                }

                if (IsSubtypeMatch(applicationFolder, subtype.DNPLevel, criterias, currentLevel, searchLevel))
                {
                    return subtype;
                }
            }
            return null;
        }

        /// <summary>
        /// Tests the files directly in this folder first, then recurses into child folders while
        /// the decremented dnpLevel stays positive and currentLevel is below searchLevel. With
        /// dnpLevel 1, only the folder itself is checked. With dnpLevel 2, current 0 and search 3,
        /// its direct children are also checked, but not deeper.
        /// </summary>
        private bool IsSubtypeMatch(DmsFolder applicationFolder, int dnpLevel, IEnumerable<String> criterias, int currentLevel, int searchLevel)
        {
            var children = applicationFolder.Children;
            if (children.Any(dmsObject => dmsObject is DmsFile && !String.IsNullOrEmpty(dmsObject.Name)
                        && (RegularExpressionListMatch(criterias, dmsObject.Name.ToLower()) || RegularExpressionListMatch(criterias, dmsObject.Name.ToLower() + "." + ((DmsFile)dmsObject).DosExtension))))
            {
                return true;
            }
            dnpLevel--;
            if (dnpLevel > 0 && searchLevel > currentLevel)
            {
                var childFolders = applicationFolder.ChildFolders;
                foreach (var childFolder in childFolders)
                {
                    if (IsSubtypeMatch(childFolder, dnpLevel, criterias, currentLevel + 1, searchLevel))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a fresh case-insensitive Regex for each pattern and stops at the first match. An
        /// empty pattern list returns false, and a pattern that is not valid regex makes the Regex
        /// constructor throw ArgumentException.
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

        private string GetRelativePath(string fullPath, ArchiveRepository repository)
        {
            return DmsAccessUtil.GetRelativePath(fullPath, repository.ArchivePath, repository.ArchiveType);
        }

        #endregion

        /// <summary>
        /// Reads the first submissionunit or eCTD 4 index file as XML with the service credential
        /// and lets Ectd4RegionSupport extract the region. It returns an empty string when there
        /// are no files, no matching file, or no readable XML.
        /// </summary>
        public string GetEctd4Region(DmsFolder submissionFolder)
        {
            var files = submissionFolder.ChildFiles;
            if (files == null || files.Count == 0) return "";

            var file = files.FirstOrDefault(obj => obj.Name.Equals("submissionunit") || obj.Name.StartsWith(INDEX_ECTD4_XML));

            if (file == null) return "";

            DmsCredential dmsCredential = CreateDmsCredential();
            XDocument xDoc = DmsAccessUtil.GetDmsFileContentInXml(file.FullPath, dmsCredential);
            if (xDoc == null) return "";

            return new Ectd4RegionSupport().GetDtdRegion(xDoc);
        }

        /// <summary>
        /// Takes the region from the upper-cased name of the first subfolder under "m1", which is
        /// matched case-sensitively. For example, m1/us gives "US", and m1/eu containing a
        /// ba-regional file gives "BA". Exceptions are logged, and whatever region was set so far
        /// is returned.
        /// </summary>
        public string GetEctdRegion(DmsFolder submissionFolder)
        {
            var region = string.Empty;

            try
            {
                if (submissionFolder != null)
                {
                    var m1 = submissionFolder.ChildFolders.Where(m => m.Name.Equals("m1")).FirstOrDefault();
                    if (m1 != null)
                    {
                        var subfolder = m1.ChildFolders.FirstOrDefault();
                        if (subfolder != null)
                        {
                            region = subfolder.Name.ToUpper();

                            if (region == "EU")
                            {
                                var baRegional = subfolder.ChildFiles.FirstOrDefault(f => f.Name.StartsWith("ba-regional"));
                                if (baRegional != null)
                                    region = "BA";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message, ex);
            }

            return region;
        }

        #region Private methods

        /// <summary>
        /// Keeps only folders whose names are exactly four digits. For example, "0001" passes,
        /// while "001", "0001a" and "m1" do not. It then filters them by the presence of an index
        /// file, using rules that depend on the discovery mode.
        /// </summary>
        public List<DmsFolder> GetSequenceFolders(List<DmsFolder> dmsFolders, DiscoveryMode discoveryMode = DiscoveryMode.Normal)
        {
            var sequenceFolders = dmsFolders.FindAll(dmsObject => dmsObject?.Name.Length == 4 && RegularExpressionMatch(@"^\d{4}$", dmsObject.Name));

            if (discoveryMode == DiscoveryMode.Online)
            { //when online, just need to have one of the sequence folders has an index.xml, for performance improvement
                // Online mode checks only that some sequence folder has an index file named
                // exactly INDEX_XML or "index". If so, it returns every four-digit folder
                // unfiltered; otherwise it returns an empty list.
                if (sequenceFolders.FirstOrDefault(sequenceFolder => sequenceFolder.ChildFiles.Any(dmsFile => dmsFile.Name.Equals(INDEX_XML) || dmsFile.Name.Equals("index"))) != null)
                    return sequenceFolders;

                return new List<DmsFolder>();
            }
            // Normal mode keeps each folder with a file whose name starts with INDEX_XML or equals
            // "index". When _compatibleFirstDoc is set, a folder with "index.txt" is also kept.
            sequenceFolders = sequenceFolders.Where(sequenceFolder => sequenceFolder.ChildFiles.Any(dmsFile => dmsFile.Name.StartsWith(INDEX_XML) || dmsFile.Name.Equals("index")
                || (_compatibleFirstDoc && dmsFile.Name.Equals("index.txt")))).ToList();

            // ToList never yields null, so this branch runs when no folder qualified. It only
            // writes debug lines listing each four-digit folder's files, and the empty list is
            // still returned.
            if (sequenceFolders == null || sequenceFolders.Count == 0)
            {
                var dirs = dmsFolders.FindAll(dmsObject => dmsObject?.Name.Length == 4 && RegularExpressionMatch(@"^\d{4}$", dmsObject.Name));
                foreach (var dir in dirs)
                {
                    if (dir.ChildFiles.Count == 0)
                    {
                        _log.Debug($"File under {dir.FullPath}: empty folder");
                    }
                    else
                    {
                        foreach (var file in dir.ChildFiles)
                        {
                            _log.Debug($"Index file not found: File under {dir.FullPath} --> name: {file.Name}, path: {file.FullPath}");
                        }
                    }
                }
            }

            return sequenceFolders;
        }
        #endregion
    }
}
