/*
 * Pairs an attribute name with its data type, held as text.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class AttributeDataTypeModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
