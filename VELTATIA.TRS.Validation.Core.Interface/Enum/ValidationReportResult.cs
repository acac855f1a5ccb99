namespace VELTATIA.TRS.Validation.Core.Interface.Enum
{
    /// <summary>
    /// Outcome of one rule of a validation report.
    /// </summary>
    public enum ValidationReportResult
    {
        NotDefined,
        Pass,
        Fail,
        Skipped
    }
}
