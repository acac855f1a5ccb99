using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.DB.WCF.Interface;
using VELTATIA.TRS.Common.Data.Errors;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Interface.BusinessLogic;
using VELTATIA.TRS.Common.Security.Interface.Enums;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agent;
using VELTATIA.TRS.eCTD.Core.Interface.Package;
using VELTATIA.TRS.eCTD.Core.Interface.Statistics;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;
using VELTATIA.TRS.Job.Interface;
using Unity.Resolution;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IOpen : VELTATIA.TRS.eCTD.Core.Interface.IOpen
    {
        ISubmission OpenSubmission(DataSet dsApplication, DataRow drSubmissions, IEctdApplication app, bool openedFromPrimaryApplication = false);
        ISubmission OpenSubmission(DataSet dsApplication, DataRow drSubmissions, IEctdApplication app, IDictionary<long, CollectionBase> subsByAppIDDic, bool openedFromPrimaryApplication = false);
    }
}
