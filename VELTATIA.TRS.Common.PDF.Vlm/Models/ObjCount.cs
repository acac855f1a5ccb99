using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    /// <summary>
    /// Model representing object counts for a DMS document.
    /// </summary>
    public class ObjCount
    {
        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        public long Count { get; set; }
        
        /// <summary>
        /// Gets or sets the document key.
        /// </summary>
        public long DocumentKey { get; set; }
    }
}
