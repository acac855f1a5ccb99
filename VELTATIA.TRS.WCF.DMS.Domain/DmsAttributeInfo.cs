using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a document, folder or volume attribute.
    /// </summary>
    [DataContract]
    [KnownType(typeof(List<bool>))]
    [KnownType(typeof(List<char>))]
    [KnownType(typeof(List<sbyte>))]
    [KnownType(typeof(List<byte>))]
    [KnownType(typeof(List<short>))]
    [KnownType(typeof(List<ushort>))]
    [KnownType(typeof(List<int>))]
    [KnownType(typeof(List<uint>))]
    [KnownType(typeof(List<long>))]
    [KnownType(typeof(List<ulong>))]
    [KnownType(typeof(List<float>))]
    [KnownType(typeof(List<double>))]
    [KnownType(typeof(List<decimal>))]
    [KnownType(typeof(List<System.DateTime>))]
    [KnownType(typeof(List<string>))]
    [KnownType(typeof(DmsAttribute))]
    public class DmsAttributeInfo : DmsBase
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>The values.</value>
        [DataMember]
        public IList<object> Values { get; set; }

        /// <summary>
        /// Gets or sets the type of the attribute.
        /// </summary>
        /// <value>The type of the attribute.</value>
        [DataMember]
        public AttributeType AttributeType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DmsAttributeInfo"/> is editable.
        /// </summary>
        /// <value><c>true</c> if editable; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool Editable { set; get; }

        /// <summary>
        /// Leaves Name and Values null.
        /// </summary>
        public DmsAttributeInfo()
        {
        }

        /// <summary>
        /// The list is stored as passed, so later changes to it by the caller show up here.
        /// </summary>
        public DmsAttributeInfo( string name, IList<object> values )
        {
            Name = name;
            Values = values;
        }
    }
}
