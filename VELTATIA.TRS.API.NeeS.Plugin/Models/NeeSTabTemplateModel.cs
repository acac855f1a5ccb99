/*
 * Tab template entry built on the name and ID pair, adding a reference path, a size string and an
 * error message.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSTabTemplateModel : NameItemModel
    {
        public string ReferencePath { get; set; }

        public string Size { get; set; }

        public string ErrorMsg { get; set; }

        public NeeSTabTemplateModel(long id, string name) : base(id, name)
        {
        }

        public NeeSTabTemplateModel()
        {
        }
    }
}
