/*
 * Declares the disposable context that holds a settable current submission and current settings.
 * It also provides the log manager, registry, template manager and DMS drivers looked up by full
 * name. IDriver.Open takes this context, which ties drivers back to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IContext : IDisposable
    {
        void Initialize();
        ISubmissionBase CurrentSubmission { get; set; }
        IConfigurationSettings CurrentSettings { get; set; }
        ILogManager LogManager { get; }
        IRegistry Registry { get; }
        IDriver GetDmsDriver(string fullName);
        ITemplateManager TemplateManager { get; }
    }
}
