namespace VELTATIA.TRS.Common.PDF.Logic.Transfer
{
    /// <summary>
    /// Link actions whose destination is a stored document, numbered as those action types:
    /// a remote go-to into another PDF and an opened file.
    /// </summary>
    public enum LMHyperlinkOperType
    {
        LmhotExtPDF = 1,
        LmhotInternalPDFGOTO = 2
    }
}
