/*
 * A read-only record of template node id, name, type and validity flag.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IProductName
    {
        string TemplateNodeId { get; }
        string Name { get; }
        string Type { get; }
        bool IsValid { get; }
    }
}
