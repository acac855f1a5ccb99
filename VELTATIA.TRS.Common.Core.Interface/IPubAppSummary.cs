/*
 * Exposes one read-only ITemplateNodeId value and has no other members.
 */
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPubAppSummary
    {
        ITemplateNodeId TemplateNodeId { get; }
    }
}
