/*
 * Discovers dossiers in archive repositories, rebuilds them from database records, and checks each
 * submission's backbone files before it is accepted. GetArchivedDossierInformation tries eCTD
 * detection first and falls back to non-eCTD detection only when that returns null. Detection
 * reads the child sequence folders, chooses a dossier type and region, builds an EctdApplication,
 * and fills its submissions. GetPartialEctdArchivedDossierInformation copies the sequences a
 * database dossier already knows, then adds new sequence folders that pass ValidateSubmission.
 * Loggers, the notification publisher, the supported-region list and the EAEU index name are
 * resolved on first use and then kept in fields.
 */
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
using Path = System.IO.Path;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Configuration;
using log4net;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Agents.Logic;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Ectd4.Logic;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using DossierView = VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public partial class JobDossierManager : JobBusiness, IJobDossierManager
    {
        /// <summary>
        /// Set on the first read of BusinessLogger, which resolves it with CurrentUser, and reused
        /// after that.
        /// </summary>
        private IJobLogger _jobLogger = null;
        private NotificationBusiness _notificationPublisher = null;
        /// <summary>
        /// The constructor always overwrites this initializer. bool.TryParse writes false when the
        /// CompatibleFirstDoc setting is missing or is not a boolean, so the effective default is
        /// false.
        /// </summary>
        private bool _compatibleFirstDoc = true; //if true : connect with first doc eadvantage 1 dll; otherwise, false
        /// <summary>
        /// Filled once from IEctdDossierService by SupportedEctdRegions and used to accept only
        /// known regions for plain eCTD dossiers.
        /// </summary>
        private List<string> _supportedeCTDRegions = null;
        /// <summary>
        /// The eCTD index file name looked for in sequence folders. Quick discovery also accepts
        /// the extensionless form "index".
        /// </summary>
        private const string INDEX_XML = "index.xml";
        /// <summary>
        /// The eCTD4 counterpart of INDEX_XML. Quick discovery also accepts the extensionless form
        /// "submissionunit".
        /// </summary>
        private const string INDEX_ECTD4_XML = "submissionunit.xml";
        /// <summary>
        /// An empty string means not loaded yet, so EAEUIndexFilename reads the setting again until
        /// it returns a non-empty name.
        /// </summary>
        private string _eaeuIndexFileName = string.Empty;
        //Valiate DTD error

        //E_DTDVersionIsNotSupport = -9
        private const int UnsupportedDtd = -9;




        /// <summary>
        /// Resolved through the DI container with CurrentUser as its constructor argument, so the
        /// logger is bound to the user this manager was created for.
        /// </summary>
        public virtual IJobLogger BusinessLogger
        {
            get
            {
                if (_jobLogger == null)
                {
                    _jobLogger = DIContainerAccess.Instance.Resolve<IJobLogger>(new List<object> { CurrentUser });
                }
                return _jobLogger;
            }
        }
        private NotificationBusiness NotificationPublisher
        {
            get
            {
                // The ??= pattern creates the publisher on first access and returns the same
                // instance after that.
                return _notificationPublisher ?? (_notificationPublisher = new NotificationBusiness(CurrentUser));
            }
        }


        protected List<string> SupportedEctdRegions
        {
            // Asked for only once. Later reads return the cached list, so region support added
            // later is not seen by this instance.
            get { return _supportedeCTDRegions ?? (_supportedeCTDRegions = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<string>>(e => e.GetSupportedEctdRegions())); }
        }
        /// <summary>
        /// Get EAEU index file name (WFL_index.xml, WFL_inform.xml,...).
        /// </summary>
        protected string EAEUIndexFilename
        {
            get
            {
                // An empty or null setting result leaves the field empty, so the setting is read
                // again on the next access.
                if (string.IsNullOrEmpty(_eaeuIndexFileName))
                {
                  
                    _eaeuIndexFileName = ViewerAppSettings.GetEAEUIndexFileName();
                }
                return _eaeuIndexFileName;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="user"></param>
        public JobDossierManager(TrsVwrUser user) : base(user)
        {
            // The null-conditional chain passes null to TryParse when the configuration or the key
            // is absent, and that yields false.
            bool.TryParse(ViewerAppSettings.Configuration?.AppSettings.Settings["CompatibleFirstDoc"]?.Value, out _compatibleFirstDoc);
        }

        /// <summary>
        /// Builds the region- and type-specific eCTD manager. The ACL access object is created
        /// first with a false argument, then wrapped in the granted-object business, which the
        /// manager receives together with CurrentUser.
        /// </summary>
        private IEctdManagerBusiness GetEctdManagerBusiness(string regionName,string ectdType)
        {
            List<object> alParam = new List<object> { false };
            // create instance to init _granted dictionary
            IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(alParam);
            IGrantedObjectBusiness granttedBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            
            // The named registration key is the uppercased region, then the sentence-cased eCTD
            // type, then "Manager". A region or type with no matching registration makes this
            // resolution fail.
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + ectdType.ToSentenceCase() + "Manager", new List<object> { granttedBusiness, CurrentUser });
        }

        /// <summary>
        /// Purpose: clean cache while synchronizing
        /// - Remove detail sequence cache while Sequence is being appended
        /// - Remove region cache of latest sequence while transferring from 'in-progress' to 'archive'
        /// </summary>
        /// <param name="application"></param>
        /// <param name="submission"></param>
        public void CleanSubmissionCache(EctdApplication application, Submission submission)
        {
            try
            {
                // Failures are logged and swallowed, so a cache-cleaning error never stops the
                // synchronisation that called it.
                DIContainerAccess.Instance.ResolveFunc<IEctdDossierService>(e => e.CleanSubmissionCache(application, submission));
            }
            catch (Exception e)
            {
                _log.Error("There is an error while clean submission cache.", e);
            }

        }
        public bool UpdateSequenceCountDossier(long dossierKey)
        {
            bool res = false;
            // The lambda writes res from inside the DB action. If the action is not run, or
            // UpdateSequenceCount returns false, the method returns false.
            ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e => { res = e.UpdateSequenceCount(dossierKey); });
            return res;
        }
        /// <summary>
        /// Delete dossier in database by Agent Service component
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="cachingLogId"></param>
        public void DeleteDossierByAgent(DossierView.Dossier dossier, long cachingLogId)
        {
            try
            {
                string repoOrConnection = string.Empty;
                bool delSuccess = false;
                // This string only feeds the log message and plays no part in choosing the delete
                // path.
                if(dossier.Stage == DossierStage.Archived)
                {
                    repoOrConnection = string.Format("Repository:{0}", dossier.ArchiveLocation);
                }
                else
                {
                    repoOrConnection = string.Format("eCTD Connection:{0}", dossier.ConnectionName);
                }

                _log.InfoFormat("Dossier:{0} was not existed in {1} should be deleted", dossier.Name, repoOrConnection);

                //check dossier is ectd or not, by checking dossier is type ectd application
                if (dossier is EctdApplication)
                {
                    delSuccess = DIContainerAccess.Instance.ResolveFunc<IDossierService, bool>(e => e.DeleteEctdApplication(dossier as EctdApplication));
                }
                else
                {
                    delSuccess = DIContainerAccess.Instance.ResolveFunc<IDossierService, bool>(e => e.DeleteDossier(dossier.DossierKey));
                }

                // A false result writes no caching-log entry at all. Only an exception records a
                // failed "Delete" entry, carrying the exception message.
                if (delSuccess)
                {
                    BusinessLogger.AddCachingLogDossierCompleted(dossier, cachingLogId, "Delete");
                }
            }
            catch (Exception ex)
            {
                BusinessLogger.AddCachingLogDossierFailed(dossier, cachingLogId, "Delete", ex.Message);
            }
        }
        public List<Submission> GetAllSubmissionsInfo(EctdApplication dossier)
        {
            List<Submission> allSubmissions = new List<Submission>();
            // The service result is copied into a new list, so the caller owns what it gets back.
            allSubmissions.AddRange(DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<Submission>>(e => e.GetAllSubmissionsInfo(dossier)));
            return allSubmissions;
        }

        /// <summary>
        /// return dossier information of Archived Dossier
        /// </summary>
        /// <param name="dossierFolder"></param>
        /// <param name="repository"></param>
        public DossierView.Dossier GetArchivedDossierInformation(DmsFolder dossierFolder, ArchiveRepository repository, int currentSearcingLevel, DiscoveryMode discoveryMode = DiscoveryMode.Entire)
        {
            DossierView.Dossier dossier = null;
            // A null folder yields null. Otherwise a null eCTD result sends the same folder to
            // non-eCTD detection.
            if (dossierFolder != null )
            {
                dossier = GetFullEctdArchivedDossierInformation(dossierFolder, repository, currentSearcingLevel, discoveryMode);
                if (dossier is null)
                    dossier = this.GetNoneEctdArchivedDossierInformation(dossierFolder, repository, currentSearcingLevel);

            }

            return dossier;
        }

        /// <summary>
        /// Determine whether an eCTD dossier is existing in EAU-index along with submission information Or dtd-version node is not supported in Backbone of US Dossier
        /// </summary>
        /// <param name="dossierFolder"></param>
        /// <param name="repository"></param>
        /// <param name="currentSearcingLevel"></param>
        /// <returns></returns>
        public DossierView.Dossier GetFullEctdArchivedDossierInformation(DmsFolder dossierFolder, ArchiveRepository repository, int currentSearcingLevel, DiscoveryMode discoveryMode = DiscoveryMode.Entire, EctdApplication dbDossier = null)
        {
            // The type starts as "eCTD" and is replaced only when sequence or EAEU folders are
            // found below the dossier folder.
            DossierView.Dossier dossier = null;
            var dossierType = "eCTD";
            if (dossierFolder != null)
            {
                List<DmsFolder> sequenceFolders = null;
                // Child folders are read only while one more level stays within the repository's
                // SearchingLevel. For example, with SearchingLevel 3 a folder at level 2 is
                // examined (2+1 <= 3) but one at level 3 is not, which leaves sequenceFolders null
                // and the result null.
                if (currentSearcingLevel + 1 <= repository.SearchingLevel)
                {
                    var childFolders = dossierFolder.ChildFolders;
                    if (childFolders != null && childFolders.Count > 0)
                    {
                        sequenceFolders = GetAllSequenceFolders(childFolders, discoveryMode);
                        if(sequenceFolders != null && sequenceFolders.Count > 0)
                        {
                            // Quick mode picks the first sequence folder holding an eCTD or eCTD4
                            // index file, with or without its .xml extension. Entire mode simply
                            // takes the first folder. That folder alone decides the dossier type.
                            DmsFolder firstSequence = discoveryMode == DiscoveryMode.Quick ? sequenceFolders.FirstOrDefault(seqFolder => seqFolder.ChildFiles.Any(dmsFile => (dmsFile.Name.Equals(INDEX_XML) || dmsFile.Name.Equals("index")) || dmsFile.Name.Equals(INDEX_ECTD4_XML) || dmsFile.Name.Equals("submissionunit"))) : sequenceFolders.FirstOrDefault();
                            dossierType = GetDossierType(firstSequence);
                        }
                        else
                        {
                            // With no eCTD sequence folders, EAEU folders are tried and the type
                            // is set to "EAEU" even if none turn up. In that case the count check
                            // below fails and null is returned.
                            sequenceFolders = GetEAEUSequenceFolders(childFolders, discoveryMode);
                            dossierType = "EAEU";
                            
                        }
                    }                    
                }
                if (sequenceFolders != null && sequenceFolders.Count > 0)
                {
                    // "EAEU" is kept only for EAEU dossiers, because every other type overwrites
                    // it in the loop below.
                    var region = "EAEU";
                    if (dossierType != "EAEU") 
                    {
                        // Sequences are scanned in order, and the first one that yields a
                        // non-empty region sets the region for the whole dossier.
                        foreach (var seqFolder in sequenceFolders)
                        {
                            region = dossierType == "eCTD4" ? GetEctd4Region(seqFolder) : GetEctdRegion(seqFolder);
                            if (!string.IsNullOrEmpty(region))
                            {
                                break;
                            }
                        }
                        //Add log for invalid DTD Version is not support for ectd4 dossier.
                        if (string.IsNullOrEmpty(region) && dossierType == "eCTD4")
                        {
                            _log.InfoFormat("Invalid DTD Version is not support for eCTD4 dossier '" + dossierFolder.Name + "'.");
                        }
                    }
                    // A plain eCTD region must appear in the supported list. Any other type only
                    // needs a non-empty region, so an EAEU dossier always passes here.
                    bool isRegionValid = dossierType == "eCTD" ? SupportedEctdRegions.Contains(region) : !string.IsNullOrEmpty(region);
                    if (isRegionValid)//find backbone.xml in any sequences
                    {
                        dossier = new EctdApplication()
                        {
                            DossierType = dossierType,
                            Region = region,
                            Repository = repository,
                            Name = dossierFolder.Name,
                            IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(repository),
                            Stage = DossierStage.Archived,
                            RelativePath = repository == null ? dossierFolder.FullPath.TrimEnd(Path.DirectorySeparatorChar) : this.GetRelativePath(dossierFolder.FullPath, repository),
                            ModifiedDate = DateTime.Now
                        };




                        // A name holding characters that are invalid in file names returns the
                        // dossier before any submission info is read.
                        if (dossier.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                            return dossier;
                        FillArchivedSubmisionInfo(dossier as EctdApplication, sequenceFolders, discoveryMode, dbDossier);

                        //Retrun a dossier not in database and submission xml's dtd-version node is supported(US dossier)
                        if ((dossier as EctdApplication).Submissions.Count == 0)//"error.xml/submission.xml not found in any submission -->check again in quick discovery"
                            return null;
                    }
                }
            }

            return dossier;

        }
        /// <summary>
        /// return none ectd archived dossier information
        /// </summary>
        /// <param name="dossierFolder"></param>
        /// <param name="repository"></param>
        /// <param name="currentSearcingLevel"></param>
        /// <returns></returns>
        public DossierView.Dossier GetNoneEctdArchivedDossierInformation(DmsFolder dossierFolder, ArchiveRepository repository, int currentSearcingLevel)
        {
            DossierView.Dossier dossier = null;
            // A null subtype means the folder is not treated as a non-eCTD dossier, and the method
            // returns null.
            Subtype subtype = GetSubtype(dossierFolder, currentSearcingLevel, repository.SearchingLevel);
            if (subtype != null)
            {
                dossier = new NonEctdApplication
                {
                    DossierType = "Non-eCTD",                    
                    Subtype = subtype.IsAutoMatch ? subtype.Type : string.Empty,
                    Repository = repository,
                    Name = dossierFolder.Name,
                    Stage = DossierStage.Archived,
                    RelativePath = repository == null ? dossierFolder.FullPath.TrimEnd(Path.DirectorySeparatorChar) : this.GetRelativePath(dossierFolder.FullPath, repository)
                };
                if (dossierFolder != null)
                {
                    // Unlike eCTD detection, which stamps DateTime.Now, the modified date here
                    // comes from the repository content.
                    dossier.ModifiedDate = DmsAccessUtil.GetEStarECopyModifiedDate(repository, dossier, dossierFolder);
                }
            }
            return dossier;

        }

        public ValidateSubmissionEnum ValidateSubmission(Submission submission, EctdApplication app, bool isManual = false)
        {
            // A type set on the submission itself overrides the application's type.
            string dossierType = !string.IsNullOrEmpty(submission.DossierType) ? submission.DossierType : app.DossierType;
            // The submission is rebuilt by the region- and type-specific manager before
            // validation, and the rebuilt object is the one checked.
            submission = GetEctdManagerBusiness(app.Region, dossierType).BuildSubmission(submission, app);
            return ValidateSubmissionECTD(submission, app, dossierType);

        }

        private ValidateSubmissionEnum ValidateSubmissionECTD(Submission submission, EctdApplication app, string dossierType)
        {
            // Stays Valid unless a file check fails. Both early exits below skip every file read.
            var rs = ValidateSubmissionEnum.Valid;
            // Tortenex Vault repositories with a non-hierarchical structure have no sequence folder
            // paths to read the backbone from, so the submission is accepted as valid without any
            // file check.
            if (app.Repository != null && app.Repository.ArchiveType == "TortenexVault" && app.Repository.NonHierarchyStructure.HasValue && app.Repository.NonHierarchyStructure.Value)
            {
                return rs;
            }
            // In-progress dossiers are accepted without reading any backbone.
            if (app.Stage == DossierStage.InProgress)
                return rs;
            try
            {
                DmsCredential userCred = CreateDmsCredential();
                // Paths are built as ArchiveLocation\SequenceNumber\backbone file. For example,
                // ArchiveLocation "Repo\DossierA", sequence "0003" and ICH backbone "index.xml"
                // give "Repo\DossierA\0003\index.xml".
                string backboneIchPath = app.ArchiveLocation + "\\" + submission.SequenceNumber + "\\" + submission.IchBackboneFilePath;
                string backboneRegionalPath = app.ArchiveLocation + "\\" + submission.SequenceNumber + "\\" + submission.RegionalBackboneFilePath;
                // A known submission path replaces the ArchiveLocation and sequence number prefix
                // for both backbone paths.
                if (!string.IsNullOrEmpty(submission.SubmissionPath))
                {
                    backboneIchPath = submission.SubmissionPath + "\\" + submission.IchBackboneFilePath;
                    backboneRegionalPath = submission.SubmissionPath + "\\" + submission.RegionalBackboneFilePath;
                }
                
                XDocument backboneDocument = DmsAccessUtil.GetDmsFileContentInXml(backboneIchPath, userCred);
               
                // An unreadable or missing ICH backbone fails validation before any type-specific
                // check runs.
                if (backboneDocument == null)
                {
                    return ValidateSubmissionEnum.GetFileContentError;
                }
                //Check whether Ectd has Regional BackboneFilePath or not?
                if (dossierType == "eCTD")
                {
                    //US Folder: The value of region received "UNKNOWN".
                    if (string.IsNullOrEmpty(app.Region))
						return ValidateSubmissionEnum.MissingRegionInformation;
                    
                    // The regional backbone is checked only when the ICH backbone has a module 1
                    // leaf. Even then a missing regional file still passes, and only a file that
                    // exists but cannot be parsed fails.
                    var nodeM1 = backboneDocument.XPathSelectElement("//m1-administrative-information-and-prescribing-information/leaf");
                    if (nodeM1 != null)
                    {
                        var regionFile = DmsAccessUtil.GetFile(backboneRegionalPath, userCred, null);
                        if (regionFile != null)
                        {
                            var regionDocument = DmsAccessUtil.GetDmsFileContentInXml(backboneRegionalPath, userCred);
                            if (regionDocument == null)
                            {
                                return ValidateSubmissionEnum.GetFileContentError;
                            }

                        }

                    }
                }
                //Validate Dtd version is supported or not in current dossier.
                else if (dossierType == "eCTD4")
                {
                    if (backboneDocument != null)
                    {
                        // The region comes from the backbone's DTD. No region means the DTD
                        // version is unsupported, so the error code is stored on the submission
                        // and validation stops.
                        string region = new Ectd4RegionSupport().GetDtdRegion(backboneDocument);
                        if (string.IsNullOrEmpty(region))
                        {
                            submission.ErrorCode = UnsupportedDtd;
                            return ValidateSubmissionEnum.StopNotSupportInvalidDtdVersion;
                        }
                        else
                        {
                            // Looks for any componentOf1 element with a child named sequenceNumber
                            // whose value attribute equals this submission's sequence number. If
                            // the backbone does not name this sequence, the submission is
                            // rejected.
                            var file = backboneDocument.Descendants().FirstOrDefault(e => string.Compare(e.Name.LocalName, "componentOf1") == 0 && e.Elements().Any(seq => Util.GetXmlNodeName(seq) == "sequenceNumber" && seq.Attribute("value")?.Value == submission.SequenceNumber));
                            if (file == null)
                            {
                                return ValidateSubmissionEnum.NotMatchSequenceNumberBackbone;
                            }
                        }

                    }
                }
            }
            catch
            {
                // Any exception during credential creation, reading or parsing is reported as a
                // content error instead of propagating.
                rs = ValidateSubmissionEnum.GetFileContentError;
            }

            return rs;
        }

        /// <summary>
        /// Rebuilds an eCTD dossier from its database record and adds only the sequence folders the
        /// record does not yet know. Non-eCTD dossiers return null.
        /// </summary>
        public DossierView.Dossier GetPartialEctdArchivedDossierInformation(DossierView.Dossier dbDossier, DmsFolder dmsFolder, ArchiveRepository repository, int maximumFailDiscovery = 2)
        {
            if (dbDossier.DossierType == "Non-eCTD")
                return null;
            EctdApplication app = dbDossier as EctdApplication;
            // A shallow copy of the database dossier's descriptive fields with the given
            // repository in place of its own.
            var partialDossier = new EctdApplication()
            {
                DossierType = dbDossier.DossierType,
                Region = dbDossier.Region,
                Repository = repository,
                Name = dbDossier.Name,
                IsFirstDoc = dbDossier.IsFirstDoc,
                Stage = dbDossier.Stage,
                RelativePath = dbDossier.RelativePath
            };
            // Known submissions are carried over with only their key, sequence number and last
            // modified date, keyed by sequence number, so they are never re-read from the
            // repository.
            foreach (var pSub in app.Submissions.Values)
            {
                var pSubmission = new Submission(app.Region)
                {
                    DossierKey = app.DossierKey,
                    SequenceNumber = pSub.SequenceNumber,
                    LastModifiedDate = pSub.LastModifiedDate
                };
                partialDossier.Submissions[pSubmission.SequenceNumber] = pSubmission;
            }
            // As in full discovery, an invalid name returns only the sequences already known.
            if (partialDossier.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return partialDossier;
     
            DmsCredential userCred = CreateDmsCredential(); 
            List<DmsFolder> childFolders = GetPartialSequenceFolders(dmsFolder.ChildFolders, partialDossier);
            List<string> sequenceNumbers = partialDossier.Submissions.Keys.ToList();
            foreach (DmsFolder sequenceFolder in childFolders)
            {
                string seqNum = sequenceFolder.Name;
                // By default an eCTD sequence is detected by index.xml, with index.txt beside it
                // as the first-doc marker. The branches below swap in submissionunit files for
                // eCTD4 and the configured file for EAEU.
                string indexFile = string.Format((dmsFolder.FullPath.TrimEnd('\\') + "\\" + seqNum + "\\index.xml"));
                string lastModifiedFile = string.Format((dmsFolder.FullPath.TrimEnd('\\') + "\\" + seqNum + "\\index.txt"));
                if (partialDossier.DossierType == "eCTD4")
                {
                    indexFile = string.Format((dmsFolder.FullPath.TrimEnd('\\') + "\\" + seqNum + "\\submissionunit.xml"));
                    lastModifiedFile = string.Format((dmsFolder.FullPath.TrimEnd('\\') + "\\" + seqNum + "\\submissionunit.txt"));
                }
                else if (partialDossier.DossierType == "EAEU")
                {
                    indexFile = string.Format((dmsFolder.FullPath.TrimEnd('\\') + "\\" + seqNum + "\\" + EAEUIndexFilename));

                    //Replace the file extension from xml to txt.
                    string txtFileName = Path.GetFileNameWithoutExtension(EAEUIndexFilename) + ".txt";
                    lastModifiedFile = string.Format((dmsFolder.FullPath.TrimEnd('\\') + "\\" + seqNum + "\\" + txtFileName));
                }
                // Sequences already in the database are skipped, so only new folders cost file
                // lookups.
                if (sequenceNumbers.IndexOf(seqNum) < 0)
                {
                    DmsFile docIndexFile = DmsAccessUtil.GetFile(indexFile, userCred);
                    // The .txt marker is looked up only for first-doc dossiers when
                    // CompatibleFirstDoc is enabled.
                    DmsFile firstDocFile = partialDossier.IsFirstDoc && _compatibleFirstDoc ? DmsAccessUtil.GetFile(lastModifiedFile, userCred) : null;
                    // Either the index file or the marker is enough to treat the folder as a
                    // candidate sequence.
                    if (docIndexFile != null || firstDocFile != null)
                    {
                        Submission subInfo = new Submission(partialDossier.Region)
                        {
                            DossierKey = partialDossier.DossierKey,
                            SequenceNumber = seqNum,
                            LastModifiedDate = GetSubmissionLastModifiedDate(partialDossier, docIndexFile, firstDocFile)
                        };
                        // BuildSubmission runs here and again inside ValidateSubmission.
                        // Validation uses the database dossier's stage, repository and region, not
                        // those of the partial copy.
                        subInfo = this.GetEctdManagerBusiness(partialDossier.Region,partialDossier.DossierType).BuildSubmission(subInfo, partialDossier);
                        ValidateSubmissionEnum validateEnum = ValidateSubmission(subInfo, app);
                        // Only Valid sequences are added. NotCTDContainer and
                        // MissingRegionInformation are logged, and every other result drops the
                        // sequence without a log entry.
                        switch (validateEnum)
                        {
                            case ValidateSubmissionEnum.Valid:
                                partialDossier.Submissions[subInfo.SequenceNumber] = subInfo;
                                break;
                            case ValidateSubmissionEnum.NotCTDContainer:
                            case ValidateSubmissionEnum.MissingRegionInformation:
                                _log.InfoFormat("Can't read M1 node/Region.xml for dossier '{0}' submission  '{1}'.", partialDossier.Name, seqNum);
                                break;
                        }
                    }
                }
            }
            return partialDossier;
        }

        /// <summary>
        /// Try get dossier from either database or DMS without applying a specific job
        /// </summary>
        /// <param name="dbDossier"></param>
        /// <returns></returns>
        public DossierView.Dossier GetDmsDossierFromDBDossier(DossierView.Dossier dbDossier)
        {
            // Stays null for stages other than Archived and InProgress, when the repository lookup
            // finds nothing, or when an exception is caught.
            DossierView.Dossier dmsDossier = null;
            try
            {
                if (dbDossier != null)
                {
                    _log.InfoFormat("BEGIN - Determine whether {0} dossier '{1}' is existing in repository.", dbDossier.Stage.ToString(), dbDossier.Name);
                    if (dbDossier.Stage == DossierStage.Archived)
                    {
                        dmsDossier = GetArchivedDossierWithoutMetadata(dbDossier);
                    }
                    else if (dbDossier.Stage == DossierStage.InProgress)
                    {
                        dmsDossier = GetDossierFromeCTD(dbDossier);
                    }
                    _log.InfoFormat("END - Determine whether {0} dossier '{1}' is existing in repository.", dbDossier.Stage.ToString(), dbDossier.Name);
                }
                if (dmsDossier != null)
                {
                    // The database key is copied onto the repository dossier so that callers can
                    // match the two records.
                    dmsDossier.DossierKey = dbDossier.DossierKey;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method returns null rather than throwing.
                _log.ErrorFormat("Cannot retrieve {0} dossier: {1} with exception: {2}", dbDossier.Stage.ToString(), dbDossier.Name, ex);
            }
            return dmsDossier;

        }

        
    }
}
