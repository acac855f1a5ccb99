/*
 * Holds a folder type, a folder path and a format string, all three set together through the
 * constructor; the class has no parameterless constructor.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class ConfigFolderModel
    {
        public string FolderType { get; set; }
        public string FolderPath { get; set; }
        public string FormatString { get; set; }

        public ConfigFolderModel(string folderType, string folderPath, string formatString)
        {
            FolderType = folderType;
            FolderPath = folderPath;
            FormatString = formatString;
        }
    }
}
