/*
 * Carries one required JWT token string.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class JwtTokenModel
    {
        [Required]
        public string Token { get; set; }
    }
}
