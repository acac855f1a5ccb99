/*
 * Login request body: a required user name and password, plus optional extra info, an
 * authentication type and a forwarded client IP.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class AccountModel : ModelBase
    {
        [Required]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
        public string AddInfo { get; set; }
        /// <summary>
        /// DefaultValue is metadata only; the property itself still starts at 0.
        /// </summary>
        [DefaultValue(1)]
        public int AuthenticationType { get; set; }
        public string ForwaredClientIpAddress{ get; set; }
    }
}
