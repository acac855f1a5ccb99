namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    /// <summary>
    /// Stored state of a bookmark or link.
    /// </summary>
    public enum StateFlag
    {
        StateFlagSaved = 1,
        StateFlagMarkedForDelete = 3
    }
}
