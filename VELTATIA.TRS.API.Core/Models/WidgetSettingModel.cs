namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// One widget's saved settings; RegistrationName names the widget a derived setting type belongs to.
    /// </summary>
    public class WidgetSettingModel
    {
        public virtual string RegistrationName { get; }
        
        public string Name { get; set; }
        public string Title { get; set; }
        public string TabName { get; set; }
        public string Configuration { get; set; }
        public string Colors { get; set; }
        public int MaximumRecords { get; set; }
        public string GeneralData { get; set; }
        public int Top { get; set; }
        public int Order { get; set; }
        public string Position { get; set; }
        public string Resize { get; set; }
        public bool IsPublic { get; set; }
        public bool IsMultipleWidget { get; set; }
    }
}
