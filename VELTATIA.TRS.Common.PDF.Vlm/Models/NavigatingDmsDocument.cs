/*
 * Extends DmsInfoBase with the identifiers and metadata of a DMS document being navigated to:
 * object id, reference path, file name, rendition flag, page count, dates and leaf node key.
 */
using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    public class NavigatingDmsDocument : DmsInfoBase
    {
        public string ObjectId { get; set; }
        public string RefPath { get; set; }
        public string FileName { get; set; }
        public int IsPrimaryRendition { get; set; }
        public int PageCount { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public long LeafNodeKey { get; set; }
    }
}
