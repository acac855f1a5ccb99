namespace VELTATIA.TRS.eCTD.Core.Interface.Pdf
{
    /// <summary>
    /// An action of a PDF bookmark or link.
    /// </summary>
    public interface IAction
    {
        bool IsValid { get; }
        string SubType { get; }
        string Destination { get; }
        string Location { get; }
        string FileSpec { get; }
        bool HasNamedDest { get; }
    }
}
