/*
 * Wraps one job-queue database row as a job object and also serves as the gateway for queue
 * queries, so one instance can both represent a job and load lists of other jobs. The row lives in
 * the DataModel domain object; typed properties such as JobType, Status and Priority cast its
 * nullable numeric columns, and the options column holds XML shortened through an abbreviation
 * table and parsed into a product-specific options object. A job's life runs through InsertDb to
 * create the row, Dequeue to claim it for this host, and StartJob and EndJob to record progress,
 * with each step writing back through UpdateDb and reporting to the optional Progress sink. Query
 * methods build fresh instances through the injected CreateJobQueue factory and fill each one from
 * a DataRow with Data2Object. Repository, current user, principal, parsed options and abbreviation
 * table are each created on first use and cached per instance until Dispose clears them.
 */
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic.Automation;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.Job.Logic
{
    public class JobQueue : IdObject, VELTATIA.TRS.Job.Interface.IJob, IWCFObject<VELTATIA.TRS.Common.Data.Domain.VelvovoJobqueue>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Per-type loggers held through weak references, so a logger no longer used elsewhere can
        /// be collected and GetLogger then makes a new one.
        /// </summary>
        private Hashtable _loggers;
        /// <summary>
        /// Parsed options cache; null until Options is first read or set, and filled from
        /// DataModel.Options by Data2JobOptions.
        /// </summary>
        private IJobOptions _jobOptions;
        private VELTATIA.TRS.WCF.DB.Repository.Interface.IDBJobQueueRepository _dbJobQueueRepository;
        /// <summary>
        /// Abbreviation table mapping short tokens to full XML text; built on first use by
        /// DataDictionary and shared by Compress and Uncompress.
        /// </summary>
        private Hashtable _dictionary;
        /// <summary>
        /// Backing row for the typed properties; ID, Status, JobType, Priority and UserName all
        /// read and write it directly.
        /// </summary>
        private VELTATIA.TRS.Common.Data.Domain.VelvovoJobqueue _velvovoJobQueue;
        private IPrincipal _principal;
        private VELTATIA.TRS.Common.Security.Interface.IUser _currentUser;

        /// <summary>
        /// Starts with an empty row so property reads such as ID work before a row is loaded;
        /// options, dictionary and principal stay null and are built lazily.
        /// </summary>
        public JobQueue()
        {
            _loggers = new Hashtable();
            _dictionary = null;
            _velvovoJobQueue = new Common.Data.Domain.VelvovoJobqueue();
            _principal = null;
        }

        /// <summary>
        /// The job's identity is the row's JobKey, so assigning ID after AddNew also sets the key
        /// that UpdateDb and DeleteDb send.
        /// </summary>
        public override long ID
        {
            get { return DataModel.JobKey; }
            set { DataModel.JobKey = value; }
        }

        public Common.Data.Domain.VelvovoJobqueue DataModel
        {
            get { return _velvovoJobQueue; }
            set
            {
                // Replacing the row re-parses its options text at once; since the Options setter
                // ignores null, a row whose options column is empty leaves the previously parsed
                // options object in place.
                _velvovoJobQueue = value;
                Options = Data2JobOptions(_velvovoJobQueue.Options);
            }
        }

        public JobQueueType JobType
        {
            get
            {
                // A null column reads as the enum value with number zero, through
                // GetValueOrDefault; Status and Priority below do the same.
                return (JobQueueType)DataModel.JobType.GetValueOrDefault();
            }
            set
            {
                DataModel.JobType = (int)value;
            }
        }

        public JobQueueStatus Status
        {
            get
            {
                return (JobQueueStatus)(DataModel.JobStatus.GetValueOrDefault());
            }
            set
            {
                DataModel.JobStatus = (int)value;
            }
        }

        public JobQueuePriority Priority
        {
            get
            {
                return (JobQueuePriority)(DataModel.Priority.GetValueOrDefault());
            }
            set
            {
                DataModel.Priority = (int)value;
            }
        }

        public IProperty Property
        {
            get
            {
                // Null when the job has no parsed options.
                return Options?.Property;
            }
        }

        /// <summary>
        /// Factories injected by Unity; Data2JobOptions picks one of these four by the product
        /// section found in the options XML.
        /// </summary>
        [Dependency]
        public Func<JobOptions> CreateJobOptions { get; set; }

        [Dependency]
        public Func<PubJobOptions> CreatePubJobOptions { get; set; }

        [Dependency]
        public Func<ValJobOptions> CreateValJobOptions { get; set; }

        [Dependency]
        public Func<AutoXPJobOptions> CreateAutoXPJobOptions { get; set; }

        /// <summary>
        /// Builds a JobLogger bound to a given job; GetLogger passes this instance.
        /// </summary>
        [Dependency]
        public Func<JobQueue, JobLogger> CreateJobLogger2Params { get; set; }

        public IJobOptions Options
        {
            get
            {
                // Parsed on first read; if DataModel.Options is empty the result stays null and
                // parsing is tried again on the next read.
                if (_jobOptions == null)
                    _jobOptions = Data2JobOptions(DataModel.Options);
                return _jobOptions;
            }
            set
            {
                // A null assignment is ignored, leaving both the cached object and the stored text
                // unchanged.
                if (value != null)
                {
                    _jobOptions = value;
                    // Keeps the row in step with the object: options are serialized with
                    // ToString(true) and shortened by Compress before being stored, so callers
                    // that change options in place must assign them back, as InsertDb does.
                    DataModel.Options = Compress(value.ToString(true));
                }
            }
        }

        public IJobOptions PubOptions
        {
            // Null whenever the options are of another type, such as JobOptions or ValJobOptions.
            get { return Options as PubJobOptions; }
            set { Options = value; }
        }

        public IPrincipal Principal
        {
            get
            {
                // Built once from UserName with no roles; later UserName changes do not reach the
                // cached principal.
                if (_principal == null)
                    _principal = new GenericPrincipal(new GenericIdentity(DataModel.UserName), null);
                return _principal;
            }
        }

        private Hashtable DataDictionary
        {
            get
            {
                // Built at most once per instance; every later Compress and Uncompress call reuses
                // it.
                if (_dictionary == null)
                {
                    _dictionary = new Hashtable();
                    // The app setting key is the full type name followed by .Abbreviation; its
                    // value names the registry to read the table from.
                    string appSetting = System.Configuration.ConfigurationManager.AppSettings[String.Format("{0}.Abbreviation", typeof(JobQueue))];
                    // With no setting, a built-in table is used where each key is the short form
                    // and each value the full XML it stands for; for example Uncompress turns a
                    // stored "<K>" into "<Key>" and Compress turns it back.
                    if (StringHelper.IsNullOrEmpty(appSetting, true))
                    {
                        _dictionary["<P>"] = "<DataSetProperty xmlns=\"http://www.vendor.example/DataSetProperty.xsd\">";
                        _dictionary["</P>"] = "</DataSetProperty>";
                        _dictionary["<K>"] = "<Key>";
                        _dictionary["</K>"] = "</Key>";
                        _dictionary["<I>"] = "<Id>";
                        _dictionary["</I>"] = "</Id>";
                        _dictionary["<N>"] = "<Name>";
                        _dictionary["</N>"] = "</Name>";
                        _dictionary["<V>"] = "<Value>";
                        _dictionary["</V>"] = "</Value>";
                        _dictionary["<KI>"] = "<KeyId>";
                        _dictionary["</KI>"] = "</KeyId>";
                        _dictionary["<T>"] = "<TypeCode>";
                        _dictionary["</T>"] = "</TypeCode>";
                        _dictionary[" v=\"T\""] = " value=\"True\"";
                        _dictionary[" v=\"F\""] = " value=\"False\"";
                    }
                    else
                    {
                        // Otherwise the table comes from the values under JobQueue\Abbreviation in
                        // the named registry, opened read-only, with value names as short forms
                        // and values as full forms.
                        IRegistry registry = CreateRegistryFactory().CreateRegistry(appSetting);

                        IRegistryKey rootAbb = registry.System.OpenSubKey(@"JobQueue\Abbreviation", false);

                        foreach (string key in rootAbb.GetValueNames())
                        {
                            _dictionary[key] = rootAbb.GetValue(key);
                        }
                    }
                }
                return _dictionary;
            }
        }

        public string UserName
        {
            get
            {
                return DataModel.UserName;
            }
            set
            {
                DataModel.UserName = value;
            }
        }
        
        public AgentProcessType DefaultProcessType
        {
            get
            {
                // Maps the job type to the agent service expected to run it; JobVerification and
                // PublishingAndVerifying share the validation service, and any type not listed
                // falls back to PublishingService.
                switch (JobType)
                {
                    case JobQueueType.XMLExtract:
                        return AgentProcessType.PublishingService;
                    case JobQueueType.JobVerification:
                    case JobQueueType.PublishingAndVerifying:
                        return AgentProcessType.ValidationService;
                    case JobQueueType.Publishing:
                        return AgentProcessType.XPService;
                    case JobQueueType.PublishingPD:
                        return AgentProcessType.PDService;
                    case JobQueueType.Export:
                        return AgentProcessType.ExportService;
                    case JobQueueType.ClusterManagement:
                        return AgentProcessType.ClusterManagement;
                }
                return AgentProcessType.PublishingService;
            }
        }

        [Dependency]
        public Func<RegistryFactory> CreateRegistryFactory { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<ClusterManager> ClusterManager { get; set; }

        [Dependency]
        public Func<IJob> CreateJobQueue { get; set; }

        /// <summary>
        /// Factory for the repository; DBJobQueueRepository calls it once and caches the result.
        /// </summary>
        [Dependency]
        public Func<IDBJobQueueRepository> GetDBJobQueueRepository { get; set; }

        protected IDBJobQueueRepository DBJobQueueRepository
        {
            get
            {
                // Returns null if no factory was injected, so every database method then throws a
                // NullReferenceException on first use.
                if (_dbJobQueueRepository == null && GetDBJobQueueRepository != null)
                    _dbJobQueueRepository = GetDBJobQueueRepository();
                return _dbJobQueueRepository;
            }
        }

        /// <summary>
        /// Optional sink named JobMessage; StartJob and EndJob report to it only when it was
        /// injected, passing a message and a function that builds the details.
        /// </summary>
        [OptionalDependency("JobMessage")]
        public IProgress<(string, Func<object>)> Progress { get; set; }

        protected IUser CurrentUser
        {
            get
            {
                // Taken from the login service on first use and cached, so the user is fixed for
                // the life of this instance.
                if (_currentUser == null)
                    _currentUser = GetServiceHelper().LoginService.User;
                return _currentUser;
            }
        }

        [Dependency]
        public Lazy<ILicenseService> ServerLicenseService { get; set; }

        public void InsertDb()
        {
            // Inserts with status value zero and the current user's product.
            InsertDb(0, null);
        }

        public void InsertDb(JobQueueStatus jobStatus, int? productKey = null)
        {
            // Creation time comes from the database clock rather than the local host, matching
            // StartJob and EndJob.
            DataModel.CreationDate = DBJobQueueRepository.GetCurrentDateTime();
            Status = jobStatus;
            DataModel.UserName = CurrentUser.Name;
            // An explicit productKey wins; otherwise the current user's product id is stored.
            DataModel.ProductKey = productKey == null ? (int)CurrentUser.ProductId : productKey; 

            // For single sign-on users with a profile and a non-empty access token, the token
            // replaces the DMS credentials in the options, with the "#accessToken#" user name
            // marking the password as a token.
            if (CurrentUser.UserType == UserType.SSO && !string.IsNullOrEmpty(CurrentUser.SsoProfile))
            {
                var accessToken = this.GetServiceHelper().LoginService.SsoAccessToken;
                if (!string.IsNullOrEmpty(accessToken))
                {
                    var options = Options;
                    options.DmsUserName = "#accessToken#";//use token as username to identify session login with token
                    options.DmsPassword = accessToken;
                    // Assigning back is what re-serializes and compresses the changed options into
                    // DataModel.Options before the insert.
                    Options = options;
                }
            }

            // AddNew returns the new key, which becomes ID and thus DataModel.JobKey for later
            // updates.
            ID = Convert.ToInt64(DBJobQueueRepository.AddNew(DataModel));
        }

        public void DeleteDb()
        {
            // Deletes by the current ID, so it needs the key set by InsertDb or loaded from a row.
            DBJobQueueRepository.Delete(ID);
        }

        public void UpdateDb()
        {
            // Default update re-serializes options with their parameterless ToString.
            UpdateDb(true);
        }

        public void UpdateDb(bool renewOptions)
        {
            UpdateDb(Status, renewOptions);
        }

        public void UpdateDb(JobQueueStatus jobStatus, bool renewOptions)
        {
            // Writes a copy rather than DataModel itself, so the options text and status sent to
            // the database can differ from the in-memory row; Clone must return a VelvovoJobqueue
            // or theClone is null.
            Common.Data.Domain.VelvovoJobqueue theClone = Clone() as Common.Data.Domain.VelvovoJobqueue;

            string xml = null;
            // Missing options are stored as an empty string; renewOptions true uses
            // Options.ToString(), false uses Options.ToString(false), and this text is not passed
            // through Compress.
            if (Options == null)
                xml = string.Empty;
            else
                xml = renewOptions ? Options.ToString() : Options.ToString(renewOptions);
            theClone.Options = xml;
            // The status argument is written only into the copy; DataModel.JobStatus keeps its own
            // value.
            theClone.JobStatus = (long)jobStatus;
            long rowsAffected = Convert.ToInt64(DBJobQueueRepository.Update(theClone));

            // Anything other than exactly one updated row, such as zero for a deleted job, is only
            // logged; the method does not throw.
            if (rowsAffected != 1)
            {
                Log.ErrorFormat("The number of rows affected is not one, {0}.", rowsAffected);
            }
        }

        /// <summary>
        /// Options and Parameter are optional columns and become empty strings when absent or null;
        /// nullable columns map DBNull to null, while Error, Warning and Information are converted
        /// directly.
        /// </summary>
        public Common.Data.Domain.VelvovoJobqueue Data2Object(DataRow row)
        {
            //check if the column Option is present in the datarow or else intialize to empty string
            bool isOptionColumnPresent = row.Table.Columns.Contains("Options");
            // Assigning through the DataModel setter also re-parses the options, and the same
            // object is returned so callers can write job.DataModel = job.Data2Object(row).
            DataModel = new Common.Data.Domain.VelvovoJobqueue {
                JobKey = Convert.ToInt64(row["JobKey"]),
                JobType = row["JobType"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["JobType"]),
                JobStatus = row["JobStatus"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["JobStatus"]),
                UserName = row.Field<string>("UserName"),
                ItemKey = row["ItemKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["ItemKey"]),
                SubItemKey = row["SubItemKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["SubItemKey"]),
                Priority = row["Priority"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["Priority"]),
                Options = ((isOptionColumnPresent) && (row["Options"] != DBNull.Value)) ? row.Field<string>("Options") : string.Empty,
                ServerName = row.Field<string>("ServerName"),
                CreationDate = row["CreationDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["CreationDate"]),
                StartDate = row["StartDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["StartDate"]),
                EndDate = row["EndDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["EndDate"]),
                Error = Convert.ToInt32(row["Error"]),
                Warning = Convert.ToInt32(row["Warning"]),
                ProductKey = row["ProductKey"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["ProductKey"]),
                ItemName = row.Field<string>("ItemName"),
                SubItemName = row.Field<string>("SubItemName"),
                Information = Convert.ToInt64(row["Information"]),
                Parameter = row.Table.Columns.Contains("Parameter") && row["Parameter"] != DBNull.Value ? row.Field<string>("Parameter") : string.Empty,
            };

            return DataModel;
        }

        public void StartJob()
        {
            // Marks the job InProgress on this host with a database start time, then writes it
            // with options re-serialized.
            Status = JobQueueStatus.InProgress;
            DataModel.ServerName = Dns.GetHostName();
            DataModel.StartDate = DBJobQueueRepository.GetCurrentDateTime();

            UpdateDb();

            // The details object is built only if the Progress receiver invokes the function, so
            // nothing is allocated when the message is ignored.
            Progress?.Report(("The requested job started.", () => new
            {
                JobId = ID,
                JobType = JobType.ToString(),
                DataModel.CreationDate,
                DataModel.StartDate,
                DataModel.ServerName,
                DataModel.ItemName,
                DataModel.SubItemName,
                Status = Status.ToString()
            }));
        }

        public async Task StartJobAsync()
        {
            // Runs the synchronous StartJob on a thread-pool thread; the repository calls inside
            // it stay synchronous.
            await Task.Run(() =>
            {
                StartJob();
            });
        }

        public void EndJob(bool success)
        {
            // Status and end time are written without renewing options, through UpdateDb(false).
            Status = success ? JobQueueStatus.Succeeded : JobQueueStatus.Failed;
            DataModel.EndDate = DBJobQueueRepository.GetCurrentDateTime();

            UpdateDb(false);

            //query job here - to hydrate Error, Warning, Information
            var job = GetJobWithID(DataModel.JobKey);
            // GetJobWithID returns null on any failure, in which case the local Error, Warning and
            // Information values are reported unchanged.
            if (job != null)
            {
                DataModel.Error = job.DataModel.Error;
                DataModel.Warning = job.DataModel.Warning;
                DataModel.Information = job.DataModel.Information;
            }
                
            Progress?.Report(("The requested job ended.", () => new
            {
                JobId = ID,
                JobType = JobType.ToString(),
                DataModel.CreationDate,
                DataModel.StartDate,
                DataModel.EndDate,
                DataModel.ServerName,
                DataModel.ItemName,
                DataModel.SubItemName,
                Status = Status.ToString(),
                DataModel.Error,
                DataModel.Warning,
                DataModel.Information
            }));
        }

        public async Task EndJobAsync(bool success)
        {
            await Task.Run(() =>
            {
                EndJob(success);
            });
        }

        public virtual bool Dequeue()
        {
            string machine = Dns.GetHostName();
            // The repository decides whether this host gets the job; the local ServerName is set
            // only on success, so a false result leaves the object as it was.
            bool dequeueResult = DBJobQueueRepository.Dequeue(ID, machine);
            if (dequeueResult)
            {
                DataModel.ServerName = machine;
            }

            return dequeueResult;
        }

        public async Task<bool> DequeueAsync()
        {
            return await Task.Run(() =>
            {
                return Dequeue();
            });
        }

        /// <summary>
        /// Return the job queue(s) with the specified job queue type.
        /// </summary>
        /// <param name="jobType">Specify JobQueueType.All to return all job queues, or specify a job queue type to that type.</param>
        /// <returns>List of job queues with the given job type or all job queues.</returns>
        public IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(JobQueueType jobType, DateTime? viewDate = null)
        {
            DataTable jobTable = null;
            // With a date, only jobs created on that calendar day are read, the time part being
            // dropped; without one, the first table of all jobs is used.
            if (viewDate.HasValue)
            {
                jobTable = DBJobQueueRepository.GetJobsbyCreationDate(viewDate.Value.Date);
            }
            else
            {
                DataSet jobQueueSet = DBJobQueueRepository.RetrieveAll();
                jobTable = jobQueueSet.Tables[0];
            }
            
            List<VELTATIA.TRS.Job.Interface.IJob> jobCol = new List<VELTATIA.TRS.Job.Interface.IJob>();

            // An empty table returns an empty list, not null.
            if (jobTable.Rows.Count == 0)
                return jobCol;

            // An empty filter selects every row; for one type the filter compares the jobtype
            // column with the enum's integer value, so a type numbered 3 gives "jobtype = 3".
            string expression = "";
            if (jobType != JobQueueType.All)
            {
                expression = string.Format("jobtype = {0}", (int)jobType);
            }

            //Get job queues
            foreach (DataRow row in jobTable.Select(expression, "jobkey ASC"))
            {
                // Rows come back ordered by jobkey ascending, and each becomes a new instance from
                // CreateJobQueue.
                VELTATIA.TRS.Job.Interface.IJob job = CreateJobQueue();
                job.DataModel = job.Data2Object(row);
                jobCol.Add(job);
            }

            return jobCol;
        }

        public IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(DateTime date)
        {
            DataTable jobTable = DBJobQueueRepository.GetJobsbyCreationDate(date.Date);


            // Up to ten jobs are built at once, so the result order need not follow the row order;
            // the lock is needed because List is not safe for concurrent Add.
            List<VELTATIA.TRS.Job.Interface.IJob> jobCol = new List<VELTATIA.TRS.Job.Interface.IJob>();

            //Get job queues
            Parallel.ForEach(jobTable.Rows.Cast<DataRow>().ToArray(), new ParallelOptions() { MaxDegreeOfParallelism = 10 },
                row =>
                {
                    VELTATIA.TRS.Job.Interface.IJob job = CreateJobQueue();
                    job.DataModel = job.Data2Object(row);
                    lock (jobCol)
                    {
                        jobCol.Add(job);
                    }
                }
            );

            return jobCol;
        }

        //return JobQueue items matching the jobtype and status
        public IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(JobQueueType jobType, JobQueueStatus status)
        {
            // Wraps the single type and status into one-element arrays.
            return GetJobQueueList(new JobQueueType[] { jobType }, new JobQueueStatus[] { status });
        }

        //return JobQueue items matching the jobtype(s) and status
        public IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(JobQueueType[] jobTypes, JobQueueStatus status)
        {
            return GetJobQueueList(jobTypes, new JobQueueStatus[] { status });
        }

        /// <summary>
        /// Return job queues that match selected job types and job statuses.
        /// </summary>
        /// <param name="jobTypes">JobQueueTypes</param>
        /// <param name="statuses">JobQueueStatuses</param>
        /// <returns>List of IJob objects</returns>
        public IList<VELTATIA.TRS.Job.Interface.IJob> GetJobQueueList(JobQueueType[] jobTypes, JobQueueStatus[] statuses)
        {
            List<VELTATIA.TRS.Job.Interface.IJob> jobCol = new List<VELTATIA.TRS.Job.Interface.IJob>();

            // Enum values are passed to the repository as long values.
            List<long> jobQueueTypes = jobTypes.Select(t => (long)t).ToList();

            List<long> jobQueueStatus = statuses.Select(t => (long)t).ToList();

            using (DataSet jobQueueSet = DBJobQueueRepository.GetJobsByTypeAndStatus(jobQueueTypes, jobQueueStatus))
            {
                // No result set at all throws NullReferenceException, while a table with no rows
                // gives an empty list.
                if ((jobQueueSet?.Tables?.Count ?? 0) == 0)
                {
                    Log.Error("Jobs do not found!");
                    throw new NullReferenceException("Jobs do not found!");
                }

                foreach (DataRow row in jobQueueSet.Tables[0].Rows)
                {
                    VELTATIA.TRS.Job.Interface.IJob job = CreateJobQueue();
                    job.DataModel = job.Data2Object(row);
                    jobCol.Add(job);
                }
            }

            return jobCol;
        }

        /// <summary>
        /// Return the job queue with the given id.
        /// </summary>
        /// <param name="id">Job id</param>
        /// <returns> IJobQueue object </returns>
        public VELTATIA.TRS.Job.Interface.IJob GetJobWithID(long id)
        {
            // Every failure, including a missing row, is logged and turned into a null return, so
            // callers must check for null.
            try
            {
                VelvovoJobqueue job = DBJobQueueRepository.Find(id);
                if (job == null)
                {
                    Log.Error("Job does not found!");
                    throw new NullReferenceException("Job does not found!");
                }

                VELTATIA.TRS.Job.Interface.IJob jobInstance = CreateJobQueue();
                // Setting DataModel parses the options, which Property depends on.
                jobInstance.DataModel = job;

                // If the options carry a Clustering subkey, its first value name becomes the job's
                // ClusterName.
                var property = jobInstance?.Property?.OpenSubKey("Clustering");
                if (property != null)
                {
                    var valueNames = property.GetValueNames();
                    if (valueNames != null && valueNames.Length > 0)
                    {
                        jobInstance.Options.ClusterName = valueNames.FirstOrDefault();
                    }
                }

                return jobInstance;
            }
            catch (Exception e)
            {
                Log.Error("An exception occurred while trying to retreive job with id " + id, e);
                return null;
            }
        }
        // Convert the xml text in the database to JobOptions 
        private IJobOptions Data2JobOptions(string jobOptions)
        {
            IJobOptions options = null;

            // Returns null for empty text or when no known product section is found.
            if (!string.IsNullOrEmpty(jobOptions))
            {
                string sOptions = Uncompress(jobOptions);

                // Any namespace host matching the pattern is rewritten to the fixed one used by
                // the abbreviation table before parsing.
                string mask = @"http://www.[a-z]+?\.com/";
                string replace = @"http://www.vendor.example/";
                sOptions = Regex.Replace(sOptions, mask, replace);

                // Each marker is "<" followed by the text of a TrsProducts value, i.e. the start
                // of that product's element.
                string sDbSection = string.Format("<{0}", TrsProducts.DossierBuilder);
                string sPubSection = string.Format("<{0}", TrsProducts.Publishing);
                string sRRDSection = string.Format("<{0}", TrsProducts.RapidRegistration);
                string sXPSection = string.Format("<{0}", TrsProducts.Autoxp);

                // Checks run in this order and the first match wins: DossierBuilder, then
                // Publishing, then Autoxp, then RapidRegistration; text holding both a Publishing
                // and an Autoxp section yields PubJobOptions.
                if (sOptions.IndexOf(sDbSection) >= 0)
                {
                    options = CreateJobOptions();
                    options.Initialize(sOptions);
                }
                else if (sOptions.IndexOf(sPubSection) >= 0)
                {
                    options = CreatePubJobOptions();
                    options.Initialize(sOptions);
                }
                else if (sOptions.IndexOf(sXPSection) >= 0)
                {
                    options = CreateAutoXPJobOptions();
                    options.Initialize(sOptions);
                }
                else if (sOptions.IndexOf(sRRDSection) >= 0)
                {
                    options = CreateValJobOptions();
                    options.Initialize(sOptions);
                }
            }

            return options;
        }

        public ITrsLogger GetLogger(Type type)
        {
            // A missing entry or a collected target both lead to a new logger bound to this job.
            var weakRef = (WeakReference)_loggers[type];
            var logger = weakRef == null ? null : (ITrsLogger)weakRef.Target;

            if (logger == null)
            {
                logger = CreateJobLogger2Params(this);

                // For a collected entry the existing WeakReference is pointed at the new logger
                // instead of adding another.
                if (weakRef == null)
                    _loggers[type] = new WeakReference(logger);
                else
                    weakRef.Target = logger;
            }
            return logger;
        }

        /// <summary>
        /// Return the job queue(s) with the specified job queue types and server name (@@servername) 
        /// that are in the "Dirty" state (InProgress)
        /// </summary>
        /// <param name="jobTypes">JobQueueTypes - can be all</param>
        /// <param name="serverName">Server Name (@@servername)</param>
        /// <returns>List of dirty job queues with the given job types and machine(@@servername) or all dirty job queues.</returns>
        public IList<VELTATIA.TRS.Job.Interface.IJob> DirtyJobQueueList(JobQueueType[] jobTypes, string serverName)
        {
            List<long> jobQueueTypes = jobTypes.Select(t => (long)t).ToList();

            // Only InProgress jobs of the given types on the given server are read; no result set
            // gives null, unlike GetJobs which gives an empty list.
            using (DataSet jobQueueSet = DBJobQueueRepository.DirtyJobs(jobQueueTypes, (long)JobQueueStatus.InProgress, serverName))
            {
                if ((jobQueueSet?.Tables?.Count ?? 0) == 0)
                    return null;

                List<VELTATIA.TRS.Job.Interface.IJob> jobCol = new List<VELTATIA.TRS.Job.Interface.IJob>();

                //Get job queues
                foreach (DataRow row in jobQueueSet.Tables[0].Rows)
                {
                    VELTATIA.TRS.Job.Interface.IJob job = CreateJobQueue();
                    job.DataModel = job.Data2Object(row);
                    jobCol.Add(job);
                }

                return jobCol;
            }
        }

        public IList<VELTATIA.TRS.Job.Interface.IJob> GetJobs(JobQueueType jobType, string itemname)
        {
            List<VELTATIA.TRS.Job.Interface.IJob> jobList = new List<VELTATIA.TRS.Job.Interface.IJob>();
            DataSet jobRunSet = DBJobQueueRepository.GetJobsbyTypeandName((int)jobType, itemname);
            // No result set returns an empty list.
            if ((jobRunSet?.Tables?.Count ?? 0) == 0)
                return jobList;

            foreach (DataRow dr in jobRunSet.Tables[0].Rows)
            {
                VELTATIA.TRS.Job.Interface.IJob job = CreateJobQueue();
                job.DataModel = job.Data2Object(dr);
                jobList.Add(job);
            }
            return jobList;
        }

        /// <summary>
        /// Clean up the dirty job queue(s) in specified job queue types and @@servername
        /// by setting their status as Failed
        /// </summary>
        public void CleanUpJobsForMachine(JobQueueType[] jobTypes, string serverName)
        {
            // Each job left InProgress is ended as Failed, which writes its end date and reloads
            // its counters one job at a time.
            IList<VELTATIA.TRS.Job.Interface.IJob> jobCol = DirtyJobQueueList(jobTypes, serverName);
            if (jobCol != null)
            {
                foreach (VELTATIA.TRS.Job.Interface.IJob job in jobCol)
                {
                    job.EndJob(false);
                }
            }
        }

        public virtual object Clone()
        {
            // Copies every column except Information into a new domain object, not a new JobQueue;
            // UpdateDb casts the result back to VelvovoJobqueue.
            Common.Data.Domain.VelvovoJobqueue thisJobQueue = new Common.Data.Domain.VelvovoJobqueue {

                JobKey = DataModel.JobKey ,
                JobType = DataModel.JobType,
                JobStatus = DataModel.JobStatus,
                UserName = DataModel.UserName,
                ItemKey = DataModel.ItemKey,
                SubItemKey = DataModel.SubItemKey,
                Priority = DataModel.Priority,
                Options = DataModel.Options ,
                ServerName = DataModel.ServerName,
                CreationDate = DataModel.CreationDate,
                StartDate = DataModel.StartDate,
                EndDate = DataModel.EndDate,
                Parameter = DataModel.Parameter,
                Error = DataModel.Error,
                Warning = DataModel.Warning,
                ProductKey = DataModel.ProductKey,
                ItemName = DataModel.ItemName,
                SubItemName = DataModel.SubItemName
            };
            return thisJobQueue;
        }

        public string Compress(string xml)
        {
            // Replaces each full form with its short form; the 4000-character check below only
            // logs and the text is still returned.
            StringBuilder sbRet = new StringBuilder(xml);

            foreach (DictionaryEntry item in DataDictionary)
            {
                sbRet.Replace(Convert.ToString(item.Value), Convert.ToString(item.Key));
            }

            if (sbRet.Length > 4000)
            {
                Log.Fatal(string.Format("too long option string: {0} characters", sbRet.Length));
            }

            return sbRet.ToString();
        }

        public string Uncompress(string xml)
        {
            // Inverse of Compress, expanding each short form back to its full form.
            StringBuilder sbRet = new StringBuilder(xml);

            foreach (DictionaryEntry item in DataDictionary)
            {
                sbRet.Replace(Convert.ToString(item.Key), Convert.ToString(item.Value));
            }

            return sbRet.ToString();
        }

        public bool ValidateLicenseForAgents()
        {
            string serverName = Dns.GetHostName();
            try
            {
                // The license service must be a LicenseService; any other type makes the cast null
                // and the call throw, which the catch turns into false.
                if (!(ServerLicenseService.Value as Common.Core.Utility.LicenseService).IsValid())
                {
                    Log.Error("license Publishing.ilf Invalid");
                    return false;
                } 
                
                var testLicense = ServerLicenseService.Value.CheckSupportFeature("JobQueue", "NumberOfLicense");
                // When the NumberOfLicense feature comes back as false, the job queue is logged as
                // disabled but the method returns true without the per-server cluster check.
                if (testLicense is bool && (bool)testLicense == false)
                {
                    Log.Error("JobQueue is disabled.");
                    return true;
                }

                // Otherwise the cluster manager decides whether this host is licensed.
                return ClusterManager().CheckLicenseForServerValid(serverName);
            }
            catch (Exception ex)
            {
                // Any exception yields false, logged only at Debug level.
                Log.Debug("Fail to validation license for server: " + serverName , ex);
                return false;
            }
        }
        
        public DataTable GetTimeProcessJobQueueWidgetByJobType(int day)
        {
            // Failures return an empty DataTable instead of throwing; this widget passes an empty
            // list of ints to the repository.
            DataTable table = new DataTable();
            try
            {
                return DBJobQueueRepository.GetTimeProcessJobQueueWidgetByJobType(day, new List<int>());
            }
            catch (Exception ex)
            {
                Log.Debug("Get data widget fail", ex);
                return table;
            }
        }

        public DataTable GetTimeProcessJobQueueWidgetByRegion(int day)
        {
            // Failures return an empty DataTable instead of throwing.
            DataTable table = new DataTable();
            try
            {
                return DBJobQueueRepository.GetTimeProcessJobQueueWidgetByRegion(day);
            }
            catch (Exception ex)
            {
                Log.Debug("Get data widget fail", ex);
                return table;
            }
        }
        public DataTable GetDossiersProcessedByRegion(int day)
        {
            // Failures return an empty DataTable instead of throwing.
            DataTable table = new DataTable();
            try
            {
                return DBJobQueueRepository.GetDossiersProcessedByRegion(day);
            }
            catch (Exception ex)
            {
                Log.Debug("Get Number Of Regional Dossiers Processed widget fail", ex);
                return table;
            }
        }
        public DataTable GetTopApplicationTypesThatTakeLongTime(int day)
        {
            // Failures return an empty DataTable instead of throwing.
            DataTable table = new DataTable();
            try
            {
                return DBJobQueueRepository.GetTopApplicationTypesThatTakeLongTime(day);
            }
            catch (Exception ex)
            {
                Log.Debug("Get Top Application Types That Take Long Time widget fail", ex);
                return table;
            }
        }

        public override void Dispose()
        {
            // Drops cached state and several injected factories; afterwards DataModel is null, so
            // ID, Status and similar properties throw if the instance is used again.
            _currentUser = null;
            _dbJobQueueRepository = null;
            _dictionary = null;
            _velvovoJobQueue = null;
            _jobOptions = null;
            _principal = null;

            CreateJobOptions = null;
            CreatePubJobOptions = null;
            CreateRegistryFactory = null;
            CreateJobQueue = null;
            GetDBJobQueueRepository = null;
        }


    }
}
