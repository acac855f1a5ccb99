namespace VELTATIA.TRS.ISM.Report.Logic
{
    /// <summary>
    /// Base of the Publisher reports.
    /// </summary>
    public abstract class AbstractPublisherReport : AbstractReportItem
    {
        public override string Product => "Publisher";
    }
}
