/*
 * Adds a read-only version string to IServerIch, so implementations supply three members in all.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IServerIchDtd : IServerIch
    {
        string IchDtdVersion { get; }
    }
}
