/*
 * Holds command-name string constants whose values match their field names, so callers can refer
 * to a command name without repeating the literal.
 */
namespace VELTATIA.TRS.API.Val.Plugin.Attributes
{
    public class ValidationCommandConstants
    {
        public const string CheckProductPermissionCommandService = "CheckProductPermissionCommandService";
        public const string ValChangeValidationPriorityCommand = "ValChangeValidationPriorityCommand";
        public const string ValNewValidationCommandService = "ValNewValidationCommandService";
        public const string ValRemoveJobCommandService = "ValRemoveJobCommandService";
    }
}
