/*
 * SSO profile settings: authority, client id, OIDC setting, login hint and TRS user name.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class SsoProfileModel
    {
        public const string OpenId = "OpenID Connect";
        public const string Saml = "SAML";
        public string Id { get; set; }
        public string Alias { get; set; }
        public string Authority { get; set; }
        public string ClientId { get; set; }
        public string OidcSetting { get; set; }
        public string LoginHint { get; set; }
        /// <summary>
        /// A new profile uses OpenID Connect unless Type is set to another value, for example Saml.
        /// </summary>
        public string Type { get; set; } = OpenId;
        public string TrsUserName { get; set; }
    }
}
