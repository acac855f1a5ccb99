/*
 * Pairs a full path with a function name for an access check.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class HasAccessRequestModel
    {
        public string FullPath { get; set; }
        public string Function { get; set; }
    }
}
