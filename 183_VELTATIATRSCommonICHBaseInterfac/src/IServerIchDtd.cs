using IQueryable = VELTATIA.TRS.Common.Utility.Helper.IQueryable;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IServerIchDtd : IServerIch
    {
        string IchDtdVersion { get; }
    }
}
