/*
 * A named functionality and its optional parameters, both nullable.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class PrivilegeModel
    {
        public string? Functionality { get; set; }
        public string[]? Parameters { get; set; }
    }
}
