using System.Data.OleDb;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.Report
{
    /// <summary>
    /// Filter object class
    /// </summary>
    [DataContract]
    public class FilterObject
    {
        /// <summary>
        /// Filter value.
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Filter Type
        /// </summary>
        [DataMember]
        public FilterType Type { get; set; }

        /// <summary>
        /// Filter Column Name
        /// </summary>
        [DataMember]
        public string ColumnName { get; set; }

        /// <summary>
        /// Filter value data type
        /// </summary>
        [DataMember]
        public OleDbType DataType { get; set; }
    }
}
