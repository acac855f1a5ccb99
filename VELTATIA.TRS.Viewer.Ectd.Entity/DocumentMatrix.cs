/*
 * Holds the submission type mappings of a document type mapping matrix; the list starts empty, so
 * callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// Document Type Mapping Matrix
    /// </summary>
    public class DocumentMatrix
    {
        public List<SubmissionTypeMapping> SubmissionTypes { get; set; }

        public DocumentMatrix()
        {
            SubmissionTypes = new List<SubmissionTypeMapping>();
        }
    }
}
