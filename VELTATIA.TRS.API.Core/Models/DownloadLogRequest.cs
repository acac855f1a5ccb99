/*
 * Request to download log files, giving the server, the log type, the log path and an array of
 * file names, all required.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DownloadLogRequest
    {
        [Required]
        public string ServerName { get; set; }
        [Required]
        public string LogType { get; set; }
        [Required]
        public string LogPath { get; set; }
        [Required]
        public string[] FileName { get; set; }
    }
}
