/*
 * Request to create one folder under a driver and volume. DataAnnotations validation fails when
 * Driver, Volume or NewFolderPath is null or empty, while ParentObjectId may be left out.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class NewFolderRequestModel
    {
        [Required]
        public string Driver { get; set; }
        [Required]
        public string Volume { get; set; }
        public string ParentObjectId { get; set; }
        [Required]
        public string NewFolderPath { get; set; }
    }
}
