using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Logic.Attributes;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A formatted attribute: its name, its format string and its arguments. OldName is null for a
    /// new attribute and names the attribute being edited otherwise.
    /// </summary>
    public class FormattedAttributeModel
    {
        public string Name { get; set; }
        public string OldName { get; set; }
        public string Format { get; set; }
        public List<FormatParameterModel> Parameter { get; set; }

        public FormattedAttributeModel Data2Model(FormattedAttribute attribute)
        {
            return new FormattedAttributeModel
            {
                Name = attribute.Name,
                Format = attribute.Format,
                Parameter = (attribute.Arguments ?? new string[0])
                    .Select(a => new FormatParameterModel { Attribute = a, State = FormatParameterState.Unchanged })
                    .ToList()
            };
        }
    }
}
