using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.DB.WCF.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IOpen : VELTATIA.TRS.eCTD.Core.Interface.IOpen
    {
        ISubmission OpenSubmission(DataSet dsApplication, DataRow drSubmissions, IEctdApplication app, bool openedFromPrimaryApplication = false);
        ISubmission OpenSubmission(DataSet dsApplication, DataRow drSubmissions, IEctdApplication app, IDictionary<long, CollectionBase> subsByAppIDDic, bool openedFromPrimaryApplication = false);
    }
}
