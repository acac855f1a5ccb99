/*
 * Loads eCTD applications and their submissions from the dossier database, attaches cache paths
 * and per-user access rights to each submission, downloads backbone XML files into the cache, and
 * forwards workflow and comment calls to the database access layer. Most reads follow one path:
 * GetDossierDBAccess resolves an access object, the dossier is fetched and cast to
 * EctdApplication, submissions are sorted by numeric sequence number, BuildSubmission sets their
 * paths, and BuildSubmissions then fills access flags in parallel. Granted access lists are cached
 * per user and mode, so privilege checks for many submissions reuse one lookup. Region-specific
 * work goes through an IDossierManagerBusiness resolved from the DI container. A longer routine
 * moves novel excipient leaves marked as deleted under the branch of the leaf they modified, in
 * both the in-memory node tree and the ICH backbone XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using VELTATIA.TRS.Common.Win.IO;
using System.Threading.Tasks;
using System.Xml.XPath;

using log4net;

using VELTATIA.TRS.Cache;

using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using ObjectType = VELTATIA.TRS.Viewer.Entity.ObjectType;

namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public partial class EctdManagerBusiness : BaseBusiness, IEctdManagerBusiness
    {
        /// <summary>
        /// Static logger named after the declaring type and shared by every instance; the Log
        /// property exposes the same logger to derived classes.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected ILog Log { get { return _log; } }

        /// <summary>
        /// Resolved on first read from the container, with the mapping DB access as its only
        /// constructor argument. If that access is null, nothing is created and the next read tries
        /// again.
        /// </summary>
        IUserMappingControlBusiness _userMappingControlBusiness = null;
        protected IUserMappingControlBusiness UserMappingControlBusiness
        {
            get
            {
                if (_userMappingControlBusiness == null)
                {
                    if (UserMappingControlDBAccess != null)
                    {
                        _userMappingControlBusiness = DIContainerAccess.Instance.Resolve<IUserMappingControlBusiness>(new List<object>() { UserMappingControlDBAccess });
                    }
                }
                return _userMappingControlBusiness;
            }
        }

        IUserMappingControlDBAccess _userMappingControlDBAccess = null;
        protected IUserMappingControlDBAccess UserMappingControlDBAccess
        {
            get
            {
                if (_userMappingControlDBAccess == null)
                {
                    // Passes false as the single constructor argument, the same value
                    // GetDossierDBAccess uses for its non-transaction mode.
                    _userMappingControlDBAccess = DIContainerAccess.Instance.Resolve<IUserMappingControlDBAccess>(new List<object> { false });
                }

                return _userMappingControlDBAccess;
            }
        }

        IGrantedObjectBusiness _grantedObjectBusiness = null;
        /// <summary>
        /// Virtual, so a derived class can return a different instance than the one given to the
        /// constructor; every privilege check in this class reads it through this property.
        /// </summary>
        protected virtual IGrantedObjectBusiness GrantedObjectBusiness { get { return _grantedObjectBusiness; } }

        /// <summary>
        /// When true, DownloadFile retries a failed copy using the fallback location. It starts out
        /// false.
        /// </summary>
        bool _compatibleFirstDoc = false;

        public EctdManagerBusiness(IGrantedObjectBusiness grantedObjectBusiness, TrsVwrUser user) : base(user)
        {
            this._grantedObjectBusiness = grantedObjectBusiness;
        }

        /// <summary>
        /// Resolves a dossier database access from the container, passing the transaction flag as
        /// the single argument. Almost every method here calls this afresh instead of holding one
        /// instance.
        /// </summary>
        protected virtual IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { true });
            }
            else
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { false });
        }

        public virtual void FillEctdApplication(EctdApplication application, string sequenceNumber)
        {
            // Region-specific filling is delegated to the dossier manager, which gets its own
            // non-transaction DB access and the current user.
            var dossierManager = CreateDossierManager();
            dossierManager.FillEctdApplication(application, sequenceNumber);
        }

        public virtual EctdApplication GetEctdDossierByDossierKey(long dossierKey)
        {
            // No submission filter, so every archived submission is loaded and privileges are
            // built.
            return GetEctdDossierByDossierKey(dossierKey, null);
        }

        public virtual EctdApplication GetEctdDossierByDossierKey(long dossierKey, string[] submissionNumbers)
        {
            // Keeps the filter and turns privilege building on.
            return GetEctdDossierByDossierKey(dossierKey, submissionNumbers, true);
        }

        public virtual EctdApplication GetEctdDossierByDossierKey(long dossierKey, string[] submissionNumbers, bool buildPriviledge)
        {
            // The "as" cast yields null when the key is unknown or the dossier is not an eCTD
            // application, and null is then returned unchanged.
            EctdApplication dossier = GetDossierDBAccess().GetDossier(dossierKey) as EctdApplication;

            if (dossier != null)
            {
                // Without a current user no submissions are added, because both the submission
                // filter and BuildSubmissions rely on CurrentUser.ID.
                if (CurrentUser != null)
                {
                    List<Submission> submissionsFromDB = GetSubmissions(dossier, submissionNumbers);

                    BuildSubmissions(dossier, submissionsFromDB, buildPriviledge);
                }
            }

            return dossier;
        }

        private List<ObjectAccess> GetUserGrantedAccess(long userKey, bool isCombined)
        {
            // Key combines the user and the mode flag; user 42 in combined mode gives
            // "Viewer_Priviledge_Mode_42_True", since bool.ToString yields "True" or "False".
            string cacheKey = $"Viewer_Priviledge_Mode_{userKey}_{isCombined.ToString()}";
            ICacheManager cacheManager = DIContainerAccess.Instance.Resolve<ICacheFactory>(null).GetCacheManager("AdminAccessBusiness", "Viewer_Priviledge");
            List<ObjectAccess> grantedAccesses = cacheManager.GetData(cacheKey) as List<ObjectAccess>;
            // On a cache miss the list is fetched for dossier objects and stored, so later calls
            // for the same user and mode reuse it until the cache entry is dropped.
            if (grantedAccesses == null)
            {
                grantedAccesses = GrantedObjectBusiness.GetUserGrantedAccess(userKey, (long)ObjectType.DossierKey, isCombined);
                cacheManager.AddOrUpdate(cacheKey, grantedAccesses);
            }
            return grantedAccesses;
        }


        /// <summary>
        /// Works in two passes. The sequential loop stores each submission in the dossier's
        /// dictionary under its sequence number, so duplicates leave only the last one. The
        /// parallel loop then reads those entries and sets CanAccess and ModulePrivilege.
        /// BuildSubmission returns the object it was given, so the entry read back is normally the
        /// same object as the loop item.
        /// </summary>
        protected void BuildSubmissions(EctdApplication eCTDdossier, List<Submission> submissionsFromDB, bool buildPriviledge = true)
        {
            // With privileges off the access list stays null and is never read, because every use
            // below is behind the same flag.
            List<ObjectAccess> accesses = buildPriviledge ? GetUserGrantedAccess(CurrentUser.ID, true) : null;

            Dictionary<string, Submission> newSubmissions = new Dictionary<string, Submission>();

            foreach (Submission dbSubmission in submissionsFromDB)
            {
                //Save the submission for later processing
                eCTDdossier.Submissions[dbSubmission.SequenceNumber] = BuildSubmission(dbSubmission, eCTDdossier);
            }

            // When privileges are skipped, this single instance is assigned to every submission:
            // all five modules on and FULL_CONTROL. Changing it on one submission therefore
            // changes it on all of them.
            ModulePrivilege modulePrivilede = new ModulePrivilege
            { M1 = true, M2 = true, M3 = true, M4 = true, M5 = true, Privilege = Privilege.FULL_CONTROL };

            //Process for build access right
            Parallel.ForEach(
                submissionsFromDB,
                new ParallelOptions { MaxDegreeOfParallelism = 4 },
                item =>
                {
                    // With privileges off, CanAccess is forced to false and no access check runs.
                    item.CanAccess = buildPriviledge ? GrantedObjectBusiness.HasAccessRight(accesses, CurrentUser.ID, eCTDdossier, item, true) : false;
                    var appSubmission = eCTDdossier.Submissions[item.SequenceNumber];
                    appSubmission.CanAccess = item.CanAccess;
                    appSubmission.ModulePrivilege = buildPriviledge ? GetModulePrivilege(appSubmission, eCTDdossier, accesses) : modulePrivilede;
                }
            );
        }


        public virtual EctdApplication GetEctdDossierForCaching(Dossier dossier, int topSubmissionRecord = 0)
        {
            // Cast to the eCTD type. Submissions are built without privileges, so every one gets
            // CanAccess false and the full-control module set.
            EctdApplication eCTD = dossier as EctdApplication;

            //Get Submissions from DB
            List<Submission> submissionsFromDB = GetDossierDBAccess().GetSubmissionsForCaching(dossier.DossierKey, topSubmissionRecord);

            BuildSubmissions(eCTD, submissionsFromDB, false);

            return eCTD;
        }


        /// <summary>
        /// Same loading path as GetEctdDossierByDossierKey but with no current-user check and no
        /// access pass, so CanAccess and ModulePrivilege keep whatever values the DB access gave
        /// them.
        /// </summary>
        public EctdApplication GetEctdDossierByDossierKeySkipPrivilege(long dossierKey)
        {
            EctdApplication dossier = GetDossierDBAccess().GetDossier(dossierKey) as EctdApplication;

            if (dossier == null)
            {
                return dossier;
            }

            //Get Submissions from DB
            List<Submission> submissionsFromDB = GetSubmissions(dossier, null);

            foreach (Submission dbSubmission in submissionsFromDB)
            {
                //Save the submission for later processing
                dossier.Submissions[dbSubmission.SequenceNumber] = BuildSubmission(dbSubmission, dossier);
            }

            return dossier;
        }

        /// <summary>
        /// Keeps only dossiers whose type string equals "eCTD" exactly (case-sensitive) and for
        /// which the user has a submission-level access right, using the cached combined access
        /// list.
        /// </summary>
        public virtual List<EctdApplication> GetAllEctdDossiers()
        {
            List<EctdApplication> eCTDs = new List<EctdApplication>();
            List<ObjectAccess> privileges;

            try
            {
                privileges = GetUserGrantedAccess(CurrentUser.ID, true);
                IEnumerable<Dossier> dossiers = GetDossierDBAccess().GetAllDossierListFromDB(CurrentUser.ID).Where(e => e.DossierType == "eCTD");

                foreach (Dossier dossier in dossiers)
                {
                    //Check privilege on check-button column.
                    //Code on this class show relate with this logic.
                    if (GrantedObjectBusiness.HasAccessRight(privileges, CurrentUser.ID, dossier, ObjectType.SubmissionKey, true))
                    {
                        eCTDs.Add(dossier as EctdApplication);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get all eCTD dossiers.", ex);
                throw ex;
            }

            return eCTDs;
        }

        /// <summary>
        /// Returns the accessible eCTD dossiers whose matching submissions all carry a last cached
        /// date. All submission records are read once and matched per dossier in memory.
        /// </summary>
        public virtual List<EctdApplication> GetEctdDossiersWithCachedMode()
        {
            List<EctdApplication> eCTDs = new List<EctdApplication>();

            try
            {
                var allEctds = GetAllEctdDossiers();
                var allSubmissionRecords = GetDossierDBAccess().GetAllSubmissions();


                foreach (var item in allEctds)
                {
                    // A submission counts as uncached when LastCachedDate is DateTime.MinValue. A
                    // dossier with no matching submissions has zero uncached ones and is therefore
                    // included.
                    bool allCached = GetAllSubmissionsInfoByEctdApplication(item, allSubmissionRecords).Where(s=>s.LastCachedDate==DateTime.MinValue).Count() ==0;

                    if (allCached)
                    {
                        eCTDs.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get eCTD dossiers which were cached", ex);
                throw;
            }

            return eCTDs;
        }

        /// <summary>
        /// Uses the caller's submission list instead of reading submissions from the database, and
        /// applies no privileges. The list is ignored when there is no current user.
        /// </summary>
        public virtual EctdApplication GetEctdDossier(long dossierKey, List<Submission> submissions)
        {
            EctdApplication dossier = GetDossierDBAccess().GetDossier(dossierKey) as EctdApplication;

            if (dossier != null)
            {
                if (CurrentUser != null)
                {
                    foreach (Submission dbSubmission in submissions)
                    {
                        dossier.Submissions[dbSubmission.SequenceNumber] = BuildSubmission(dbSubmission, dossier);
                    }
                }
            }

            return dossier;
        }

        public virtual EctdApplicationInfo GetEctdDossierInfoByDossierKey(long dossierKey)
        {
            List<Submission> submissions = new List<Submission>();
            // Returns null when the key is unknown or the dossier is not an EctdApplicationInfo.
            var dossier = GetDossierDBAccess().GetDossier(dossierKey) as EctdApplicationInfo;

            return dossier;
        }

        public virtual bool IsDossierCached(EctdApplicationInfo ectdApplicationInfo)
        {
            // The local cache folder is the cache root combined with the virtual-directory form of
            // the archive location.
            string localPath = Path.Combine(CacheConfiguration.Instance.GetCacheLocation(), PathUtil.GetVDPath(ectdApplicationInfo.ArchiveLocation));
            // A recorded caching date is enough. Only when it is missing is the local folder
            // scanned for sequence folders, and finding at least one counts as cached.
            return ectdApplicationInfo.LastCachingDate.HasValue || CreateDossierManager().GetSequenceFolder(localPath, "").Count > 0;
        }

        /// <summary>
        /// The optional filter is passed on to the DB access unchanged.
        /// </summary>
        protected virtual List<Submission> GetSubmissions(EctdApplication dossierFromDB, string[] submissions = null)
        {
            // sort submission if it exist
            return GetDossierDBAccess().GetArchivedSubmissions(dossierFromDB.DossierKey, submissions).OrderBy(e => int.Parse(e.SequenceNumber)).ToList();
        }

        public virtual List<Submission> GetGrantedAccessSubmissions(long dossierId, TrsVwrUser user)
        {
            return CreateDossierManager().GetGrantedAccessSubmissions(dossierId, user);
        }

        public virtual List<SubmissionValidation> GetGrantedAccessSubmissionsWithDtdVersion(EctdApplication eCTDApplication, long dossierId, TrsVwrUser user, string dossierType)
        {
            return CreateDossierManager().GetGrantedAccessSubmissionsWithDtdVersion(eCTDApplication, dossierId, user, dossierType);
        }

        public virtual List<string> GetNonPRSequenceNumberNotCached(long dossierKey, List<string> appNums)
        {
            // Returns a new empty list without reading its arguments.
            return new List<string>();
        }

        public virtual int UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenDate)
        {
            return CreateDossierManager().UpdateDossierLastOpenedDate(dossierKey, lastOpenDate);
        }

        public virtual Dictionary<string, Submission> BuildSubmissionsFromCache(EctdApplication ectdApplication)
        {
            return CreateDossierManager().BuildSubmissionsFromCache(ectdApplication);
        }

        /// <summary>
        /// Each call builds a new manager with a newly resolved non-transaction DB access and the
        /// current user.
        /// </summary>
        protected virtual IDossierManagerBusiness CreateDossierManager()
        {
            //Have to use Plugin style because of region-logic dependency
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(new List<object>() { GetDossierDBAccess(), CurrentUser });
        }

        public virtual string GetDefaultTemplateVersion(string templateName)
        {
            return DefaultTemplateVersion.Instance.GetDefaultTemplateVersion(templateName);
        }

        public virtual List<string> GetSupportedEctdRegions()
        {
            // Every template name except "ICH", compared case-insensitively, is reported as a
            // supported region.
            return new List<string>(DefaultTemplateVersion.Instance.GetAllTemplates().Where(e => !e.Equals("ICH", StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Re-applies access rights to submissions already in the dossier. Null or empty dossiers
        /// are left untouched. Unlike BuildSubmissions, the parallel loop sets no thread limit.
        /// </summary>
        public void ApplyPrivilege(EctdApplication dossier)
        {
            if (dossier != null && dossier.Submissions.Count > 0)
            {
                List<ObjectAccess> privileges = GetUserGrantedAccess(CurrentUser.ID, true);

                Parallel.ForEach(
                    dossier.Submissions.Values,
                    item =>
                    {
                        item.CanAccess = GrantedObjectBusiness.HasAccessRight(privileges, CurrentUser.ID, dossier, item, true);
                        item.ModulePrivilege = GetModulePrivilege(item, dossier, privileges);
                    }
                );
            }
        }

        public Submission DownloadSubmission(EctdApplication application, string sequenceNumber)
        {
            // Basic info must be built first, because it sets the submission paths and the DMS
            // object ids the two downloads use.
            Submission subInfo = CreateSubBasicInfo(application, sequenceNumber);

            // Regional XML is fetched before index XML. Both swallow their own errors, so the
            // submission is returned even when a file could not be copied.
            DownloadRegionalXml(application, subInfo);
            DownloadIndexXml(subInfo);

            return subInfo;
        }

        /// <summary>
        /// Picks from an already loaded submission list by dossier stage. Archived dossiers match
        /// on connection key and application name, backup dossiers match on dossier key, and inbox
        /// or any other stage gives an empty list. Matches are sorted by numeric sequence number.
        /// </summary>
        private List<Submission> GetAllSubmissionsInfoByEctdApplication(EctdApplication eCTD, List<Submission> submissions)
        {
            List<Submission> submissionsLst = new List<Submission>();

            if (eCTD != null)
            {
                switch (eCTD.Stage)
                {
                    case DossierStage.Archived:
                        //Get All published Submissions info
                        return submissions.Where(sub => sub.ConnectionKey == eCTD.ConnectionKey && sub.ApplicationName == eCTD.Name).OrderBy(e => int.Parse(e.SequenceNumber)).ToList();

                    case DossierStage.Backup:
                        //Use sequence number from DB to avoid naming difference.
                        return submissions.Where(sub => sub.DossierKey == eCTD.DossierKey).OrderBy(e => int.Parse(e.SequenceNumber)).ToList();

                    case DossierStage.Inbox:
                        //do not have any usage now
                        return new List<Submission>();
                    default:
                        return new List<Submission>();
                }
            }

            return submissionsLst;
        }

        /// <summary>
        /// Wraps GetSubmissions in a new list; a null dossier gives an empty list rather than an
        /// exception.
        /// </summary>
        public virtual List<Submission> GetAllSubmissionsInfo(EctdApplication eCTD)
        {
            List<Submission> submissions = new List<Submission>();

            if (eCTD != null)
            {
                submissions.AddRange(GetSubmissions(eCTD));
            }

            return submissions;
        }

        /// <summary>
        /// Loads the dossier first; an unknown key or a non-eCTD dossier gives an empty list.
        /// </summary>
        public virtual List<Submission> GetAllSubmissionsInfoByDossierKey(long dossierKey)
        {
            List<Submission> submissions = new List<Submission>();

            EctdApplication eCTD = GetDossierDBAccess().GetDossier(dossierKey) as EctdApplication;

            if (eCTD != null)
            {
                submissions.AddRange(GetSubmissions(eCTD));
            }

            return submissions;
        }

        private Submission CreateSubBasicInfo(EctdApplication application, string sequenceNumber)
        {
            Log.InfoFormat("START - Creating Submission '{0}' Object of the application '{1}' with its basic information.", sequenceNumber, application.Name);
            Submission subInfo = new Submission(application.Region);
            // BuildSubmission runs before the sequence number is set, so the paths it computes are
            // replaced below.
            subInfo = BuildSubmission(subInfo, application);
            subInfo.Dossier = application;
            subInfo.ApplicationName = application.Name;
            subInfo.SequenceNumber = sequenceNumber;
            // Paths are recomputed here now that the sequence number is known: the submission
            // folder under the archive location, its local cache copy, and its cache URL.
            subInfo.SubmissionPath = Path.Combine(application.ArchiveLocation, string.Format("{0:D4}", sequenceNumber));
            subInfo.SubmissionVdLocalPath = Path.Combine(CacheConfiguration.Instance.GetCacheLocation(), PathUtil.GetVDPath(subInfo.SubmissionPath));
            subInfo.SubmissionVdPath = Path.Combine(CacheConfiguration.Instance.GetCacheUrl(), PathUtil.GetVDPath(subInfo.SubmissionPath));

            //Non tradition eCTD
            if (application.Repository != null && application.Repository.NonHierarchyStructure == true)
            {
                subInfo.SubmissionPath = application.ArchiveLocation;
            }

            // Copies the modified date and DMS object ids from an already loaded submission with
            // this number, so the downloads can target specific DMS objects. Without one, the ids
            // stay unset.
            if (application.Submissions.ContainsKey(sequenceNumber))
            {
                if (application.Submissions[sequenceNumber] != null)
                {
                    subInfo.LastModifiedDate = application.Submissions[sequenceNumber].LastModifiedDate;
                    subInfo.IndexObjectId = application.Submissions[sequenceNumber].IndexObjectId;
                    subInfo.RegionalObjectId = application.Submissions[sequenceNumber].RegionalObjectId;
                }
            }

            Log.InfoFormat("END - Creating Submission '{0}' Object of the application '{1}' with its basic information.", sequenceNumber, application.Name);

            return subInfo;
        }

        //Download missing regional.xml into cache if it is not cached.
        private void DownloadRegionalXml(EctdApplication application, Submission sub)
        {
            Log.InfoFormat("****START - Downloading regional.xml of application/submission '{0}/{1}'.", application.Name, sub.SequenceNumber);

            //Prepare path
            string regXmlPath = sub.RegionalBackboneFilePath;
            // The fallback location swaps every ".xml" in the backbone path for ".txt", so a path
            // ending in regional.xml ends in regional.txt instead.
            string regTxtPath = regXmlPath.Replace(".xml", ".txt");
            // The backbone path acts as a format pattern: the lower-cased region fills its
            // placeholder before the path is joined to the submission folder.
            string filterFileLocation = Path.Combine(sub.SubmissionPath, string.Format(regTxtPath, application.Region.ToLower()));
            string regionalXmlLocation = Path.Combine(sub.SubmissionPath, string.Format(regXmlPath, application.Region.ToLower()));

            try
            {
                // Target in the local cache, built the same way from the cache-side backbone
                // pattern.
                string vdRegionalXmlLocation = Path.Combine(sub.SubmissionVdLocalPath, string.Format(sub.VdRegionalBackboneFilePath, application.Region.ToLower()));

                //Download regional xml
                DownloadFile(regionalXmlLocation, filterFileLocation, vdRegionalXmlLocation, sub.RegionalObjectId);
            }
            catch (Exception ex)
            {
                // Failures are logged only at debug level and not rethrown, so DownloadSubmission
                // carries on with the index file.
                Log.Debug(ex.Message, ex);
            }

            Log.InfoFormat("****END - Downloading regional.xml of application/submission '{0}/{1}'.", application.Name, sub.SequenceNumber);
        }

        //Download missing index.xml into cache if it is not cached.
        private void DownloadIndexXml(Submission sub)
        {
            Log.InfoFormat("****START - Downloading index.xml of application/submission '{0}/{1}'.", sub.ApplicationName, sub.SequenceNumber);

            //Prepare paths
            string indexFilePath = Path.Combine(sub.SubmissionPath, sub.IchBackboneFilePath);

            //Non traditional e-CTD
            if (sub.Dossier != null && sub.Dossier.Repository != null && sub.Dossier.Repository.NonHierarchyStructure==true)
            {
                indexFilePath = Path.Combine(sub.Dossier.ArchiveLocation, sub.IchBackboneFilePath);
            }

            // Here the fallback location is built the same way as the primary path, not with a
            // .txt ending.
            string filterFileLocation = Path.Combine(sub.SubmissionPath, sub.IchBackboneFilePath);

            try
            {
                string vdIndexXmlLocation = Path.Combine(sub.SubmissionVdLocalPath, sub.IchBackboneFilePath);

                //Download index xml data
                DownloadFile(indexFilePath, filterFileLocation, vdIndexXmlLocation, sub.IndexObjectId);
            }
            catch (Exception ex)
            {
                // Swallowed after a debug log, like the regional download.
                Log.Debug(ex.Message, ex);
            }

            Log.InfoFormat("****END - Downloading index.xml of application/submission '{0}/{1}'.", sub.ApplicationName, sub.SequenceNumber);
        }

        // index path: index.xml
        // firstDocIndexPath: index.txt
        private void DownloadFile(string indexPath, string firstDocIndexPath, string indexVdPath, string objectId = null)
        {
            TempFile tempFile = null;

            DmsCredential dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);

            bool isSuccess = DmsAccessUtil.CopyDMSFiletoCacheUNCFolder(indexPath, indexVdPath, out tempFile, dmsCredential, objectId);

            if (_compatibleFirstDoc)
            {
                // Get first doc
                if (!isSuccess)
                {
                    DmsAccessUtil.CopyDMSFiletoCacheUNCFolder(firstDocIndexPath, indexVdPath, out tempFile, dmsCredential);
                }
            }

            if (tempFile != null)
            {
                tempFile.Dispose();
            }
        }

        /// <summary>
        /// Changes the given submission in place and returns the same object: region, dossier link,
        /// application name, archive path and the two cache paths.
        /// </summary>
        public virtual Submission BuildSubmission(Submission dbSubmission, EctdApplication application)
        {
            dbSubmission.RegionName = application.Region;
            dbSubmission.Dossier = application;
            dbSubmission.ApplicationName = application.Name;
            dbSubmission.SubmissionPath = Path.Combine(application.ArchiveLocation, string.Format("{0:D4}", dbSubmission.SequenceNumber));
            dbSubmission.SubmissionVdLocalPath = Path.Combine(CacheConfiguration.Instance.GetCacheLocation(), PathUtil.GetVDPath(dbSubmission.SubmissionPath));
            // Cache paths come from the sequence-folder path computed just above, before any
            // override below.
            dbSubmission.SubmissionVdPath = Path.Combine(CacheConfiguration.Instance.GetCacheUrl(), PathUtil.GetVDPath(dbSubmission.SubmissionPath));


            //Non tradition eCTD
            if (application.Repository != null && application.Repository.NonHierarchyStructure == true)
            {
                dbSubmission.SubmissionPath = application.ArchiveLocation;
            }

            return dbSubmission;
        }

        /// <summary>
        /// Recomputes both cache paths from each submission's current SubmissionPath. For
        /// repositories without hierarchy, this gives archive-location-based cache paths, unlike
        /// BuildSubmission. Errors are logged and not rethrown.
        /// </summary>
        public virtual void UpdateAdditionalInfo(EctdApplication application)
        {
            try
            {
                if (application != null && application.Submissions != null)
                {
                    foreach (var item in application.Submissions)
                    {
                        if (item.Value != null)
                        {
                            item.Value.SubmissionVdPath = Path.Combine(CacheConfiguration.Instance.GetCacheUrl(), PathUtil.GetVDPath(item.Value.SubmissionPath));
                            item.Value.SubmissionVdLocalPath = Path.Combine(CacheConfiguration.Instance.GetCacheLocation(), PathUtil.GetVDPath(item.Value.SubmissionPath));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error in UpdateAdditionalInfo.", ex);
            }
        }

        /// <summary>
        /// Key of the excipient branch in the in-memory node dictionaries; the next constant is the
        /// same branch as an XPath into the ICH backbone XML.
        /// </summary>
        private const string M32A3_EXCIPIENT_PATH = "ich-m3/ich-m3-2/ich-m3-2-a/ich-m3-2-a-3";
        private const string M32A3_EXCIPIENT_XPATH = "m3-quality/m3-2-body-of-data/m3-2-a-appendices/m3-2-a-3-excipients";
        private const string M1_ELEMENT_NAME = "m1-administrative-information-and-prescribing-information";
        /// <summary>
        /// For each submission, finds novel excipient leaves marked as deleted, loads the dossier
        /// and sequence each leaf modified, and moves the leaf under the modified leaf's branch.
        /// The node tree is updated, and the loaded backbone XML is rewritten in memory. Each
        /// submission runs in its own try block, so one failure is logged and the loop goes on to
        /// the next submission.
        /// </summary>
        public virtual void ProcessNovelExipientOfDeletedNode(EctdApplication application)
        {
            DmsCredential dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
            IEctdRepository dossierRepository = DIContainerAccess.Instance.Resolve<IEctdRepository>(application.DossierType, new List<object>() { dmsCredential });

            foreach (var submission in application.Submissions.Values)
            {
                try
                {
                    // Only leaves with operation "delete" under the excipient branch whose parent
                    // path contains the "Novel Excipient: [delete]" marker are handled; a
                    // submission without any is skipped.
                    List<IContent> deletedNovientNode = submission.AllNodeContent.GetLeavesByOperationAndPath("delete", M32A3_EXCIPIENT_PATH)
                        .Where(n => n.TreeParentFullPath.IndexOf(@"Novel Excipient: [delete]") >= 0).ToList();

                    if (deletedNovientNode.Count == 0) continue;

                    // Loads this submission's ICH backbone and selects the excipient element that
                    // the XML edits below work on.
                    XDocument deleteDoc = dossierRepository.GetIchSource(submission, application) as XDocument;
                    XElement deleteNovienParentNode = deleteDoc.Root.XPathSelectElement(M32A3_EXCIPIENT_XPATH);

                    foreach (var dn in deletedNovientNode)
                    {
                        Leaf deleteLeaf = dn as Leaf;
                        if (deleteLeaf == null) continue;

                        XDocument modifiedDoc = null;
                        var modifiedSequenceNumber = deleteLeaf.ModifiedLeafSequence;
                        var modifiedDossierKey = application.DossierKey;
                        // For a US submission with a primary submission, the modified leaf lives
                        // in the primary dossier, so its dossier key and primary modified sequence
                        // are used instead.
                        if (submission is UsSubmission usSubmission && usSubmission.PrimarySubmission != null)
                        {
                            modifiedSequenceNumber = deleteLeaf.PrimaryModifiedSequence;
                            modifiedDossierKey = usSubmission.PrimarySubmission.DossierKey;
                        }
                        // Loads only the one modified sequence and skips privileges, because the
                        // dossier is used only to read the modified leaf.
                        EctdApplication modifiedDossier = GetEctdDossierByDossierKey(
                            modifiedDossierKey,
                            new[] { modifiedSequenceNumber }, false);
                        ReadModeType readMode = ReadModeType.ModifiedOnly;
                        // The processor is chosen by name: stage, upper-cased region, then
                        // "EctdProcessor". For example, an archived dossier with region "us"
                        // resolves "ArchivedUSEctdProcessor".
                        var ectdprocessor = DIContainerAccess.Instance
                             .Resolve<IEctdProcessor>(application.Stage.ToString() + application.Region.ToUpper() + "EctdProcessor", null);

                        // process "delete" operation for modified dossier
                        // the result is that it returns modified xml which was got modified branch/leaf
                        ectdprocessor.Process(modifiedDossier, dossierRepository, EctdProcessMode.NodePage, string.Empty, deleteLeaf.ModifiedLeafId, string.Empty, readMode, subTopRecord: -1);

                        Leaf modifiedLeaf = modifiedDossier.Submissions[modifiedSequenceNumber].AllNodeContent.GetLeafContent(deleteLeaf.ModifiedLeafId, string.Empty);
                        // If the modified leaf cannot be found, this deleted leaf is left where it
                        // is.
                        if (modifiedLeaf != null)
                        {
                            List<IContent> modifiedNovientNode = application.Submissions[deleteLeaf.SequenceNumber].AllNodeContent[M32A3_EXCIPIENT_PATH];
                            modifiedDoc = dossierRepository.GetIchSource(modifiedLeaf.Submission, application) as XDocument;
                            XElement modifiedNovienParentNode = modifiedDoc.Root.XPathSelectElement(M32A3_EXCIPIENT_XPATH);

                            // check the novient from delete node if it exist on modified, if yes just add leaf to this extension, if no create a new extension including parent extension.
                            XElement newNovarExcipient = null;
                            // Both the tree copy and the XML node are built only when the deleted
                            // submission's excipient branch has content; otherwise
                            // newNovarExcipient stays null and the XML leaf is kept.
                            if (modifiedNovientNode != null)
                            {
                                IContent modifiedNovient = modifiedDossier.Submissions[modifiedSequenceNumber].AllNodeContent[M32A3_EXCIPIENT_PATH]
                                        ?.FirstOrDefault(n => n is ExtensionFolder && !string.IsNullOrEmpty(n.Title));
                                // The first titled extension folder of the modified sequence gives
                                // the excipient title, which is copied into the deleted
                                // submission's tree.
                                if (modifiedNovient != null)
                                {
                                    // add modified novent if it does not exist.
                                    ExtensionFolder modifiedNode = new ExtensionFolder(deleteLeaf.Submission)
                                    {
                                        Title = modifiedNovient.Title,
                                        TreeParentFullPath = M32A3_EXCIPIENT_PATH,
                                        Submission = deleteLeaf.Submission,
                                        Module = deleteLeaf.Module,
                                        NodeExtensionTitle = (modifiedNovient as ExtensionFolder).NodeExtensionTitle
                                    };
                                    IContent node = modifiedNovientNode.FirstOrDefault(n => n is ExtensionFolder && !string.IsNullOrEmpty(n.Title) && n.Title == modifiedNode.Title);
                                    // Added only when no extension folder with that title exists
                                    // yet, so running this for several leaves of one excipient
                                    // adds it once.
                                    if (node == null)
                                    {
                                        application.Submissions[deleteLeaf.SequenceNumber].AllNodeContent.Add(M32A3_EXCIPIENT_PATH, new List<IContent>() { modifiedNode });
                                    }
                                }
                                newNovarExcipient = CreateNewNovelExcipientNode(
                                    deleteLeaf.LeafId,
                                    modifiedLeaf.LeafId,
                                    deleteNovienParentNode,
                                    modifiedNovienParentNode);
                            }
                            //Remove leaf from old nove-excipient
                            List<IContent> nodeContents = application.Submissions[deleteLeaf.SequenceNumber].AllNodeContent[deleteLeaf.TreeParentFullPath];
                            nodeContents.Remove(deleteLeaf);

                            // The XML leaf is removed from the "[delete]" extension only after a
                            // copy of it was placed under the new excipient node.
                            if (newNovarExcipient != null)
                                DeleteLeaf(deleteLeaf.LeafId, deleteNovienParentNode);

                            // Once the old parent is empty, its key is dropped along with the
                            // "[delete]" placeholder extension.
                            if (nodeContents.Count == 0)
                            {
                                application.Submissions[deleteLeaf.SequenceNumber].AllNodeContent.Remove(deleteLeaf.TreeParentFullPath);
                                //remove Node-extension
                                IContent node = modifiedNovientNode?.FirstOrDefault(n => n is ExtensionFolder && (n as ExtensionFolder).NodeExtensionTitle == "viewer-novel-exci-m3-2-a-3:: [delete]");
                                if (node != null)
                                    modifiedNovientNode.Remove(node);
                            }

                            //Move leaf to the correct branch
                            application.Submissions[deleteLeaf.SequenceNumber].TreeNodeTitleList.Remove(deleteLeaf.TreeParentFullPath);
                            deleteLeaf.Submission.TreeNodeTitleList.Remove(deleteLeaf.TreeParentFullPath);
                            deleteLeaf.TreeParentFullPath = modifiedLeaf.TreeParentFullPath;
                            // The new branch title, and its id taken from the modified submission,
                            // are added only if not already listed.
                            if (!deleteLeaf.Submission.TreeNodeTitleList.Any(t => t == modifiedLeaf.TreeParentFullPath))
                            {
                                deleteLeaf.Submission.TreeNodeTitleList.Add(modifiedLeaf.TreeParentFullPath);
                                deleteLeaf.Submission.TreeNodeTitleIdList[modifiedLeaf.TreeParentFullPath] = modifiedLeaf.Submission.TreeNodeTitleIdList[modifiedLeaf.TreeParentFullPath];
                            }

                            deleteLeaf.Submission.AllNodeContent.Add(modifiedLeaf.TreeParentFullPath, new List<IContent>() { deleteLeaf });

                            //Merge deleted node extension into modified one
                            //This include properties, attachments, references and table of contents 
                            MergeNodeExtension(application.Submissions[deleteLeaf.SequenceNumber].AllNodeContent, modifiedDossier.Submissions[modifiedSequenceNumber].AllNodeContent, deleteLeaf);
                        }
                    }

                }
                catch (Exception ex)
                {
                    _log.Error("ProcessNovelExipientOfDeletedNode: Dossier " + application.Name + ", Seq " + submission.SequenceNumber, ex);
                }

            }
        }

        /// <summary>
        /// Goes through every node list in the modified sequence, not only the leaf's branch. For
        /// each extension folder, it makes sure the same parent path exists in the deleted
        /// submission and adds a copy owned by the deleted leaf's submission and module, unless an
        /// extension with the same NodeExtensionTitle is already there.
        /// </summary>
        private void MergeNodeExtension(NodeContentDictionary deletedAllNodeContents, NodeContentDictionary modifiedAllNodeContents, Leaf deletedLeaf)
        {
            foreach (List<IContent> nodeExtensions in modifiedAllNodeContents.Values)
            {
                List<IContent> extensions = nodeExtensions.Where(e => e is ExtensionFolder).ToList();
                if (extensions == null || extensions.Count == 0) continue;
                foreach (IContent extension in extensions)
                {
                    ExtensionFolder nodeExtension = extension as ExtensionFolder;
                    if (!deletedAllNodeContents.ContainsKey(extension.TreeParentFullPath)) deletedAllNodeContents.Add(extension.TreeParentFullPath, new List<IContent>());
                    IContent node = deletedAllNodeContents[extension.TreeParentFullPath]?.FirstOrDefault(n => n is ExtensionFolder && (n as ExtensionFolder).NodeExtensionTitle == nodeExtension.NodeExtensionTitle);
                    if (node == null)
                    {
                        ExtensionFolder modifiedNode = new ExtensionFolder(deletedLeaf.Submission)
                        {
                            Title = nodeExtension.Title,
                            TreeParentFullPath = nodeExtension.TreeParentFullPath,
                            Submission = deletedLeaf.Submission,
                            Module = deletedLeaf.Module,
                            NodeExtensionTitle = nodeExtension.NodeExtensionTitle,
                        };
                        deletedAllNodeContents[extension.TreeParentFullPath].Add(modifiedNode);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the leaf with the given ID from the "[delete]" node-extension among the
        /// excipient element's direct children, then removes that node-extension if it has no leaf
        /// left at any depth. Every leaf examined must carry an ID attribute, or reading it throws.
        /// </summary>
        private void DeleteLeaf(string leafId, XElement NovientNode)
        {
            XElement nodeExtension = NovientNode.Elements("node-extension").FirstOrDefault(n => n.Element("title")?.Value == "viewer-novel-exci-m3-2-a-3:: [delete]");
            XElement deleteLeaf = nodeExtension?.Descendants("leaf").FirstOrDefault(n => n.Attribute("ID").Value == leafId);
            deleteLeaf?.Remove();
            if (nodeExtension != null && nodeExtension.Descendants("leaf").Count() == 0)
                nodeExtension.Remove();
        }

        private XElement CreateNewNovelExcipientNode(string leafId, string modifiedLeafId, XElement deleteNovientNode, XElement modifiedNovienNode)
        {
            // First throws when the excipient element has no "[delete]" node-extension, which the
            // caller relies on being there.
            var deleteNode = deleteNovientNode.Elements("node-extension").First(n => n.Element("title")?.Value == "viewer-novel-exci-m3-2-a-3:: [delete]");
            XElement deleteLeaf = deleteNode.Descendants("leaf").FirstOrDefault(n => n.Attribute("ID").Value == leafId);
            // A pruned copy of the modified node-extension is built; null means the modified leaf
            // was not found, and nothing is added.
            var newNovieNode = BuildNovientExcipientChildNode(modifiedNovienNode, modifiedLeafId, deleteLeaf);
            if (newNovieNode == null) return null;
            XElement existLeaf = newNovieNode?.Descendants("leaf")?.FirstOrDefault(lf => lf.Attribute("ID")?.Value == modifiedLeafId);
            if (existLeaf != null)
            {
                // AddAfterSelf copies deleteLeaf because it already has a parent, so the original
                // stays in the "[delete]" extension until DeleteLeaf removes it. The copy replaces
                // the modified leaf at the same position.
                existLeaf.AddAfterSelf(deleteLeaf);
                existLeaf.Remove();
            }
            else
            {
                // When the pruned copy lacks the modified leaf, a copy of the deleted leaf is
                // appended at the end instead.
                newNovieNode.Add(new XElement(deleteLeaf));
            }

            // The new node-extension is appended to the deleted submission's excipient element,
            // beside the "[delete]" one.
            deleteNovientNode.Add(newNovieNode);

            return newNovieNode;
        }

        /// <summary>
        /// Picks the first direct node-extension whose descendants include the leaf, deep-copies it
        /// so the modified document is not changed, and prunes the copy down to that leaf.
        /// </summary>
        private XElement BuildNovientExcipientChildNode(XElement modifiedNovienNode, string leafId, XElement deleteLeaf)
        {
            List<XElement> newNovientChildren = new List<XElement>();
            var modifiedNode = modifiedNovienNode.Elements("node-extension").FirstOrDefault(n => n.Descendants("leaf").Any(l => l.Attribute("ID")?.Value == leafId));
            if (modifiedNode == null) return null;
            modifiedNode = new XElement(modifiedNode);
            ClearChildrenLeaf(modifiedNode, leafId);

            return modifiedNode;
        }

        /// <summary>
        /// Recursively removes every direct leaf child except the one with leafId, then repeats for
        /// nested node-extensions. Nested extensions emptied this way are kept. For leaves A and B
        /// plus a nested extension holding C, keeping B leaves B and an empty nested extension.
        /// </summary>
        private void ClearChildrenLeaf(XElement node, string leafId)
        {
            var removeNodes = node.Elements("leaf").Where(l => l.Attribute("ID")?.Value != leafId);
            // The Remove extension takes a snapshot of the sequence before detaching, so the
            // deferred query over the same children can be used directly.
            if (removeNodes != null && removeNodes.Count() > 0) removeNodes.Remove();
            var extendNodes = node.Elements("node-extension");
            foreach (var ex in extendNodes) ClearChildrenLeaf(ex, leafId);
        }

        /// <summary>
        /// Get all dossiers which have submissions without title (submission description)
        /// </summary>
        /// <param name="topRecord"></param>
        /// <returns></returns>
        public List<Dossier> GetEctdDossiersWithEmptySubmisionDescription(int topRecord)
        {
            // Forwarded unchanged to a newly resolved non-transaction DB access.
            return GetDossierDBAccess().GetEctdDossiersWithEmptySubmisionDescription(topRecord);
        }



        /// <summary>
        /// Get a dossier with some submissions information
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="topSubmissionRecord">Top records of submission, 0 = get all</param>
        /// <returns></returns>
        public EctdApplication GetEctdDossierWithEmptySubmisionDescription(Dossier dossier, int topSubmissionRecord)
        {
            // Same as GetEctdDossierForCaching except for the submission query: submissions are
            // built without privileges.
            EctdApplication eCTD = dossier as EctdApplication;

            //Get Submissions from DB
            List<Submission> submissionsFromDB = GetDossierDBAccess().GetSubmissionWithEmptySubmisionDescription(dossier.DossierKey, topSubmissionRecord);

            BuildSubmissions(eCTD, submissionsFromDB, false);

            return eCTD;
        }

        /// <summary>
        /// Update submission description in VIEWER database
        /// </summary>
        /// <param name="submmissionKey"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public bool UpdateSubmissionDescription(long submmissionKey, string description)
        {
            //Replace "'" with "''" to prevent error when filling data
            description = description.Replace("'", "''");
            // Single quotes are doubled before the call, so "it's" is stored through as "it''s". A
            // null description throws before the database is reached.
            return GetDossierDBAccess().UpdateSubmissionDescription(submmissionKey, description);
        }

        /// <summary>
        /// Get workflow statuses for list of nodes
        /// </summary>
        /// <param name="nodes">List query nodes</param>
        /// <param name="dossierKey">Dossier key</param>
        /// <param name="workflowKeys">Workflow keys, join by comma</param>
        /// <param name="submissionNumber">Submission number</param>
        /// <param name="isPrimaryStatus">Whether get for primary dossier</param>
        /// <returns>List nodes with workflow status</returns>
        public List<LeafNode> GetWorkflowStatusForNodes(List<LeafNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, bool isPrimaryStatus = false, string dossierType = "")
        {
            // Each workflow method below forwards its arguments unchanged to a newly resolved
            // non-transaction dossier DB access and returns that result.
            return GetDossierDBAccess().GetWorkflowStatusForNodes(nodes, dossierKey, workflowKeys, submissionNumber, isPrimaryStatus, dossierType);
        }

        public List<LeafNode> GetWorkflowStatusInheritNodes(List<LeafNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, bool isPrimaryStatus = false)
        {
            return GetDossierDBAccess().GetWorkflowStatusInheritNodes(nodes, dossierKey, workflowKeys, submissionNumber, isPrimaryStatus);
        }

        public bool CheckWorkflowStatusForNodes(List<WorkflowStatusForNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, WorkflowStatusEnum checkStatus)
        {
            return GetDossierDBAccess().CheckWorkflowStatusForNodes(nodes, dossierKey, workflowKeys, submissionNumber, checkStatus);
        }

        public Dictionary<string, WorkflowStatusEnum> GetWorkflowStatusForReport(long dossierKey, string submissionNumber)
        {
            return GetDossierDBAccess().GetWorkflowStatusForReport(dossierKey, submissionNumber);
        }

        public WorkflowStatusForDossier GetWorkflowStatusForDossier(long dossierKey)
        {
            return GetDossierDBAccess().GetWorkflowStatusForDossier(dossierKey);
        }

        public WorkflowStatusForDossier GetWorkflowStatusForSubmission(long dossierKey, string submissionKey)
        {
            return GetDossierDBAccess().GetWorkflowStatusForSubmission(dossierKey, submissionKey);
        }

        public int InsertUpdateWorkflowStatusForNode(WorkflowStatusInsertUpdate workflowStatus, long userId)
        {
            return GetDossierDBAccess().InsertUpdateWorkflowStatusForNode(workflowStatus, userId);
        }

        public int InsertUpdateWorkflowStatusForDossier(long dossierKey, WorkflowType type, WorkflowStatusEnum status, string comment, long userId)
        {
            return GetDossierDBAccess().InsertUpdateWorkflowStatusForDossier(dossierKey, type, status, comment, userId);
        }

        public int InsertUpdateWorkflowStatusForSubmission(long dossierKey, string submissionNumber, WorkflowType type, WorkflowStatusEnum status, string comment, long userId)
        {
            return GetDossierDBAccess().InsertUpdateWorkflowStatusForSubmission(dossierKey, submissionNumber, type, status, comment, userId);
        }

        public List<WorkflowHistory> GetWorkflowHistory(long workflowId)
        {
            return GetDossierDBAccess().GetWorkflowHistory(workflowId);
        }

        public List<WorkflowHistory> GetWorkflowHistoryWithReviewSequence(long workflowId, List<string> sequenceNumbers)
        {
            return GetDossierDBAccess().GetWorkflowHistoryWithReviewSequence(workflowId, sequenceNumbers);
        }

        /// <summary>
        /// Asks the granted object business for the module privilege of one submission, identified
        /// by a module-privilege query object for the current user. If that call throws, the error
        /// is logged and a default-constructed ModulePrivilege is returned instead.
        /// </summary>
        private ModulePrivilege GetModulePrivilege(Submission sub, EctdApplication dossier, List<ObjectAccess> privileges)
        {
            ModulePrivilege modulePrivilede = new ModulePrivilege();
            try
            {
                var submissionAccess = new ObjectAccess
                {
                    UserKey = CurrentUser.ID,
                    TypeCode = (long)ObjectType.ModulePrivilege,
                    ObjectKey = sub.SubmissionKey,
                    ProductKey = (long)ObjectType.DossierKey,
                };
                modulePrivilede = GrantedObjectBusiness.GetModulePrivilege(privileges, submissionAccess, dossier, true);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot process GetModulePrivilege", ex);
            }

            return modulePrivilede;
        }

        public long InsertComment(NewCommentViewerModel input, DossierStage dossierStage, bool isInteration)
        {
            // Comment methods below forward their arguments unchanged to a newly resolved
            // non-transaction dossier DB access; the stage and integration flags are passed
            // through as given.
            return GetDossierDBAccess().InsertComment(input, dossierStage, isInteration);
        }

        public int UpdateComment(NewCommentViewerModel input, DossierStage dossierStage, bool isInteration)
        {
            return GetDossierDBAccess().UpdateComment(input, dossierStage, isInteration);
        }

        public DataTable GetComments(long userid, long dossierKey, bool isUser, bool combined, DossierStage dossierStage, bool isInteration, string appName, bool isDeleted)
        {
            return GetDossierDBAccess().GetComments(userid, dossierKey, isUser, combined, dossierStage, isInteration, appName, isDeleted);
        }

        public CommentViewer GetComment(long commentKey, DossierStage dossierStage, bool isInteration)
        {
            return GetDossierDBAccess().GetComment(commentKey, dossierStage, isInteration);
        }

        public int DeleteComment(long commentKey, DossierStage dossierStage, bool isInteration)
        {
            return GetDossierDBAccess().DeleteComment(commentKey, dossierStage, isInteration);
        }

        public int InsertCommentHistory(CommentHistory input)
        {
            return GetDossierDBAccess().InsertCommentHistory(input);
        }

        public DataTable GetHistory(long historyKey, DossierStage dossierStage, bool isInteration)
        {
            return GetDossierDBAccess().GetHistory(historyKey, dossierStage, isInteration);
        }

        public DataTable GetDeletedComments(long userid, long dossierKey, bool isUser, bool combined, DossierStage dossierStage, bool isInteration, string appName)
        {
            return GetDossierDBAccess().GetDeletedComments(userid, dossierKey, isUser, combined, dossierStage, isInteration, appName);
        }

        public bool RestoreComment(List<long> listchild, DossierStage dossierStage, bool isInteration)
        {
            return GetDossierDBAccess().RestoreComment(listchild, dossierStage, isInteration);
        }

        public List<CommentViewer> FilterLeavesHaveComment(List<string> leafIDs, EctdApplication eCTDApp, bool isIntegration)
        {
            return GetDossierDBAccess().FilterLeavesHaveComment(leafIDs, eCTDApp, isIntegration);
        }

        /// <summary>
        /// Looks the dossier up by repository and name instead of key. Submissions are built
        /// without privileges, so no current user is needed, and null is returned when no eCTD
        /// dossier matches.
        /// </summary>
        public virtual EctdApplication GetEctdApplicationByName(ArchiveRepository repository, string name, string[] submissions = null)
        {
            EctdApplication dossier = GetDossierDBAccess().GetDossier(repository, name) as EctdApplication;

            if (dossier != null)
            {
                if (dossier != null)
                {
                    List<Submission> submissionsFromDB = GetSubmissions(dossier, submissions);

                    BuildSubmissions(dossier, submissionsFromDB, false);
                }
            }

            return dossier;
        }
    }
}
