/*
 * Names a kind of log along with a pattern string and its log path.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class LogTypeModel
    {
        public string Name { get; set; }
        public string Pattern { get; set; }
        public string LogPath { get; set; }
    }
}
