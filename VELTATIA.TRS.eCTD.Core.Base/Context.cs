/*
 * Holds the per-job state that eCTD processing works against. The constructor makes the job's
 * principal the thread principal and records this instance as the process-wide current context.
 * The registry, validation policy, template manager, DMS repository and user mapping are each
 * created on first access through injected factories and then reused. DMS drivers and user
 * credentials are cached per DMS name. Unity must call Initialize after injection before
 * LogManager returns anything.
 */
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Security.Principal;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// Represents the module part that defines a context.
    /// </summary>
    public sealed class Context: IContext, IDisposable
	{
        [Dependency]
	    public Func<RegistryFactory> CreateRegistryFactory { get; set; }

	    private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ILogManager _logManager = null;

        private readonly IJob _job = null;
		/// <summary>
		/// Weakly held, so the context never keeps a submission alive; once nothing else references
		/// it, CurrentSubmission reads null.
		/// </summary>
		private readonly WeakReference _submission = new WeakReference(null);
		private IRegistry _registry = null;
		/// <summary>
		/// Built on the first GetCredentials call. It maps each DMS name to a DmsCredential array
		/// and stays null until that call.
		/// </summary>
		private IDictionary _credentials = null;
		/// <summary>
		/// Driver cache keyed by the name that GetDmsDriver resolves. It is guarded by a lock on
		/// the dictionary itself and may hold null under an empty name.
		/// </summary>
		private readonly IDictionary<string, IDriver> _drivers = new Dictionary<string, IDriver>();
		private IPolicy _validationPolicy = null;
		/// <summary>
		/// Static and weak: it points to the most recently constructed Context and reads null once
		/// that instance is collected.
		/// </summary>
		private static WeakReference _currentContext = null;
        private ITemplateManager _templateManager = null;

        [Dependency]
        public Func<IUser> GetTrsUser { get; set; }

        private IUserMapping _userMapping = null;

        [Dependency]
        public Func<IUserMapping> GetUserMapping { get; set; }

        /// <summary>
        /// Fetched from the injected factory on first use and reused. While no factory is injected
        /// it stays null, so later calls try again.
        /// </summary>
        private IUserMapping UserMapping
        {
            get
            {
                if (_userMapping == null && GetUserMapping != null)
                {
                    _userMapping = GetUserMapping();
                }
                return _userMapping;
            }
        }

        [Dependency]
        public Func<IDmsRepository> GetDmsRepository { get; set; }

        private IDmsRepository _dmsRepository = null;

        private IDmsRepository DmsRepository
        {
            get
            {
                if (_dmsRepository == null && GetDmsRepository != null)
                {
                    _dmsRepository = GetDmsRepository();
                }
                return _dmsRepository;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<string, IDriver> CreateDriver { get; set; }

        [Dependency]
        public Func<IContext, ILogManager> GetLogManager { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <exception cref="ArgumentNullException"><paramref name="job"/> is <see langword="null"/> (<b>Nothing</b> in Visual Basic).</exception>
        public Context(IJob job)
		{
			if(job == null)
			{
                ArgumentNullException e = new ArgumentNullException("job");
				Log.Error("Job is null", e);
				throw e;
			}

			this._job = job;
			// The job's principal becomes the thread principal here; GetCredentials later reads
			// the user name from Thread.CurrentPrincipal.
			Thread.CurrentPrincipal = this._job.Handle.Principal;
			// Replaces any previous current context, so only the latest Context is reachable
			// through CurrentContext.
			_currentContext = new WeakReference(this);
		}

        /// <summary>
        /// Called by Unity after property injection, because GetLogManager is not yet set while the
        /// constructor runs; LogManager stays null until then.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            _logManager = GetLogManager(this);
        }

		/// <summary>
		/// Gets or sets the current submission.
		/// </summary>
		/// <value>The current submission.</value>
		public ISubmissionBase CurrentSubmission
		{
			get
			{ 
				return (ISubmissionBase)this._submission.Target; 
			}
			set 
			{ 
				this._submission.Target = value; 
			}
		}

		public IConfigurationSettings CurrentSettings
		{
            get; set;
        }

        public ILogManager LogManager
        {
            get
            {
                return _logManager;
            }
        }

        /// <summary>
        /// Gets the registry.
        /// </summary>
        /// <value>The registry.</value>
        public IRegistry Registry
		{
			get 
			{
				if(null == this._registry)
				{
		            // Created on first access and cached for the life of the context.
		            this._registry = CreateRegistryFactory().CreateRegistry("JobqueueService");
				}
				return this._registry;
			}
		}

        /// <summary>
        /// Credentials are gathered on the first call and reused afterwards. For each mapping of
        /// the job's user and of the service login user, a credential is filed under the mapping's
        /// DMS name, and duplicates are skipped through Contains. If decryption or credential
        /// construction throws, the error is logged and that credential is left out, but the list
        /// for its DMS name is still kept.
        /// </summary>
        private DmsCredential[] GetCredentials(string driverName)
		{

			if(null == this._credentials)
			{
				IDictionary creds = new ListDictionary();
                var trsUser = GetTrsUser().GetUser(Thread.CurrentPrincipal.Identity.Name, false);
                var collections = new[] {
                                            this.UserMapping.GetUserMappingList(trsUser, null),
                                            this.UserMapping.GetUserMappingList(GetServiceHelper().LoginService.User , null)
                                        };
                foreach (var col in collections)
                {
                    foreach (IUserMapping m in col)
                    {
                        var nameKey = m.DataModel.Dms;
                        ArrayList myList = (ArrayList)creds[nameKey];
                        if (null == myList)
                        {
                            myList = new ArrayList();
                            creds[nameKey] = myList;
                        }

                        try
                        {
                            var dmsCredential = new DmsCredential(null, m.DataModel.MappedUserName, new EncryptedString(m.UserPassword.DecryptValue), m.DataModel.Volume);
                            if (!myList.Contains(dmsCredential))
                                myList.Add(dmsCredential);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("GetCredentials throw exception", ex);
                        }
                        
                    }
                }

				// The per-DMS lists are turned into typed arrays, so the lookup below can cast
				// straight to DmsCredential[].
				this._credentials = new ListDictionary();

				foreach(DictionaryEntry kvp in creds)
				{
					ArrayList myList = (ArrayList)kvp.Value;
					this._credentials[kvp.Key] = myList.ToArray(typeof(DmsCredential));
				}
			}
            // Driver names match DMS keys case-insensitively. Asking for "docs" when the key is
            // "Docs" rewrites driverName to "Docs" so the lookup hits; with no match, an empty
            // array is returned.
            foreach (DictionaryEntry credential in this._credentials)
            {
                var dmsVolumeName = credential.Key as string;
                if (dmsVolumeName != null)
                {
                    if (string.Compare(dmsVolumeName, driverName, true) == 0)
                    {
                        driverName = dmsVolumeName;
                        break;
                    }
                }
            }
            object clist = this._credentials[driverName];
            return (null == clist) ? new DmsCredential[0] : (DmsCredential[])clist;
		}
        /// <summary>
        /// A name without any directory separator is used as the driver name as it stands, e.g.
        /// "VolA". A path such as C:\Folder\File is split by the DMS repository, which supplies the
        /// driver name. Each resolved name creates its driver once and later calls get the cached
        /// instance; an empty name caches and returns null.
        /// </summary>
        public IDriver GetDmsDriver(string fullName)
        {
            char[] ch = new char[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar};
            string driverName, path, object_name;
            if (String.IsNullOrEmpty(fullName)) return null;

            driverName = fullName.IndexOfAny(ch)<0 ? fullName : ""; 
            if (string.IsNullOrEmpty(driverName)) //. e.g: fullName = C:\SomeFolde4\SomeFile3
            {
                (DmsRepository as IDmsRepositoryCore).SplitFullName(fullName, out driverName, out path, out object_name);
            }
            IDriver driver = null;
            lock (this._drivers)
            {
                if (this._drivers.ContainsKey(driverName))
                {
                    driver = this._drivers[driverName];
                }
                else
                {
                    if (string.IsNullOrEmpty(driverName))
                        driver = null;
                    else
                        driver = CreateDriver(driverName);

                    this._drivers.Add(driverName, driver);
                }
            }
            return driver;
        }

		/// <summary>
		/// Gets the prefered policy.
		/// </summary>
		/// <value>The prefered policy.</value>
		public IPolicy ValidationPolicy
		{
			get
			{				
				if(null == this._validationPolicy)
				{
					// Built once. The as cast passes null to Policy when the job options are not
					// JobOptions.
					this._validationPolicy = new Policy( this._job.Options as VELTATIA.TRS.Job.Logic.JobOptions );
				}
				return this._validationPolicy;
			}
		}

        void IDisposable.Dispose()
        {
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Gets the current context.
		/// </summary>
		/// <value>The current context.</value>
		public static IContext CurrentContext
		{
			get
			{
                return (_currentContext == null) ? null : (IContext)_currentContext.Target;
			}
		}
        
        /// <summary>
        /// Taken from the service helper on first access and cached.
        /// </summary>
        public ITemplateManager TemplateManager
        {
            get
            {
                if (_templateManager == null)
                    _templateManager = GetServiceHelper().TemplateManager;
                return _templateManager;
            }
        }
    }
}
