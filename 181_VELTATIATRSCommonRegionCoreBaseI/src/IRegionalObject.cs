using System.Collections.Generic;
using System.Linq;
using System;
using Unity.Lifetime;
using Unity;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IRegionalObject
    {
        IRegionalObject All { get; }
        IRegionalObject Unknown { get; }
        string GetCountryName(string code);
        IRegionalObject GetRegionalByName(string name);
        IEnumerable<IRegionalObject> GetRegionalList(bool nameSort = false);
        IEnumerable<IRegionalObject> GetRegionalDescriptionList(bool nameSort = false);
        IRegionalObject GetRegionalByApplicationID(long appID);
        string GetRegionalNameByApplicationID(long appID);
    }
}
