using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Strongly-typed container for a single stream of content. Used for moving data into and out of the LDC. 
    /// </summary>
    [DataContract(IsReference = true)]
    public class DmsRendition : DmsBase
    {
        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        [DataMember]
        public long ID { get; set; }

        /// <summary>
        /// Gets or sets the Checksumme
        /// </summary>
        [DataMember]
        public string Checksum { get; set; }

        /// <summary>
        /// Gets the date and time when the repository object was created.
        /// </summary>
        /// <value>The time of the creation.</value>
        [DataMember]
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets the date and time when the repository object was last changed.
        /// </summary>
        /// <value>The last time the object was changed.</value>
        [DataMember]
        public DateTime LastWriteTime { get; set; }

        /// <summary>
        /// Server content type converted to MIME type, or TEXT or NULL if it can't be converted
        /// </summary>
        [DataMember]
        public ContentType ContentType { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        [DataMember]
        public long Length { get; set; }

        /// <summary>
        /// File name without extension converted to one that satisfies IdthDataLib.DOS_STD_FILENAME_BASE
        /// or IdthDataLib.DOS_STD_DIRNAME_BASE.
        /// </summary>
        [DataMember]
        public string DosName { get; set; }

        /// <summary>
        /// File extension converted to match the data extension format defined in the LDC's .ini file.
        /// </summary>
        [DataMember]
        public string DosExtension { get; set; }

        /// <summary>
        /// Gets the application version.
        /// </summary>
        [DataMember]
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Gets the version label, which is basically a renamed application version.
        /// </summary>
        [DataMember]
        public string VersionLabel { get; set; }

        /// <summary>
        /// Gets the full names.
        /// </summary>
        [DataMember]
        public IList<string> FullNames { get; set; }

        /// <summary>
        /// Will be true if the rendition is the primary rendition of the version.
        /// </summary>
        [DataMember]
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Gets or sets the page count of the rendition.
        /// </summary>
        [DataMember]
        public int PageCount { get; set; }

        /// <summary>
        /// Gets or sets the file path used to set the rendition within the location data. If this value is set, any
        /// location data existing rendition is overriden.
        /// <para>The Cache is the default location, it has the highest priority.</para>
        /// <para>
        /// File/URL represent locations for permanent data storage and
        /// archival; the defaults specify the main file server.
        /// </para>
        /// </summary>
        /// <value>The file path.</value>
        [DataMember]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the object id, with which the binaries of the file where stored. (only useful on clone)
        /// </summary>
        /// <value>The file object id.</value>
        [DataMember]
        public string FileObjectID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>The volume.</value>
        [DataMember]
        public DmsVolume Volume { get; set; }
    }
}
