/*
 * Runs queries against a document management volume reached through the first driver whose name
 * contains DMSNAME, and returns the rows as DataTables or as a projected sequence. Most methods
 * follow the same path. They resolve the named volume through the meta repository from
 * ServiceHelper and return null when it is missing. They then get the driver's repository through
 * GetDmsRepository and pass it a query string. GetDmsRepository depends on EndPointName, which is
 * looked up once and cached for the object's lifetime. Exceptions are logged and swallowed, so
 * callers receive whatever result value held before the failure.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    public class TortenexQuery : IDisposable
    {
        #region unity instance

        /// <summary>
        /// Null means the endpoint has not been resolved yet. An empty string means no matching
        /// driver was found, and that result is cached too, so the lookup is never retried.
        /// </summary>
        private string _endPointName = null;
        /// <summary>
        /// Matched with a case-sensitive substring test against driver names, not an exact name.
        /// </summary>
        private const string DMSNAME = "Tortenex";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by Unity property injection. ServiceHelper calls this factory at most once per
        /// instance.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        private IServiceHelper _serviceHelper = null;
        public IServiceHelper ServiceHelper
        {
            get
            {
                // The helper is created lazily and kept. If the factory was never injected, this
                // returns null and every method that dereferences ServiceHelper throws
                // NullReferenceException.
                if (this._serviceHelper == null && this.GetServiceHelper != null)
                {
                    this._serviceHelper = this.GetServiceHelper();
                }

                return this._serviceHelper;
            }
        }
        
        [Dependency]
        
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        #endregion

        #region Functions

        public IDmsRepository GetDmsRepository()
        {
            // The repository is found by endpoint name among the meta repository's entries. The
            // `as` cast yields null when the entry is not an IDmsRepository.
            return this.ServiceHelper.GetDmsMetaRepository().RepositoryPropertieses[EndPointName] as IDmsRepository;
        }

        protected string EndPointName
        {
            get
            {
                if (this._endPointName == null)
                {
                    // FirstOrDefault takes the first driver in list order whose name contains
                    // DMSNAME. For example, with drivers "File System" and "Tortenex Vault",
                    // "Tortenex Vault" is chosen.
                    string dmsDriverName = this.ServiceHelper.DmsManager.GetDriverNameList().FirstOrDefault(x => x.Contains(DMSNAME));
                    if (!String.IsNullOrEmpty(dmsDriverName))
                    {
                        this._endPointName = this.ServiceHelper.DmsManager
                            .GetDriverServiceEndpoint(dmsDriverName);
                    }
                    else
                    {
                        // Cached as empty, so GetDmsRepository then looks up the repository under
                        // an empty key.
                        this._endPointName = string.Empty;
                    }
                }

                return this._endPointName;
            }
        }
        
        
        //Get RIM applicatoin list
        public async Task<DataTable> GetListRimApplicationByVolumn(string endpoint, string name)
        {
            // Starts as an empty table, so an exception returns an empty table. A missing volume
            // or a failed login instead returns null, which lets callers tell these cases apart.
            DataTable rimapplication = new DataTable();
            try
            {
                DmsVolume volume;
                using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
                {
                    volume = repo.GetVolume(endpoint, name);
                    if (volume == null)
                    {
                        return await Task.FromResult<DataTable>(null);
                    }

                    // Only this method runs the driver login procedure before querying. The other
                    // query methods assume the session already exists.
                    bool status = this.ServiceHelper.DmsManager.LoginProcedure(volume, null);
                    if (!status)
                    {
                        return await Task.FromResult<DataTable>(null);
                    }
                }

                // The volume fetched in the previous block is still used after that meta
                // repository has been disposed.
                using (var repository = this.GetDmsRepository() as IDmsRepository)
                {
                    string sbQuery = "select name__v from application__v where status__v = 'active__v' order by name__v";
                    rimapplication = repository.ExecuteQuery(volume, sbQuery);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetListRimApplicationByVolumn", ex);
            }
            // Task.FromResult only wraps the result. All the work above runs synchronously on the
            // caller's thread.
            return await Task.FromResult<DataTable>(rimapplication);
        }
        
        //Get Tortenex Volumn
        public DmsVolume GetDmsVolumeAsync(string endpoint, string seletedVolumn)
        {
            // Synchronous despite its name. It returns null when no volume matches, and exceptions
            // propagate because there is no try block.
            DmsVolume dmsVolume = null;
            using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
            {
                dmsVolume = repo.GetVolume(endpoint, seletedVolumn);
            }
            return dmsVolume;
        }
        
        /// <summary>
        /// The caller must pass an already resolved volume, for example from GetDmsVolumeAsync. The
        /// result starts as null, so an exception returns null rather than an empty table.
        /// </summary>
        public DataTable GetListSubmssionsByRimApplication(string seletedVolumn, string selectdRimApplication, string endpoint, DmsVolume dmsVolume)
        {
            DataTable rimsubmission = null;
            try
            {
                using (var repository = this.GetDmsRepository() as IDmsRepository)
                {
                    string sbQuery = string.Empty;
                    // Single quotes are doubled to keep the name inside the string literal. For
                    // example, O'Neil becomes 'O''Neil'.
                    sbQuery = "SELECT name__v, archive_status__v,id FROM  submission__v WHERE application__vr.name__v = '"
                          + selectdRimApplication.Replace("'", "''") + "' and status__v = 'active__v' order by name__v";
                    rimsubmission = repository.ExecuteQuery(dmsVolume, sbQuery);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetListSubmssionsByRimApplication", ex);
            }
            return rimsubmission;
        }
        
        /// <summary>
        /// Same flow as GetListRimApplicationByVolumn but without the login step. It returns region
        /// name, application type name and id alongside each active application name.
        /// </summary>
        public async Task<DataTable> GetRimApplicationsInforByVolumn(string endpoint, string volumeName)
        {
            DataTable rimapplications = new DataTable();
            try
            {
                DmsVolume volume;
                using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
                {
                    volume = repo.GetVolume(endpoint, volumeName);
                    if (volume == null)
                    {
                        return await Task.FromResult<DataTable>(null);
                    }
                }

                using (var repository = this.GetDmsRepository() as IDmsRepository)
                {
                    string sbQuery = "select name__v,region__vr.name__v,application_type__rimr.name__v, id from application__v where status__v = 'active__v' order by name__v";
                    rimapplications = repository.ExecuteQuery(volume, sbQuery);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRimApplicationsInforByVolumn", ex);
            }
            return await Task.FromResult<DataTable>(rimapplications);
        }

        public async Task<DataTable> GetRimApplicationsInforByVolumnAndAppName(string endpoint, string volumeName, string appName)
        {
            DataTable rimapplications = new DataTable();
            try
            {
                DmsVolume volume;
                // Any blank argument returns an empty table, while an unknown volume returns null.
                if (string.IsNullOrEmpty(endpoint) || string.IsNullOrEmpty(volumeName) || string.IsNullOrEmpty(appName))
                {
                    return await Task.FromResult<DataTable>(rimapplications);
                }
                using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
                {
                    volume = repo.GetVolume(endpoint, volumeName);
                    if (volume == null)
                    {
                        return await Task.FromResult<DataTable>(null);
                    }
                }

                using (var repository = this.GetDmsRepository() as IDmsRepository)
                {
                    // Builds a prefix match. For example, appName "AB'C" becomes name__v like
                    // 'AB''C%'.
                    string appFilter = !string.IsNullOrEmpty(appName) ? $"name__v like '{appName.Replace("'", "''")}%'" : "1 = 1";

                    string sbQuery =
                    $@"SELECT
                                            name__v,
                                            region__vr.name__v,
                                            application_type__rimr.name__v,
                                            id
                                        FROM application__v
                                        WHERE status__v = 'active__v' AND {appFilter}
                                        ORDER BY name__v";
                    // Trim strips the leading newline and trailing indentation of the verbatim
                    // string before it is sent.
                    rimapplications = repository.ExecuteQuery(volume, sbQuery.Trim());
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRimApplicationsInforByVolumn", ex);
            }
            return await Task.FromResult<DataTable>(rimapplications);
        }
        
        /// <summary>
        /// Returns submission type and archive status for submissions whose application name
        /// matches exactly, active only, ordered by name.
        /// </summary>
        public async Task<DataTable> GetRimSubmissionByRIMApplicationName(string endPoint, string volumeName, string applicationName)
        {
            DataTable rimsubmission = new DataTable();
            try
            {
                DmsVolume volume;
                using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
                {
                    volume = repo.GetVolume(endPoint, volumeName);
                    if (volume == null)
                    {
                        return await Task.FromResult<DataTable>(null);
                    }
                }

                using (var repository = this.GetDmsRepository() as IDmsRepository)
                {
                    string sbQuery = 
                    "SELECT name__v,submission_type__rimr.name__v,  archive_status__v FROM  submission__v WHERE application__vr.name__v = '"
                        + applicationName.Replace("'", "''") + "' and status__v = 'active__v' order by name__v";
                    rimsubmission = repository.ExecuteQuery(volume, sbQuery);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRimSubmissionByRIMApplicationName", ex);
            }
            return await Task.FromResult<DataTable>(rimsubmission);
        }
        
        /// <summary>
        /// The caller supplies the complete query text, which is passed to the repository
        /// unchanged.
        /// </summary>
        public async Task<DataTable> GetTortenexInforByQuery(string endPoint, string volumeName, string query)
        {
            DataTable dtResult = new DataTable();
            try
            {
                DmsVolume volume;
                using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
                {
                    volume = repo.GetVolume(endPoint, volumeName);
                    if (volume == null)
                    {
                        return await Task.FromResult<DataTable>(null);
                    }
                }

                using (var repository = this.GetDmsRepository() as IDmsRepository)
                {
                    dtResult = repository.ExecuteQuery(volume, query);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetTortenexInforByQuery", ex);
            }

            return await Task.FromResult<DataTable>(dtResult);
        }

        /// <summary>
        /// Resolves the volume by name through the driver repository itself, with no endpoint
        /// argument. The query selects active top-level content plans (hierarchy level 0) whose
        /// submission is in the ready-for-submission state.
        /// </summary>
        public object GetAllContentPlansWithReadyForSubmission(string volumeName)
        {
            try
            {
                using (var repository = this.GetDmsRepository() as IDmsRepository)
                {
                    DmsVolume volume = repository.GetVolume(volumeName);
                    if (volume == null)
                    {
                        return null;
                    }

                    string sbQuery = @"SELECT id,name__v,hierarchy_path__v,application__rimr.name__v,submission__rimr.name__v 
from edl__v 
where status__v = 'active__v' and 
hierarchy_level__v = 0 and 
submission__rimr.state__v = 'ready_for_submission_state__c' order by name__v";

                    DataTable dtResult = repository.ExecuteQuery(volume, sbQuery);

                    // The Select is lazy, so rows are read only when the caller enumerates the
                    // returned object. Any exception raised then, such as a missing column key,
                    // surfaces in the caller outside this try block. Null cells appear as DBNull
                    // values.
                    var contentPlanNameQuery = dtResult.Rows.OfType<DataRow>().Select(row => new
                    {
                        ApplicationSubmission = row["application__rimr.name__v"],
                        Submission = row["submission__rimr.name__v"],
                        Name = row["name__v"],
                        Path = row["hierarchy_path__v"]
                    });

                    return contentPlanNameQuery;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetTortenexInforByQuery", ex);
            }
            return null;
        }

        /// <summary>
        /// Holds no resources of its own. Repositories are created and disposed within each call.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
