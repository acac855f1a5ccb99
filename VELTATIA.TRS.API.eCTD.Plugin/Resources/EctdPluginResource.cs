namespace VELTATIA.TRS.API.eCTD.Plugin.Resources
{
    /// <summary>
    /// Marks the eCTD plugin's localized strings; localizers are created for this type.
    /// </summary>
    public class EctdPluginResource
    {
    }
}
