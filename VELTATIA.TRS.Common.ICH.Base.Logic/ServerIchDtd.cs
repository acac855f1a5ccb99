/*
 * Extends the ICH server base with an abstract DTD version string that every concrete server must
 * supply.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public abstract class ServerIchDtd : ServerIch, IServerIchDtd
    {
        public abstract string IchDtdVersion { get; }
    }
}
