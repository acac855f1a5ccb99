namespace VELTATIA.TRS.Common.Data.Domain
{
    /// <summary> Kind of history entry (stored as the subject type of the entry). </summary>
    public enum HistoryType
    {
        Project,
        Update,
        Publication
    }
}
