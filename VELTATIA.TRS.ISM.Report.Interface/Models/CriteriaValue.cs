namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// The value the user gave for the report variable with the same ID.
    /// </summary>
    public class CriteriaValue
    {
        public long Id { get; set; }

        public object Value { get; set; }
    }
}
