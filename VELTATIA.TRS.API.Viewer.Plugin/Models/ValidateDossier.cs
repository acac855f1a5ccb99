/*
 * Carries a status flag, an error message and a data string; the explicit empty constructor leaves
 * them at false and null.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class ValidateDossier
    {
        public string ErrorMessage { get; set; }
        public bool Status { get; set; }
        public string Data { get; set; }
        public ValidateDossier()
        {
        }
    }
}
