/*
 * Request for a file or folder given by path; only FullPath and IsFolder are marked required,
 * while the driver, volume, ids, parent path, version and content type are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class FileValidationRequestModel
    {
        public string Driver { get; set; }
        public string Volume { get; set; }
        public string InitialID { get; set; }

        [Required]
        public string FullPath { get; set; }
        public string ParentFullPath { get; set; }
        public string ParentNativeObjectID { get; set; }
        public string Version { get; set; }
        public string ContentType { get; set; }

        [Required]
        public bool IsFolder { get; set; }
    }
}
