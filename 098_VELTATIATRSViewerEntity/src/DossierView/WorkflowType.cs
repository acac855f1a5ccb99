namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Explicit codes identify the level a workflow is attached to and must stay stable.
    /// </summary>
    public enum WorkflowType
    {
        Dossier = 0,
        Sequence = 1,
        Module = 2,
        Section = 3,
        Document = 4
    }
}
