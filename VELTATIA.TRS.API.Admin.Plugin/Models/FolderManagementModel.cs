using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A configured copy or output folder: its name (ValueName) and location (StringValue).
    /// </summary>
    public class FolderManagementModel
    {
        public long ID { get; set; }
        public string ValueName { get; set; }
        public string StringValue { get; set; }

        public FolderManagementModel()
        {
        }

        public FolderManagementModel(IConfig config)
        {
            ID = config.ID;
            ValueName = config.ValueName;
            StringValue = config.StringValue;
        }
    }
}
