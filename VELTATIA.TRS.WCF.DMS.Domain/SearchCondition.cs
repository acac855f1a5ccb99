using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a condition to be used when searching for a document or folder.
    /// </summary>
    [DataContract]
    public class SearchCondition : DmsBase
    {
        /// <summary>
        /// Gets or sets the logic operator.
        /// </summary>
        /// <value>The logic operator.</value>
        [DataMember]
        public LogicOperator Logic { get; set; }

        /// <summary>
        /// Gets or sets the type of the attribute.
        /// </summary>
        /// <value>The type of the attribute.</value>
        [DataMember]
        public AttributeType AttributeType { get; set; }

        /// <summary>
        /// Gets or sets the comparison operator.
        /// </summary>
        /// <value>The comparison operator.</value>
        [DataMember]
        public ComparisonOperator ComparisonOperator { get; set; }

        /// <summary>
        /// Gets or sets the attribute value.
        /// </summary>
        /// <value>The attribute value.</value>
        [DataMember]
        public string AttributeValue { get; set; }
    }
}
