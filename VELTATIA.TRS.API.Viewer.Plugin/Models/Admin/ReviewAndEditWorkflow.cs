/*
 * Workflow modes, in which None is 0 and so also the default value.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Admin
{
    public enum ReviewAndEditWorkflow
    {
        None,
        Review,
        Edit
    }
}
