namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Explicit codes identify the level a workflow is attached to and must stay stable.
    /// The upper-case names and Submission, Folder and Leaf are other callers' names for the same
    /// levels (the dossier searches read the dossier's status as Type 0).
    /// </summary>
    public enum WorkflowType
    {
        Dossier = 0,
        Sequence = 1,
        Module = 2,
        Section = 3,
        Document = 4,
        DSD = 7,
        EAEUFolder = 8,
        EAEUModule = 9,
        EAEUNode = 10,
        Node = 13,
        AdditionalDocument = 17,
        PrimaryDocument = 18,
        DOSSIER = Dossier,
        SUBMISSION = Sequence,
        Submission = Sequence,
        SECTION = Section,
        Folder = Section,
        DOCUMENT = Document,
        Leaf = Document
    }
}
