namespace VELTATIA.TRS.Pub.Main.Interface.Enums
{
    /// <summary>
    /// The template object an export element stands for (its id, name and description attributes
    /// are read from that object).
    /// </summary>
    public enum ExportObjectType
    {
        PublicationMasterPage = 1,
        TabMasterPage = 2,
        TabTemplate = 3,
        CoverPage = 4,
        CoverMasterPage = 5,
        NodeCoverPage = 6,
        NodeCoverMasterPage = 7,
        TableMasterPage = 8,
        TableTemplate = 9
    }
}
