/*
 * Holds a single value and its info type, without the name that ElnerenCategoryViewModel pairs
 * with it.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ElnerenValueViewModel : Core.Models.ModelBase
    {
        public string Value { get; set; }
        public string InfoType { get; set; }
    }
}
