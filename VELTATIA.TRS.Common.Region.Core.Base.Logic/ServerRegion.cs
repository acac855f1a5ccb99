using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Abstract class for ServerRegion
    /// </summary>
    public abstract class ServerRegion : IServerRegion
    {
        /// <inheritdoc />
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public abstract string Name { get; }

        /// <inheritdoc />
        /// <summary>
        /// Gets the name of the file without extension.
        /// </summary>
        /// <value>
        /// The name of the file without extension.
        /// </value>
        public abstract string FileNameWithoutExtension { get; }

        /// <inheritdoc />
        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public virtual string FileName
        {
            // Example: with FileNameWithoutExtension "x" and Name "eu", the result is FileName
            // "x.xml" and FilePath "m1/eu/x.xml".
            get { return $"{FileNameWithoutExtension}.xml"; }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public virtual string FilePath
        {
            // Forward slashes are always used, whatever the separator of the host file system.
            get { return $"{FolderPath}/{FileName}"; }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the folder path.
        /// </summary>
        /// <value>
        /// The folder path.
        /// </value>
        public virtual string FolderPath
        {
            // Every region's folder sits under "m1", named after the region. Overriding FolderPath
            // also moves FilePath.
            get { return $"m1/{Name}"; }
        }

        /// <inheritdoc />
        /// <summary> instantiate open object </summary>
        [Dependency]
        public System.Func<IOpen> Open { get; set; }

        /// <inheritdoc />
        /// <summary> instantiate create object </summary>
        [Dependency]
        public System.Func<ICreation> Create { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Gets the metadata variable.
        /// </summary>
        /// <value>
        /// The metadata variable.
        /// </value>
        public abstract IMetadataVariable MetadataVariable { get; }

        /// <summary>
        /// Gets the schema configuration path.
        /// </summary>
        /// <value>
        /// The schema configuration path.
        /// </value>
        public virtual string SchemaConfigurationPath { get; }
    }
}
