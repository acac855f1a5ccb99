/*
 * Carries a driver and volume pair with a user ID and password, plus a flag for applying mapping.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class LogOnProcedureModel
    {
        public string Driver { get; set; }
        public string Volume { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public bool ApplyMapping { get; set; }
    }
}
