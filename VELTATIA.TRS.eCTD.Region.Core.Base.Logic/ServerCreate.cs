/*
 * Creates eCTD applications for a region. CreateApplication passes the request's name and
 * description to an injected factory, calls Create on the result and returns it. Derived classes
 * supply the rest of the creation behaviour.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Configuration.Base;
using Unity;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System.IO;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Framework.Logic;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class ServerCreate : VELTATIA.TRS.Common.Region.Core.Base.Logic.Creation, IDisposable
    {
        /// <summary>
        /// Unity fills this factory. The first argument is the name and the second the description,
        /// which is the order CreateApplication passes them in, and it must be set before
        /// CreateApplication runs.
        /// </summary>
        [Dependency]
        public Func<string, string, IEctdApplication> CreateEctdApplication { get; set; }

        #region Constructor
        protected ServerCreate()
        {
        }
        #endregion

        #region Public Accessors
        public bool IsEnabled { get;}

        public bool IsLicensed { get;}

        /// <summary>
        /// Non-short-circuit &amp;; both getters are plain auto-properties with no side effects.
        /// </summary>
        public bool IsAllowed => IsEnabled & IsLicensed;

        public VelvovoJobqueue Jobqueue { get; set; }

        #endregion

        #region Public Methods

        #region Create - Empty

        /// <summary>
        /// The application is persisted by Create() before it is returned.
        /// </summary>
        public override IApplication CreateApplication(ICreateApplicationInfo createApplicationInfo)
        {
            IEctdApplication application = CreateEctdApplication(createApplicationInfo.Name, createApplicationInfo.Description);
            application.Create();

            return application;
        }

        #endregion

        #endregion

        /// <summary>
        /// Releases nothing at this level. It is virtual so a derived class can add its own
        /// cleanup.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
