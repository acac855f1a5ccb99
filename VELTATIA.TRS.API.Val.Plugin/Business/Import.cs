/*
 * Backs an import screen that browses a document management system. EndPointName finds the first
 * driver whose name contains DMSNAME and resolves its service endpoint. GetVolumns and
 * GetDmsRepository use that endpoint to pick a repository from the service helper's meta
 * repository. The volume and RIM application lists feed GetListSubmssionsByRimApplication, which
 * keeps successfully imported submissions and attaches region choices to each one through
 * GetRegionalInfoList. ServiceHelper and EndPointName are resolved lazily and cached on the
 * instance, so the first property read triggers the lookups.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.Job.Logic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Val.Plugin.Business
{
    public class Import : BaseValLogic
    {
        private const string SendEmailSettingsKey = "SendEmailNotification.Settings";
        IServiceHelper _serviceHelper;
        string _endPointName;
        const string DMSNAME = "Tortenex";
        [global::Unity.Dependency]
        public Func<IJobOptions> CreateJobOptions { get; set; }

        [global::Unity.Dependency]
        public Func<RegionLogic> RegionLogic { get; set; }

        [global::Unity.Dependency]
        public Func<ClusterSelectionPresenter> CreateClusterSelectionPresenter { get; set; }

        [global::Unity.Dependency]
        public Func<JobQueue> CreateJobQueue { get; set; }

        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { set; get; }

        public IServiceHelper ServiceHelper
        {
            get
            {
                // The helper is cached only once the factory returns it; if no factory is
                // injected, this returns null on every call.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.API.Core.Business.TortenexQuery> TortenexLogic { get; set; }
        [global::Unity.Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }
        [global::Unity.Dependency]
        public Func<IPropertyService> GetPropertyService { set; get; }
        public async System.Threading.Tasks.Task<object> GetVolumns()
        {
            if (string.IsNullOrEmpty(EndPointName))
            {
                // An empty endpoint means no matching driver was found, so the caller gets an
                // empty list instead of a repository lookup.
                return await System.Threading.Tasks.Task.FromResult(new List<VELTATIA.TRS.WCF.DMS.Domain.DmsVolume>());
            }
            return await System.Threading.Tasks.Task.FromResult((ServiceHelper.GetDmsMetaRepository().RepositoryPropertieses[EndPointName] as VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsRepository).Volumes.ToArray());
        }
        protected VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsRepository GetDmsRepository()
        {
            return ServiceHelper.GetDmsMetaRepository().RepositoryPropertieses[EndPointName] as VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsRepository;
        }
        protected string EndPointName
        {
            get
            {
                // string.Empty is cached as well as a real endpoint, so the driver search runs at
                // most once per instance, even when it finds nothing.
                if (_endPointName == null)
                {
                    // Contains is a case-sensitive substring match, and FirstOrDefault takes the
                    // first matching name in the order the manager returns them.
                    var driverName = ServiceHelper.DmsManager.GetDriverNameList().FirstOrDefault(x => x.Contains(DMSNAME));
                    if (!string.IsNullOrEmpty(driverName))
                        _endPointName = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                    else
                        _endPointName = string.Empty;
                }
                return _endPointName;
            }
        }

        public async System.Threading.Tasks.Task<List<string>> GetRimApplicationByVolumn(string endpoint, string name)
        {
            List<string> rimapplication = new List<string>();

            try
            {
                using (var dt = await this.TortenexLogic().GetListRimApplicationByVolumn(endpoint, name))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Convert.ToString turns a DBNull cell into an empty string, so a row with
                        // a null name still adds an entry.
                        rimapplication.Add(Convert.ToString(dr["name__v"]));
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller gets the names collected before
                // the failure, possibly none.
                Log.Error(nameof(GetRimApplicationByVolumn), e);
            }
            return await System.Threading.Tasks.Task.FromResult(rimapplication);
        }

        public async System.Threading.Tasks.Task<List<object>> GetListSubmssionsByRimApplication(string seletedVolumn, string selectdRimApplication, string endpoint)
        {
            //having to iterate 2 list of string to create one object which is used in JS
            List<object> listSubmssions = new List<object>();
            try
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsVolume dmsVolume = this.TortenexLogic().GetDmsVolumeAsync(endpoint, seletedVolumn);
                var dt = TortenexLogic().GetListSubmssionsByRimApplication(seletedVolumn, selectdRimApplication, endpoint, dmsVolume);
                foreach (DataRow dr in dt.Rows)
                {
                    // Only rows whose archive status is exactly IMPORT_SUCCEEDED are offered; the
                    // match is case-sensitive.
                    if (Convert.ToString(dr["archive_status__v"]).Equals("IMPORT_SUCCEEDED"))
                    {
                        int number;
                        var subNumber = string.Empty;
                        var v_subNumber = Convert.ToString(dr["name__v"]);
                        // A numeric name is zero-padded to four digits, for example "12" becomes
                        // "0012". A name that does not parse, such as "A1", leaves subver empty
                        // while subNumber keeps the raw text.
                        if (!string.IsNullOrEmpty(v_subNumber) && Int32.TryParse(v_subNumber, out number))
                            subNumber = number.ToString("0000");
                        var id = Convert.ToString(dr["id"]);
                        // Each kept row makes its own repository round trip. Each region is
                        // reduced to its dictionary key and the second tuple item.
                        var regionslist = this.GetRegionalInfoList(id, dmsVolume.Name).Select(r => new { id = r.Key, text = r.Value.Item2 });
                        listSubmssions.Add(new { id = id, subNumber = v_subNumber, subver = subNumber, regions = regionslist  });
                    }
                }
            }
            catch (Exception e)
            {
                // As with the RIM list, a failure returns only the submissions added before the
                // exception.
                Log.Error(nameof(GetListSubmssionsByRimApplication), e);
            }
            return await System.Threading.Tasks.Task.FromResult(listSubmssions);
        }

        private Dictionary<string, Tuple<string, string, string, bool>> GetRegionalInfoList(string submissionID, string volumn, IJobOptions jobOptions = null)
        {
            var dmsRepository = this.GetDmsRepository();
            Dictionary<string, string> regionalOptions = new Dictionary<string, string>();
            regionalOptions["Volume"] = volumn;
            regionalOptions["SubmissionID"] = submissionID;
            // The repository batch task returns a loosely typed result. Each value is read with an
            // "as string" cast, so a non-string value becomes null rather than throwing.
            IDictionary<string, object> resultInfo = dmsRepository.PerformBatchTask("GetSubmissionInfo", regionalOptions);
            string regionValue = resultInfo["RegionName"] as string;
            string regionalPath = resultInfo["RegionalPath"] as string;
            string regionalDtdVersion = resultInfo["RegionalDtdVersion"] as string;
            string regionalDtdChecksum = resultInfo["RegionalDtdChecksum"] as string;

            Dictionary<string, Tuple<string, string, string, bool>> regionalInfoList = RegionLogic().GetRegionalInformation2(
                regionalPath, regionValue, regionalDtdVersion, regionalDtdChecksum);
            // Job options are filled only when the caller passes them and at least one region was
            // found.
            if (regionalInfoList.Any() && jobOptions != null)
            {
                // Region comes from the first dictionary entry in enumeration order. The DTD
                // version comes from the first entry whose fourth item is true, or null if there
                // is none.
                jobOptions.Region = regionalInfoList.FirstOrDefault().Value.Item1;
                jobOptions.RegionalDtdVersion = regionalInfoList.Values.FirstOrDefault(i => i.Item4)?.Item2;
            }

            return regionalInfoList;
        }

        /// <summary>
        /// The logger is named after the declaring type and is shared by all instances.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
