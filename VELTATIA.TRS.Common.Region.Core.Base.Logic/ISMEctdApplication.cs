/*
 * Wraps an eCTD application data model with database operations and navigation to related records.
 * Repositories, the cache manager and services arrive from Unity as factory delegates, and the
 * protected properties create them on first use. ID reads and writes the key inside DataModel, and
 * that key drives the lookups of submissions, submission counts and mapped publications. Each read
 * turns repository results or DataSet rows into new wrapper objects built by injected factories,
 * each with its own DataModel, while InsertDb stores DataModel and then clears the shared object
 * cache.
 */
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Linq;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.DB.Interface.Tables;
using System.Data;
using DataRow = System.Data.DataRow;
using PubPublicationCollection = VELTATIA.TRS.Common.Core.Logic.PubPublicationCollection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public partial class ISMEctdApplication : IdObject, IISMEctdApplication, IWCFObject<VELTATIA.TRS.Common.Data.Domain.EctdApplication>
    {
        /// <summary>
        /// Holds the repository once the factory has been called; stays null until
        /// DBApplicationRepository is first read.
        /// </summary>
        private IDBApplicationRepository _dbApplicationRepository;

        /// <summary>
        /// Unity sets this factory by property injection; GetSubmissions calls it once per
        /// submission, passing this application.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IISMEctdApplication, IEctdSubmission> CreateEctdSubmission { get; set; }
        /// <summary>
        /// Factory for fresh application wrappers; GetGrantedApplications calls it once per row.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IISMEctdApplication> CreateApplication { get; set; }
        [global::Unity.Dependency]
        public Func<IDBApplicationRepository> GetDBApplicationRepository { get; set; }
        protected IDBApplicationRepository DBApplicationRepository
        {
            get
            {
                // The factory runs only on the first read where it is set; later reads reuse the
                // same repository, and the result stays null when no factory was injected.
                if (_dbApplicationRepository == null && GetDBApplicationRepository != null)
                {
                    _dbApplicationRepository = GetDBApplicationRepository();
                }
                return _dbApplicationRepository;
            }
        }

        private IDBSubmissionRepository _dbSubmissionRepository;

        [global::Unity.Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }
        protected IDBSubmissionRepository DBSubmissionRepository
        {
            get
            {
                if (_dbSubmissionRepository == null && GetDBSubmissionRepository != null)
                {
                    _dbSubmissionRepository = GetDBSubmissionRepository();
                }
                return _dbSubmissionRepository;
            }
        }

        /// <summary>
        /// Unlike the other factories, this one is called directly on every GetMappedPublications
        /// call, with no cached instance.
        /// </summary>
        [global::Unity.Dependency] // As property
        public Func<IDBPublicationRepository>
            GetDBPublicationRepository { get; set; }

        private ObjectCacheManager _cacheManager;
        [global::Unity.Dependency] // As property
        public Func<ObjectCacheManager>
            GetObjectCacheManager { get; set; }
        protected ObjectCacheManager CacheManager
        {
            get
            {
                if (_cacheManager == null && GetObjectCacheManager != null)
                {
                    _cacheManager = GetObjectCacheManager();
                }
                return _cacheManager;
            }
        }
        private PubPublication _pubPublicationService;
        [global::Unity.Dependency] // As property
        public Func<PubPublication>
            GetPubPublicationService { get; set; }
        protected PubPublication PubPublicationService
        {
            get
            {
                if (_pubPublicationService == null && GetPubPublicationService != null)
                {
                    _pubPublicationService = GetPubPublicationService();
                }
                return _pubPublicationService;
            }
        }

        private IEctdSubmission _ectdSubmissionService;
        [global::Unity.Dependency] // As property
        public Func<IEctdSubmission>
            GetEctdSubmissionService { get; set; }
        protected IEctdSubmission EctdSubmissionService
        {
            get
            {
                if (_ectdSubmissionService == null && GetEctdSubmissionService != null)
                {
                    _ectdSubmissionService = GetEctdSubmissionService();
                }
                return _ectdSubmissionService;
            }
        }

        /// <summary>
        /// ID is stored in DataModel.ApplicationKey rather than in a field, so replacing DataModel
        /// also changes ID.
        /// </summary>
        public override long ID
        {
            get { return DataModel.ApplicationKey; }
            set { DataModel.ApplicationKey = value; }
        }
        public object Tag { get; set; }
        /// <summary>
        /// Starts with an empty model so ID can be read before any data is loaded.
        /// </summary>
        public VELTATIA.TRS.Common.Data.Domain.EctdApplication DataModel { get; set; } = new VELTATIA.TRS.Common.Data.Domain.EctdApplication();

        public ISMEctdApplication()
        {
        }

        // Insert the object to the DB
        public void InsertDb()
        {
            // Setting ID writes the new key into DataModel.ApplicationKey, so the model holds the
            // database key after the insert.
            ID = DBApplicationRepository.AddNew(DataModel).Value; // insert the new object to the DB
            // Runs after the insert so that objects cached before it are not served afterwards.
            CacheManager.ClearAll(); // clear the cache
        
        }

        //***********************************************************************
        // PUBLIC METHODS
        //***********************************************************************

        // Converts the DataRow to the object
        public VELTATIA.TRS.Common.Data.Domain.EctdApplication Data2Object(System.Data.DataRow row)
        {
            // Returns a new model only; unlike ISMEctdTemplate.Data2Object it leaves this object's
            // DataModel unchanged, so callers assign the result themselves, as
            // GetGrantedApplications does.
            return row.ConvertToModel<VELTATIA.TRS.Common.Data.Domain.EctdApplication>();
        }

        //***********************************************************************
        // EQUALS
        //***********************************************************************
        public override bool Equals(object obj)
        {
            ISMEctdApplication o = obj as ISMEctdApplication;
            // Equality is by ID alone. For null or any object that is not an ISMEctdApplication,
            // o?.ID is null, and comparing a long with a null long? yields false.
            return ID == o?.ID;
        }

        // To remove the GetHashCode inheritance warning
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Gets all submissions that belong to this application
        public CollectionBase GetSubmissions()
        {
            EctdSubmissionCollection coll = new EctdSubmissionCollection();
            // Rows are fetched by this application's key, so ID must be loaded or inserted first.
            var subsDataModelList = DBSubmissionRepository.GetSubmissionsbyApplicationkeyToList(ID);
            // An empty result returns the empty typed collection rather than null.
            if (!subsDataModelList.Any())
                return coll;
            else
            {
                foreach (VELTATIA.TRS.Common.Data.Domain.EctdSubmission subm in subsDataModelList)
                {
                    // Each submission gets a new wrapper built with this application, then
                    // receives its row's model.
                    IEctdSubmission submission = CreateEctdSubmission(this);
                    submission.DataModel = subm;
                    coll.Add(submission);
                }
                return coll;
            }
        }

        public int CountSubmission()
        {
            // The count comes from the repository without loading any submissions.
            return DBSubmissionRepository.CountSubmissions(ID);
        }

        public CollectionBase GetMappedPublications()
        {
            // Selects all publications mapped to the current application
            var pubsDataModelList = GetDBPublicationRepository().GetMappedPublications(ID);
            PubPublicationCollection coll = new PubPublicationCollection();
            if (!pubsDataModelList.Any())
                return coll;
            else
            {
                foreach (IpubPublication pub in pubsDataModelList)
                {
                        // A fresh PubPublication per row comes from the factory, not the cached
                        // PubPublicationService, so the items do not share one DataModel.
                        PubPublication p = GetPubPublicationService();
                    p.DataModel = pub;
                    coll.Add(p);
                }
                return coll;
            }
        }

        //***********************************************************************
        // GET GRANTED APPLICATIONS
        //***********************************************************************
        public CollectionBase GetGrantedApplications()
        {
            ISMEctdApplicationCollection coll = new ISMEctdApplicationCollection();

            EctdApplication isApplication = new EctdApplication();
            // The temporary EctdApplication only supplies the dataset and is disposed before the
            // rows are read.
            DataSet allGrantedApplications = isApplication.GetGrantedApplicationDataSet();
            isApplication.Dispose();
            // Only the first table is read; each row becomes a new application wrapper whose
            // DataModel comes from Data2Object.
            foreach (DataRow row in allGrantedApplications.Tables[0].Rows)
            {
                IISMEctdApplication isnApplication = CreateApplication();
                isnApplication.DataModel = Data2Object(row);
                coll.Add(isnApplication);
            }
            return coll;
        }

    }
}
