using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a type of the document.
    /// </summary>
    [DataContract]
    public class DocumentType : DmsBase
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// An <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // May return null when the parameterless constructor was used.
            return Value;
        }

        /// <summary>
        /// Leaves Value null.
        /// </summary>
        public DocumentType()
        {
        }

        /// <summary>
        /// Stored unchanged; null is allowed.
        /// </summary>
        public DocumentType( string documentType )
        {
            Value = documentType;
        }
    }
}
