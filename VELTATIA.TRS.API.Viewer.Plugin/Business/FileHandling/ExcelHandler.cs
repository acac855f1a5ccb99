/*
 * Converts a list of objects into a DataTable, and a DataTable into the bytes of an .xlsx workbook
 * through the Open XML SDK. ToDataTable makes one column per public instance property and one row
 * per item, with values in property order. ExportDataTableToExcel writes a single sheet named
 * "Sheet1". That sheet has a header row of column names, then one row per DataRow, with every cell
 * stored as a string. The two methods are independent, and a caller can chain them to go from
 * objects to a file.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using VELTATIA.TRS.Viewer;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using log4net;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;

public class ExcelHandler
{
    private static ILog _log = LogManager.GetLogger(typeof(AnnotationReportBusiness));

    public static DataTable ToDataTable<T>(List<T> items)
    {
        var dataTable = new DataTable(typeof(T).Name);

        // Get all the properties
        PropertyInfo[] Props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
        foreach (var myProp in Props)
        {
            // No type is given, so each DataColumn takes the DataTable default of string, and
            // values are stored as strings.
            dataTable.Columns.Add(myProp.Name);
        }

        foreach (var item in items)
        {
            // The values array is filled in Props order, so each value lands in the column added
            // for the same property.
            var values = new object[Props.Length];
            for (var i = 0; i < Props.Length; i++)
            {
                //inserting property values to datatable rows
                values[i] = Props[i].GetValue(item, null);
            }
            dataTable.Rows.Add(values);
        }
        return dataTable;
    }

    public static byte[] ExportDataTableToExcel(DataTable dataTable)
    {
        try
        {
            using (var memoryStrem = new MemoryStream())
            {
                // The package writes into the memory stream. Its bytes are complete only after the
                // document is disposed, which is why ToArray is called after this using block
                // ends.
                using (var document = SpreadsheetDocument.Create(memoryStrem, SpreadsheetDocumentType.Workbook))
                {
                    //Create the Excel file contents. This function is used when creating an Excel file either writing 
                    //to a file, or writing to a MemoryStream.             
                    var workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook();

                    //Add Sheets to the Workbook.
                    var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    var sheetData = new SheetData();
                    worksheetPart.Worksheet = new Worksheet(sheetData);

                    var sheets = workbookPart.Workbook.AppendChild(new Sheets());

                    //Add a Sheet to the SpreadSheet document.
                    var sheet = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" };
                    sheets.Append(sheet);

                    //Add Header Row.
                    var headerRow = new Row();
                    // The column names are kept in header order so every data row reads its cells
                    // in exactly that order.
                    var columns = new List<string>();

                    foreach (DataColumn dc in dataTable.Columns)
                    {
                        columns.Add(dc.ColumnName);
                        var cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(dc.ColumnName);
                        headerRow.AppendChild(cell);
                    }

                    sheetData.AppendChild(headerRow);

                    //Add Data Row
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        var dataRow = new Row();
                        foreach (var col in columns)
                        {
                            var cell = new Cell();
                            cell.DataType = CellValues.String;
                            // Each value is written as text via ToString, so numbers and dates
                            // appear as strings in the sheet. A DBNull becomes an empty string.
                            cell.CellValue = new CellValue(dr[col].ToString());
                            dataRow.AppendChild(cell);
                        }
                        sheetData.AppendChild(dataRow);
                    }

                    workbookPart.Workbook.Save();
                    document.Dispose();
                }
                return memoryStrem.ToArray();
            }
        }
        catch (System.Exception ex)
        {
            // Only the message is logged, and the exception is rethrown unchanged, so callers
            // still see the failure.
            _log.Error($"ExportDataTableToExcel at {ex.Message}");
            throw;
        }
    }
}
