/*
 * Identifies one DMS file by driver, volume, object ID and version, with content type;
 * KeyPressState defaults to -1.
 */
using System.IO;
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class FileInforModel
    {
        public string Driver { get; set; }

        public string Volume { get; set; }

        public string ObjectID { get; set; }

        public string VersionLabel { get; set; }

        public string ContentType { get; set; }

        public int KeyPressState { get; set; } = -1;
    }
}
