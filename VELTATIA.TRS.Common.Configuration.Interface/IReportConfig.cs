/*
 * Declares a report's output folder, file name, template and style, all as strings.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface IReportConfig
    {
        string OutputFolder { get; set; }

        string ReportFileName { get; set; }

        string ReportTemplate { get; set; }

        string ReportStyle { get; set; }
    }
}
