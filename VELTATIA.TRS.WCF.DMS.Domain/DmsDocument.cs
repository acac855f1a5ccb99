using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a document.
    /// </summary>
    [DataContract(IsReference = true)]
    public class DmsDocument : DmsBase
    {
        /// <summary>
        /// Gets or sets the first version ID, also known as the initial ID.
        /// </summary>
        /// <value>The first version ID.</value>
        [DataMember]
        public string InitialID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the document.
        /// </summary>
        /// <value>The type of document.</value>
        [DataMember]
        public DocumentType DocumentType { get; set; }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>The volume.</value>
        [DataMember]
        public DmsVolume Volume { get; set; }
    }
}
