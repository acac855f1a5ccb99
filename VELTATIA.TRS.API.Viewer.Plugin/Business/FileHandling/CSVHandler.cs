/*
 * Builds CSV text from a list of T objects by reflection: one header line from a
 * property-name-to-label map, then one line per item with each public property value quoted.
 * GetCSVContent calls the overridden GetContent. GetContent writes the header through
 * GetHeaderField and each row through ConvertToCsvFields. Both walk typeof(T).GetProperties() in
 * the same order, so header labels and values line up column by column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using VELTATIA.TRS.Viewer;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;

public class CSVHandler<T> : ContentCSVConverter where T : class
{
    /// <summary>
    /// The open generic type is used, so every closed CSVHandler&lt;T&gt; logs under one logger
    /// name.
    /// </summary>
    private static ILog _log = LogManager.GetLogger(typeof(CSVHandler<>));
    private Dictionary<string, string> headerReportNames;

    /// <summary>
    /// GetCSVContent
    /// </summary>
    /// <returns></returns>
    public StringBuilder GetCSVContent()
    {
        return GetContent();
    }

    private List<T> dataList = new List<T>();
    public CSVHandler(List<T> data, Dictionary<string, string> headerReportName)
    {
        dataList = data;
        headerReportNames = headerReportName;
    }

    /// <summary>
    /// GetContent
    /// </summary>
    /// <returns></returns>
    protected override StringBuilder GetContent()
    {
        StringBuilder content = new StringBuilder();
        var properties = typeof(T).GetProperties();
        content.Append(GetHeaderField(properties));
        foreach (var item in dataList)
        {
            content.Append(ConvertToCsvFields(",", item));
        }
        return content;
    }

    /// <summary>
    /// GetHeaderField
    /// </summary>
    /// <param name="properties"></param>
    /// <returns></returns>
    private StringBuilder GetHeaderField(PropertyInfo[] properties)
    {
        StringBuilder strHeader = new StringBuilder();
        bool isHeader = false;
        foreach (var proInfo in properties)
        {
            if (isHeader)
            {
                strHeader.Append(",");
            }
            else
            {
                isHeader = true;
            }

            // Keys match property names case-insensitively. If no key matches, FirstOrDefault
            // yields a default pair whose Value is null, and the column header is left blank. The
            // comma is still written, so the column count is kept: properties Id, Name with map
            // {"name": "Full Name"} give ",Full Name".
            var field = headerReportNames.FirstOrDefault(x => x.Key.ToLower() == proInfo.Name.ToLower());
            if (!string.IsNullOrEmpty(field.Value))
            {
                strHeader.Append(field.Value);
            }
        }
        return strHeader.Append("\n");
    }
    /// <summary>
    /// ConvertToCsvFields
    /// </summary>
    /// <param name="separater"></param>
    /// <param name="job"></param>
    /// <returns></returns>
    protected StringBuilder ConvertToCsvFields(string separater, T job)
    {
        StringBuilder csvFields = new StringBuilder();
        var proInfo = typeof(T).GetProperties();
        // The separator is written before every property except the first, so a row never starts
        // or ends with a comma.
        var isHeader = true;
        foreach (var pro in proInfo)
        {
            if (!isHeader)
            {
                csvFields.Append(separater);
            }
            else
            {
                isHeader = false;
            }
            var val = pro.GetValue(job, null);
            if (val != null)
            {
                // Non-null values pass through the base class ConvertSpecialCharacter and are
                // wrapped in double quotes. A null value becomes an empty quoted field "", so each
                // row always has one field per property.
                csvFields.Append(string.Format("\"{0}\"", ConvertSpecialCharacter(val.ToString())));
            }
            else
            {
                csvFields.Append("\"\"");
            }
        }
        return csvFields.Append("\n");
    }
}
