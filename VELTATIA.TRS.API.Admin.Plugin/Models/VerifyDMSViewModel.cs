using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Request body for verifying DMS credentials: the users or groups whose credentials to read,
    /// the credentials (UserMappingKey) to verify among them, and whether the groups' credentials
    /// of a user are verified too.
    /// </summary>
    public class VerifyDMSViewModel
    {
        public long[] UserKeys { get; set; }
        public List<long> MappingKeys { get; set; }
        public bool IsUser { get; set; }
        public bool IsCheckShowCombinedCredentials { get; set; }
    }
}
