using VELTATIA.TRS.Common.Core.Interface;
using System;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Serialization;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IServerRegion : VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegion, System.IDisposable
    {
        IArchive Archive { get; }
        ICompiler Compile { get; }
    }
}
