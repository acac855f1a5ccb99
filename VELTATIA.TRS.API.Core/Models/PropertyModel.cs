namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A user property: PropertyValue is read with DefaultValue as the fallback.
    /// </summary>
    public class PropertyModel
    {
        public PropertyModel()
        {
        }
        
        public PropertyModel(string propertyKey, object propertyValue, object defaultValue)
        {
            PropertyKey = propertyKey;
            PropertyValue = propertyValue;
            DefaultValue = defaultValue;
        }
        
        public string PropertyKey { get; set; }
        public object PropertyValue { get; set; }
        public object DefaultValue { get; set; }
    }
}
