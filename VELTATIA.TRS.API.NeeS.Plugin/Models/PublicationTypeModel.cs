/*
 * A publication type built from a named object through the base model; Product stays null until
 * set.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PublicationTypeModel : NamedObjectModel
    {
        public PublicationExplorerModel<ProductModel> Product { get; set; }

        public PublicationTypeModel(Common.Data.Interface.INamedObject namedObject)
            : base(namedObject)
        {
        }
    }
}
