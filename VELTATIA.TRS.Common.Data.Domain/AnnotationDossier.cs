/*
 * Defines a page of annotation report rows together with its paging state. AnnotationDossierModel
 * holds skip counters, a first-page flag and the list of AnnotationReport rows. Each row describes
 * one annotation's document, DMS location, authorship, page and sequence.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class AnnotationDossierModel
    {
        public int SkipSequence { get; set; }
        public int SkipRecord { get; set; }
        public bool isFirstPage { get; set; }
        /// <summary>
        /// Left null until assigned, because the class has no constructor that creates the list.
        /// </summary>
        public List<AnnotationReport> AnnotationReportData { get; set; }
    }

    public class AnnotationReport
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string DMSType { get; set; }
        public string DMSVolume { get; set; }
        public string Content { get; set; }
        public string Type { get; set; }
        public string SubType { get; set; }
        public string DocVersion { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public string OwnedBy { get; set; }
        public bool IsPrivate { get; set; }
        public string Author { get; set; }
        public int PageNumber { get; set; }
        public int ToSequence { get; set; }
        public string SequenceNumber { get; set; }
        public string UrlOpenRepository { get; set; }
    }
}
