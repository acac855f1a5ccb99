namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    /// <summary>
    /// Format of a study file of an ELNEREN study, which decides how its name is read and shown.
    /// </summary>
    public enum StudyFileFormat
    {
        Normal,
        PDF,
        CRF,
        SP,
        Encoding,
        Decoding,
        Display,
        DisplayCRF,
        DisplaySP
    }
}
