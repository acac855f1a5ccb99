/*
 * One search condition: the attribute name and type, an operator, a value, and an and/or connector
 * held as a string.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsPropertyModel
    {
        public string AttributeName { get; set; }

        public string AttributeType { get; set; }

        public string Operator { get; set; }

        public string Value { get; set; }

        public string IsAndOr { get;  set; }
    }
}
