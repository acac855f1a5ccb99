/*
 * Name with an untyped object value.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class Property
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
    
}
