using System.Data.OleDb;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Entity.Report
{

    /// <summary>
    /// Paging condition sent over DataContract. The page index base and the sort type values are
    /// set by whoever reads these.
    /// </summary>
    [DataContract]
    public abstract class AbstractPagingCondition
    {
        /// <summary>
        /// Page Size
        /// </summary>
        [DataMember]
        public int PageSize { get; set; }

        /// <summary>
        /// Page Index
        /// </summary>
        [DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// Sort Column
        /// </summary>
        [DataMember]
        public string SortColumn { get; set; }

        /// <summary>
        /// Sort Type
        /// </summary>
        [DataMember]
        public string SortType { get; set; }

        /// <summary>
        /// User Id
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        /// <summary>
        /// Filter Object List
        /// </summary>
        [DataMember]
        public List<FilterObject> FilterObjectList { get; set; }

        /// <summary>
        /// Filter Objects
        /// </summary>
        [DataMember]
        public List<object> FilterObjects { get; set; }
    }
}
