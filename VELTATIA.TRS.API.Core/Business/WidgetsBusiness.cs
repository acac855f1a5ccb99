/*
 * Builds the data for two dashboard widgets from the job queue: the current user's latest jobs,
 * and the average processing time per job type. Both paths load widget settings from a Dashboard,
 * collect the job type ids of unlicensed products, and pass those ids to a job queue repository
 * query. The per-type report then keeps only rows the user may see. eCTDXPress rows are matched
 * against granted application keys, and Publishing rows against per-publication privileges, which
 * are resolved from the most specific scope to the least specific. Unity injects dependencies as
 * factory delegates, and several of them are cached in private fields on first use.
 */
using System;
using JobqueueByTypeViewModel = VELTATIA.TRS.API.eCTD.Plugin.Models.JobqueueByTypeViewModel;
using JobqueueByTypeDbModel = VELTATIA.TRS.API.eCTD.Plugin.Models.JobqueueByTypeDbModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// Widget data service; every public query creates its own Dashboard and repository through the
    /// injected factories, so no query state survives between calls.
    /// </summary>
    public class WidgetsBusiness : BaseLogic, IDisposable
    {
        // fields
        private const string Ectdxpress = "eCTDXPress";
        private const string Viewer = "Viewer";
        private const string Publishing = "Publishing";
        
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Caches for the lazily resolved dependencies below; each stays null until its property is
        /// first read and its factory is set.
        /// </summary>
        private IEctdApplication _ectdApplication;
        private IDBPublicationRepository _dbPublicationRepository;
        private IGrantedObject _grantedObject;
        #region Unity Dependency
        
        [global::Unity.Dependency]
        public Func<Dashboard> GetDashboardFunc { get; set; }
        
        [global::Unity.Dependency("ISM")]
        public Func<ICSCLicense> AdminLicenseFunc { get; set; }
        
        [global::Unity.Dependency]
        public Func<IDBJobQueueRepository> GetDBJobQueueRepository { get; set; }
        
        [global::Unity.Dependency]
        public Func<Job.Logic.JobQueue> CreateJobQueue { get; set; }
        
        [global::Unity.Dependency]
        public Func<IEctdApplication> GetEctdApplication { get; set; }

        [global::Unity.Dependency]
        public Func<IProducts> GetProductsService { get; set; }

        /// <summary>
        /// Calls the factory only once; later reads reuse the cached instance, and the property
        /// returns null when no factory was injected.
        /// </summary>
        public IEctdApplication EctdApplication
        {
            get
            {
                if (_ectdApplication == null && GetEctdApplication != null)
                {
                    _ectdApplication = GetEctdApplication();
                }

                return _ectdApplication;
            }
        }
        
        /// <summary>
        /// Resolves the granted-object service through ApplicationLogic rather than through the
        /// cached GrantedObject property, so the two may be different instances.
        /// </summary>
        public IGrantedObject GetGrantedService()
        {
            return ApplicationLogic.Value.GetGrantedObject.Value;
        }
        
        [global::Unity.Dependency]
        public Lazy<EctdApplicationDependency> ApplicationLogic { get; set; }

        [global::Unity.Dependency]
        public Func<IDBPublicationRepository> GetDBPublicationRepository { get; set; }

        protected IDBPublicationRepository DBPublicationRepository
        {
            get
            {
                if (_dbPublicationRepository == null && GetDBPublicationRepository != null)
                {
                    _dbPublicationRepository = GetDBPublicationRepository();
                }

                return _dbPublicationRepository;
            }
        }
        
        [global::Unity.Dependency]
        public Func<IPublicationFactory> CreatePublicationFactory { get; set; }
        
        [global::Unity.Dependency]
        public Func<IGrantedObject > GetGrantedObject { get; set; }
        /// <summary>
        /// Backs GetPublicationUserPrivilege; like the other cached properties, it is null when
        /// GetGrantedObject was never injected.
        /// </summary>
        protected IGrantedObject GrantedObject
        {
            get
            {
                if (_grantedObject == null && GetGrantedObject != null)
                {
                    _grantedObject = GetGrantedObject();
                }

                return _grantedObject;
            }
        }
        #endregion Unity dependency
        
        /// <summary>
        /// Returns an empty list when the "my-job-queue" widget is absent or cancellation was
        /// requested after the settings loaded; cancellation is checked only at that point.
        /// Otherwise it keeps the newest jobs by key. For example, with Records = 5 and 12 rows
        /// from the repository, the 5 rows with the highest JobKey are returned.
        /// </summary>
        public async Task<List<VelvovoJobqueue>> GetJobQueueResource(VelvovoUsergroup user, string tabName, CancellationToken token)
        {
            List<VelvovoJobqueue> result = new List<VelvovoJobqueue>();
            try
            {
                // The dashboard is disposed when the block exits, including on the early
                // cancellation return.
                using (var dashboard = GetDashboardFunc())
                {
                    var widgets = await dashboard.LoadWidgetSettings();
                    var widget = widgets?.FirstOrDefault(s => s.Name == "my-job-queue");

                    if (widget != null)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return new List<VelvovoJobqueue>();
                        }
                        var jobTypes = GetLicenseInvalidJobTypes();

                        var recordCount = (widget as Models.MultiRecordsWidgetSettingModel).Records;
                        // The factory is invoked once per row, so each row is converted by a fresh
                        // JobQueue instance.
                        List<VelvovoJobqueue> resultQuery = GetDBJobQueueRepository().GetMyJobQueueWidget(user.UserName, jobTypes)
                            .Rows.Cast<DataRow>().Select(row => CreateJobQueue().Data2Object(row)).OrderByDescending(job => job.JobKey)
                            .Take(recordCount).ToList();
                        result.AddRange(resultQuery);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Logs under the method name, then rethrows so callers still see the failure.
                Log.Error(nameof(GetJobQueueResource), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reports, for each job type, the average seconds per job across rows the current user is
        /// privileged to see, sorted from slowest to fastest.
        /// </summary>
        public async Task<List<JobqueueByTypeViewModel>> GetTimeProcessJobQueueByJobType()
        {
            List<JobqueueByTypeViewModel> result = new List<JobqueueByTypeViewModel>();
            try
            {
                using (var dashboard = GetDashboardFunc())
                {
                    
                    var widgets = await dashboard.LoadWidgetSettings();
                    var widget = widgets?.FirstOrDefault(s => s.Name == "jobqueue-by-type");
                    // Without a "jobqueue-by-type" widget the query falls back to 7 records.
                    int recordCount = widget == null ? 7 : (widget as Models.MultiRecordsWidgetSettingModel).Records;
                    
                    var jobTypes = GetLicenseInvalidJobTypes();
                    var queryDataTable = GetDBJobQueueRepository().GetTimeProcessJobQueueWidgetByJobType(recordCount, jobTypes);
                    // Returns before any privilege lookups, which load datasets and publications.
                    if(queryDataTable.Rows.Count == 0) return result;
                    
                    // Columns are read as object and converted, so the query may return any
                    // numeric column type.
                    List<JobqueueByTypeDbModel> lsJobqueueByType =  queryDataTable.AsEnumerable()
                        .Select(x => new JobqueueByTypeDbModel
                    {
                        ApplicationKey = Convert.ToInt64(x.Field<object>("APPLICATIONKEY")),
                        JobType = Convert.ToInt32(x.Field<object>("JOBTYPE")),
                        TotalSecond = Convert.ToInt32(x.Field<object>("TOTALSECOND")),
                        ProductName = Convert.ToString(x.Field<object>("PRODUCTNAME")),
                    }).ToList();
                    
                    List<JobqueueByTypeDbModel> lsPrivilegedJobqueue = new List<JobqueueByTypeDbModel>();

                    //check privilege ECTDXPress
                    var lsPrivilegeECTD = CheckPrivilegeApplicationECTDXPress<JobqueueByTypeDbModel>(lsJobqueueByType);
                    if (lsPrivilegeECTD.Any())
                    {
                        lsPrivilegedJobqueue.AddRange(lsPrivilegeECTD);
                    }
                    
                    // Publishing rows are filtered separately, through privileges on each
                    // referenced publication.
                    var lsJobqueuePub = lsJobqueueByType.Where(x => x.ProductName == Publishing).ToList();
                    if (lsJobqueuePub.Any())
                    {
                        // Only positive keys are checked, and each one only once, because every
                        // check loads a whole publication. Rows whose key is 0 or below can never
                        // match the granted list, so they are dropped.
                        var lsGrantedAppKey = lsJobqueuePub
                            .Where(x => x.ApplicationKey > 0)
                            .Select(x => x.ApplicationKey)
                            .Distinct()
                            .ToList();
                        
                        var lsGrantedPub = CheckPrivilegePublicationApp(lsGrantedAppKey);
                        // When no publication is granted, no Publishing rows are added.
                        if (lsGrantedPub.Count > 0)
                        {
                            lsJobqueuePub = lsJobqueuePub.Where(x => lsGrantedPub.Contains(x.ApplicationKey)).ToList();
                            lsPrivilegedJobqueue.AddRange(lsJobqueuePub);
                        }
                    }

                    if (lsPrivilegedJobqueue.Any())
                    {
                        // Every enum value except Undefined and Tracking is visited in ascending
                        // numeric order, so the result order before the final sort follows the
                        // enum values.
                        var jobTypesList = Enum.GetValues(typeof(JobQueueType)).Cast<JobQueueType>().Where(x => x != JobQueueType.Undefined && x != JobQueueType.Tracking).OrderBy(x => x).ToList();
                        foreach (var jobType in jobTypesList)
                        {
                            int totalTime = 0;
                            int jobCount = 0;
                            var id = (int)jobType;
                            
                            // Scans the whole filtered list for each job type; the cost is job
                            // types times rows.
                            foreach (var queueJob in lsPrivilegedJobqueue)
                            {
                                if (queueJob.JobType == id)
                                {
                                    totalTime += queueJob.TotalSecond;
                                    jobCount += 1;
                                }
                            }
                            
                            // Job types with no rows, or whose rows add up to 0 seconds, are left
                            // out, which also keeps jobCount from being zero in the division.
                            if (totalTime > 0)
                            {
                                
                                // Total is an integer average: for example, two jobs of 10 and 15
                                // seconds give 25 / 2 = 12.
                                result.Add(new JobqueueByTypeViewModel
                                {
                                    JobTypeId = (int)jobType,
                                    JobType = FormatJobTypeName(jobType),
                                    Total = totalTime / jobCount,                                    
                                });
                            }
                        
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetTimeProcessJobQueueByJobType), ex);
                throw ex;
            }
            
            // Sorts descending by average seconds, so the slowest job type comes first.
            return result.OrderByDescending(x => x.Total).ToList();

        }

        /// <summary>
        /// Gives display names for the listed types; any other value falls back to its enum member
        /// name.
        /// </summary>
        public string FormatJobTypeName(JobQueueType jobType)
        {
            switch (jobType)
            {
                case JobQueueType.RenditionPDF:
                    return "PDF Rendition";
                case JobQueueType.RenditionTable:
                    return  "Table Generation";
                case JobQueueType.LeafCompile:
                    return  "Leaf Compile";
                case JobQueueType.ValidationStandalone:
                    return  "Validation Standalone";
                case JobQueueType.ValidationViewer:
                    return "Validation Viewer";
                case JobQueueType.SectionValidate:
                    return "Section Validate";
                case JobQueueType.AutoBuildingSubmission:
                    return "Auto Building Submission";
                default:
                    return jobType.ToString();
            }
        }
        
        /// <summary>
        /// Collects the job type ids of each product whose license value is 0. When both products
        /// are licensed the list is empty, and when neither is, both id sets are added.
        /// </summary>
        private List<int> GetLicenseInvalidJobTypes()
        {
            List<int> jobTypes = new List<int>();
            
            // A product missing from LicenseInfo reads as 0.
            AdminLicenseFunc().LicenseInfo.TryGetValue(Ectdxpress, out int eCTDLicense);
            // Each call to AdminLicenseFunc invokes the factory again.
            AdminLicenseFunc().LicenseInfo.TryGetValue("VELVOVOPublisher", out int publishingLicense);
            if (eCTDLicense == 0)
            {
                jobTypes.AddRange(new List<int>{1,4,2,8,11,3,12});
            }
            if(publishingLicense == 0)
            {
                jobTypes.AddRange(new List<int>{5,6,13,7});
            }

            return jobTypes;
        }

        /// <summary>
        /// Reads ApplicationKey and ProductName by reflection, so T must expose both properties.
        /// For example, with granted keys {10} and rows (10, eCTDXPress), (20, eCTDXPress), (0,
        /// eCTDXPress) and (5, Viewer), the result holds the 10 row, the 5 Viewer row and the 0
        /// row, and drops the 20 row.
        /// </summary>
        private List<T> CheckPrivilegeApplicationECTDXPress<T>(List<T> lsObject) where T : class
        {
            List<T> result = new List<T>();
            var lsAppKeysWithPrivilege = GetApplicationKeysWithPrivilegeCurrentUser();
            // A user with no granted application gets nothing, not even Viewer rows or keyless
            // eCTDXPress rows.
            if (lsAppKeysWithPrivilege.Count == 0)
            {
                return result;
            }

            result = lsObject.Where(x => lsAppKeysWithPrivilege.Contains(Convert.ToInt64(PropertyStringValueGetter<T>("ApplicationKey", x))) && PropertyStringValueGetter<T>("ProductName", x) == Ectdxpress).ToList();

            if (result.Count > 0)
            {
                // Viewer rows are taken whatever their application key, but only when at least one
                // eCTDXPress row matched.
                var lsViewerBelongApp = lsObject.Where(x => PropertyStringValueGetter<T>("ProductName", x) == Viewer).ToList();
                result.AddRange(lsViewerBelongApp);
            }
                    
            // eCTDXPress rows with key 0 are added for any user who has at least one granted
            // application.
            var lsAppKeyNotExist = lsObject.Where(x => Convert.ToInt64(PropertyStringValueGetter<T>("ApplicationKey", x)) == 0 && PropertyStringValueGetter<T>("ProductName", x).ToString() == Ectdxpress)
                .ToList();
            if (lsAppKeyNotExist.Count > 0)
            {
                result.AddRange(lsAppKeyNotExist);
            }
            return result;
        }
        
        /// <summary>
        /// Returns the keys, in input order, of the publications on which the logged-in user holds
        /// view, cancel-own or cancel-all task privileges.
        /// </summary>
        private List<long> CheckPrivilegePublicationApp(List<long> publicationKeys)
        {
            List<long> lsGrantedKey = new List<long>();
            DataSet dsPriv = null;

            var ectdProduct = GetProductsService().GetProductByName(Enum.GetName(typeof(TrsProducts), TrsProducts.Publishing));
            // The granted-object dataset for the Publishing product is loaded once and reused for
            // every publication below.
            dsPriv = GetGrantedService().GetGrantedObjectDataSet(ServiceHelper.LoginService.User, true, ectdProduct.ID,
                new ObjectType[]
                {
                    ObjectType.tmsPubType,
                    ObjectType.tmsPublication,
                });
            
            foreach (var pubkey in publicationKeys)
            {
                System.Data.DataSet dsObj = DBPublicationRepository.LoadPublication(pubkey);
                // Keys whose publication dataset is null or has no tables are skipped, as are
                // publications that fail to open.
                if (dsObj?.Tables.Count > 0)
                {
                    IPublication publication = CreatePublicationFactory().Open(dsObj, ServiceHelper.LoginService.User);
                
                    if (publication != null)
                    {
                        // Privileges are resolved only for the user's own ID, without combining
                        // them with group privileges.
                        var usrPriv = GetPublicationUserPrivilege(dsPriv, publication.ID, publication.PublicationType.ID, 
                            publication.PublicationType.Product.ID, publication.PublicationType.Product.Category.ID, ServiceHelper.LoginService.User.ID);
                        if (usrPriv != null)
                        {
                            if (usrPriv.GetPrivilege(AccessPrivileges.taskView) ||
                                usrPriv.GetPrivilege(AccessPrivileges.tmsCancelOwnTasks) ||
                                usrPriv.GetPrivilege(AccessPrivileges.tmsCancelAllTasks))
                            {
                                lsGrantedKey.Add(pubkey);
                            }
                        }
                    }
                }
            }

            return lsGrantedKey;
        }
     
        /// <summary>
        /// Looks up privileges from the most specific scope to the least: publication, publication
        /// type, product, category, then key 0 as the default. A non-positive key skips its step,
        /// and the first non-null result wins. The first lookup uses the publication object type;
        /// every later lookup uses the publication-type object type.
        /// </summary>
        public virtual IPrivileges GetPublicationUserPrivilege(DataSet dsPriv, long publicationkey, long pubtypekey, long productkey, long categorykey, long secu)
        {
            IPrivileges pv = null;
            if (publicationkey > 0L)
            {
                pv = GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPublication), publicationkey,
                    secu);
                if (pv != null)
                    return pv;
            }

            if (pubtypekey > 0L)
            {
                pv = GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPubType), pubtypekey, secu);
                if (pv != null)
                    return pv;
            }

            if (productkey > 0L)
            {
                pv = GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPubType), productkey, secu);
                if (pv != null)
                    return pv;
            }

            if (categorykey > 0L)
            {
                pv = GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPubType), categorykey, secu);
                if (pv != null)
                    return pv;
            }

            return GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPubType), 0, secu);
        }

        /// <summary>
        /// Passes -1 for any scope missing from the publication chain, which
        /// GetPublicationUserPrivilege then skips because only positive keys are looked up. A null
        /// publication yields null.
        /// </summary>
        public virtual IPrivileges GetPrivileges(DataSet dsPriv, IPublication pub)
        {
            IPrivileges privileges = null;
            IUser user = ServiceHelper.LoginService.User;
            if (pub != null)
            {
                if (pub.PublicationType != null)
                {
                    if (pub.PublicationType.Product != null)
                    {
                        if (pub.PublicationType.Product.Category != null)
                            privileges = this.GetCombinedPublicationUserPrivilege(dsPriv, pub.ID, pub.PublicationType.ID, pub.PublicationType.Product.ID, pub.PublicationType.Product.Category.ID, user);
                        else
                            privileges = this.GetCombinedPublicationUserPrivilege(dsPriv, pub.ID, pub.PublicationType.ID, pub.PublicationType.Product.ID, -1L, user);
                    }
                    else
                        privileges = this.GetCombinedPublicationUserPrivilege(dsPriv, pub.ID, pub.PublicationType.ID, -1L, -1L, user);
                }
                else
                    privileges = this.GetCombinedPublicationUserPrivilege(dsPriv, pub.ID, -1L, -1L, -1L, user);
            }
            return privileges;
        }

        /// <summary>
        /// Starts from the security object's own privileges. For a user, it merges in the
        /// privileges of each related group, replacing a null on either side with privileges loaded
        /// for key 0 before combining. For a non-user, or a user with no groups, the uncombined
        /// result is returned and may be null.
        /// </summary>
        public virtual IPrivileges GetCombinedPublicationUserPrivilege(DataSet dsPriv, long publicationkey,
            long pubtypekey, long productkey, long categorykey, ISecurityObject secu)
        {
            IPrivileges privileges = this.GetPublicationUserPrivilege(dsPriv, publicationkey, pubtypekey, productkey, categorykey, secu.ID);
            Privileges privileges1 = new Privileges();
            if (secu is IUser)
            {
                foreach (IGroup relation in ((IUser) secu).GetRelations(true))
                {
                    IPrivileges pv = this.GetPublicationUserPrivilege(dsPriv, publicationkey, pubtypekey, productkey, categorykey, relation.ID);
                    privileges = privileges1.CombinePrivilege(typeof (AccessPrivileges), privileges != null ? privileges : privileges1.LoadPrivileges(typeof (AccessPrivileges), 0L), pv != null ? pv : privileges1.LoadPrivileges(typeof (AccessPrivileges), 0L));
                }
            }

            return privileges;
        }
        
        /// <summary>
        /// Returns the distinct application keys from the first table of the user's
        /// granted-application dataset, or an empty list when that dataset is null or has no
        /// tables.
        /// </summary>
        private List<long> GetApplicationKeysWithPrivilegeCurrentUser()
        {
            DataSet dataSet = EctdApplication.GetGrantedApplicationDataSet(ServiceHelper.LoginService.User, false, true, null);

            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return new List<long>();
            }
            return dataSet.Tables[0].AsEnumerable()
                .Select(x => Convert.ToInt64(x.Field<object>("ApplicationKey")))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Reads a property by name and returns it as text. Only string, int, long and object
        /// property types are handled; a missing property or any other type gives an empty string.
        /// A getter delegate is built on every call, so repeated use inside LINQ filters reflects
        /// once per row.
        /// </summary>
        public string PropertyStringValueGetter<T>(string propertyName, T obj)
        {
            PropertyInfo prop = typeof(T).GetProperty(propertyName);

            if (prop != null)
            {
                if (prop.PropertyType == typeof(string))
                {
                    Func<T, string> get = (Func<T, string>)Delegate.CreateDelegate(typeof(Func<T, string>), prop.GetGetMethod());
                    return get(obj);
                }
                else if (prop.PropertyType == typeof(int))
                {
                    Func<T, int> get = (Func<T, int>)Delegate.CreateDelegate(typeof(Func<T, int>), prop.GetGetMethod());
                    return get(obj).ToString();
                }
                else if (prop.PropertyType == typeof(long))
                {
                    Func<T, long> get = (Func<T, long>)Delegate.CreateDelegate(typeof(Func<T, long>), prop.GetGetMethod());
                    return get(obj).ToString();
                }
                else if (prop.PropertyType == typeof(object))
                {
                    Func<T, object> get = (Func<T, object>)Delegate.CreateDelegate(typeof(Func<T, object>), prop.GetGetMethod());
                    return get(obj).ToString();
                } 

            }

            return string.Empty;
        }
    }
}
