using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using VELTATIA.TRS.API.Core.Enums;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// The Identity user behind the authenticator (two-factor) sign-in; its Id is the user key.
    /// </summary>
    public class ApplicationUser : IdentityUser
    {
        private const string AuthenticatorUriFormat = "otpauth://totp/{0}:{1}?secret={2}&issuer={0}&digits=6";

        /// <summary>
        /// The user's authenticator key, made first if the user has none, as the key to type in
        /// (groups of four, lower case) and as the otpauth URI of the QR code.
        /// </summary>
        public async Task<MFAResponseModel> LoadSharedKeyAndQrCodeUriAsync(UserManager<ApplicationUser> userManager, string appName)
        {
            var key = await userManager.GetAuthenticatorKeyAsync(this);
            if (string.IsNullOrEmpty(key))
            {
                await userManager.ResetAuthenticatorKeyAsync(this);
                key = await userManager.GetAuthenticatorKeyAsync(this);
            }

            return new MFAResponseModel
            {
                Result = MFAResultType.Succeeded,
                SharedKey = FormatKey(key),
                AuthenticatorUri = string.Format(AuthenticatorUriFormat, UrlEncoder.Default.Encode(appName ?? string.Empty), UrlEncoder.Default.Encode(UserName ?? string.Empty), key),
                MfaRegistered = TwoFactorEnabled
            };
        }

        /// <summary>
        /// Replaces the authenticator key with a new one and returns it as LoadSharedKeyAndQrCodeUriAsync does.
        /// </summary>
        public async Task<MFAResponseModel> GenerateNewAuthenticatorKey(UserManager<ApplicationUser> userManager, string appName)
        {
            await userManager.ResetAuthenticatorKeyAsync(this);
            return await LoadSharedKeyAndQrCodeUriAsync(userManager, appName);
        }

        private static string FormatKey(string key)
        {
            var result = new StringBuilder();
            for (int i = 0; i < key.Length; i += 4)
            {
                result.Append(key.Substring(i, System.Math.Min(4, key.Length - i))).Append(' ');
            }
            return result.ToString().TrimEnd().ToLowerInvariant();
        }
    }
}
