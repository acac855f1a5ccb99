/*
 * Defines a read-only contract through which a validation item reports its category, region,
 * version and validation type, with getters only.
 */
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;

using VELTATIA.TRS.eCTD.Validation.Core.Interface;

namespace VELTATIA.TRS.Common.Validation.Package.Interface
{
    public interface IMetadata
    {
        ValidationCategory Category { get; }
        string Region { get; }
        string Version { get; }
        ValidationType Type { get; }
    }
}
