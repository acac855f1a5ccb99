using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Archiving of eCTD sequences: queues the archive (export) job and answers the archive dialog's
    /// questions about the target DMS, the index.xml to archive from, and the Tortenex (RIM) volume
    /// whose applications and submissions an archive can be filed under.
    /// </summary>
    public class Archive : BaseLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string TortenexDriver = "Tortenex";
        private const string IndexXmlName = "index.xml";

        [Dependency]
        public Func<IJobOptions> CreateJobOptions { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Job.Logic.JobQueue> CreateJobQueue { get; set; }

        [Dependency]
        public Func<TortenexQuery> GetTortenexQuery { get; set; }

        #region Job

        /// <summary>
        /// Queues an export job that archives the sequence to the target DMS folder.
        /// </summary>
        public void CreateJob(Models.JobQueue jobQueueOptions)
        {
            var options = CreateJobOptions();
            options.Property.SetValue("Job Type", "Export");
            options.DestinationApplicationName = jobQueueOptions.ApplicationName;
            options.DestinationSequenceNumber = jobQueueOptions.SequenceNumber;
            options.Description = jobQueueOptions.Description;
            options.IndexXml = jobQueueOptions.IndexXml;
            if (Enum.TryParse(jobQueueOptions.ArchiveType, true, out ArchiveType archiveType))
            {
                options.ArchiveType = archiveType;
            }
            options.TargetDmsDriver = jobQueueOptions.TargetDmsDriver;
            options.TargetDmsVolume = jobQueueOptions.TargetDmsVolume;
            options.TargetDirectory = jobQueueOptions.TargetDirectory;
            options.ApplyDocumentType = jobQueueOptions.ApplyDocumentType;
            options.TargetDocumentType = jobQueueOptions.TargetDocumentType;
            if (Enum.TryParse(jobQueueOptions.TargetVersion, true, out NextVersion targetVersion))
            {
                options.TargetVersion = targetVersion;
            }

            var jobQueue = CreateJobQueue();
            jobQueue.DataModel.JobStatus = (long)VELTATIA.TRS.Job.Interface.Enums.JobQueueStatus.Wait;
            jobQueue.DataModel.CreationDate = DateTime.MaxValue;
            jobQueue.DataModel.StartDate = DateTime.MaxValue;
            jobQueue.DataModel.EndDate = DateTime.MaxValue;
            jobQueue.DataModel.ItemKey = jobQueueOptions.ApplicationId;
            jobQueue.DataModel.SubItemKey = jobQueueOptions.SubmissionId;
            jobQueue.DataModel.Priority = (long)VELTATIA.TRS.Job.Interface.Enums.JobQueuePriority.Normal;
            jobQueue.DataModel.ServerName = string.Empty;
            jobQueue.DataModel.Parameter = string.Empty;
            jobQueue.Options = options;
            jobQueue.JobType = JobQueueType.Export;
            jobQueue.DataModel.UserName = ServiceHelper.LoginService.User.Name;
            jobQueue.DataModel.ItemName = options.DestinationApplicationName;
            jobQueue.DataModel.SubItemName = options.DestinationSequenceNumber.ToString("0000");
            jobQueue.InsertDb();

            ServiceHelper.AuditTrailService.Audit(new TrsHistory(jobQueue.ID, (int)JobEnums.Add, "AuditTrail.Job.Queued.3",
                Enum.GetName(typeof(JobQueueType), jobQueue.JobType), jobQueue.DataModel.ItemName, jobQueue.DataModel.SubItemName));
        }

        #endregion

        #region Target DMS

        /// <summary>
        /// Whether the user can log on to the DMS volume with the credentials the user keeps for it.
        /// </summary>
        public Task<bool> CheckVolumeLoggedIn(string repository, string volumeName)
        {
            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                var volume = repo.GetVolume(repository, volumeName);
                return Task.FromResult(volume != null && repo.LoggedOnUser != null && repo.VolumeTryLogin(repo.LoggedOnUser, volume, null) >= 0);
            }
        }

        /// <summary>
        /// The document types of the DMS volume, by name.
        /// </summary>
        public Task<List<string>> GetDocTypesByVolume(string repository, string volumeName)
        {
            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                var volume = repo.GetVolume(repository, volumeName);
                var types = volume == null ? new List<string>() : repo.VolumeGetDocumentTypes(volume).Select(type => type.Value).ToList();
                return Task.FromResult(types);
            }
        }

        /// <summary>
        /// The document type can be chosen when the target DMS supports and enables document types
        /// and the archive does not take the FirstDoc document type instead.
        /// </summary>
        public Task<bool> IsEnableDocumentTypeComboBox(bool isArchive, string repository, bool isFDChecked)
        {
            if (!isArchive || isFDChecked || string.IsNullOrEmpty(repository))
            {
                return Task.FromResult(false);
            }
            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                return Task.FromResult(repo.CanSupportDocumentType(repository) && repo.EnableDocumentType(repository));
            }
        }

        #endregion

        #region Index xml

        /// <summary>
        /// The message key (and argument) for an index.xml path that cannot be archived from; an
        /// empty key when it can. With the default location chosen no path is needed.
        /// </summary>
        public Task<KeyValuePair<string, string>> ValidateIndexXMLPath(string indexXml, bool rbDefaultSelected)
        {
            if (rbDefaultSelected)
            {
                return Task.FromResult(new KeyValuePair<string, string>(string.Empty, null));
            }
            if (string.IsNullOrWhiteSpace(indexXml))
            {
                return Task.FromResult(new KeyValuePair<string, string>("IndexXmlPath.Empty", null));
            }
            if (!string.Equals(Path.GetFileName(indexXml), IndexXmlName, StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(new KeyValuePair<string, string>("IndexXmlPath.NotIndexXml", indexXml));
            }
            if (!File.Exists(indexXml))
            {
                return Task.FromResult(new KeyValuePair<string, string>("IndexXmlPath.NotFound", indexXml));
            }
            return Task.FromResult(new KeyValuePair<string, string>(string.Empty, null));
        }

        /// <summary>
        /// As ValidateIndexXMLPath for a chosen index.xml; an archive to Tortenex needs one.
        /// </summary>
        public Task<KeyValuePair<string, string>> IsSelectedIndexXML(string indexXml, bool isTortenex, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(indexXml))
            {
                return Task.FromResult(isTortenex
                    ? new KeyValuePair<string, string>("IndexXmlPath.Empty", null)
                    : new KeyValuePair<string, string>(string.Empty, null));
            }
            return ValidateIndexXMLPath(indexXml, false);
        }

        /// <summary>
        /// The ICH DTD version an index.xml declares (the dtd-version of its root element); empty
        /// when it declares none.
        /// </summary>
        public Task<string> GetIchDtdVersionByIndexXml(string indexXmlPath)
        {
            var document = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(indexXmlPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                document.Load(reader);
            }
            return Task.FromResult(document.DocumentElement?.GetAttribute("dtd-version") ?? string.Empty);
        }

        #endregion

        #region Tortenex (RIM)

        /// <summary>
        /// The volumes of the Tortenex DMS: its endpoint and each volume's name.
        /// </summary>
        public Task<List<object>> GetTortenexVolumns()
        {
            var result = new List<object>();
            var driver = ServiceHelper.DmsManager.GetDriverNameList().FirstOrDefault(name => name.Contains(TortenexDriver));
            if (driver == null)
            {
                return Task.FromResult(result);
            }
            var endpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driver);
            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                result.AddRange(repo.Volumes(endpoint).Select(volume => (object)new { EndPoint = endpoint, VolumeName = volume.Name }));
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// The RIM applications of the volume, or the one named.
        /// </summary>
        public async Task<DataTable> GetRimApplicationsInforByVolume(string endPoint, string volumeName, string applicationName, CancellationToken cancelToken)
        {
            using (var tortenex = GetTortenexQuery())
            {
                return string.IsNullOrEmpty(applicationName)
                    ? await tortenex.GetRimApplicationsInforByVolumn(endPoint, volumeName)
                    : await tortenex.GetRimApplicationsInforByVolumnAndAppName(endPoint, volumeName, applicationName);
            }
        }

        public async Task<DataTable> GetRimSubmissionByRimApplicationName(string endPoint, string volumeName, string applicationName, CancellationToken cancelToken)
        {
            using (var tortenex = GetTortenexQuery())
            {
                return await tortenex.GetRimSubmissionByRIMApplicationName(endPoint, volumeName, applicationName);
            }
        }

        public async Task<DataTable> GetTortenexInfoByQuery(string endPoint, string volumeName, string query, CancellationToken cancelToken)
        {
            using (var tortenex = GetTortenexQuery())
            {
                return await tortenex.GetTortenexInforByQuery(endPoint, volumeName, query);
            }
        }

        /// <summary>
        /// Creates a RIM application from its fields (JSON); whether it was created and its id.
        /// </summary>
        public Task<Tuple<bool, string>> CreateRimApplication(string appInfo, string endPoint, string volumeName)
        {
            return Task.FromResult(CreateRimObject("CreateRimApplication", appInfo, endPoint, volumeName));
        }

        /// <summary>
        /// Creates a RIM submission from its fields (JSON); whether it was created and its id.
        /// </summary>
        public Task<Tuple<bool, string>> CreateRimSubmission(string subInfo, string endPoint, string volumeName)
        {
            return Task.FromResult(CreateRimObject("CreateRimSubmission", subInfo, endPoint, volumeName));
        }

        /// <summary>
        /// The fields of the Tortenex form of the given type, as the volume defines them.
        /// </summary>
        public Task<object> GetDynamicFormFields(string volumeName, string formType)
        {
            using (var tortenex = GetTortenexQuery())
            using (var repository = tortenex.GetDmsRepository())
            {
                var result = repository.PerformBatchTask("GetDynamicFormFields", new Dictionary<string, string>
                {
                    ["volumeName"] = volumeName,
                    ["formType"] = formType
                });
                return Task.FromResult<object>(result);
            }
        }

        /// <summary>
        /// The values a query returns from the volume: a VQL query runs as a query, anything else as
        /// the named object lookup of the driver.
        /// </summary>
        public Task<object> GetObjectValueByQuery(string volumeName, string isVQL, string query, CancellationToken cancelToken)
        {
            using (var tortenex = GetTortenexQuery())
            using (var repository = tortenex.GetDmsRepository())
            {
                var volume = repository.GetVolume(volumeName);
                if (volume == null)
                {
                    return Task.FromResult<object>(null);
                }
                if (bool.TryParse(isVQL, out bool vql) && vql)
                {
                    return Task.FromResult<object>(repository.ExecuteQuery(volume, query));
                }
                return Task.FromResult<object>(repository.PerformBatchTask("GetObjectValue", new Dictionary<string, string>
                {
                    ["volumeName"] = volumeName,
                    ["query"] = query
                }));
            }
        }

        private Tuple<bool, string> CreateRimObject(string task, string fields, string endPoint, string volumeName)
        {
            try
            {
                using (var repo = ServiceHelper.GetDmsMetaRepository())
                {
                    var result = repo.PerformBatchTask(endPoint, task, new Dictionary<string, string>
                    {
                        ["volumeName"] = volumeName,
                        ["data"] = fields
                    });
                    var id = result != null && result.TryGetValue("id", out object value) ? Convert.ToString(value) : null;
                    return Tuple.Create(!string.IsNullOrEmpty(id), id);
                }
            }
            catch (Exception ex)
            {
                Log.Error(task, ex);
                return Tuple.Create(false, (string)null);
            }
        }

        #endregion

        public override void Dispose()
        {
            CreateJobOptions = null;
            CreateJobQueue = null;
            GetTortenexQuery = null;
            base.Dispose();
        }
    }
}
