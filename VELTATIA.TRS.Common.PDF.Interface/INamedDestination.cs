namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Named destination of a PDF document with the view it goes to.
    /// </summary>
    public interface INamedDestination
    {
        string Name { get; }
        int Page { get; }
        string ActionType { get; }
        int ActionLeftCoord { get; }
        int ActionTopCoord { get; }
        int ActionRightCoord { get; }
        int ActionBottomCoord { get; }
        int ActionZoom { get; }
    }
}
