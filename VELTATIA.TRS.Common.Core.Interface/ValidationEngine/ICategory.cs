/*
 * A named, titled group of validation rules.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface.ValidationEngine
{
    public interface ICategory
    {
        string Name { get; set; }
        string Title { get; set; }
        IList<IRule> Rules {get; set;}
    }
}
