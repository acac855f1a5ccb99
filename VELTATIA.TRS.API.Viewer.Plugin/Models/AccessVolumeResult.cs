/*
 * Reports, for a user name, whether access is possible, plus any error message text.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
   public class AccessVolumeResult
    {
        public string UserName { get; set; }
        public bool CanAccess { get; set; }
        public string ErrorMsg { get; set; }
    }
}
