/*
 * Adds disposal and read-only Archive and Compile members to the common IServerRegion contract.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IServerRegion : VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegion, System.IDisposable
    {
        IArchive Archive { get; }
        ICompiler Compile { get; }
    }
}
