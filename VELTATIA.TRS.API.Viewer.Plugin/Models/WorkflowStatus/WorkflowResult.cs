/*
 * Workflow outcomes, in which Success is 0 and the default, and Failed is 4.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public enum WorkflowResult
    {
        Success,
        NotHavePermission,
        LockSection,
        ReadOnlyPrimaryNode,
        Failed
    }
}
