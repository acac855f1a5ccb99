/*
 * Declares an object that exposes a single read-only InfoType string.
 */
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IFileTag
    {
        string InfoType { get; }
    }
}
