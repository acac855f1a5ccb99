using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// One version of a document. It repeats IsCurrent, IsLatest and VersionLabel as on DmsFile,
    /// since DmsVersion does not derive from it.
    /// </summary>
    [DataContract(IsReference = true)]
    public class DmsVersion : DmsObject
    {
        /// <summary>
        /// Content types of this version as ContentType objects, unlike DmsFile which uses strings.
        /// </summary>
        [DataMember]
        public IList<ContentType> ContentTypes { get; set; }

        /// <summary>
        /// Current and latest are separate flags, so a version can be one without the other.
        /// </summary>
        [DataMember]
        public bool IsCurrent { get; set; }

        /// <summary>
        /// Latest version of the document.
        /// </summary>
        [DataMember]
        public bool IsLatest { get; set; }

        /// <summary>
        /// Label string of this version.
        /// </summary>
        [DataMember]
        public string VersionLabel { get; set; }

        /// <summary>
        /// Gets or sets the labels attached to this objects version.
        /// </summary>
        [DataMember]
        public IList<Label> Labels { get; set; }

        /// <summary>
        /// Gets or sets the symbolic labels.
        /// </summary>
        [DataMember]
        public IList<SymbolicLabel> SymbolicLabels { get; set; }

        /// <summary>
        /// Gets or sets the implicit label.
        /// </summary>
        [DataMember]
        public ImplicitLabel ImplicitLabel { get; set; }
    }
}
