/*
 * Pairs the publication data to import with the settings that control the import.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class ImportPublicationModel
    {
        public PubImportModel Publication { get; set; }

        public PubImportControlModel Control { get; set; }
    }
}
