/*
 * Identifies a document node by id and name, while the constructor leaves MissingExtension null
 * until it is set separately.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class UpdateDocumentNodeModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string MissingExtension { get; set; }
        public UpdateDocumentNodeModel(long id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
