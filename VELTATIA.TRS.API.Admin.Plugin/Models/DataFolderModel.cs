namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Request body of folder management: a copy or output folder's name (ValueName) and location
    /// (StringValue); SelectedFolder names the entry being modified.
    /// </summary>
    public class DataFolderModel
    {
        public string ValueName { get; set; }
        public string StringValue { get; set; }
        public string SelectedFolder { get; set; }
    }
}
