/*
 * Four boolean switches for publication import, all false unless set.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubImportControlModel
    {
        public bool OutputTypeEnable { get; set; }
        public bool PublicationNameEnable { get; set; }
        public bool OverridePubNameEnable { get; set; }
        public bool ChangeTemplate { get; set; }
    }
}
