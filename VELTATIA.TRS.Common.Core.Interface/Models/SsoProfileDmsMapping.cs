/*
 * Maps an SSO profile to a DMS, a volume and a data string.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class SsoProfileDmsMapping
    {
        public string Dms { get; set; }

        public string Volume { get; set; }
        public string Data { get; set; }
    }
}
