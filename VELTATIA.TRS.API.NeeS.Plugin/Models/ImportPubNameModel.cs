/*
 * Import source folder, an integer ImportFile value and an import type string.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class ImportPubNameModel
    {
        public string FileFolder { get; set; }

        public int ImportFile { get; set; }

        public string ImportType { get; set; }
    }
}
