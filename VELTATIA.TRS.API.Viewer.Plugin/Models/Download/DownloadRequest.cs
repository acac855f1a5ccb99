/*
 * Holds two download inputs: a file given by full path, initial id and version, or a whole dossier
 * given by key.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Download
{
    public class DownloadRequest
    {
        public string FullPath { get; set; }
        public string InitialID { get; set; }
        public string Version { get; set; }
    }

    public class DownloadDossierRequest
    {
        public long DossierKey { get; set; }
    }
}
