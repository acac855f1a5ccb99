using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents the Type and Name information of a DOCUMENTS.COM document or folder attribute.
    /// </summary>
    [DataContract]
    public class AttributeType : DmsBase
    {
        /// <summary>
        /// Gets or sets the attribute name.
        /// </summary>
        /// <value>The attribute name.</value>
        /// <remarks>
        /// All attributes in DOCUMENTS.COM have case-insensitive names. The name of an
		/// attribute is independent of the document and folder types with which that
		/// attribute might be associated. Attribute names are read-only and can be
		/// changed only by the system administrator.
        /// </remarks>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Attribute Name Im Englisch
        /// </summary>
        [DataMember]
        public string KnownName { get; set; }

        /// <summary>
        /// Gets or sets the type of the value of the attribute.
        /// </summary>
        /// <value>The type of the value of the attribute.</value>
        /// <remarks>
        /// All attributes in DOCUMENTS.COM are strongly typed. The method and type of
		/// storage, and the set of operators that can be performed on an attribute,
		/// depend on the defined type of the attribute. All objects of a single type have
		/// the same "value type", which can specify an individual value as a string,
		/// decimal number, integer number, date, date/time, or Boolean value.
        /// </remarks>
        [DataMember]
        public TypeCode ValueType { get; set; }
    }
}
