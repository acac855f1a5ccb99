using System.Runtime.InteropServices;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Defines the common behavior for what nodes within a ICH eCTD structure.
    /// </summary>
    [ComVisible(false)]
    public interface INodeContainer : INamedObject
    {
        /// <summary>
        /// The name of the group that this component lives in.  Will always be set to an empty string
        /// if the implementor does not support this property.
        /// </summary>
        string GroupName { get; }
    }
}
