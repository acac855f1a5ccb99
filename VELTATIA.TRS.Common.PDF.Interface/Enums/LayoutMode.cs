namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// Page layout a PDF document opens with.
    /// </summary>
    public enum LayoutMode
    {
        Default,
        SinglePage,
        Continuous,
        Facing,
        ContinuousFacing
    }
}
