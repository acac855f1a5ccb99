using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents the type of the data that is represented by a DmsRendition.
    /// </summary>
    [DataContract]
    public class ContentType : DmsBase
    {
        /// <summary>
        /// Parameterless constructor leaves Value null, so ToString returns null.
        /// </summary>
        public ContentType()
        {
        }

        /// <summary>
        /// The string is stored as given; null or empty is not rejected.
        /// </summary>
        public ContentType(string contentType)
        {
            Value = contentType;
        }

        /// <summary>
        ///     Gets or sets the value of the content type as a string.
        /// </summary>
        /// <value>The value of the content type.</value>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // May return null when Value was never set.
            return Value;
        }
    }
}
