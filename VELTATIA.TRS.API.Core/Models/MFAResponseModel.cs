using VELTATIA.TRS.API.Core.Enums;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// The answer to an authenticator request: the result, a message key for the client, the
    /// sign-in token object once a session is opened (Data), and for set-up the shared key and
    /// the otpauth URI the QR code shows.
    /// </summary>
    public class MFAResponseModel
    {
        public MFAResultType Result { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }

        public bool MfaRegistered { get; set; }

        public string SharedKey { get; set; }

        public string AuthenticatorUri { get; set; }
    }
}
