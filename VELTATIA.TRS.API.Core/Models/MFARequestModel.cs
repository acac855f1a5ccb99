using VELTATIA.TRS.API.Core.Enums;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// An authenticator request. Before sign-in the user is found through UserName and the
    /// TempSessionId of the pre-login session; UserKeys name the users an administrator removes
    /// the second factor of.
    /// </summary>
    public class MFARequestModel
    {
        public string UserName { get; set; }

        public string TempSessionId { get; set; }

        public string Code { get; set; }

        public MFARequestType Type { get; set; }

        public long[] UserKeys { get; set; }
    }
}
