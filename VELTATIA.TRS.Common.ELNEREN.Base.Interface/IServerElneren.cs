/*
 * Server-side Elneren contract that exposes only a read-only metadata variable.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IServerElneren
    {
        IMetadataVariable MetadataVariable { get; }
    }
}
