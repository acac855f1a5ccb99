/*
 * Named category that only reuses NamedObjectModel's copying of name, ID and description.
 */
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class CategoryModel: NamedObjectModel
    {
        public CategoryModel(INamedObject namedObject) : base(namedObject)
        {
        }

        public CategoryModel()
        {
        }
    }
}
