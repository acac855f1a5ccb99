namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// One criterion of a report. Its ID is also its position in DataRequest.CriteriaValues (ID n
    /// is read from index n-1).
    /// </summary>
    public class ReportVariable
    {
        public ReportVariable(object report)
        {
            Report = report;
        }

        /// <summary>
        /// The report the variable belongs to.
        /// </summary>
        public object Report { get; }

        public long ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DataType Type { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>
        /// Names of the variables whose values the list of this variable depends on; the client
        /// asks for the list again when one of them changes.
        /// </summary>
        public string[] DependableColumns { get; set; }

        /// <summary>
        /// The values of this variable that enable the variables depending on it; any other value
        /// disables them.
        /// </summary>
        public string[] ValueExecuteEnableEvent { get; set; }

        /// <summary>
        /// Whether the client shows the variable disabled until a variable it depends on enables it.
        /// </summary>
        public bool IsDisable { get; set; }
    }
}
