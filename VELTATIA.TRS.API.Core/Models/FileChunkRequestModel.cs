/*
 * Request naming a DMS file with its content type, file name and extension; all four are required
 * for model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class FileChunkRequestModel
    {
        [Required]
        public DmsFileModel DmsFile { get; set; }

        [Required]
        public string ContentType { get; set; }

        [Required]
        public string FileName { get; set; }

        [Required]
        public string FileExtension { get; set; }
    }
}
