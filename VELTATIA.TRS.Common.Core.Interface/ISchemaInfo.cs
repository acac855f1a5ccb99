/*
 * Declares a read-only pair of schema type and version strings.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ISchemaInfo
    {
        string Type { get; }
        string Version { get; }
    }
}
