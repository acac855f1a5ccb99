namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierList;

/// <summary>
/// The archive repository a dossier list row lives in.
/// </summary>
public class Repository
{
    public string ArchiveType { get; set; }

    public string ArchivePath { get; set; }

    public bool IsNonhieStructure { get; set; }
}
