/*
 * Result of creating a publication: a numeric result type and the new publication's ID.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class CreatePublicationModel
    {
        public int ResultType { get; set; }

        public long PublicationId { get; set; }
    }
}
