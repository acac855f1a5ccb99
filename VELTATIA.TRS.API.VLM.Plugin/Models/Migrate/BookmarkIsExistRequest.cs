/*
 * Names a document through a Required DmsInfo, plus an optional GroupName that may stay null.
 */
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System.ComponentModel.DataAnnotations;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Migrate
{
    public class BookmarkIsExistRequest
    {
        [Required]
        public DmsVlmInfo DmsInfo { get; set; }
        public string GroupName { get; set; }
    }
}
