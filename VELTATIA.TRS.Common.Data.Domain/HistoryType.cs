namespace VELTATIA.TRS.Common.Data.Domain
{
    /// <summary>
    /// Kind of history entry, passed as the subject type of the entry, so the numbers are those
    /// of the audit trail's subject types: a publication's tree node, a user, a publication.
    /// </summary>
    public enum HistoryType
    {
        Project = 10,
        Update = 11,
        Publication = 8
    }
}
