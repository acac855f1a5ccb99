/*
 * Server-side description of a region: its name, file name with and without extension, file and
 * folder paths, metadata variable and schema configuration path.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IServerRegion
    {
        string Name { get; }
        string FileNameWithoutExtension { get; }
        string FileName { get; }
        string FilePath { get; }
        string FolderPath { get; }
        IMetadataVariable MetadataVariable { get; }
        string SchemaConfigurationPath { get; }
    }
}
