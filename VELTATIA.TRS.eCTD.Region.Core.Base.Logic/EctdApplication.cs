using System;
using System.Data;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// The eCTD application as the region logic loads it. The simple load reads the application row
    /// only; the ApplicationFactory then reads its submissions with their privileges and region
    /// packages, but opens no node groups.
    /// </summary>
    public class EctdApplication : VELTATIA.TRS.Common.Region.Core.Base.Logic.EctdApplication
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency, JsonIgnore]
        public Func<IDBApplicationRepository> GetDBApplicationRepository { get; set; }

        [Dependency, JsonIgnore]
        public Func<ApplicationFactory> CreateApplicationFactory { get; set; }

        [InjectionConstructor]
        public EctdApplication() : base()
        {
        }

        public EctdApplication(string name, string description) : base(name, description)
        {
        }

        /// <summary>
        /// The application with its submissions, or null when no application has the key (or it is
        /// deleted and deleted ones are not asked for).
        /// </summary>
        public virtual IEctdApplication LoadSimpleApp(long applicationKey, bool isIncludeDeleted = false)
        {
            return LoadSimpleAppAndCheckLicense(applicationKey, out _, isIncludeDeleted: isIncludeDeleted);
        }

        /// <summary>
        /// As <see cref="LoadSimpleApp"/>; the licence is available when a region package was found
        /// for at least one submission. The simple load always resolves the submissions' region
        /// packages, so <paramref name="loadRegionSubmissions"/> asks for nothing more.
        /// </summary>
        public virtual IEctdApplication LoadSimpleAppAndCheckLicense(long applicationKey, out bool isLicenseAvailable, bool loadRegionSubmissions = false, bool isIncludeDeleted = false)
        {
            isLicenseAvailable = false;
            var repository = GetDBApplicationRepository();
            using (DataSet ds = isIncludeDeleted
                       ? repository.GetSimpleApplicationIncludeDeletedAppByKey(applicationKey)
                       : repository.GetSimpleApplicationByKey(applicationKey))
            {
                if (ds == null || !ds.Tables.Contains("ectd_application") || ds.Tables["ectd_application"].Rows.Count == 0)
                {
                    Log.Warn($"No eCTD application with key {applicationKey}");
                    return null;
                }
                return CreateApplicationFactory().LoadSimpleApp(ds, out isLicenseAvailable, false, isIncludeDeleted);
            }
        }
    }
}
