namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    /// <summary>
    /// The two eCTD formats a dossier's submissions can have; a mixed dossier holds both. The
    /// names are the dossier types the eCTD managers are registered under.
    /// </summary>
    public enum EctdDossierType
    {
        eCTD,
        eCTD4
    }
}
