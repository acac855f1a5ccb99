/*
 * Nullable name and value pair with no behavior.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class NameValueModel
    {
        public string? Name { get; set; }
        public string? Value { get; set; }
    }
}
