/*
 * Pairs a full path string with an ArchiveRepository object in one parameter object.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class RelativePathParams
    {
        public string fullPath { get; set; }
        public ArchiveRepository repository { get; set; }
    }
}
