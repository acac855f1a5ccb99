namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Whether a publication goes into a new application or an existing one (NewAppSubFromPublicationModel.ApplicationProcess).
    /// </summary>
    public enum ApplicationProcessType
    {
        New,
        Existing
    }
}
