using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Folder description including the parent's ID; IsReference keeps shared folders as one
    /// instance.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(DmsFolder))]
    public class DmsFolderInfo : DmsFolderObj
    {
        /// <summary>
        /// Object ID of the parent folder; may be null for a root.
        /// </summary>
        [DataMember]
        public string ParentObjectId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this folder has versions.
        /// </summary>
        /// <value><c>true</c> if this folder has versions; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool HasVersions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has current versions.
        /// </summary>
        /// <value><c>true</c> if this instance has current versions; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool HasCurrentVersions { get; set; }

        /// <summary>
        /// Flags telling which fields of this folder were filled by the query.
        /// </summary>
        [DataMember]
        public DmsFolderInfoFields Fields { get; set; }
    }
}
