using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a document object.
    /// </summary>
    [KnownType(typeof(DmsVersion))]
    [KnownType(typeof(DmsFolderObj))]
    [KnownType(typeof(DmsFile))]
    [KnownType(typeof(DmsFolderInfo))]
    [KnownType(typeof(DmsFolder))]
    [KnownType(typeof(DmsCompound))]
    [DataContract(IsReference = true)]
    public class DmsObject : DmsObjectInfo
    {
        /// <summary>
        /// Gets or sets the default path.
        /// </summary>
        /// <value>The default path.</value>
        [DataMember]
        public string FullPath { get; set; }

        /// <summary>
        /// Gets or sets native object Access ID.
        /// </summary>
        /// <value>The native ID or <c>null</c>, if the Object Id is not available.</value>
        /// <remarks>
        /// It is strongly recommended that this ID only be used in one
        /// session, since it may change in the future. A better reference
        /// is GlobalID.
        /// Used for accessing the related content.
        /// </remarks>
        [DataMember]
        public string NativeObjectID { get; set; }

        /// <summary>
        /// Gets or sets the document's preliminary id (#id) or its initial id (.id).
        /// </summary>
        /// <value>The initial ID.</value>
        /// <remarks>
        /// Preliminary IDs (#id) are persistent references that are always available within
        /// the same repository. Documents that have not yet been assigned an eternal id, are
        /// not yet stored and unique over time and thus might change over time.
        /// Because eternal IDs (.id) are unique across the repository over the course of
        /// all documents' lifetimes, use eternal IDs (preferred) as references in external
        /// applications to document objects.
        /// </remarks>
        [DataMember]
        public string InitialID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has content.
        /// </summary>
        /// <value><c>true</c> if this instance has content; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool HasContent { get; set; }

        /// <summary>
        /// Gets or sets the document's globally unique id (.gid).
        /// </summary>
        /// <value>The global ID.</value>
        /// <remarks>
        /// Eternal GIDs are unique across repositories and over the
        /// course of all documents' lifetimes. Use of global IDs
        /// (preferred) is highly recommended when referencing
        /// document objects to external applications.
        /// </remarks>
        [DataMember]
        public string GlobalID { get; set; }

        /// <summary>
        /// Gets or sets the document's global version id (.gvid).
        /// </summary>
        /// <value>The global version ID.</value>
        /// <remarks>
        /// GVIDs are guaranteed to be unique across all repositories. If the string is an
        /// empty string, the LDC does not support global version IDs in the repository.
        /// Global IDS do not depend are the in-memory model cache consistency and cannot
        /// be inherited from versions to their siblings. They always reference exactly one
        /// physical object.
        /// </remarks>
        [DataMember]
        public string GlobalVersionID { get; set; }

        /// <summary>
        /// Sort position of the object in a result list.
        /// </summary>
        [DataMember]
        public long Order { get; set; }
    }
}
