using System.Collections.Generic;
using System.Data.OleDb;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.JobView
{
    /// <summary>
    /// Filter, sort and paging conditions for the caching job report.
    /// </summary>
    public class CachingJobReportPagingCondition
    {
        public long Id { get; set; }
        /// <summary>
        /// Type, status and dates come as strings and are parsed or matched by whoever reads them.
        /// </summary>
        public string JobType { get; set; }
        public string DossierType { get; set; }
        public string Status { get; set; }
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        /// <summary>
        /// PageSize and PageIndex together choose the page of rows returned.
        /// </summary>
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
        /// <summary>
        /// Column and direction used to sort the rows.
        /// </summary>
        public string SortColumn { get; set; }
        public string SortType { get; set; }
        /// <summary>
        /// Language code for the report text.
        /// </summary>
        public string Lang { get; set; }
        /// <summary>
        /// Extra column filters added to those above.
        /// </summary>
        public List<FilterObject> FilterObjectList { get; set; }
        public long JobId { get; set; }
    }

    /// <summary>
    /// One column filter: the column, how it compares, its OleDb data type and its value.
    /// </summary>
    public class FilterObject
    {
        /// <summary>
        /// Column Name : For example UDocType,ChngOpCode,CRUDOperation
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Comparision : where UDocType = 'ELNEREN' : where that is a comparision UDocType is a column name and ELNEREN is the Value. so = is a comparision
        /// </summary>
        public VELTATIA.TRS.Viewer.Entity.FilterType Type { get; set; }

        /// <summary>
        /// Class of Datatype : For example ELNEREN,IN,String : it represent ELNEREN is a String
        /// </summary>
        public OleDbType DataType { get; set; }

        /// <summary>
        /// For set value without quote
        /// For example: IN (2,4) where UDocType = 'ELNEREN' Join = 1 Date = 1
        /// </summary>
        public string Value { get; set; }
    }
}
