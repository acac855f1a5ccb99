/*
 * Lowest entry in the application tree, below a submission; carries its own name and ID plus its
 * application and submission names and IDs, visible and flagged as metadata name by default.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSMetaDataNameModel
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string ApplicationId { get; set; }

        public string ApplicationName { get; set; }

        public string SubmissionId { get; set; }

        public string SubmissionName { get; set; }

        public bool IsRegional { get; set; }

        public bool Visible { get; set; } = true;

        public bool IsMetaDataName { get; set; } = true;
    }
}
