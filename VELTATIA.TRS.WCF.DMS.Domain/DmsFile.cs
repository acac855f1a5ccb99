using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a file.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(DmsCompound))]
    public class DmsFile : DmsFolderObj
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is the lastest version of the document.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is latest; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLatest { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is current version of the document.
        /// </summary>
        /// <value><c>true</c> if this instance is current; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsCurrent { get; set; }

        /// <summary>
        /// Gets or sets the label of the file.
        /// </summary>
        /// <value>The label of the file.</value>
        [DataMember]
        public string VersionLabel { get; set; }

        /// <summary>
        /// Gets or sets the versions of the document.
        /// </summary>
        /// <value>The versions of the document.</value>
        [DataMember]
        public IList<string> Versions { get; set; }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        [DataMember]
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets a list of Content Types.
        /// </summary>
        [DataMember]
        public IList<string> ContentTypes { get; set; }

        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        /// <value>The size.</value>
        [DataMember]
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the symbolic labels.
        /// </summary>
        /// <value>The symbolic labels.</value>
        [DataMember]
        public IList<SymbolicLabel> SymbolicLabels { get; set; }

        /// <summary>
        /// Gets or sets the implicit label.
        /// </summary>
        /// <value>The implicit label.</value>
        [DataMember]
        public ImplicitLabel ImplicitLabel { get; set; }

        /// <summary>
        /// Gets or sets the labels.
        /// </summary>
        [DataMember]
        public IList<Label> Labels { get; set; }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        [DataMember]
        public IList<DmsAttributeInfo> Attributes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is draft.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is draft; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsDraft { get; set; }

        /// <summary>
        /// Gets or sets the TRS status label.
        /// </summary>
        /// <value>The TRS status label.</value>
        [DataMember]
        public string TrsStatusLabel { get; set; }
    }
}
