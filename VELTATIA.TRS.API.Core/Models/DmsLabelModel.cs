/*
 * A label value and whether it is implicit.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsLabelModel
    {
        public string Value { get; set; }

        public bool IsImplicit { get; set; }
    }
}
