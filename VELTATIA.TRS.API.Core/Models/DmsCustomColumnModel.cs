/*
 * Defines a custom list column by id and title, tied to a DMS, a volume, a document type and an
 * attribute.
 */
using System;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsCustomColumnModel
    {
        public string ColumnID { get; set; }
        public string Title { get; set; }
        public string DMS { get; set; }
        public string Volume { get; set; }
        public string DocumentType { get; set; }
        public string Attribute { get; set; }
    }
}
