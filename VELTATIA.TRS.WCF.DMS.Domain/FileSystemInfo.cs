using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Common base for FileInfo and DirectoryInfo. Volume is a plain name here, not a DmsVolume.
    /// </summary>
    [DataContract(IsReference = true)]
    public class FileSystemInfo : DmsBase
    {
        /// <summary>
        /// Gets or sets the full path.
        /// </summary>
        /// <value>The full path.</value>
        [DataMember]
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FileSystemInfo"/> exists.
        /// </summary>
        /// <value><c>true</c> if exists; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool Exists { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the creation time.
        /// </summary>
        /// <value>The creation time.</value>
        /// <remarks>Undefined, if 'Exists' is <c>false</c>.</remarks>
        [DataMember]
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the last write time.
        /// </summary>
        /// <value>The last write time.</value>
        /// <remarks>Undefined, if 'Exists' is <c>false</c>.</remarks>
        [DataMember]
        public DateTime LastWriteTime { get; set; }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>The volume.</value>
        [DataMember]
        public string Volume { get; set; }

        /// <summary>
        /// Gets or sets the full path.
        /// </summary>
        /// <value>The full path.</value>
        [DataMember]
        public string FullNameWithoutVolume { get; set; }
    }
}
