/*
 * Holds command service names as string constants so every caller uses one spelling.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    public class EctdCommandConstants
    {
        /// <summary>
        /// Each value repeats its own field name letter for letter; keep the two in step when
        /// adding entries.
        /// </summary>
        public const string CheckProductPermissionCommandService = "CheckProductPermissionCommandService";
        public const string NewApplicationCommandService = "NewApplicationCommandService";
        public const string NewSubmissionCommandService = "NewSubmissionCommandService";
        public const string CompileCommandService = "CompileCommandService";
        public const string ImportCommandService = "ImportCommandService";
        public const string CloneCommandService = "CloneCommandService";
        public const string ArchiveCommandService = "ArchiveCommandService";
        public const string EditApplicationCommandService = "EditApplicationCommandService";
        public const string TableArchiveCommandService = "TableArchiveCommandService";
        public const string UsersAndGroupsAccessCommandService = "UsersAndGroupsAccessCommandService";
    }
}
