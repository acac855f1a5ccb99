/*
 * One validation rule: its name, code, checked flag, severity as both text and id, description and
 * class names.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface.ValidationEngine
{
    public interface IRule
    {
        string Name { get; set; }
        string Code { get; set; }
        bool Checked { get; set; }
        string Serverity { get; set; }
        int ServerityID { get; set; }
        string Description { get; set; }
        IList<string> ClassNames { get; set; }

    }
}
