using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Describes a document.
    /// </summary>
    [DataContract]
    public class DmsDocumentInfo : DmsObjectInfo
    {
        /// <summary>
        /// Mime Type.
        /// </summary>
        [DataMember]
        public ContentType ContentType { get; set; }

        /// <summary>
        /// Gets or sets the length (size) in bytes.
        /// </summary>
        /// <value>The length in bytes.</value>
        [DataMember]
        public long Length { get; set; }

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
        /// Gets or sets the DOS extension.
        /// </summary>
        /// <value>The DOS extension.</value>
        [DataMember]
        public string DosExtension { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is compound.
        /// </summary>
        /// <value><c>true</c> if this instance is compound; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsCompound { get; set; }

        /// <summary>
        /// Gets or sets the labels attached to this objects version.
        /// </summary>
        [DataMember]
        public IList<Label> Labels { get; set; }

        /// <summary>
        /// Gets or sets the fields returned from search query.
        /// </summary>
        [DataMember]
        public DmsDocumentInfoFields Fields { get; set; }

        /// <summary>
        /// Gets or sets attributes.
        /// </summary>
        [DataMember]
        public IList<DmsAttributeInfo> Attributes { get; set; }

        /// <summary>
        /// Sort position of the result.
        /// </summary>
        [DataMember]
        public long Order { get; set; }
    }
}
