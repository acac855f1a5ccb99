/*
 * Describes a volume by name, root path, server, port and URL. All five properties carry Required,
 * which data-annotation validation checks when the model is validated.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class Webtop
    {
        [Required]
        public string VolumeName { get; set; }
        [Required]
        public string RootPath { get; set; }
        [Required]
        public string Server { get; set; }
        [Required]
        public int Port { get; set; }
        [Required]
        public string Url { get; set; }
    }
}
