/*
 * Same shape as BookmarkIsExistRequest: a Required DmsInfo and an optional GroupName that may be
 * null.
 */
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System.ComponentModel.DataAnnotations;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Migrate
{
    public class LinkIsExistRequest
    {
        [Required]
        public DmsVlmInfo DmsInfo { get; set; }
        public string GroupName { get; set; }
    }
}
