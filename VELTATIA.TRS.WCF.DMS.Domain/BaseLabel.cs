using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Describes a version label.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Label))]
    [KnownType(typeof(ImplicitLabel))]
    [KnownType(typeof(SymbolicLabel))]
    public abstract class BaseLabel : DmsBase
    {
        /// <summary>
        /// Gets or sets the label string.
        /// </summary>
        /// <value>The value.</value>
        /// <remarks>
        /// The label can be passed to the IManager.CheckOut, Version.GetFolderQuery
        /// and Document.GetDocumentQuery methods to designate which version of a document
        /// should be checked out or searched for.
        /// </remarks>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// An <see cref="System.String"/> that represents this instance.
        /// </returns>
        public abstract override string ToString();
    }
}
