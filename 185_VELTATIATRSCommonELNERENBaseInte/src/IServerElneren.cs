using System;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IServerElneren
    {
        IMetadataVariable MetadataVariable { get; }
    }
}
