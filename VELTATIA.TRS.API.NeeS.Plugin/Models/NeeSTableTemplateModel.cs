/*
 * Table template entry built on the name and ID pair, adding a reference path and an error
 * message; unlike the tab template it has no size.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSTableTemplateModel : NameItemModel
    {
        public string ReferencePath { get; set; }

        public string ErrorMsg { get; set; }

        public NeeSTableTemplateModel(long id, string name) : base(id, name)
        {
        }

        public NeeSTableTemplateModel()
        {
        }
    }
}
