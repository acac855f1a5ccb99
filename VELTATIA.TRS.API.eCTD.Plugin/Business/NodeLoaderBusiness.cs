using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Security.Base;
using CommandType = System.Data.CommandType;

using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// The Node Loader Business Logic
    /// </summary>
    public class NodeLoaderBusiness : IDisposable
    {
        #region Logger

        /// <summary>
        /// The LOG4Net Logger instance. We use this to perform logging.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion[Logger]


        #region Properties

        /// <summary>
        /// Gets or sets the factory for ECTD tree nodes
        /// </summary>
        [Dependency]
        public Func<EctdTreeNode> CreateEctdTreeNode { get; set; }

        /// <summary>
        /// Gets or sets the factory for the application explorer
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerBusiness { get; set; }
      
        #endregion[Properties]

        #region dispose

        /// <summary>
        /// Nothing to release: the class only holds the two injected factory delegates and leaves
        /// them set, so calling this has no effect and can be repeated safely.
        /// </summary>
        public void Dispose()
        {
      
        }

        #endregion[dispose]

    }
}
