/*
 * Declares how DMS folders are turned into dossiers and submissions and how the database is kept
 * in step with them. It covers reading dossier information from a repository folder at several
 * depths, listing sequence folders per dossier kind, and validating, creating, updating or
 * deleting submissions from an index file. It also inserts and updates dossiers and claims
 * repositories and connections for a machine. Document references, metadata and correspondence
 * checks complete it. Archived dossiers come from an ArchiveRepository and in-progress ones from
 * an EctdConnection.
 */
using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
using DossierView = VELTATIA.TRS.Viewer.Entity.DossierView;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using System;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Interface
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
    using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;

    public interface IJobDossierManager
    {
        IJobLogger BusinessLogger { get; }
        void CleanSubmissionCache(EctdApplication application, Submission submission);
        bool UpdateSequenceCountDossier(long dossierKey);
        void DeleteDossierByAgent(DossierView.Dossier dossier, long cachingLogId);
        List<Submission> GetAllSubmissionsInfo(EctdApplication dossier);
        /// <summary>
        /// The defaults differ across these methods: the archived-dossier readers default to
        /// DiscoveryMode.Entire, the sequence-folder listing with a dossier type to Incremental,
        /// the one without a type and FillArchivedSubmisionInfo to Normal, and the EAEU, eCTD 4 and
        /// all-sequences listings to Full. Leaving the mode out therefore does not mean the same
        /// thing everywhere.
        /// </summary>
        DossierView.Dossier GetArchivedDossierInformation(DmsFolder dossierFolder, ArchiveRepository repository, int currentSearcingLevel, DiscoveryMode discoveryMode = DiscoveryMode.Entire);
        /// <summary>
        /// dbDossier defaults to null, so the full read can be called without a database copy of
        /// the dossier.
        /// </summary>
        DossierView.Dossier GetFullEctdArchivedDossierInformation(DmsFolder dossierFolder, ArchiveRepository repository, int currentSearcingLevel, DiscoveryMode discoveryMode = DiscoveryMode.Entire, EctdApplication dbDossier = null);
        DossierView.Dossier GetNoneEctdArchivedDossierInformation(DmsFolder dossierFolder, ArchiveRepository repository, int currentSearcingLevel);
        DmsCredential CreateDmsCredential(TrsVwrUser user);

        /// <summary>
        /// isManual defaults to false; the result is a ValidateSubmissionEnum, like those of
        /// CreateSubmission and UpdateSubmission.
        /// </summary>
        ValidateSubmissionEnum ValidateSubmission(Submission submission, EctdApplication app, bool isManual = false);
        /// <summary>
        /// Starts from the database dossier, unlike the folder-first readers; maximumFailDiscovery
        /// defaults to 2.
        /// </summary>
        DossierView.Dossier GetPartialEctdArchivedDossierInformation(DossierView.Dossier dbDossier, DmsFolder dmsFolder, ArchiveRepository repository, int maximumFailDiscovery = 2);
        DossierView.Dossier GetDmsDossierFromDBDossier(DossierView.Dossier dbDossier);
        List<DossierItem> GetDossierItems(ArchiveRepository repo);
        string GetSubmissionPath(string dossierName, string region, string dossierType, string sequenceNumber, ArchiveRepository repo);
        List<string> GetMetadataAttributeNames();
        List<DocumentReference> GetListDocumentReferenceBySubmssion(long SubmissionKey);
        void InsertDocumentReferenceDossier(DocumentReference documentReferenceEntity);
        /// <summary>
        /// Document references are removed either by the source submission's key or by the
        /// referenced dossier name and sequence number.
        /// </summary>
        void RemoveDocsRelatedBySourceInfo(long SubmissionKey);
        void RemoveSubmissionGatewayBySubmssion(long SubmissionKey);
        void RemoveDocsRelatedByReferenceInfo(string ReferenceDossierName, string ReferenceSequenceNumber);
        List<DmsFolder> GetSequenceFolders(List<DmsFolder> dmsFolders, string dossierType, DiscoveryMode discoveryMode = DiscoveryMode.Incremental);
        List<DmsFolder> GetPartialSequenceFolders(List<DmsFolder> dmsFolders, EctdApplication dossier);
        /// <summary>
        /// Decides from the repository and an index file path, like the submission methods further
        /// down.
        /// </summary>
        bool IsInactiveDossierOrSequence(ArchiveRepository archiveRepository, string indexFile);
        void RemoveDuplicateDossier(string machineName);
        string GetDossierType(DmsFolder folder);
        List<Dossier> GetMostRecentUsedDossiers(string repositoryTypes, string repositoriesOrder, string machineName, Collection<string> dossierTypes);
        void InsertArchivedSubmission(Submission submission, EctdApplication ectdApplication, ArchiveRepository repository, CachingJob job, string action);
        Dossier InsertDossier(Dossier dossier);
        void InsertInprogressSubmission(Submission submission, EctdApplication ectdApplication, EctdConnection connection, CachingJob job, string action);
        void SetReadPrivilege(Dossier dossier, TrsVwrUser user);
        void UpdateDossier(Dossier dossier);
        /// <summary>
        /// Void here, while the repository business returns an affected row count for the same
        /// claim; UpdateCTDConnectionUpdatingBy is the connection counterpart.
        /// </summary>
        void UpdateRepositoryUpdatingBy(int repositoryKey, string machineName);
        void UpdateSubmissionLastCachedDate(Submission submission);
        int UpdateSubmissionLastModifiedDate(Submission dbSubmission);
        int UpdateSubmissionLastModifiedDateAndRegionalObjectId(Submission dbSubmission);
        /// <summary>
        /// currentUser defaults to null here and in one HasCorrespondence overload; the other
        /// overload takes the dossier folder instead.
        /// </summary>
        bool HasCorrespondenceVV(string dossierName, string archivePath, TrsVwrUser currentUser = null);
        void FillArchivedSubmisionInfo(EctdApplication dmsDossier, List<DmsFolder> sequenceFolders, DiscoveryMode discoveryMode = DiscoveryMode.Normal, EctdApplication dbDossier = null);
        /// <summary>
        /// The txt index file is optional; a second overload gives a date for a whole repository.
        /// </summary>
        DateTime GetSubmissionLastModifiedDate(EctdApplication dossier, DmsFile indexXmlFile, DmsFile indexTxtFile = null);
        string GetEctd4Region(DmsFolder submissionFolder);
        string GetEctdRegion(DmsFolder submissionFolder);
        List<DmsFolder> GetSequenceFolders(List<DmsFolder> dmsFolders, DiscoveryMode discoveryMode = DiscoveryMode.Normal);
        List<DmsFolder> GetEAEUSequenceFolders(List<DmsFolder> dmsFolders, DiscoveryMode discoveryMode = DiscoveryMode.Full);
        List<DmsFolder> GetEctd4SequenceFolders(List<DmsFolder> dmsFolders, DiscoveryMode discoveryMode = DiscoveryMode.Full);
        List<DmsFolder> GetAllSequenceFolders(List<DmsFolder> dmsFolders, DiscoveryMode discoveryMode = DiscoveryMode.Full);
        Dictionary<string, Dossier> GetArchivedDossierListFromDB(ArchiveRepository repository);
        bool HasCorrespondence(EctdApplication ectdApplication, TrsVwrUser currentUser = null);
        bool HasCorrespondence(EctdApplication ectdApplication, DmsFolder dossierFolder);
        /// <summary>
        /// These three act on one submission named by its index file path in a repository and
        /// tagged with the JobType; create and update report a ValidateSubmissionEnum, delete a
        /// bool.
        /// </summary>
        ValidateSubmissionEnum CreateSubmission(ArchiveRepository archiveRepository, string indexFile, JobType jobType);
        ValidateSubmissionEnum UpdateSubmission(ArchiveRepository archiveRepository, string indexFile, JobType jobType);
        bool DeleteSubmission(ArchiveRepository archiveRepository, string indexFile, JobType jobType);
        DateTime GetSubmissionLastModifiedDate(ArchiveRepository rep);
        List<Dossier> GetDossiers(ArchiveRepository repository, string dossierType);
        List<Submission> GetSubmissionsWithoutNonPriSubmission(long dossierKey);
        /// <summary>
        /// Deletion overloads: all submissions of a named dossier, or one Submission of a dossier,
        /// with isManualCache defaulting to false.
        /// </summary>
        void DeleteAllSubmissions(ArchiveRepository archiveRepository, string dossierName, JobType jobType);
        void DeleteSubmission(Submission deletedSub, EctdApplication dossier, JobType jobType, bool isManualCache = false);
        Dossier GetInProgressDossierFromDB(EctdConnection connection, string dossierName);
        void UpdateCTDConnectionUpdatingBy(int connectionKey, string machineName);
        /// <summary>
        /// Both database listings, archived and in progress, come back keyed by string.
        /// </summary>
        Dictionary<string, Dossier> GetInProgressDossierListFromDB(EctdConnection connection);
        Dossier GetNonHierarchyArchivedDossierInformation(long dossierKey, string dossierName, ArchiveRepository repository);
        DateTime GetLocalDateTime(DateTime dateTime);
        Dossier GetArchivedDossierFromDB(ArchiveRepository repository, string dossierName);
        /// <summary>
        /// Second InsertDossier overload, taking job type and machine name beside the one taking
        /// the dossier alone; both return a Dossier.
        /// </summary>
        Dossier InsertDossier(Dossier dossier, JobType jobType, string machineName);
        void UpdateDossier(Dossier dbDossier, EctdApplication eCTDApp, string machineName, JobType jobType);
        void UpdateDossierName(Dossier dossier, EctdApplication eCTDApp, string machineName, JobType jobType);
        void RemoveSubmission(EctdApplication dossier, Submission dbSubmission, long jobId, string actionType);
        /// <summary>
        /// InsertMetadataGroup returns string key-value pairs and InsertMetadata a bool;
        /// ClearMetadata takes the same int submission key.
        /// </summary>
        List<KeyValuePair<string, string>> InsertMetadataGroup(MetaDataGroup metadataGroup, int submissionKey);
        bool InsertMetadata(Metadata metadata, int submissionKey);
        void ClearMetadata(int submissionKey);
        void UpdateWorkflowStatusNewLeafs(EctdApplication oldDossier, EctdApplication updatedDossier);
    }
}
