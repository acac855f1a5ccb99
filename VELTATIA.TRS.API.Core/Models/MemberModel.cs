/*
 * Pairs a string key with a boolean flag.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class MemberModel
    {
        public string Key { get; set; }
        public bool Value { get; set; }
    }
}
