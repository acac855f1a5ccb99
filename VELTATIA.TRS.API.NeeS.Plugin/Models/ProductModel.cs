/*
 * Named object model for a product; its Category explorer model is not set by the constructor.
 */
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class ProductModel : NamedObjectModel
    {
        public PublicationExplorerModel<CategoryModel> Category { get; set; }

        public ProductModel(INamedObject namedObject) : base(namedObject)
        {
        }
    }
}
