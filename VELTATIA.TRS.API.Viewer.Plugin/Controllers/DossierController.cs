namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// The viewer's dossier controller is not among the plugin's files; the agent and advanced
    /// search controllers log under its name. Static, so MVC does not take it for a controller.
    /// </summary>
    public static class DossierController
    {
    }
}
