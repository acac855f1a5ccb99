/*
 * Declares the server-side pair of read-only accessors for the metadata variable and the template
 * node id.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IServerIch
    {
        IMetadataVariable MetadataVariable { get; }
        ITemplateNodeId TemplateNodeId { get; }
    }
}
