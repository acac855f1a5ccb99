/*
 * Search type, attribute name and attribute type for an operator lookup.
 */
using VELTATIA.TRS.Common.Utility.Helper.Enums;

namespace VELTATIA.TRS.API.Core.Models
{
    public class GetOperatorModel
    {
        public SearchTypeEnum SearchType { get; set; }
        public string AttributeName { get; set; }
        public string AttributeType { get; set; }
    }
}
