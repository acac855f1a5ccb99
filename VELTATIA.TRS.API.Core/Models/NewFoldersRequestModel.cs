/*
 * Batch form of the folder request. Required rejects a null NewFolderPaths list, but an empty list
 * still passes validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class NewFoldersRequestModel
    {
        [Required]
        public string Driver { get; set; }
        [Required]
        public string Volume { get; set; }
        [Required]
        public List<string> NewFolderPaths { get; set; }
    }
}
