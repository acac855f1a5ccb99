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
        Document = 4,
        DOCUMENT = 5,
        DOSSIER = 6,
        DSD = 7,
        EAEUFolder = 8,
        EAEUModule = 9,
        EAEUNode = 10,
        Folder = 11,
        Leaf = 12,
        Node = 13,
        SECTION = 14,
        SUBMISSION = 15,
        Submission = 16
    }
}
