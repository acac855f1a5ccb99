/*
 * How a workflow was updated; Automatically (1) and Automatic (2) are different values.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public enum WorkflowUpdateType
    {
        Manually = 0,
        Automatically = 1,
        Automatic = 2,
        System = 3
    }
}
