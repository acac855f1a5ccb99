/*
 * Exposes a read-only ELNEREN DTD version string and its IMetadataVariable.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IClientElnerenDtd
    {
        string ElnerenDtdVersion { get; }
        IMetadataVariable MetadataVariable { get; }
    }
}
