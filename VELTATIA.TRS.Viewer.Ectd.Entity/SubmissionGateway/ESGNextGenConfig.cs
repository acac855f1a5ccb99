/*
 * Settings for the gateway API: host, client id, secret key and an email address.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway
{
    public class ESGNextGenConfig
    {
        public string ApiHost { get; set; }
        public string ClientId { get; set; }
        public string SecretKey { get; set; }
        public string Email { get; set; }
    }
}
