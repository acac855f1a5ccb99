/*
 * Request to copy one DMS file into a target folder, giving its content type, file name and
 * extension; every property is required for model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class CopyFileRequestModel
    {
        [Required]
        public DmsFolderModel TargetFolder { get; set; }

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
