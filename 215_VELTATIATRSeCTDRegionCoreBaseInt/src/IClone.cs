using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Clone.IApplication;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;
using VELTATIA.TRS.Common.Core.Interface.TechFile;
using VELTATIA.TRS.Common.Core.Logging;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IClone : System.IDisposable
    {
        void CopyLinksTo(Common.Core.ISubmission sourceSubmission, Common.Core.ISubmission destSubmission, ITrsLogger logger);
        ISubmission CreateSubmission(IApplication application, Common.Core.ISubmission coreSubmission);
        IConfigurationSettings ConfigurationSettings { get; set; }
        void SaveMetadata(IMetaData md, INodeGroup nodeGroup, ISubmission sub, string mdName, string mdValue, long order);
    }
}
