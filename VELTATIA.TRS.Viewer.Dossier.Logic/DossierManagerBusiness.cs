/*
 * Serves as the business layer for dossiers and their eCTD submissions, sitting between callers
 * and an injected IDossierDBAccess, the DMS utilities, the local cache and services resolved from
 * DIContainerAccess. Most public members pass through to the data-access object and return -1,
 * false or null when it is absent. Larger flows work out sequence folders from the DMS or from the
 * cache, build Submission objects, copy index and regional XML into the cache, filter dossiers and
 * submissions by granted access, and compare Tortenex applications with stored ones through query
 * text. Collaborators are resolved lazily and kept in fields, and the CompatibleFirstDoc setting
 * read in the constructor decides whether index.txt counts in place of index.xml throughout.
 */
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.Cache;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.JP.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.TortenexVault;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
using DirectoryInfo = VELTATIA.TRS.Common.Win.IO.DirectoryInfo;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    /// <summary>
    /// The class handles requests from the dossier manager to retrieve the files.
    /// </summary>
    public class DossierManagerBusiness : BaseBusiness, IDossierManagerBusiness
    {
        /// <summary>
        /// Keeps one data-access instance per transaction mode: the first call for a mode resolves
        /// it with that flag and stores it, and later calls for the same mode return the stored
        /// instance. The two modes never share an instance.
        /// </summary>
        private IValidateSubmissionDBAccess GetValidateSubmissionDBAccess(bool isTransaction = false)
        {
            if(isTransaction)
            {
                return (_validateSubmissionDBAccessWithTransaction ??
                    (_validateSubmissionDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IValidateSubmissionDBAccess>(new List<object>() { true })));
            }
            else
            {
                return (_validateSubmissionDBAccessWithoutTransaction ??
                    (_validateSubmissionDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IValidateSubmissionDBAccess>(new List<object>() { false })));
            }
        }

        /// <summary>
        /// Resolves a new validation business object on every call but hands it the cached
        /// data-access instance for the requested mode, together with the current user.
        /// </summary>
        private IValidateSubmissionBusiness GetValidateSubmissionBusiness(bool isTransaction = false)
        {
            var validateSubmissionDBAccess = GetValidateSubmissionDBAccess(isTransaction);
            return DIContainerAccess.Instance.Resolve<IValidateSubmissionBusiness>(new List<object>() { validateSubmissionDBAccess, CurrentUser });
        }

        #region PRIVATE FIELDS
        /// <summary>
        /// Shared by every instance of the class, including the static CreateSubBasicInfo.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(DossierManagerBusiness));
        /// <summary>
        /// Read once in the constructor. When true, index.txt and the regional .txt files are
        /// accepted wherever index.xml or regional .xml is looked for.
        /// </summary>
        private bool _compatibleFirstDoc = false;
        /// <summary>
        /// Injected through the constructor. Most public methods check it for null first; the
        /// private and later helpers that use it directly assume it is set.
        /// </summary>
        private IDossierDBAccess _dbAccess = null;
        private IConnectionManagerDBAccess _connectionManagerDBAccess = null;
        private IUserMappingControlBusiness _userMappingControlBusiness = null;
        private IUserMappingControlDBAccess _userMappingControlDBAccess = null;
        private IGrantedObjectBusiness _grantedBusiness = null;
        /// <summary>
        /// Resolved on first use by GetValidateSubmissionDBAccess, which keeps the transactional
        /// and non-transactional instances apart.
        /// </summary>
        private IValidateSubmissionDBAccess _validateSubmissionDBAccessWithTransaction = null;
        private IValidateSubmissionDBAccess _validateSubmissionDBAccessWithoutTransaction = null;
        #endregion

        #region PRIVATE PROPERTIES
        /// <summary>
        /// Built on first access from a non-transactional ACL entry data access and then reused.
        /// Several methods below resolve their own granted-object business instead of using this
        /// property.
        /// </summary>
        private IGrantedObjectBusiness GrantedBusiness
        {
            get
            {
                if(_grantedBusiness == null)
                {
                    var aclEntryDbAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
                    _grantedBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclEntryDbAccess });
                }

                return _grantedBusiness;
            }
        }
        #endregion

        #region protected

        /// <summary>
        /// Resolved on first access with a false argument, the same flag the other
        /// non-transactional accessors pass, and reused afterwards.
        /// </summary>
        protected IConnectionManagerDBAccess ConnectionManagerDBAccess
        {
            get
            {
                if(_connectionManagerDBAccess == null)
                {
                    _connectionManagerDBAccess = DIContainerAccess.Instance.Resolve<IConnectionManagerDBAccess>(new List<object>() { false });
                }

                return _connectionManagerDBAccess;
            }
        }

        /// <summary>
        /// Stays null when UserMappingControlDBAccess is null, so callers must handle a null
        /// result. Once the data access exists, the business object is resolved with it and kept.
        /// </summary>
        protected IUserMappingControlBusiness UserMappingControlBusiness
        {
            get
            {
                if(_userMappingControlBusiness == null)
                {
                    if(UserMappingControlDBAccess != null)
                        _userMappingControlBusiness = DIContainerAccess.Instance.Resolve<IUserMappingControlBusiness>(new List<object>() { UserMappingControlDBAccess });
                }

                return _userMappingControlBusiness;
            }
        }

        protected IUserMappingControlDBAccess UserMappingControlDBAccess
        {
            get
            {
                if(_userMappingControlDBAccess == null)
                {
                    _userMappingControlDBAccess = DIContainerAccess.Instance.Resolve<IUserMappingControlDBAccess>(new List<object>() { false });
                }

                return _userMappingControlDBAccess;
            }
        }

        /// <summary>
        /// Resolves a fresh pair on each call: the user-group data access with the requested
        /// transaction flag, then the business object built on it.
        /// </summary>
        private IUserGroupBusiness CreateUserGroupBusiness(bool isTransaction = false)
        {
            var userGroupDbAccess = DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object>() { isTransaction });
            return DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object>() { userGroupDbAccess });
        }

        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Constructor of the class which is base on DI resolution
        /// </summary>
        /// <param name="dbAccess">DBAccess Object</param>
        /// <param name="user">Viewer User</param>
        /// <remarks></remarks>
        public DossierManagerBusiness(IDossierDBAccess dbAccess, TrsVwrUser user) : base(user)
        {
            // Every method works through this object. When it is null, the guarded methods return
            // their default value and the unguarded ones fail when they first use it.
            this._dbAccess = dbAccess;
            // Defaults to true when the viewer configuration has no CompatibleFirstDoc value.
            _compatibleFirstDoc = ViewerAppSettings.GetViewerConfigValue<bool>("CompatibleFirstDoc", true);
        }

        /// <summary>
        /// Works out the region from the folder tree: it takes the first dossier folder, finds its
        /// child named exactly "m1", and returns the upper-cased name of that folder's only child.
        /// For example, a first folder with m1 holding just "eu" gives "EU". Any null or empty
        /// level, a missing m1, or an m1 with zero or several children gives an empty string.
        /// </summary>
        public string GetEctdRegion(List<DmsFolder> dossierSubFolders)
        {
            if(dossierSubFolders is null || !(dossierSubFolders.Count > 0))
            {
                return string.Empty;
            }

            var dossierChildFolders = dossierSubFolders[0].ChildFolders;
            if(dossierChildFolders is null)
            {
                return string.Empty;
            }

            // The comparison is ordinal and case-sensitive, so a folder named "M1" is not matched.
            var moduleFolderM1 = dossierChildFolders.FirstOrDefault(module => module.Name.Equals("m1"));
            if(moduleFolderM1 is null)
            {
                return string.Empty;
            }

            var m1ChildFolders = moduleFolderM1.ChildFolders;
            if(m1ChildFolders is null)
            {
                return string.Empty;
            }

            // More than one child folder under m1 makes the region ambiguous, so no guess is made.
            if(m1ChildFolders.Count != 1)
            {
                return string.Empty;
            }

            return m1ChildFolders[0].Name.ToUpper();
        }

        /// <summary>
        /// This method deletes dossier
        /// </summary>
        /// <param name="dossierKey">Dossier Key</param>
        /// <remarks></remarks>
        public bool DeleteDossier(long dossierKey)
        {
            // The result is true only when the data access reports at least one affected row.
            if(_dbAccess is null)
                return false;

            return _dbAccess.DeleteDossier(dossierKey) > 0;
        }


        /// <summary>
        /// Deletes through the data access and then ends the transaction on the same object: it
        /// rolls back when the delete reports failure and commits otherwise, so the caller gets the
        /// delete's own result.
        /// </summary>
        public bool DeleteEctdApplication(EctdApplication eCTD)
        {
            if(_dbAccess is null)
                return false;

            bool result = false;
            result = _dbAccess.DeleteEctdDossier(eCTD.DossierKey); //we need to delete submission only, other information will keep in database (lastopendate, cacheLastUpdate, ...)
            if(!result)
            {
                _dbAccess.Rollback();
            }
            else
            {
                _dbAccess.HandleTransaction();
            }

            return result;
        }

        /// <summary>
        /// This method is used to update information of the dossier.
        /// </summary>
        /// <param name="dossier">The dossier.</param>
        /// <returns>Number of dossier updated.</returns>
        public int UpdateDossier(Viewer.Entity.DossierView.Dossier dossier)
        {
            if(_dbAccess is null)
                return -1;

            return _dbAccess.UpdateDossier(dossier);
        }

        /// <summary>
        /// This method is used to add a favorite dossier.
        /// </summary>
        /// <param name="userKey">User Key</param>
        /// <param name="dossierKey">Dossier Key</param>
        /// <returns>true value if successful; false otherwise.</returns>
        /// <remarks></remarks>
        public bool AddFavorite(long userKey, int dossierKey)
        {
            // The favorite audit entry is written only after the insert succeeds, so a failed
            // insert leaves no audit record.
            if(_dbAccess is null)
                return false;

            bool success = _dbAccess.InsertFavorite(userKey, dossierKey);
            if(success)
            {
                LogAuditTrailForFavorite(dossierKey, "favorite");
            }
            return success;
        }

        /// <summary>
        /// This method is used to delete a favorite dossier.
        /// </summary>
        /// <param name="userKey">User Key</param>
        /// <param name="dossierKey">Dossier Key</param>
        /// <returns>true value if successful; false otherwise.</returns>
        /// <remarks></remarks>
        public bool DeleteFavorite(long userKey, int dossierKey)
        {
            if(_dbAccess is null)
                return false;

            // Mirrors AddFavorite; the "unfavorite" audit entry follows only a successful delete.
            bool success = _dbAccess.DeleteFavorite(userKey, dossierKey);
            if(success)
            {
                LogAuditTrailForFavorite(dossierKey, "unfavorite");
            }
            return success;
        }

        /// <summary>
        /// This method is used to get eCTD application without submissions.
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <returns></returns>
        public EctdApplication GetApplicationWithoutSubmission(long dossierKey)
        {
            EctdApplication eCTD = null;
            try
            {
                var dossier = this.GetDossierFromDB(dossierKey);
                // In-progress, recycle-bin and Non-eCTD dossiers give null. A missing dossier
                // fails here on the null reference, ends in the catch and also yields null.
                if(dossier.Stage != DossierStage.Archived || dossier.DossierType == "Non-eCTD")
                {
                    return null;
                }
                eCTD = dossier as EctdApplication;

                List<string> sequenceFolders = GetSequenceFolder(dossier.ArchiveLocation);

                foreach(var item in sequenceFolders)
                {
                    // Dictionary.Add throws when a sequence is already present in Submissions. The
                    // catch then logs it and the partly filled application is returned.
                    eCTD.Submissions.Add(item, null);
                }
                return eCTD;
            }
            catch(Exception ex)
            {
                _log.Error("Can not get the initial dossier: " + ex.Message, ex);
            }
            return eCTD;
        }

        /// <summary>
        /// This method is used to get the initial dossier which has all submissions are set null.
        /// </summary>
        /// <param name="dossierKey"></param>
        public Viewer.Entity.DossierView.Dossier GetInitialDossier(long dossierKey)
        {
            // Delegates with doesSynchronizeRepository set to false.
            return GetInitialDossier(dossierKey, false);
        }

        /// <summary>
        /// Gets the sequence folder.
        /// </summary>
        /// <param name="dossierPath">The dossier path.</param>
        /// <returns>Returns List<string></returns>
        /// <remarks></remarks>
        public List<string> GetSequenceFolder(string dossierPath, string sequenceNumber = "")
        {
            try
            {
                if(CacheConfiguration.Instance.IsFromCacheLocation(dossierPath))
                {
                    return GetCachedSequenceFolder(dossierPath, sequenceNumber);
                }
                List<string> listofsequencefolders = new List<string>();
                // The DMS listing uses credentials built from the current user for each call.
                List<DmsFolder> sequencefolders = DmsAccessUtil.GetSubFolder(dossierPath, DmsAccessUtil.CreateDmsCredential(CurrentUser)).FindAll(delegate(DmsFolder dmsObject)
                {
                    // "0001" passes; "001", "00001" and "0001a" do not, so subordinate folders
                    // with longer or decorated names are dropped.
                    return RegularExpressionMatch("^\\d{4}$", dmsObject.Name);
                }).ToList(); // Ignore subordinate sequence folders
                // Only files directly in the sequence folder are checked; an index.xml in a nested
                // folder does not qualify it. The sequence filter compares names exactly, so "1"
                // never matches "0001".
                sequencefolders = sequencefolders.Where(sequenceFolder =>
                                    sequenceFolder.Children.Any(dmsObject =>
                                            dmsObject is DmsFile &&
                                            (dmsObject.Name.Equals("index.xml") ||
                                             (_compatibleFirstDoc && dmsObject.Name.Equals("index.txt"))))
                                    && (string.IsNullOrEmpty(sequenceNumber) || sequenceFolder.Name.Equals(sequenceNumber))).ToList();

                // Get the sequence numbers of submission in the DMS 
                foreach(DmsFolder sequence in sequencefolders)
                {
                    listofsequencefolders.Add(sequence.Name);
                }
                return listofsequencefolders;
            }
            catch(Exception ex)
            {
                _log.Error("Faile to get initial dossier.", ex);
            }
            return new List<string>();
        }

        /// <summary>
        /// Get the sub submission folders (sequence folders) of a dossier. 
        /// </summary>
        /// <param name="dmsFolder"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public List<DmsFolder> GetSequenceFolder(DmsFolder dmsFolder)
        {
            try
            {
                List<DmsFolder> listofsequencefolders = dmsFolder.ChildFolders.FindAll(delegate(DmsFolder dmsObject)
                {
                    return RegularExpressionMatch("^\\d{4}$", dmsObject.Name);
                }); // Ignore subordinate sequence folders
                listofsequencefolders = listofsequencefolders.Where
                        (sequenceFolder => sequenceFolder.Children.Any
                            (dmsObject =>
                            {
                                return dmsObject is DmsFile &&
                                   (dmsObject.Name.Equals("index.xml") ||
                                    (_compatibleFirstDoc && dmsObject.Name.Equals("index.txt")));
                            }
                            )).ToList();
                return listofsequencefolders;
            }
            catch(Exception ex)
            {
                _log.Error("There is an error during attempting sequence folders.", ex);
            }
            return new List<DmsFolder>();
        }

        /// <summary>
        /// Gets the archived dossier by dossierKey.
        /// </summary>
        /// <param name="dossierKey">Dossier Key</param>
        /// <returns>Returns Dossier</returns>
        /// <remarks></remarks>
        public Viewer.Entity.DossierView.Dossier GetDossierByDossierKey(long dossierKey)
        {
            // Goes through GetDossierFromDB, so Documentum and FirstDoc dossiers also get
            // IsFirstDoc set.
            return this.GetDossierFromDB(dossierKey);
        }

        /// <summary>
        /// Gets the archived dossier by dossierKey.
        /// </summary>
        /// <param name="key">Dossier Key</param>
        /// <returns>Returns Dossier</returns>
        /// <remarks></remarks>
        public EctdApplication GetEctdApplicationByKey(long key)
        {
            var dossier = this.GetDossierFromDB(key) as EctdApplication;
            if(dossier != null)
            {
                var submissionDict = new Dictionary<string, Submission>();
                var submissions = GetSubmissions(dossier);
                foreach(var sub in submissions)
                {
                    // The indexer is used instead of Add, so when two submissions share a sequence
                    // number the later one wins and no exception is thrown.
                    submissionDict[sub.SequenceNumber] = sub;
                }
                dossier.Submissions = submissionDict;
            }

            return dossier;
        }

        /// <summary>
        /// Gets the archived eCTD dossier by name.
        /// </summary>
        /// <param name="repository">Repository</param>
        /// <param name="name">Dossier name</param>
        /// <param name="submissions">Submissions</param>
        /// <returns>Returns Dossier</returns>
        /// <remarks></remarks>
        public EctdApplication GetEctdApplicationByName(ArchiveRepository repository, string name, string[] submissions = null)
        {
            var dossier = this.GetDossier(repository, name) as EctdApplication;
            if(dossier != null)
            {
                var submissionDict = new Dictionary<string, Submission>();
                var submissionList = GetSubmissions(dossier, submissions);
                foreach(var sub in submissionList)
                {
                    submissionDict[sub.SequenceNumber] = sub;
                }
                dossier.Submissions = submissionDict;
            }

            return dossier;
        }

        /// <summary>
        /// This method is used to get the initial dossier by dossier key.
        /// </summary>
        public Viewer.Entity.DossierView.Dossier GetInitialDossier(long dossierKey, bool doesSynchronizeRepository)
        {
            //if the dossier is cached ,get it direct from caching manager
            Viewer.Entity.DossierView.Dossier dossier = null;
            try
            {
                var dbDossier = this.GetDossierFromDB(dossierKey);
                if(dbDossier == null)
                {
                    return null;
                }

                switch(dbDossier.Stage)
                {
                    case DossierStage.Archived:
                        if(IsDossierCached(dossierKey, doesSynchronizeRepository))
                        {
                            // Uses the cached handle as it stands; the database copy read above is
                            // only used to find the stage.
                            dossier = CachingManager.Instance.GetCachedDossier(dossierKey).Handle;
                        }
                        else
                        {
                            dossier = dbDossier;

                            if(dossier == null)
                            {
                                _log.Debug("The dossier doesn't exist in database.");
                            }
                            else
                            {
                                // Non-eCTD dossiers skip the folder check and go straight to the
                                // cache.
                                if(dossier.DossierType != "Non-eCTD")
                                {
                                    List<string> sequenceFolders = null;
                                    // The sequence folders are looked for in the local cache copy
                                    // of the archive location, so GetSequenceFolder takes its
                                    // cached-folder branch when that path lies in the configured
                                    // cache location.
                                    string localPath = Path.Combine(CacheConfiguration.Instance.GetCacheLocation(),
                                    PathUtil.GetVDPath(dossier.ArchiveLocation));
                                    sequenceFolders = GetSequenceFolder(localPath);

                                    var application = dossier as EctdApplication;
                                    // A dossier not typed as Non-eCTD that is not an
                                    // EctdApplication gives null and is not cached.
                                    if(application is null)
                                    {
                                        return null;
                                    }

                                    // With no sequence folders in the cache yet, the application
                                    // is returned without being handed to the cache.
                                    if(sequenceFolders == null || sequenceFolders.Count == 0)
                                    {
                                        return application;
                                    }
                                }

                                AddDossierToCache(dossier);
                            }
                        }
                        break;
                    case DossierStage.Inprogress:
                        // A null name or a negative connection key cannot identify an in-progress
                        // dossier, so only a Debug entry is written and null is returned.
                        if(dbDossier.Name == null || dbDossier.ConnectionKey < 0)
                        {
                            _log.Debug("Wrong dossier link string.");
                        }
                        else
                        {
                            if(dossier == null || dossier.DossierKey != dossierKey)
                            {
                                var connection = ConnectionManagerDBAccess.GetEctdConnection(dbDossier.ConnectionKey);
                                if(connection == null)
                                {
                                    _log.Debug("The connection of dossier doesn't exist in RSS database.");
                                    // Leaves the switch with dossier still null, so the method
                                    // returns null.
                                    break;
                                }
                                // The client call uses the full process mode, and its result is
                                // stamped with the requested key because the returned object may
                                // not carry it.
                                dossier = GetDossierFromEctdClient(connection, dbDossier as EctdApplication);
                                if(dossier != null)
                                {
                                    dossier.DossierKey = dossierKey;
                                }
                            }
                            if(dossier == null)
                            {
                                _log.Debug("The dossier doesn't exist in RSS database.");
                            }
                        }
                        break;
                    case DossierStage.RecycleBin:
                        _log.Debug("Wrong dossier link string.");
                        break;
                }

            }
            catch(Exception ex)
            {
                _log.Debug("Can not get the initial dossier: " + ex.Message, ex);
            }
            return dossier;
        }

        /// <summary>
        /// This method is used to fill an application with the sequence number.
        /// </summary>
        /// <param name="application">The eCTD application which need building.</param>
        /// <param name="sequenceNumber">The sequence need to be built.</param>
        public void FillEctdApplication(EctdApplication application, string sequenceNumber)
        {
            if(application == null)
            {
                throw new ArgumentNullException("application");
            }
            try
            {
                // Locks on the application object itself, so concurrent fills of one application
                // do not touch its Submissions dictionary at the same time. Other code reading or
                // writing that dictionary without this lock is not held back.
                lock(application)
                {
                    // CreateSubmission runs before the existing entry is replaced, so it can still
                    // read that entry's object ids and last modified date.
                    if(application.Submissions.ContainsKey(sequenceNumber))
                    {
                        application.Submissions[sequenceNumber] = CreateSubmission(application, sequenceNumber);
                    }
                    else
                    {
                        application.Submissions.Add(sequenceNumber, CreateSubmission(application, sequenceNumber));
                    }
                }
            }
            catch
            {
                throw new Exception("Failed to fill eCTD application.");
            }
        }

        /// <summary>
        /// Downloads the HTML files of an application with the sequence number.
        /// </summary>
        /// <param name="application">The eCTD application.</param>
        /// <param name="sequenceNumber">The sequence number need to be built.</param>
        public Submission DownloadEctdApplication(EctdApplication application, string sequenceNumber)
        {
            try
            {
                application.Submissions[sequenceNumber] = DownloadSubmission(application, sequenceNumber);
                return application.Submissions[sequenceNumber];
            }
            catch(Exception ex)
            {
                _log.Error("Failed to fill eCTD application: " + ex.Message, ex);
            }
            return null;
        }

        public List<Viewer.Entity.DossierView.Dossier> GetNonEctdDossierList()
        {
            if(_dbAccess is null)
                return null;

            return this._dbAccess.GetNonEctdDossierList();
        }

        /// <summary>
        /// Errors are logged and rethrown as a new exception whose text carries only the original
        /// message.
        /// </summary>
        public List<Viewer.Entity.DossierView.Dossier> GetNonEctdDossiersListRelatedToSubType(int subTypeKey)
        {
            if(_dbAccess is null)
                return null;

            try
            {
                List<Viewer.Entity.DossierView.Dossier> nonEctdDossierList = this._dbAccess.GetNonEctdDossiersListRelatedToSubType(subTypeKey);
                return nonEctdDossierList;
            }
            catch(Exception ex)
            {
                _log.Error("Fail to get dossier list related to subtype: " + ex.Message, ex);
                throw new Exception("Fail to get dossier list related to subtype \r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Success means exactly one updated row; zero rows, or more than one, give false.
        /// </summary>
        public bool UpdateClassifyDossier(Viewer.Entity.DossierView.Dossier dossier)
        {
            if(_dbAccess is null)
                return false;

            int isUpdateSuccese = this._dbAccess.UpdateClassifyDossier(dossier);
            if(isUpdateSuccese == 1)
            {
                return true;
            }
            return false;
        }

        public bool UpdateDossiersInRepository(Viewer.Entity.DossierView.ArchiveRepository repository)
        {
            if(_dbAccess is null)
                return false;

            // Zero refreshed dossiers still counts as success; only a negative result is failure.
            return _dbAccess.RefreshDossiersInArchiveRepository(repository) >= 0;
        }

        /// <summary>
        /// Returns the dossiers with the given name on which the user has an access right, checked
        /// one by one through a newly resolved granted-object business. A null user gives an empty
        /// list, not null. Failures are logged at Debug and rethrown with the message only.
        /// </summary>
        public List<Viewer.Entity.DossierView.Dossier> GetDossierListFromDBByName(string dossierName, TrsVwrUser user)
        {
            if(_dbAccess is null)
                return null;
            try
            {
                List<Viewer.Entity.DossierView.Dossier> dossierByNameList = new List<Viewer.Entity.DossierView.Dossier>();
                List<Viewer.Entity.DossierView.Dossier> dossierList = this._dbAccess.GetDossierListFromDBByName(dossierName);
                var aclEntryDbAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
                var grantObj = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclEntryDbAccess });

                if(user != null)
                {
                    foreach(var dossier in dossierList)
                    {
                        if(grantObj.HasAccessRight(user.ID, dossier.Type, dossier.DossierKey))
                        {
                            dossierByNameList.Add(dossier);
                        }
                    }
                }
                return dossierByNameList;
            }
            catch(Exception ex)
            {
                _log.Debug("Fail to get dossier list: " + ex.Message, ex);
                throw new Exception("Fail to get dossier list: \r\n" + ex.Message);
            }
        }

        /// <summary>
        /// This method is used to update the last opened date of the dossier.
        /// </summary>
        /// <param name="dossierKey">Dossier Key</param>
        /// <param name="lastOpenDate">Last opened date</param>
        /// <returns>Number of dossier updated.</returns>
        public int UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenDate)
        {
            if(_dbAccess is null)
                return -1;

            return this._dbAccess.UpdateDossierLastOpenedDate(dossierKey, lastOpenDate);
        }

        public int UpdateLastCachingDateForDossier(long dossierKey, DateTime lastCacheDate)
        {
            if(_dbAccess is null)
                return -1;

            return _dbAccess.UpdateLastCachingDateForDossier(dossierKey, lastCacheDate);
        }

        /// <summary>
        /// Saves one ACL entry giving the user the Granted viewer privilege on the dossier; a null
        /// user or dossier does nothing. The privilege flag is computed from a Privileges object
        /// with only Granted set.
        /// </summary>
        public void SetDossierPrivilege(Viewer.Entity.DossierView.Dossier dossier, TrsVwrUser user)
        {
            if(user == null || dossier == null)
            {
                return;
            }
            ObjectType dossierType = ObjectType.Dossier;
            Privileges privilegesDossier = new Privileges(typeof(ViewerAccessPrivilege));
            privilegesDossier.SetPrivilege(ViewerAccessPrivilege.Granted, true);

            var aclEntryDbAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
            var grantObj = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclEntryDbAccess });

            grantObj.SaveViewerAccessPrivilege(dossier.DossierKey, dossierType, user.ID, privilegesDossier.GetPrivilegeFlag(typeof(ViewerAccessPrivilege)));
        }

        public int UpdateDossierUpdatingBy(long dossierKey, string machineName)
        {
            if(_dbAccess is null)
                return -1;

            return _dbAccess.UpdateDossierCachingBy(dossierKey, machineName);
        }

        public string GetDossierUpdatingBy(long dossierKey)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossierUpdatingBy(dossierKey);
        }

        /// <summary>
        /// Keeps dossiers opened after their last caching, newest opening first. Null dates count
        /// as DateTime.MinValue, so a dossier never opened is never kept, while one opened but
        /// never cached always is.
        /// </summary>
        public List<Viewer.Entity.DossierView.Dossier> GetMostRecentUsedDossiers(string machineName, Collection<string> dossierTypes)
        {
            if(_dbAccess is null)
                return null;

            var notUpdatingDossiers = _dbAccess.GetNotUpdatingDossierList(string.Empty, string.Empty, machineName, dossierTypes);
            return notUpdatingDossiers.Where(dossier => dossier.LastOpenedDate.GetValueOrDefault() > dossier.LastCachingDate.GetValueOrDefault()).OrderByDescending(dossier => dossier.LastOpenedDate.GetValueOrDefault()).ToList();
        }

        /// <summary>
        /// Same filter and order as the overload above, with the repository type and order
        /// arguments passed to the data access instead of empty strings.
        /// </summary>
        public List<Viewer.Entity.DossierView.Dossier> GetMostRecentUsedDossiers(string repositoryTypes, string repositoriesOrder, string machineName, Collection<string> dossierTypes)
        {
            if(_dbAccess is null)
                return null;

            var notUpdatingDossiers = _dbAccess.GetNotUpdatingDossierList(repositoryTypes, repositoriesOrder, machineName, dossierTypes);
            return notUpdatingDossiers.Where(dossier => dossier.LastOpenedDate.GetValueOrDefault() > dossier.LastCachingDate.GetValueOrDefault()).OrderByDescending(dossier => dossier.LastOpenedDate.GetValueOrDefault()).ToList();
        }

        public List<Viewer.Entity.DossierView.Dossier> GetEctdDossierNeedToUpdate(string repositoryTypes, string repositoriesOrder, string machineName, Collection<string> dossierTypes, int topRecord)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetEctdDossierNeedToUpdate(repositoryTypes, repositoriesOrder, machineName, dossierTypes, topRecord);
        }

        /// <summary>
        /// Chooses dossiers whose last opening is older than their last caching and whose caching
        /// is older than lastIdleDate, most recently opened first. For example, opened at T1,
        /// cached at T2 and idle cutoff T3 with T1 &lt; T2 &lt; T3 qualifies. When none qualify, it
        /// falls back to the dossiers never cached, unordered; a null caching date makes the first
        /// test false because it compares as DateTime.MinValue.
        /// </summary>
        public List<Viewer.Entity.DossierView.Dossier> GetIdleDossiers(string repositoryTypes, string repositoriesOrder, Collection<string> dossierTypes, string machineName, DateTime lastIdleDate)
        {
            if(_dbAccess is null)
                return null;

            var notUpdatingDossiers = _dbAccess.GetNotUpdatingDossierList(repositoryTypes, repositoriesOrder, machineName, dossierTypes);
            var idleDossiers = notUpdatingDossiers.Where(dossier => dossier.LastOpenedDate.GetValueOrDefault() < dossier.LastCachingDate.GetValueOrDefault() && dossier.LastCachingDate.GetValueOrDefault() < lastIdleDate).OrderByDescending(dossier => dossier.LastOpenedDate.GetValueOrDefault()).ToList();
            if(idleDossiers.Count <= 0)
                idleDossiers = notUpdatingDossiers.Where(dossier => dossier.LastCachingDate.HasValue == false).ToList();

            return idleDossiers;
        }

        /// <summary>
        /// Gets submissions with grouped sub info
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="submisions"></param>
        /// <returns></returns>
        public List<Submission> GetSubmissions(EctdApplication dossier, string[] submisions = null)
        {
            if(_dbAccess is null)
                return null;

            return this._dbAccess.GetArchivedSubmissions(dossier.DossierKey, submisions);
        }

        /// <summary>
        /// Gets the list of submissions of a dossier
        /// </summary>
        /// <param name="dossier">Dossier</param>
        /// <returns>List of submissions</returns>
        /// <remarks></remarks>
        public List<Submission> GetSubmissionsWithGroupedSubmissionType(EctdApplication dossier)
        {
            if(_dbAccess is null)
                return null;

            // US dossiers use the grouped query regardless of stage. Others load archived
            // submissions by key, or in-progress ones by connection key and name. A null Region
            // throws here.
            if(dossier.Region.Equals("US", StringComparison.InvariantCultureIgnoreCase))
                return _dbAccess.GetSubmissionsWithGroupedSubInfo(dossier.DossierKey);

            return dossier.Stage == DossierStage.Archived ? this._dbAccess.GetArchivedSubmissions(dossier.DossierKey) :
                this._dbAccess.GetInprogressSubmissions(dossier.ConnectionKey, dossier.Name, null);
        }

        public Submission GetSubmissionByKey(long subKey)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetSubmissionByKey(subKey);
        }

        /// <summary>
        /// Returns the dossier's submissions that the user may access, each stamped with the
        /// dossier's region, or "" when the region is empty. The submission grants for the user are
        /// read once and reused for every HasAccessRight check. A dossier that is not an eCTD
        /// application, or a null user, gives an empty list.
        /// </summary>
        public List<Submission> GetGrantedAccessSubmissions(long dossierId, TrsVwrUser user)
        {
            List<Submission> subs = new List<Submission>();
            var aclEntryDbAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
            var grantObj = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclEntryDbAccess });
            var dossier = this.GetDossierByDossierKey(dossierId) as EctdApplication;
            if(dossier != null && user != null)
            {
                var fulllist = GetSubmissionsWithGroupedSubmissionType(dossier);
                var accesses = grantObj.GetUserGrantedAccess(user.ID, (long)GrantedApplicationType.Submission, true);
                foreach(var item in fulllist)
                {
                    if(grantObj.HasAccessRight(accesses, user.ID, dossier, item, true))
                    {
                        item.RegionName = !string.IsNullOrEmpty(dossier.Region) ? dossier.Region : "";
                        subs.Add(item);
                    }
                }
            }
            return subs;

        }

        /// <summary>
        /// Resolves a region and type specific manager by name: the upper-cased region, the
        /// sentence-cased type and "Manager" are joined into the registration key, and it is built
        /// with a granted-object business and the current user.
        /// </summary>
        private IEctdManagerBusiness GetEctdManagerBusiness(string regionName = "",
                                                                              string ectdType = "")
        {
            var aclEntryDbAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
            var grantedObjBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclEntryDbAccess });
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() +
                StringHelper.ToSentenceCase(ectdType) + "Manager", new
                List<object>() { grantedObjBusiness, CurrentUser });
        }

        /// <summary>
        /// Runs the stage, region and type specific processor over a clone of the application and
        /// returns the processed submissions. The processor key joins the stage name, upper-cased
        /// region, sentence-cased type and "Processor". For a mixed dossier the clone gets only the
        /// submissions whose DossierType equals dossierType; otherwise it gets a new dictionary
        /// holding all of them. The repository passed in is resolved by dossier type with the DMS
        /// credential.
        /// </summary>
        private List<Submission> submissionsProcess(DmsCredential dmsCredential, EctdApplication eCTDApplication, string dossierType)
        {
            var stage = eCTDApplication.Stage.ToString();
            var region = eCTDApplication.Region.ToUpper();
            var ectdType = StringHelper.ToSentenceCase(dossierType);
            var ectdProcessor = DIContainerAccess.Instance.Resolve<IEctdProcessor>(stage + region + ectdType + "Processor");
            var clonedApplication = Util.CloneObject(eCTDApplication) as EctdApplication;
            // A new dictionary is assigned in both branches, so the processor cannot add or remove
            // entries in the caller's dictionary. Entries with null values are left out of a mixed
            // dossier's subset.
            clonedApplication.Submissions = eCTDApplication.IsMixedDossier ? eCTDApplication.Submissions.Where(x => x.Value?.DossierType == dossierType).ToDictionary(x => x.Key, x => x.Value) : eCTDApplication.Submissions.ToDictionary(x => x.Key, x => x.Value);
            clonedApplication.DossierType = dossierType;
            ectdProcessor.Process(clonedApplication, DIContainerAccess.Instance.Resolve<IEctdRepository>(dossierType, new List<object>() { dmsCredential }), EctdProcessMode.Normal);
            return clonedApplication.Submissions?.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Builds a validation row for every accessible submission, adding the US application
        /// number and the latest validation date. Inaccessible submissions are removed from the
        /// caller's application first. A mixed dossier is processed twice, for the requested or
        /// stored type and then for the other of "eCTD" and "eCTD4", and the results are
        /// concatenated; other dossiers are processed once.
        /// </summary>
        public List<SubmissionValidation> GetGrantedAccessSubmissionsWithDtdVersion(EctdApplication eCTDApplication, long dossierId, TrsVwrUser user, string dossierType)
        {
            var dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
            var submissionsValidation = new List<SubmissionValidation>();
            var allSubmissions = new List<Submission>();
            // remove restricted access submission
            eCTDApplication.Submissions = eCTDApplication.Submissions?.Where(x => x.Value.CanAccess)?.ToDictionary(x => x.Key, x => x.Value);

            // In a mixed dossier, submissions of both types sit in one dictionary, and
            // submissionsProcess takes each type's subset in turn.
            if(eCTDApplication.IsMixedDossier)
            {
                var dossierTypeProcess = string.IsNullOrEmpty(dossierType) ? eCTDApplication.DossierType : dossierType;
                var dossierTypeSecondaryProcess = "";
                if(!string.IsNullOrEmpty(dossierTypeProcess))
                {
                    var allSubmissionsDossierTypeProcess = submissionsProcess(dmsCredential, eCTDApplication, dossierTypeProcess);
                    allSubmissions.AddRange(allSubmissionsDossierTypeProcess);
                }

                // "eCTD" pairs with "eCTD4"; any other primary type, including "eCTD4", pairs with
                // "eCTD". A primary of "eCTD4" thus gets "eCTD" as its second pass.
                dossierTypeSecondaryProcess = dossierTypeProcess == "eCTD" ? "eCTD4" : "eCTD";
                if(!string.IsNullOrEmpty(dossierTypeSecondaryProcess))
                {
                    var allSubmissionsDossierTypeSecondaryProcess = submissionsProcess(dmsCredential, eCTDApplication, dossierTypeSecondaryProcess);
                    allSubmissions.AddRange(allSubmissionsDossierTypeSecondaryProcess);
                }
            }
            else
            {
                var dossierTypeProcess = string.IsNullOrEmpty(dossierType) ? eCTDApplication.DossierType : dossierType;
                var allSubmissionsDossierTypeProcess = submissionsProcess(dmsCredential, eCTDApplication, dossierTypeProcess);
                allSubmissions.AddRange(allSubmissionsDossierTypeProcess);
            }
            allSubmissions.ForEach(submission =>
            {
                SubmissionValidation submissionValidation = submission.ToValidationModel();
                // Only US submissions of the eCTD4 kind carry an application number, taken from
                // the group region information when it has that type and null otherwise.
                if(submission.RegionName == "US" && submission is Ectd4Submission)
                {
                    var us = submission as Ectd4Submission;
                    var applicationNumber = (submission.RegionInformation as Ectd4GroupSumissionRegion)?.ApplicationNumber;
                    submissionValidation.ApplicationNumber = applicationNumber;
                }
                submissionsValidation.Add(submissionValidation);
            });

            var submissionIds = allSubmissions.Select(x => x.SubmissionKey).ToList();
            // Looks up the latest validations for all collected keys in one call, through a
            // non-transactional validation business, and then matches them by submission key.
            // Submissions never validated get a null date.
            var validatedSubmissions = GetValidateSubmissionBusiness().GetLatestValidateBySubmissionIds(submissionIds);
            submissionsValidation.ForEach(x =>
            {
                var latestValidated = validatedSubmissions.FirstOrDefault(z => z.SubmissionKey == x.SubmissionKey);
                x.LastValidatedDate = latestValidated?.ValidationDate;
                // A submission without a DTD value is marked as not supporting EAEU file names,
                // whatever the conversion set.
                if(string.IsNullOrEmpty(x.SubmissionDtd))
                {
                    x.IsSupportEAEUFileName = false;
                }
            });
            return submissionsValidation;
        }

        /// <summary>
        /// This method is used to get dms mapping of groups by user role group.
        /// </summary>
        /// <param name="userKey">User Key</param>
        /// <returns></returns>
        private List<DmsMapping> GetDmsMappingOfGroupsByUserKey(long userKey)
        {
            try
            {
                var rels = new List<DmsMapping>();
                //get group user
                var userGroupBusiness = CreateUserGroupBusiness();
                if(userGroupBusiness != null)
                {
                    var user = userGroupBusiness.GetUserGroup(userKey);
                    if(user != null)
                    {
                        var groupList = userGroupBusiness.GetGroupofUser(userKey);
                        foreach(var group in groupList)
                        {
                            // Groups whose Status has the 256 bit set are skipped.
                            if(group != null && (group.Status & 256) > 0)
                            {
                                continue;
                            }
                            var userGroupMappings = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, List<UserMapping>>(
                                                                                       e => e.GetUserMappings(group.ID));
                            foreach(var userGroupMapping in userGroupMappings)
                            {
                                var groupName = group.Name;
                                // DesEncode is given the group's name along with the stored value,
                                // so the same stored value decrypts differently under another
                                // group.
                                var decryptedPass = new DesEncode(userGroupMapping.DataModel.EncryptedPassword, true, groupName).DecryptValue;
                                var dmsMappingGroup = DmsAccessUtil.CreateDmsMapping(userGroupMapping.DataModel.Dms, userGroupMapping.DataModel.Volume, userGroupMapping.DataModel.MappedUserName, decryptedPass);
                                rels.Add(dmsMappingGroup);
                            }
                        }
                    }
                }
                return rels;
            }
            catch(Exception ex)
            {
                _log.Error("GetDmsMappingOfGroupsByUserKey", ex);
                return new List<DmsMapping>();
            }
        }

        /// <summary>
        /// This method is used to update last modified date of a submission.
        /// </summary>
        /// <returns></returns>
        public int UpdateSubmissionLastModifiedDate(Submission dbSubmission)
        {
            if(_dbAccess is null)
                return -1;

            int numberOfUpdatedRecord = -1;
            try
            {
                numberOfUpdatedRecord = _dbAccess.UpdateSubmissionLastModifiedDate(dbSubmission.SubmissionKey, dbSubmission.LastModifiedDate);
            }
            catch(Exception ex)
            {
                _log.Error("There is an error while updating submission to database.", ex);
            }
            return numberOfUpdatedRecord;
        }

        /// <summary>
        /// Updates the caching time of submission.
        /// </summary>
        /// <param name="lastUpdateTime">Updated time</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public void UpdateSubmissionLastCachedDate(int submissionKey, DateTime lastUpdateTime)
        {
            try
            {
                if(_dbAccess != null) _dbAccess.UpdateSubmissionLastCachedDate(submissionKey, lastUpdateTime);
            }
            catch(Exception ex)
            {
                _log.Error("There is an error while updating submission to database.", ex);
            }
        }

        /// <summary>
        /// Does regular expression
        /// </summary>
        /// <param name="regularExpression">string</param>
        /// <param name="stringNeedValidate">string</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool RegularExpressionMatch(string regularExpression, string stringNeedValidate)
        {
            Regex regex = new Regex(regularExpression);

            Match match = regex.Match(stringNeedValidate);

            return match.Success;
        }

        /// <summary>
        /// Downloads list of HTML files.
        /// </summary>
        /// <param name="application">The eCTD application.</param>
        /// <param name="sequenceNumber">The sequence number.</param>
        public Submission DownloadSubmission(EctdApplication application, string sequenceNumber)
        {
            Submission sub = CreateSubBasicInfo(application, sequenceNumber);
            DownloadRegionalXml(application, sub);
            DownloadIndexXml(sub);
            return sub;
        }

        /// <summary>
        /// Create an object of the Submission based on the DMS structure.
        /// </summary>
        public Submission CreateSubmission(EctdApplication application, string sequenceNumber)
        {
            Submission sub = CreateSubBasicInfo(application, sequenceNumber);
            return sub;
        }

        /// <summary>
        /// Gets Dossiers List
        /// </summary>
        public List<Viewer.Entity.DossierView.Dossier> GetArchivedDossierListFromDB(ArchiveRepository repository)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossierList(repository);
        }

        /// <summary>
        /// Gets List of InProgress Dossiers
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>List of dossiers</returns>
        /// <remarks></remarks>
        public List<Viewer.Entity.DossierView.Dossier> GetInProgressDossierListFromDB(EctdConnection connection)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossierList(connection);
        }

        /// <summary>
        /// This method is used to get list of non primary sequence number of dossier.
        /// </summary>
        public List<string> GetNonPrimarySequenceNumberssByDossierKey(long nonDossierKey)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetNonPrimarySequenceNumberssByDossierKey(nonDossierKey);
        }

        /// <summary>
        /// Gets dossier by dossierName and repositoryKey.
        /// </summary> 
        /// <param name="dossierName">Dossier Name</param>
        /// <param name="repositoryKey">Repository Key</param>
        /// <returns>Returns Dossier</returns>
        public Viewer.Entity.DossierView.Dossier GetArchivedDossierByNameRepositoryKey(string dossierName, long repositoryKey)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetArchivedDossierByNameAndRepositoryKey(dossierName, repositoryKey);
        }

        /// <summary>
        /// Gets inprogress dossier by dossierName and connectionKey
        /// </summary> 
        /// <param name="dossierName">Dossier Name</param>
        /// <param name="connectionKey">Connection Key</param>
        /// <returns>Returns Dossier</returns>
        public Viewer.Entity.DossierView.Dossier GetInProgressDossierByNameConnectionkey(string dossierName, long connectionKey)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetInprogressByNameAndConnectionKey(dossierName, connectionKey);
        }

        /// <summary>
        /// Gets InProgress Dossier by name and connection key with its submissions
        /// </summary>
        /// <param name="dossierName">Dossier Name</param>
        /// <param name="connectionKey">Connection Key</param>
        /// <param name="submissions">Submissions</param>
        /// <returns>Returns Dossier</returns>
        /// <remarks></remarks>
        public Viewer.Entity.DossierView.Dossier GetInProgressDossierByName(string dossierName, long connectionKey, string[] submissions = null)
        {
            if(_dbAccess is null)
                return null;

            EctdApplication dossier = _dbAccess.GetInprogressByNameAndConnectionKey(dossierName, connectionKey) as EctdApplication;
            if(dossier != null)
            {
                var submissionDict = new Dictionary<string, Submission>();
                var submissionList = GetSubmissions(dossier, submissions);
                foreach(var sub in submissionList)
                {
                    submissionDict[sub.SequenceNumber] = sub;
                }
                dossier.Submissions = submissionDict;
            }

            return dossier;
        }

        /// <summary>
        /// Gets dictionary of Submission by DossierKey
        /// </summary>
        /// <param name="ectdApplication">Dossier</param>
        /// <returns>Returns Dictionary of Submissions</returns>
        /// <remarks></remarks>
        public Dictionary<string, Submission> BuildSubmissionsFromCache(EctdApplication ectdApplication)
        {
            var submissions = new Dictionary<string, Submission>();

            List<string> sequenceFolders = null;

            string localPath = Path.Combine(CacheConfiguration.Instance.GetCacheLocation(), PathUtil.GetVDPath(ectdApplication.ArchiveLocation));
            sequenceFolders = GetSequenceFolder(localPath);

            if(sequenceFolders != null && sequenceFolders.Count > 0)
            {
                foreach(var sequenceFolder in sequenceFolders)
                {
                    // Each CreateSubBasicInfo call reads the application's current dictionary for
                    // object ids and modified dates, which works because the new dictionary is
                    // assigned only after the loop.
                    submissions.Add(sequenceFolder, CreateSubBasicInfo(ectdApplication, sequenceFolder));
                }
            }

            ectdApplication.Submissions = submissions;
            return submissions;
        }

        /// <summary>
        /// This method is used to insert a new dossier.
        /// </summary>
        /// <param name="dossier">New dossier needs to be inserted.</param>
        public int InsertDossier(Viewer.Entity.DossierView.Dossier dossier)
        {
            if(_dbAccess is null)
                return -1;

            return _dbAccess.InsertDossier(dossier);
        }

        /// <summary>
        /// This method is used to get dossier by dossier Name.
        /// </summary>
        public Viewer.Entity.DossierView.Dossier GetDossier(ArchiveRepository repository, string dossierName)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossier(repository, dossierName);
        }

        /// <summary>
        /// This method is used to get dossier by dossier Name.
        /// </summary>
        public Viewer.Entity.DossierView.Dossier GetDossier(EctdConnection ectdConnection, string dossierName)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossier(ectdConnection, dossierName);
        }

        /// <summary>
        /// This method is used to get the list of dossiers.
        /// </summary>
        public List<Viewer.Entity.DossierView.Dossier> GetDossierList(ArchiveRepository repository)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossierList(repository);
        }

        /// <summary>
        /// This method is used to get the dictionary of dossiers.
        /// </summary>
        public Dictionary<string, Viewer.Entity.DossierView.Dossier> GetDossierDictionary(ArchiveRepository repository)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossierDictionary(repository);
        }

        /// <summary>
        /// This method is used to get the list of dossiers.
        /// </summary>
        public List<Viewer.Entity.DossierView.Dossier> GetDossierList(EctdConnection ectdConnection)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossierList(ectdConnection);
        }

        /// <summary>
        /// This method is used to get the dictionary of dossiers.
        /// </summary>
        public Dictionary<string, Viewer.Entity.DossierView.Dossier> GetDossierDictionary(EctdConnection ectdConnection)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossierDictionary(ectdConnection);
        }

        /// <summary>
        /// This method is used to clear cache of the submissions
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <returns></returns>
        public bool ResetSubmissionCaching(long dossierKey, int sequences)
        {
            bool result = false;
            try
            {
                result = _dbAccess.ResetSubmissionCaching(dossierKey, sequences);
            }
            catch(Exception ex)
            {
                _log.Debug(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// This method is used to fill metadata attribute for sequence number
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <returns></returns>
        public Dictionary<string, List<string>> GetSequenceMetadataAttribute(long dossierKey)
        {
            var result = new Dictionary<string, List<string>>();
            try
            {
                result = _dbAccess.GetSequenceMetadataAttribute(dossierKey);
            }
            catch(Exception ex)
            {
                _log.Debug(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as GetSequenceMetadataAttribute: failures are logged at Debug and give an
        /// empty dictionary.
        /// </summary>
        public Dictionary<long, List<string>> GetRegulatoryActivitiesByDossier(long dossierKey)
        {
            var result = new Dictionary<long, List<string>>();
            try
            {
                result = _dbAccess.GetRegulatoryActivitiesByDossier(dossierKey);
            }
            catch(Exception ex)
            {
                _log.Debug(ex.Message, ex);
            }
            return result;
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Does regular expression
        /// </summary>
        /// <param name="regularExpressions">string</param>
        /// <param name="stringNeedValidate">string</param>
        /// <returns></returns>
        /// <remarks></remarks>
        private bool RegularExpressionListMatch(IEnumerable<string> regularExpressions, string stringNeedValidate)
        {
            foreach(var regularExpression in regularExpressions)
            {
                Regex regex = new Regex(regularExpression);

                Match match = regex.Match(stringNeedValidate);
                if(match.Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the folder or its subfolders hold a file whose lower-cased name matches
        /// any criterion. dnpLevel is decremented at each level, and recursion continues only while
        /// it stays above zero and currentLevel is below searchLevel. For example, dnpLevel 2,
        /// currentLevel 0 and searchLevel 3 check the folder and its direct children only, since
        /// dnpLevel reaches 0 in the children.
        /// </summary>
        private bool IsSubtypeMatch(DmsFolder applicationFolder, int dnpLevel, string[] criterias, int currentLevel, int searchLevel)
        {
            var applicationDmsFolderChilds = applicationFolder.Children;
            // Only files are tested, and names are lower-cased before matching, so criteria must
            // be written in lower case to match.
            if(applicationDmsFolderChilds.Any(
                dmsObject => (dmsObject is DmsFile) && !string.IsNullOrEmpty(dmsObject.Name) && RegularExpressionListMatch(criterias, dmsObject.Name.ToLower())))
            {
                return true;
            }

            dnpLevel--;

            if(dnpLevel > 0 && searchLevel > currentLevel)
            {
                var subDmsFoldersInDossier = applicationFolder.ChildFolders;
                foreach(var dmsFolder in subDmsFoldersInDossier)
                {
                    if(IsSubtypeMatch(dmsFolder, dnpLevel, criterias, currentLevel + 1, searchLevel))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the dossier without a null check on the data access. For Documentum and FirstDoc
        /// repositories it also asks the DMS utility whether the repository is FirstDoc, so later
        /// code can branch on IsFirstDoc.
        /// </summary>
        private Viewer.Entity.DossierView.Dossier GetDossierFromDB(long dossierKey)
        {
            var dossier = _dbAccess.GetDossier(dossierKey);
            if(dossier != null && dossier.Repository != null
                && (dossier.Repository.ArchiveType == "Documentum" || dossier.Repository.ArchiveType == "FirstDoc"))
            {
                dossier.IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(dossier.Repository);
            }
            return dossier;
        }

        /// <summary>
        /// Builds a submission with its DMS path, its cache path and its cache URL, plus values
        /// carried over from any entry already in the application's dictionary. Japanese
        /// applications, matched case-insensitively on "jp", get a JpSubmission; all others a plain
        /// Submission for their region.
        /// </summary>
        private static Submission CreateSubBasicInfo(EctdApplication application, string sequenceNumber)
        {
            _log.InfoFormat("START - Creating Submission '{0}' Object of the application '{1}' with its basic information.", sequenceNumber, application.Name);

            Submission sub = application.Region.Equals("jp", StringComparison.InvariantCultureIgnoreCase)
                ? new JpSubmission() as Submission : new Submission(application.Region);
            sub.Dossier = application;
            sub.ApplicationName = application.Name;
            sub.SequenceNumber = sequenceNumber;
            // sequenceNumber is a string, so the D4 specifier leaves it as given and the path ends
            // in that folder name, for example "0003".
            sub.SubmissionPath = Path.Combine(application.ArchiveLocation, string.Format("{0:D4}", sequenceNumber));
            sub.SubmissionVdLocalPath = Path.Combine(CacheConfiguration.Instance.GetCacheLocation(),
                                                     PathUtil.GetVDPath(sub.SubmissionPath));
            sub.SubmissionVdPath = Path.Combine(CacheConfiguration.Instance.GetCacheUrl(),
                                                PathUtil.GetVDPath(sub.SubmissionPath));
            // Index and regional object ids come from the existing entry, if it is non-null, so
            // later DMS copies can address the files by id.
            var dictSub = application.Submissions.FirstOrDefault(x => x.Key == sequenceNumber).Value;
            if(dictSub != null)
            {
                sub.IndexObjectId = dictSub.IndexObjectId;
                sub.RegionalObjectId = dictSub.RegionalObjectId;
            }
            // For repositories flagged as non-hierarchical, the DMS path becomes the dossier
            // location itself. This runs after the cache paths are built, so the cache copy still
            // keeps a per-sequence folder.
            if(application.Repository != null && application.Repository.NonHierarchyStructure.HasValue && application.Repository.NonHierarchyStructure.Value)
                sub.SubmissionPath = application.ArchiveLocation;

            if(application.Submissions.ContainsKey(sequenceNumber))
            {
                if(application.Submissions[sequenceNumber] != null)
                {
                    sub.LastModifiedDate = application.Submissions[sequenceNumber].LastModifiedDate;
                }
            }

            _log.InfoFormat("END - Creating Submission '{0}' Object of the application '{1}' with its basic information.", sequenceNumber, application.Name);
            return sub;
        }

        /// <summary>
        /// Copies the regional index file of the submission into the cache folder. Region "eu"
        /// gives "m1\eu\eu-regional.xml", region "jp" gives "m1\jp\jp-regional-index.xml". When
        /// CompatibleFirstDoc is on and the XML copy fails, the matching .txt file is copied to the
        /// same cached .xml path, without an object id. Errors are logged at Debug only.
        /// </summary>
        private void DownloadRegionalXml(EctdApplication application, Submission sub)
        {
            _log.InfoFormat("****START - Downloading regional.xml of application/submission '{0}/{1}'.", application.Name, sub.SequenceNumber);

            var regionalXmlTemplate = application.Region.ToLower() == "jp"
                ? "m1\\{0}\\{0}-regional-index.xml"
                : "m1\\{0}\\{0}-regional.xml";
            var regionalTxtTemplate = application.Region.ToLower() == "jp"
                ? "m1\\{0}\\{0}-regional-index.txt"
                : "m1\\{0}\\{0}-regional.txt";

            string regionalXmlPath = Path.Combine(sub.SubmissionPath, string
                .Format(regionalXmlTemplate, application.Region.ToLower()));

            string regionalTxtPath = Path.Combine(sub.SubmissionPath, string
                .Format(regionalTxtTemplate, application.Region.ToLower()));

            try
            {
                TrsVwrUser user = CurrentUser;
                TempFile tempobj = null;
                string cachedPath = Path.Combine(sub.SubmissionVdLocalPath, string
                .Format(regionalXmlTemplate, application.Region.ToLower()));

                var dmsCredential = DmsAccessUtil.CreateDmsCredential(user);

                // The regional object id taken from the earlier dictionary entry is passed along,
                // so the copy can address the file by id as well as by path.
                bool success = DmsAccessUtil.CopyDMSFiletoCacheUNCFolder(regionalXmlPath, cachedPath, out tempobj, dmsCredential, sub.RegionalObjectId);
                if(_compatibleFirstDoc)
                {
                    if(!success)
                        DmsAccessUtil.CopyDMSFiletoCacheUNCFolder(regionalTxtPath, cachedPath, out tempobj, dmsCredential, null);
                }
                // Only the temp file handle left by the last copy call is disposed.
                if(tempobj != null)
                {
                    tempobj.Dispose();
                }
                _log.InfoFormat("****END - Downloading regional.xml of application/submission '{0}/{1}'.", application.Name, sub.SequenceNumber);
            }
            catch(Exception ex)
            {
                _log.Debug(ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies index.xml of the submission into its cache folder, trying index.txt under the
        /// cached index.xml name when CompatibleFirstDoc is on and the first copy fails. The END
        /// log entry is written even when the copy throws.
        /// </summary>
        private void DownloadIndexXml(Submission sub)
        {
            _log.InfoFormat("****START - Downloading index.xml of application/submission '{0}/{1}'.", sub.ApplicationName, sub.SequenceNumber);

            string indexXmlPath = Path.Combine(sub.SubmissionPath, "index.xml");
            string indexTxtPath = Path.Combine(sub.SubmissionPath, "index.txt");

            try
            {
                TempFile tempobj = null;

                string cachedPath = Path.Combine(sub.SubmissionVdLocalPath, "index.xml");
                var userMappings = GetUserMapping(CurrentUser.ID);
                var user = CurrentUser;
                var dmsCredential = DmsAccessUtil.CreateDmsCredential(user);

                // The index object id carried over in CreateSubBasicInfo goes with the path, the
                // same as for the regional file.
                bool success = DmsAccessUtil.CopyDMSFiletoCacheUNCFolder(indexXmlPath, cachedPath, out tempobj, dmsCredential, sub.IndexObjectId);
                if(_compatibleFirstDoc)
                {
                    if(!success)
                        DmsAccessUtil.CopyDMSFiletoCacheUNCFolder(indexTxtPath, cachedPath, out tempobj, dmsCredential, null);
                }
                if(tempobj != null)
                {
                    tempobj.Dispose();
                }
            }
            catch(Exception ex)
            {
                _log.Debug(ex.Message, ex);
            }
            _log.InfoFormat("****END - Downloading index.xml of application/submission '{0}/{1}'.", sub.ApplicationName, sub.SequenceNumber);
        }

        /// <summary>
        /// Gets the sequence folder from specific cached path.
        /// </summary>
        /// <param name="cachedPath">The cached dossier path.</param>
        /// <returns>Returns List<string></returns>
        /// <remarks></remarks>
        private List<string> GetCachedSequenceFolder(string cachedPath, string sequenceNumber = "")
        {
            List<string> listofsequencefolders = new List<string>();
            if(Directory.Exists(cachedPath))
            {
                DirectoryInfo dir = new DirectoryInfo(cachedPath);
                List<DirectoryInfo> sequencefolders = dir.Directories.ToList().FindAll(delegate(DirectoryInfo d)
                {
                    return RegularExpressionMatch("^\\d{4}$", d.Name);
                }); // Ignore subordinate sequence folders
                sequencefolders = sequencefolders.Where(sequenceFolder =>
                                    sequenceFolder.Files.Any(file =>
                                        (file.Name.Equals("index.xml") ||
                                         (_compatibleFirstDoc && file.Name.Equals("index.txt"))))
                                     && (string.IsNullOrEmpty(sequenceNumber) || sequenceFolder.Name.Equals(sequenceNumber))).ToList();

                // Get the name of submission in the DMS 
                foreach(DirectoryInfo sequence in sequencefolders)
                {
                    listofsequencefolders.Add(sequence.Name);
                }
            }
            return listofsequencefolders;
        }

        /// <summary>
        /// Picks the path-stripping rule by archive type; an unrecognised type gives an empty
        /// string, not the full path.
        /// </summary>
        public string GetRelativePath(string fullPath, ArchiveRepository repository)
        {
            switch(repository.ArchiveType)
            {
                case "SharePoint2013":
                    return GetRelativePathForSharePoint(fullPath, repository.ArchivePath);
                case "File System":
                    return GetRelativePathForFileSystem(fullPath, repository.ArchivePath);
                case "Documentum":
                case "FirstDoc":
                    return GetRelativePathForDocumentum(fullPath, repository.ArchivePath);
                case "TortenexVault":
                    return GetRelativePathForTortenexVault(fullPath, repository.ArchivePath);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Cuts everything up to and including the archive path and the separator after it,
        /// matching case-insensitively anywhere in fullPath. For example,
        /// "C:\Archive\Dossier1\0001\" with "C:\Archive\" gives "Dossier1\0001". When the archive
        /// path is not found, the full path is returned unchanged.
        /// </summary>
        private string GetRelativePathForFileSystem(string fullPath, string archivePath)
        {
            string result = fullPath;
            // Trimming the archive path's trailing separator makes the +1 below step over exactly
            // one separator whether or not the configured path ended with one.
            archivePath = archivePath.TrimEnd(Path.DirectorySeparatorChar);

            int startIndex = fullPath.IndexOf(archivePath, StringComparison.InvariantCultureIgnoreCase);
            if (startIndex != -1)
            {
                startIndex = startIndex + archivePath.Length + 1;
                // When fullPath is just the archive path, startIndex lands one past the end, and
                // the Substring call is skipped because the length is smaller than startIndex.
                if(fullPath.Length >= startIndex)
                    result = fullPath.Substring(startIndex).TrimEnd(Path.DirectorySeparatorChar);
            }

            return result;
        }

        /// <summary>
        /// string.Replace is ordinal and case-sensitive and removes every occurrence of the archive
        /// path, not only a leading one. For example, "\Cab\Dossier1\" with "\Cab" gives
        /// "Dossier1".
        /// </summary>
        private string GetRelativePathForDocumentum(string fullPath, string archivePath)
        {
            return fullPath.TrimEnd(Path.DirectorySeparatorChar)
                .Replace(archivePath, string.Empty)
                .TrimStart(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Removes the archive path case-insensitively; Regex.Escape makes characters such as '.'
        /// or '(' in the path match literally. Every occurrence is removed, then leading separators
        /// are trimmed.
        /// </summary>
        private string GetRelativePathForSharePoint(string fullPath, string archivePath)
        {
            return Regex.Replace(fullPath.TrimEnd(Path.DirectorySeparatorChar), Regex.Escape(archivePath), string.Empty,
                RegexOptions.IgnoreCase).TrimStart(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Same rule as the SharePoint version: a case-insensitive literal removal of the archive
        /// path, then trimming of leading and trailing separators.
        /// </summary>
        private string GetRelativePathForTortenexVault(string fullPath, string archivePath)
        {
            return Regex.Replace(fullPath.TrimEnd(Path.DirectorySeparatorChar), Regex.Escape(archivePath), string.Empty,
                RegexOptions.IgnoreCase).TrimStart(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Gets List of userMapping by userKey
        /// </summary>
        /// <param name="userKey"></param>
        /// <returns></returns>
        private List<UserMapping> GetUserMapping(long userKey)
        {
            List<UserMapping> result = new List<UserMapping>();
            var userMappingControlDBAccess = DIContainerAccess.Instance.Resolve<IUserMappingControlDBAccess>(new List<object>() { false });
            var userMappingControlBusiness = DIContainerAccess.Instance.Resolve<IUserMappingControlBusiness>(new List<object>() { userMappingControlDBAccess });

            result = userMappingControlBusiness.GetUserMappings(userKey);

            return result;
        }

        /// <summary>
        /// Checks the dossier is cached or not.
        /// </summary>
        /// <param name="dossierKey">Dossier Key</param>
        /// <returns>Returns true if the dossier is cached, otherwiese false</returns>
        /// <remarks></remarks>
        protected virtual bool IsDossierCached(long dossierKey, bool doesSynchronizeRepository)
        {
            return CachingManager.Instance.IsDossierCached(dossierKey, doesSynchronizeRepository);
        }

        /// <summary>
        /// Adds Dossier to cache.
        /// </summary>
        /// <param name="dossier">Dossier</param>
        /// <remarks></remarks>
        protected virtual void AddDossierToCache(Viewer.Entity.DossierView.Dossier dossier)
        {
            CachingManager.Instance.CacheDossier(dossier as Viewer.Entity.DossierView.Dossier);
        }

        /// <summary>
        /// Get eCTD application
        /// </summary>
        /// <param name="connection">eCTD connection</param>
        /// <param name="eCTD">eCTD application</param>
        /// <returns>Returns Dossier</returns>
        /// <remarks></remarks>
        protected virtual Viewer.Entity.DossierView.Dossier GetDossierFromEctdClient(EctdConnection connection, EctdApplication eCTD)
        {
            return DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, EctdApplication>(e =>
                e.GetApplication(connection, eCTD, EctdProcessMode.Full, string.Empty, string.Empty, string.Empty, true));
        }

        /// <summary>
        /// Gets dossier by unique dossier key.
        /// </summary> 
        /// <param name="dossierKey">Dossier Key</param>
        /// <returns>Returns Dossier</returns>
        public Viewer.Entity.DossierView.Dossier GetDossier(long dossierKey)
        {
            if(_dbAccess is null)
                return null;

            return _dbAccess.GetDossier(dossierKey);
        }

        /// <summary>
        /// Builds a proxy for the given volume with the current user's DMS credential and returns
        /// the document URL, or an empty string on failure.
        /// </summary>
        public string OpenTortenexRepository(string volume, string dmsFileObjectId, string dmsFileName)
        {
            var dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
            var proxy = new TortenexProxy(dmsCredential, volume);
            return BuildTortenexUrl(proxy, dmsFileObjectId, dmsFileName);
        }

        /// <summary>
        /// Used by the Tortenex query builders here wherever a caller value is placed inside a
        /// quoted literal.
        /// </summary>
        private static string EscapeVqlValue(string value)
        {
            // Backslashes and single quotes are backslash-escaped so a value cannot end the quoted
            // literal in the VQL text. A null value stays null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Produces a document link from a semicolon-separated object id string. The document id is
        /// the first segment starting with "BI", without that prefix and anything from an '@'; for
        /// example "BI123@x;BS45" gives "123". With no id, it falls back to a search link on the
        /// file name, or "" when that is empty too. Otherwise it queries version numbers and links
        /// to the binder section when one resolves, else to the outline view.
        /// </summary>
        private string BuildTortenexUrl(TortenexProxy proxy, string dmsFileObjectId, string dmsFileName)
        {
            try
            {
                // An endpoint ending in "/api" loses those four characters so the UI links are
                // built from the base address.
                var vaultUrl = proxy.Settings.EndPoint.EndsWith("/api") ? proxy.Settings.EndPoint.Remove(proxy.Settings.EndPoint.Length - 4, 4) : proxy.Settings.EndPoint;
                var arrObjIds = dmsFileObjectId.Split(';');
                var docId = arrObjIds.Where(x => x.StartsWith("BI")).FirstOrDefault()?.Remove(0, 2);
                docId = docId != null && docId.Contains("@") ? docId.Split('@').FirstOrDefault() : docId;

                if(string.IsNullOrEmpty(docId))
                {
                    return string.IsNullOrEmpty(dmsFileName)
                        ? string.Empty
                        : vaultUrl + "/ui/#t/0TB000000000102/advSearch?search=" + dmsFileName + "&ivp=1&ivr=0&iv=1&frsc1=&ivo=desc&ivs=&smart=true&ivv=DETAIL&fcah=documentType";
                }

                var sqlQuery = @"SELECT id, minor_version_number__v, major_version_number__v 
                FROM documents WHERE id='" + EscapeVqlValue(docId) + "'";

                var queryResult = proxy.GetQuery<BinderRes>(sqlQuery);
                var minor_version_number = 0;
                var major_version_number = 0;
                // Ids and version numbers are taken only when exactly one row comes back;
                // otherwise the parsed id is kept and both versions stay 0.
                if(queryResult != null && queryResult.Data != null && queryResult.Data.Count == 1)
                {
                    docId = queryResult.Data[0].Id.ToString() ?? "";
                    minor_version_number = queryResult.Data[0].minor_version_number__v;
                    major_version_number = queryResult.Data[0].major_version_number__v;
                }

                try
                {
                    var sId = GetSectionIdFromBinder(proxy, dmsFileObjectId, docId);
                    if(!string.IsNullOrEmpty(sId))
                    {
                        return string.Format("{0}/ui/#doc_info/{1}/{2}/{3}=&v=listView&s={4}", vaultUrl, docId, major_version_number, minor_version_number, sId);

                    }
                    return string.Format("{0}/ui/#doc_info/{1}/{2}/{3}=&v=outlineView", vaultUrl, docId, major_version_number, minor_version_number);
                }
                catch(Exception ex)
                {
                    throw ex;
                }
            }
            catch(Exception ex)
            {
                _log.Error("BuildTortenexUrlOldStructure from DossierManagerBusiness throw an error: ", ex);
                return "";
            }
        }

        /// <summary>
        /// Walks the binder tree along the "BS" segments of the object id, taken from last to
        /// first. For "BS45;BS67" it finds a top node whose id starts with "67", then, inside that
        /// node, one whose id starts with "45", and returns the last id found. A missing binder id,
        /// an empty binder, a missing step or any exception gives "". With no "BS" segments the
        /// loop does not run and "" is returned.
        /// </summary>
        private string GetSectionIdFromBinder(TortenexProxy proxy, string dmsFileObjectId, string binderId)
        {
            try
            {
                var arrObjIds = dmsFileObjectId.Split(';');
                var listSId = arrObjIds.Where(i => i.StartsWith("BS")).Select(i => i.Remove(0, 2));
                if(string.IsNullOrEmpty(binderId))
                {
                    return string.Empty;
                }

                var fullBinderRes = proxy.GetRequest<FullBinderRes>(String.Format(TortenexApi.GetFullBinder, binderId));
                if(!(fullBinderRes != null && fullBinderRes.Binder != null && fullBinderRes.Binder.Nodes.Count > 0))
                {
                    return string.Empty;
                }

                List<BinderSection> nodes = fullBinderRes.Binder.Nodes;
                int binderGroupSIdCount = listSId.Count();
                var sectionId = "";
                for(var i = binderGroupSIdCount - 1; i >= 0; i--)
                {
                    var sId = listSId.ElementAt(i);
                    // SingleOrDefault throws when two nodes at the same level start with the
                    // prefix; the catch turns that into "".
                    var section = nodes.Where(n => n.Properties.id.StartsWith(sId)).SingleOrDefault();
                    if(section != null)
                    {
                        sectionId = section.Properties.id;
                        nodes = section.Nodes;
                    }
                    else
                    {
                        return "";
                    }
                }
                return sectionId;
            }
            catch(Exception ex)
            {
                _log.Error("GetSectionIdFromBinder from DossierManagerBusiness throw an error: ", ex);
                return "";
            }
        }

        /// <summary>
        /// Reports, per active application in the volume behind repositoryPath, whether it has a
        /// document matching any correspondence config for that volume. Configs of other volumes
        /// are ignored, and no configs at all gives an empty result without a query.
        /// </summary>
        public Dictionary<string, bool> GetTortenexAppHasCorrespondence(string repositoryPath, List<CorrespondenceTortenex> configs)
        {
            try
            {
                var result = new Dictionary<string, bool>();
                if(configs == null || configs.Count == 0) return result;
                var dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
                var volume = DmsAccessUtil.GetVolumeName(repositoryPath, dmsCredential);
                // Only correspondence configs for the volume behind this repository path take part
                // in the filter. With none of them, no application has correspondence to look for.
                var correspondenceConfigs = configs.Where(c => c.Volume == volume).ToList();
                if(correspondenceConfigs.Count == 0) return result;
                var sqlQuery = "SELECT id, name__v, (SELECT id, name__v FROM document_applications__vr WHERE {0} LIMIT 1) " +
                    "FROM application__v where status__v = 'active__v'";
                var param = "";
                // Each config becomes one bracketed condition, with subtype and classification
                // added only when they are not blank. For example, Type "A", SubType "" and
                // Classification "C" give "(type__v='A' AND classification__v='C') OR ". The
                // conditions are then joined into the inner WHERE.
                correspondenceConfigs.ForEach(c =>
                {
                    param += "(";
                    param += "type__v='" + EscapeVqlValue(c.Type) + "'";
                    param += string.IsNullOrEmpty(c.SubType.Trim()) ? "" : $" AND subtype__v='{EscapeVqlValue(c.SubType)}'";
                    param += string.IsNullOrEmpty(c.Classification.Trim()) ? "" : $" AND classification__v='{EscapeVqlValue(c.Classification)}'";
                    param += ") OR ";
                });
                // Removes the trailing " OR " (four characters) left by the last config.
                if(!string.IsNullOrEmpty(param)) param = param.Substring(0, param.Length - 4);
                sqlQuery = string.Format(sqlQuery, param);
                var sqlResult = DmsAccessUtil.ExecuteQuery(repositoryPath, sqlQuery, dmsCredential);
                if(sqlResult == null || sqlResult.Rows.Count <= 0) return result;
                foreach(DataRow row in sqlResult.Rows)
                {
                    var appName = Convert.ToString(row["name__v"]);
                    // Applications without an inner document table, or with an empty one, get no
                    // entry.
                    var docTable = row[$"document_applications__vr"] as DataTable;
                    if(docTable == null || docTable.Rows.Count == 0)
                    {
                        continue;
                    }
                    // The application is added once per inner row: true when that row's data table
                    // has rows, false otherwise. Dictionary.Add throws on a repeated name, which
                    // the outer catch logs and rethrows.
                    foreach(DataRow docRow in docTable.Rows)
                    {
                        var data = docRow[$"data"] as DataTable;
                        if (data == null || data.Rows.Count == 0) result.Add(appName, false);
                        else result.Add(appName, true);
                    }
                }
                return result;
            }
            catch(Exception ex)
            {
                _log.Error("GetTortenexAppHasCorrespondence from DossierManagerBusiness throw an error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lists every active application in the repository's volume, ordered by name, with index
        /// document ids and modification dates taken from the nested data table. Errors on one row
        /// are logged and that application is skipped; a failure of the query itself is logged and
        /// rethrown.
        /// </summary>
        private List<DossierItem> GetTortenexDossier(ArchiveRepository repo)
        {
            try
            {
                var result = new List<DossierItem>();
                var dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
                var volume = DmsAccessUtil.GetVolumeName(repo.ArchivePath, dmsCredential);
                var sqlQuery = "select id, name__v, (select id, name__v, version_modified_date__v from document_applications__vr where name__v='index') from application__v " +
                    " where status__v = 'active__v' order by name__v";
                var sqlResult = DmsAccessUtil.ExecuteQuery(repo.ArchivePath, sqlQuery, dmsCredential);
                if(sqlResult == null || sqlResult.Rows.Count <= 0) return result;
                foreach(DataRow row in sqlResult.Rows)
                {
                    try
                    {
                        var app = new DossierItem();
                        app.Name = Convert.ToString(row["name__v"]);
                        var doc = row["document_applications__vr"] as DataTable;
                        // An application without a nested table is skipped entirely, while one
                        // whose table has no data rows is still added without new submission
                        // items.
                        if (doc is null)
                        {
                            continue;
                        }
                        foreach(DataRow docSubmission in doc.Rows)
                        {
                            var data = docSubmission["data"] as DataTable;
                            if(data == null || data.Rows.Count <= 0) continue;
                            // Submissions is replaced for each inner row that has data, so the
                            // application keeps the items of the last such row.
                            app.Submissions = new List<SubmissionItem>();
                            foreach(DataRow docData in data.Rows)
                            {
                                var id = Convert.ToInt64(docData["id"]);
                                var lastModified = Convert.ToDateTime(docData["version_modified_date__v"]);
                                app.Submissions.Add(new SubmissionItem() { LastModifiedDate = lastModified, IndexObjectId = id.ToString() });
                            }
                        }
                        result.Add(app);
                    }
                    catch(Exception ex)
                    {
                        _log.Error("GetTortenexDossier from DossierManagerBusiness throw an error when binding data: ", ex);
                    }
                }
                return result;
            }
            catch(Exception ex)
            {
                _log.Error("GetTortenexDossier from DossierManagerBusiness throw an error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same query and mapping as GetTortenexDossier but filtered on one escaped name. It
        /// returns the first row that has a nested table, or null when none does.
        /// </summary>
        private DossierItem GetTortenexDossierByDossierName(ArchiveRepository repo, string dossierName)
        {
            try
            {
                var dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
                var volume = DmsAccessUtil.GetVolumeName(repo.ArchivePath, dmsCredential);
                var sqlQuery = "select id, name__v, (select id, name__v, version_modified_date__v from document_applications__vr where name__v='index') from application__v " +
                    $" where status__v = 'active__v' and name__v='{EscapeVqlValue(dossierName)}'";
                var sqlResult = DmsAccessUtil.ExecuteQuery(repo.ArchivePath, sqlQuery, dmsCredential);
                if(sqlResult == null || sqlResult.Rows.Count <= 0) return null;
                foreach(DataRow row in sqlResult.Rows)
                {
                    var app = new DossierItem();
                    app.Name = Convert.ToString(row["name__v"]);
                    var doc = row["document_applications__vr"] as DataTable;
                    if(doc is null)
                    {
                        continue;
                    }
                    foreach(DataRow docSubmission in doc.Rows)
                    {
                        var data = docSubmission["data"] as DataTable;
                        if(data == null || data.Rows.Count <= 0) continue;
                        app.Submissions = new List<SubmissionItem>();
                        foreach(DataRow docData in data.Rows)
                        {
                            var id = Convert.ToInt64(docData["id"]);
                            var lastModified = Convert.ToDateTime(docData["version_modified_date__v"]);
                            app.Submissions.Add(new SubmissionItem() { LastModifiedDate = lastModified, IndexObjectId = id.ToString() });
                        }
                    }
                    return app;
                }
                return null;
            }
            catch(Exception ex)
            {
                _log.Error("GetTortenexDossierByDossierName from DossierManagerBusiness throw an error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the submissions whose index id is listed in the submission error cache from the
        /// application's own list, then returns the latest modification date of those left. Max
        /// throws InvalidOperationException when none are left, and the callers catch it.
        /// </summary>
        private DateTime GetTortenexLastModifiedDate(DossierItem vvApp)
        {
            var subList = vvApp.Submissions;
            var subErrorList = TortenexSubmissionErrorCache.GetSubmissionErrors();
            foreach(var err in subErrorList)
            {
                var indexId = TortenexUtil.GetTortenexObjectId(err.IndexId);
                // RemoveAll changes vvApp.Submissions in place, so later reads of that list in the
                // callers no longer see errored submissions.
                subList.RemoveAll(x => x.IndexObjectId == indexId);
            }
            return subList.Select(s => s.LastModifiedDate).Max();
        }

        /// <summary>
        /// Compares every active Tortenex application with the stored dossiers and marks it true
        /// when changed and false when not. A new application counts as changed when at least one
        /// of its index ids is not in the error cache. A known one counts as changed when its
        /// latest date differs from the stored latest date or a stored object id is no longer in
        /// the vault. Failures for one application are logged and that application is left out.
        /// </summary>
        public Dictionary<string, bool> GetChangedAppsFromTortenex(ArchiveRepository repo)
        {
            try
            {
                var dossiers = _dbAccess.GetDossierItems(repo);
                var vvApps = GetTortenexDossier(repo);
                var result = new Dictionary<string, bool>();
                // Ids in the error cache are converted with GetTortenexObjectId so they can be
                // compared with the ids read from the vault. Entries with an empty IndexId are
                // ignored.
                var subErr = TortenexSubmissionErrorCache.GetSubmissionErrors().Where(sub => sub.IndexId != string.Empty).Select(sub => TortenexUtil.GetTortenexObjectId(sub.IndexId));
                foreach(var vvApp in vvApps)
                {
                    try
                    {
                        var oldApp = dossiers.Where(a => a.Name == vvApp.Name).FirstOrDefault();
                        if(oldApp == null)
                        {
                            if(vvApp.Submissions.Select(s => s.IndexObjectId).Any(id => !subErr.Contains(id))) result.Add(vvApp.Name, true);
                            else continue;
                        }
                        else
                        {
                            // Only stored submissions with an index id count toward the stored
                            // date. With none, Max throws and the application is left out through
                            // the catch.
                            var oldLastModifiedDate = oldApp.Submissions.Where(s => !string.IsNullOrEmpty(s.IndexObjectId)).Select(a => a.LastModifiedDate).Max();
                            var vvLastModifiedDate = GetTortenexLastModifiedDate(vvApp);
                            var oldObjIds = oldApp.Submissions.Select(a => TortenexUtil.GetTortenexObjectId(a.IndexObjectId));
                            var vvObjIds = vvApp.Submissions.Select(s => s.IndexObjectId);
                            // Because errored submissions were removed from vvApp.Submissions
                            // above, a stored id that now belongs only to an errored submission
                            // also counts as missing and marks the application as changed.
                            if(vvLastModifiedDate != oldLastModifiedDate || oldObjIds.Any(id => !string.IsNullOrEmpty(id) && !vvObjIds.Contains(id))) result.Add(vvApp.Name, true);
                            else result.Add(vvApp.Name, false);
                        }
                    }
                    catch(Exception ex)
                    {
                        _log.Error("GetChangedAppsFromTortenex method from DossierManagerBusiness throw: App Name " + vvApp.Name + ",  Error: ", ex);
                    }
                }
                return result;
            }
            catch(Exception ex)
            {
                _log.Error("GetChangedAppsFromTortenex from DossierManagerBusiness throw an error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Single-dossier form of GetChangedAppsFromTortenex with the same change rules. Here a
        /// stored dossier with no indexed submissions compares against DateTime.MinValue instead of
        /// failing, and an error for the dossier is logged and gives an empty result.
        /// </summary>
        public Dictionary<string, bool> GetChangedAppFromTortenexByDossierName(ArchiveRepository repo, string dossierName)
        {
            try
            {
                var dossier = _dbAccess.GetDossierItemByDossierName(repo, dossierName);
                var vvApp = GetTortenexDossierByDossierName(repo, dossierName);
                var result = new Dictionary<string, bool>();
                // A dossier the vault does not hold is left out, as the bulk check leaves it out.
                if(vvApp == null) return result;
                var subErr = TortenexSubmissionErrorCache.GetSubmissionErrors().Where(sub => sub.IndexId != string.Empty).Select(sub => TortenexUtil.GetTortenexObjectId(sub.IndexId));
                try
                {
                    if(dossier == null)
                    {
                        if(vvApp.Submissions.Select(s => s.IndexObjectId).Any(id => !subErr.Contains(id))) result.Add(vvApp.Name, true);
                        else return result;
                    }
                    else
                    {
                        var oldLastModifiedDates = dossier.Submissions.Where(s => !string.IsNullOrEmpty(s.IndexObjectId)).Select(a => a.LastModifiedDate);
                        var oldLastModifiedDate = oldLastModifiedDates != null && oldLastModifiedDates.Count() > 0 ? oldLastModifiedDates.Max() : DateTime.MinValue;
                        var vvLastModifiedDate = GetTortenexLastModifiedDate(vvApp);
                        var oldObjIds = dossier.Submissions.Select(a => TortenexUtil.GetTortenexObjectId(a.IndexObjectId));
                        var vvObjIds = vvApp.Submissions.Select(s => s.IndexObjectId);
                        if(vvLastModifiedDate != oldLastModifiedDate || oldObjIds.Any(id => !string.IsNullOrEmpty(id) && !vvObjIds.Contains(id))) result.Add(vvApp.Name, true);
                        else result.Add(vvApp.Name, false);
                    }
                }
                catch(Exception ex)
                {
                    _log.Error("GetChangedAppFromTortenexByDossierName method from DossierManagerBusiness throw: App Name " + vvApp.Name + ",  Error: ", ex);
                }
                return result;
            }
            catch(Exception ex)
            {
                _log.Error("GetChangedAppFromTortenexByDossierName from DossierManagerBusiness throw an error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the documents of the named active application that match any of the configs, or
        /// an empty list when there are no configs or the response does not pass CheckResponse.
        /// Config values are URL-encoded after backslashes are doubled, while the application name
        /// is escaped with EscapeVqlValue.
        /// </summary>
        public List<VaultDocument> GetDocumentsByTortenexAppName(string dossierName, string repositoryPath, List<CorrespondenceTortenex> configs)
        {
            var result = new List<VaultDocument>();
            if(configs == null || configs.Count == 0) return result;
            var sqlQuery = "SELECT id, name__v, (SELECT id, name__v, type__v, subtype__v, classification__v, version_modified_date__v FROM document_applications__vr WHERE {0}) "
                + "FROM application__v WHERE name__v='" + EscapeVqlValue(dossierName) + "' AND status__v = 'active__v'";
            var param = "";
            configs.ForEach(c =>
            {
                param += "(";
                param += "type__v='" + Util.UrlEncode(c.Type.Replace("\\", "\\\\")) + "'";
                param += string.IsNullOrEmpty(c.SubType) ? "" : $" AND subtype__v='{Util.UrlEncode(c.SubType.Replace("\\", "\\\\"))}'";
                param += string.IsNullOrEmpty(c.Classification) ? "" : $" AND classification__v='{Util.UrlEncode(c.Classification.Replace("\\", "\\\\"))}'";
                param += ") OR ";

            });

            // configs is non-empty here, so param always ends with the four-character " OR "
            // removed here.
            param = param.Substring(0, param.Length - 4);
            sqlQuery = string.Format(sqlQuery, param);
            var dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
            var volume = DmsAccessUtil.GetVolumeName(repositoryPath, dmsCredential);
            var proxy = new TortenexProxy(dmsCredential, volume);
            var query = proxy.GetQuery<ApplicationRes>(sqlQuery);
            if(query.CheckResponse())
            {
                // Only the first application in the response is read, and its documents are
                // appended to the result.
                result.AddRange(((query.Data.FirstOrDefault() as VELTATIA.TRS.Viewer.Entity.TortenexVault.Application)).Document_applications__vr.Data);
            }
            return result;
        }

        public int UpdateHasCorrespondenceAndLastCachingDateForDossier(long dossierKey, bool hasCorrespondence, DateTime lastCachingDate)
        {
            if(_dbAccess is null)
                return -1;

            return _dbAccess.UpdateHasCorrespondenceAndLastCachingDateForDossier(dossierKey, hasCorrespondence, lastCachingDate);
        }

        /// <summary>
        /// Writes a toggle-favorite audit entry under the current user's full name, with
        /// "name,repository" as parameters. The repository is the archive name when the dossier has
        /// a repository, otherwise its repository-or-connection name.
        /// </summary>
        private void LogAuditTrailForFavorite(long dossierKey, string auditTrailAction)
        {
            var dossier = GetDossier(dossierKey);
            string repoName = dossier.Repository != null ? dossier.Repository.ArchiveName : dossier.RepositoryOrConnectionName;
            var parameters = string.Format("{0},{1}", dossier.Name, repoName);
            var audit = new AuditTrailEntity
            {
                ActionType = ActionType.ToggleFavorite,
                AuditDateTime = DateTime.Now,
                Description = auditTrailAction,
                ObjectType = ObjectType.Dossier,
                UserName = CurrentUser.FullName,
                Parameters = parameters
            };
            DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e => e.Add(audit));
        }

        /// <summary>
        /// Checks the favorite flag for the current user, not a user passed in, and uses the data
        /// access without a null check.
        /// </summary>
        public bool IsFavoriteDossier(long dossierKey)
        {
            return _dbAccess.IsFavoriteDossier(dossierKey, CurrentUser.ID);
        }

        /// <summary>
        /// Passes the keys and status straight to the data access and returns its count; there is
        /// no null check on the data access.
        /// </summary>
        public int UpdateInactiveSubmission(List<long> submissionKeys, int Status)
        {
            return _dbAccess.UpdateInactiveSubmission(submissionKeys, Status);
        }

        public int UpdateInactiveDossier(List<long> dossierKeys, int status)
        {
            return _dbAccess.UpdateInactiveDossier(dossierKeys, status);
        }
        #endregion
    }
}
