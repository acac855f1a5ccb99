namespace VELTATIA.TRS.Common.At.Enums
{
    /// <summary>
    /// Subject types of audit trail entries that record an action of a kind rather than of an
    /// object.
    /// </summary>
    public static class ActionRelatedTo
    {
        public const int Administration = 1;
    }
}
