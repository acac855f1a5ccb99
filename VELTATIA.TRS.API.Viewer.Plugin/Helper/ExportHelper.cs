using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.Configuration;
using System.Configuration;
using System.Text;

namespace VELTATIA.TRS.API.Viewer.Plugin.Helper
{
    public class ExportHelper
    {
        /// <summary>
        /// Excel allows 1048576 rows per sheet; this leaves one row for the header.
        /// </summary>
        public const int MAX_ROWS_EXCEL_CSV = 1048575; // Max dòng của Excel

        private int _limitRowExport = -1;

        public int LimitRowExport
        {
            get
            {
                try
                {
                    // A negative value marks "not yet read", so the setting is parsed once per
                    // instance and then cached.
                    if (_limitRowExport < 0)
                    {
                        var maxRow = ViewerAppSettings.Configuration?.AppSettings.Settings?["ExportDossier.LimitRowExport"]?.Value;
                        // A missing or empty setting falls back to the spreadsheet row limit. A
                        // value that isn't a number throws, which is caught below and also falls
                        // back.
                        _limitRowExport = string.IsNullOrEmpty(maxRow) ? MAX_ROWS_EXCEL_CSV : int.Parse(maxRow);
                    }
                }
                catch
                {
                    _limitRowExport = MAX_ROWS_EXCEL_CSV;
                }
                return _limitRowExport;
            }
        }

        public static List<T[]> SplitArray<T>(List<T> array, int chunkSize)
        {
            // Items are grouped by their index divided by chunkSize. For example, 5 items with
            // chunkSize 2 give chunks of 2, 2 and 1.
            return array
                .Select((value, index) => new { value, index })
                .GroupBy(x => x.index / chunkSize)
                .Select(group => group.Select(x => x.value).ToArray())
                .ToList();
        }

        /// <summary>
        /// Export data with total data (optional) 
        /// </summary>
        /// <typeparam name="T">Type of data of table</typeparam>
        /// <typeparam name="U">Type of data json need total</typeparam>
        /// <param name="dataList">Data list export</param>
        /// <param name="filePath">File path export</param>
        /// <param name="headers">Name of headers</param>
        /// <param name="dataMapping">Map data into column cell export</param>
        /// <param name="listTotal">Data list json need total</param>
        /// <param name="totalDataMapping">Map data into column cell export</param>
        /// <returns>List file paths export</returns>
        public List<string> ExportToExcel<T, U>(List<T> dataList, string filePath, List<string> headers, Dictionary<int, Func<T, string>> dataMapping,
                                                List<U>? listTotal = null, Dictionary<int, Func<U, string>>? totalDataMapping = null,
                                                List<string> rowValues = null, List<string> columnValues = null,
                                         Dictionary<(string, string), string> matrix = null)
        {
            List<string> listFilePathExport = new List<string>();
            List<T[]> listSplitData = new List<T[]>();

            // The chunks are computed but never used further here; the whole dataList is written
            // to one file. An explicit LimitRowExport of 0 would make the division throw.
            listSplitData = SplitArray(dataList, LimitRowExport);

            using (SpreadsheetDocument document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook))
            {
                // Add a WorkbookPart to the document
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());

                // Add a WorksheetPart to the WorkbookPart
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var worksheet = new Worksheet(new SheetData());
                worksheetPart.Worksheet = worksheet;

                // Append a new worksheet
                var sheet = new Sheet()
                {
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = "Exported Data"
                };
                sheets.Append(sheet);

                var sheetData = worksheet.GetFirstChild<SheetData>();

                WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = CreateStylesheet();
                stylesPart.Stylesheet.Save();

                AddHeaderRow(sheetData, headers);

                // Widths are computed for every header column and inserted before SheetData,
                // because Columns must precede SheetData in the worksheet element order.
                var maxColumnWidths = GetMaxColumnWidths(headers, dataList, dataMapping, listTotal, totalDataMapping, rowValues, columnValues);
                AdjustColumnWidths(worksheet, maxColumnWidths);

                // Export data (enrich) data + json total
                if (listTotal != null && listTotal.Count > 0)
                {
                    // When listTotal is non-empty but both matrix and totalDataMapping are null,
                    // only the header row is written.
                    if (matrix != null)
                    {
                        ExportWithTotalDataByMatrix(sheetData, dataList, dataMapping, matrix, columnValues, rowValues);
                    }
                    else if (totalDataMapping != null)
                    {
                        ExportWithTotalData(sheetData, dataList, dataMapping, listTotal, totalDataMapping);
                    }
                }
                // Export data data table 
                else
                {
                    ExportWithoutTotalData(sheetData, dataList, dataMapping);
                }
            }

            listFilePathExport.Add(filePath);
            return listFilePathExport;
        }

        private void AddHeaderRow(SheetData sheetData, List<string> headers)
        {
            Row headerRow = new Row();
            foreach (var header in headers)
            {
                Cell cell = new Cell()
                {
                    CellValue = new CellValue(header),
                    DataType = CellValues.String,
                    StyleIndex = 1 // Áp dụng CellFormat có nền xám và chữ trắng
                };
                // Empty headers keep the default style (0), so separator columns don't show the
                // gray header fill. Headers must not be null, since their Length is read when
                // sizing the columns.
                if (string.IsNullOrEmpty(header))
                {
                    cell = new Cell()
                    {
                        CellValue = new CellValue(header),
                        DataType = CellValues.String,
                        StyleIndex = 0
                    };
                }

                headerRow.AppendChild(cell);
            }

            sheetData.AppendChild(headerRow);
        }

        /// <summary>
        /// Tìm max width của dataFile, dataTotal, listHeader
        /// </summary>
        private int[] GetMaxColumnWidths<T, U>(List<string> headers, List<T> dataFile, Dictionary<int, Func<T, string>> dataMapping, List<U> listTotal, Dictionary<int, Func<U, string>> totalDataMapping
            , List<string> rowValues = null, List<string> columnValues = null)
        {
            int[] maxColumnWidths = new int[headers.Count];

            // Initialize the max width based on header lengths
            for (int i = 0; i < headers.Count; i++)
            {
                maxColumnWidths[i] = headers[i].Length;
            }

            // CheckNumber "Data" + ("Json" & "TotalDataMapping")
            if (listTotal != null && listTotal.Count > 0 && totalDataMapping != null)
            {
                // Xử lý tìm ra dataTotal max (dataTotal có nhiều dòng do key "Data" trong totaljson có nhiều sub key)
                foreach (var total in listTotal)
                {
                    for (int i = 0; i < totalDataMapping.Count; i++)
                    {
                        var value = totalDataMapping[i](total);
                        maxColumnWidths[i] = Math.Max(maxColumnWidths[i], value?.Length ?? 0);
                    }
                }

                foreach (var data in dataFile)
                {
                    for (int i = 0; i < dataMapping.Count; i++)
                    {
                        var value = dataMapping[i](data);
                        // The data columns are offset by the width of the total block plus one
                        // separator column, matching the layout written by ExportWithTotalData.
                        // The headers list must therefore hold at least totalDataMapping.Count + 1
                        // + dataMapping.Count entries, or this index runs past the array.
                        maxColumnWidths[i + totalDataMapping.Count + 1] = Math.Max(maxColumnWidths[i + totalDataMapping.Count + 1], value?.Length ?? 0);
                    }
                }
            }
            // Calculate the max width for each column (data matrix)
            else if (columnValues != null && columnValues.Count > 0)
            {
                // This requires rowValues to be non-null and non-empty whenever columnValues is
                // given. Max throws on an empty sequence.
                int lengthListRow = rowValues.Max(e => e.Length);
                maxColumnWidths[0] = Math.Max(maxColumnWidths[0], lengthListRow);

                foreach (var data in dataFile)
                {
                    for (int i = 0; i < dataMapping.Count; i++)
                    {
                        // max length của value của column đó
                        var value = dataMapping[i](data);
                        // The pivot layout shifts the data columns by columnValues.Count + 1. The
                        // headers list has to cover that full width.
                        maxColumnWidths[i + columnValues.Count + 1] = Math.Max(maxColumnWidths[i + columnValues.Count + 1], value?.Length ?? 0);
                    }
                }
            }
            else
            {
                foreach (var data in dataFile)
                {
                    for (int i = 0; i < dataMapping.Count; i++)
                    {
                        var value = dataMapping[i](data);
                        maxColumnWidths[i] = Math.Max(maxColumnWidths[i], value?.Length ?? 0);
                    }
                }
            }

            return maxColumnWidths;
        }

        /// <summary>
        /// Adjust the width based on maxColumnWidths (it takes into account data total is long and adjustsaccordingly (autofit) 
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="maxColumnWidths"></param>
        private void AdjustColumnWidths(Worksheet worksheet, int[] maxColumnWidths)
        {
            Columns columns = new Columns();

            // Set column widths based on max lengths of data and headers
            for (int i = 0; i < maxColumnWidths.Length; i++)
            {
                // This is a rough character-to-width conversion. For example, 10 characters gives
                // 10 * 0.8 + 5 = 13 units.
                double width = maxColumnWidths[i] * 0.8 + 5; // 1 char ~ 0.8 units + padding
                columns.Append(new Column() { Min = (uint)(i + 1), Max = (uint)(i + 1), Width = width, CustomWidth = true });
            }

            worksheet.InsertAt(columns, 0); // Add columns settings to the worksheet
        }

        /// <summary>
        /// Export data with total
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="sheetData"></param>
        /// <param name="dataFile"></param>
        /// <param name="dataMapping"></param>
        /// <param name="listTotal"></param>
        /// <param name="totalDataMapping"></param>
        private void ExportWithTotalData<T, U>(SheetData sheetData, List<T> dataFile, Dictionary<int, Func<T, string>> dataMapping, List<U> listTotal, Dictionary<int, Func<U, string>> totalDataMapping)
        {
            foreach (var data in dataFile)
            {
                var dataRow = new Row();

                // Add cells row total and data move to column------------------start
                //Add column json total 
                for (int i = 0; i < totalDataMapping.Count + 1; i++)
                {
                    //Add to first column
                    dataRow.AppendChild(new Cell()
                    {
                        CellValue = new CellValue(string.Empty),
                        DataType = CellValues.String
                    });

                }

                //Add column data
                for (int i = 0; i < dataMapping.Count; i++)
                {
                    // Inserting at totalDataMapping.Count + 1 + i among the blank cells leaves one
                    // blank cell as a separator between the total block and the data block. For
                    // example, with 2 total columns, data column 0 goes to cell index 3.
                    var value = dataMapping.ContainsKey(i) ? dataMapping[i](data) : string.Empty;
                    //Add to xx column after total 
                    dataRow.InsertAt(new Cell()
                    {
                        CellValue = new CellValue(value),
                        DataType = CellValues.String
                    }, totalDataMapping.Count + 1 + i); ;

                }

                // Add cells row total and data move to column------------------end
                lock (sheetData)
                {
                    sheetData.AppendChild(dataRow);
                }
            }

            // Export data to rows after merging 
            var listTotalWithIndex = listTotal.Select((value, i) => new { i, value });
            foreach (var total in listTotalWithIndex)
            {
                // Data rows were appended one per dataFile item after the header, so total i lands
                // on row i + 1. An extra total beyond the data rows gets a new row of blank cells.
                Row row = sheetData.Elements<Row>().ElementAtOrDefault(total.i + 1);
                if (row == null)
                {
                    row = new Row();
                    for (int i = 0; i < totalDataMapping.Count; i++)
                    {
                        row.AppendChild(new Cell() { CellValue = new CellValue(string.Empty), DataType = CellValues.String });
                    }
                    sheetData.AppendChild(row);
                }

                //remove the first cell
                for (int i = 0; i < totalDataMapping.Count; i++)
                {
                    // Each data row was built with totalDataMapping.Count + 1 blank cells in
                    // front. Removing totalDataMapping.Count of them and inserting the same number
                    // of total cells keeps the data columns in place.
                    row.RemoveChild(row.Elements<Cell>().ElementAt(0));
                }

                for (int i = 0; i < totalDataMapping.Count; i++)
                {
                    var value = totalDataMapping.ContainsKey(i) ? totalDataMapping[i](total.value) : string.Empty;

                    var cell = new Cell() { CellValue = new CellValue(value), DataType = CellValues.String };

                    row.InsertAt(cell, i);
                }
            }
        }

        /// <summary>
        /// Export datatable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sheetData"></param>
        /// <param name="dataFile"></param>
        /// <param name="dataMapping"></param>
        private void ExportWithoutTotalData<T>(SheetData sheetData, List<T> dataFile, Dictionary<int, Func<T, string>> dataMapping)
        {
            foreach (var data in dataFile)
            {
                var dataRow = new Row();

                for (int i = 0; i < dataMapping.Count; i++)
                {
                    // flow version: Add data json key Data
                    var value = dataMapping.ContainsKey(i) ? dataMapping[i](data) : string.Empty;

                    dataRow.AppendChild(new Cell()
                    {
                        CellValue = new CellValue(value),
                        DataType = CellValues.String
                    });
                }

                lock (sheetData)
                {
                    sheetData.AppendChild(dataRow);
                }
            }
        }

        /// <summary>
        /// Export pivot data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sheetData"></param>
        /// <param name="dataFile"></param>
        /// <param name="dataMapping"></param>
        /// <param name="matrix"></param>
        /// <param name="columnValues"></param>
        /// <param name="rowValues"></param>
        private void ExportWithTotalDataByMatrix<T>(SheetData sheetData, List<T> dataFile, Dictionary<int, Func<T, string>> dataMapping, Dictionary<(string, string), string> matrix = null, List<string> columnValues = null, List<string> rowValues = null)
        {
            //export column Data first: use InsertAt move collumn
            foreach (var data in dataFile)
            {
                var dataRow = new Row();

                // These placeholder blanks are later removed and replaced by the pivot cells.
                for (int i = 0; i < dataMapping.Count + columnValues.Count; i++)
                {
                    dataRow.AppendChild(new Cell()
                    {
                        CellValue = new CellValue(string.Empty),
                        DataType = CellValues.String
                    });

                }

                for (int i = 0; i < dataMapping.Count + columnValues.Count; i++)
                {
                    var value = dataMapping.ContainsKey(i) ? dataMapping[i](data) : string.Empty;

                    // The cell values come only from dataMapping keys, so the extra
                    // columnValues.Count iterations insert empty cells. Those surplus blanks end
                    // up after the data block.
                    dataRow.InsertAt(new Cell()
                    {
                        CellValue = new CellValue(value),
                        DataType = CellValues.String
                    }, columnValues.Count + 1 + i);
                }

                lock (sheetData)
                {
                    sheetData.AppendChild(dataRow);
                }
            }

            //Xử lý Data matrix
            var listTotalWithIndex = rowValues.Select((value, i) => new { i, value });
            //Export row 
            foreach (var total in listTotalWithIndex)
            {
                // Pivot row i is written into data row i + 1; a pivot row beyond the data rows
                // gets a new row of blank cells.
                Row row = sheetData.Elements<Row>().ElementAtOrDefault(total.i + 1); // Lấy row nào
                if (row == null)
                {
                    row = new Row();
                    for (int i = 0; i < columnValues.Count; i++)
                    {
                        row.AppendChild(new Cell() { CellValue = new CellValue(string.Empty), DataType = CellValues.String });
                    }
                    sheetData.AppendChild(row);
                }

                //remove the first cell
                for (int i = 0; i < columnValues.Count; i++)
                {
                    row.RemoveChild(row.Elements<Cell>().ElementAt(0)); // Xóa cell đầu tiên
                }


                var cellRow = new Cell() { CellValue = new CellValue(total.value), DataType = CellValues.String };
                row.InsertAt(cellRow, 0);
                // This starts at 1 because column index 0 holds the row label from rowValues, so
                // columnValues[0] is treated as the label column's own heading. Every (row,
                // column) pair must exist in the matrix, or the indexer throws
                // KeyNotFoundException.
                for (int i = 1; i < columnValues.Count; i++)
                {
                    var value = matrix[(total.value, columnValues[i])]; // Key là (row, col) get value data

                    var cell = new Cell() { CellValue = new CellValue(value), DataType = CellValues.String };

                    row.InsertAt(cell, i);
                }
            }
            //End Data matrix
        }

        /// <summary>
        /// Create stylesheet
        /// </summary>
        /// <returns></returns>
        private static Stylesheet CreateStylesheet()
        {
            // The order of entries fixes the ids used elsewhere: StyleIndex 1 refers to CellFormat
            // 1, which uses font 1 and fill 2. Fills 0 and 1 are the two default fills that
            // spreadsheet readers expect at those positions, so custom fills start at 2.
            return new Stylesheet(
                new Fonts(
                    new Font(new FontSize() { Val = 11 }), // Default Font (0)
                    new Font(new Bold(), new Color() { Rgb = "FFFFFF" }, new FontSize() { Val = 11 }) // Bold White Text for Header Row (1)
                ),
                new Fills(
                    new Fill(new PatternFill() { PatternType = PatternValues.None }), // Default Fill (0)
                    new Fill(new PatternFill() { PatternType = PatternValues.Gray125 }), // Pattern (1)
                    new Fill(new PatternFill(new ForegroundColor() { Rgb = "999999" }) { PatternType = PatternValues.Solid }) // Gray Fill for Header Row (2)
                ),
                new Borders(
                    new Border() // Default Border (0)
                ),
                new CellFormats(
                    new CellFormat(), // Default Cell Format (0)
                    new CellFormat() { FontId = 1, FillId = 2, BorderId = 0, ApplyFont = true, ApplyFill = true } // Header Row Format with Font and Fill (1)
                )
            );
        }

        /// <summary>
        /// Export data to CSV file with total data (optional)
        /// </summary>
        /// <typeparam name="T">Type of data of table</typeparam>
        /// <typeparam name="U">Type of data json need total</typeparam>
        /// <param name="dataList">Data list export</param>
        /// <param name="filePath">File path export</param>
        /// <param name="headers">Name of headers</param>
        /// <param name="dataMapping">Map data into column file Excel</param>
        /// <param name="listTotal">Data list json need total</param>
        /// <param name="totalDataMapping">Map data into column file Excel</param>
        /// <returns></returns>
        public List<string> ExportToCsv<T, U>(List<T> dataList, string filePath, List<string> headers, Dictionary<int, Func<T, string>> dataMapping,
            List<U>? listTotal = null, Dictionary<int, Func<U, string>>? totalDataMapping = null)
        {
            var stringBuilder = new StringBuilder();

            // Append Headers
            stringBuilder.AppendLine(string.Join(",", headers.Select(p => EscapeCsv(p))));

            // CheckNumber "Data" + ("Json" & "TotalDataMapping")
            // Append Data
            int maxRows = Math.Max(dataList.Count, listTotal?.Count ?? 0);

            // Căn dòng dữ liệu theo total (tránh lệch dữ liệu với total khi tổng hợp data)
            for (int i = 0; i < maxRows; i++)
            {
                var rowValues = new List<string>();

                // Add Total Columns
                if (listTotal != null && i < listTotal.Count)
                {
                    // If listTotal is given, totalDataMapping must be too, otherwise this
                    // dereferences null.
                    for (int j = 0; j < totalDataMapping.Count; j++)
                    {
                        rowValues.Add(EscapeCsv(totalDataMapping[j](listTotal[i])));
                    }
                }
                else if (listTotal != null)
                {
                    rowValues.AddRange(Enumerable.Repeat("", totalDataMapping?.Count ?? 0)); // Add empty cells for missing total rows
                }

                if (listTotal != null && totalDataMapping != null)
                {
                    // This adds one blank separator column between the totals and the data,
                    // matching the spreadsheet layout.
                    rowValues.Add("");
                }

                // Add Data Columns
                if (i < dataList.Count)
                {
                    for (int j = 0; j < dataMapping.Count; j++)
                    {
                        rowValues.Add(EscapeCsv(dataMapping[j](dataList[i])));
                    }
                }
                else
                {
                    rowValues.AddRange(Enumerable.Repeat("", dataMapping.Count)); // Add empty cells for missing data rows
                }

                stringBuilder.AppendLine(string.Join(",", rowValues));
            }

            // Write to CSV file
            using (var writer = new StreamWriter(filePath, append: false, Encoding.UTF8))
            {
                writer.Write(stringBuilder.ToString());
            }

            return new List<string> { filePath };
        }

        private string EscapeCsv(string value)
        {
            // Both null and empty inputs become an empty field.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            // Escape double quotes
            value = value.Replace("\"", "\"\"");

            // Wrap value in double quotes if it contains a comma, double quote, or newline
            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
            {
                value = $"\"{value}\"";
            }

            return value;
        }

        public List<string> ExportToCsvByMatrix<T>(List<T> dataList, string filePath, List<string> headers, Dictionary<int, Func<T, string>> dataMapping,
        List<string> rowValues = null, List<string> columnValues = null, Dictionary<(string, string), string> matrix = null)
        {
            var stringBuilder = new StringBuilder();

            // Append Headers
            stringBuilder.AppendLine(string.Join(",", headers.Select(p => EscapeCsv(p))));

            // CheckNumber "Data" + ("Json" & "TotalDataMapping")
            // Append Data
            for (int i = 0; i < Math.Max(dataList.Count, rowValues?.Count ?? 0); i++)
            {
                var values = new List<string>();

                // Only the first rowValues.Count lines get pivot cells. Lines beyond
                // dataList.Count get empty data cells.
                if (i < rowValues.Count)
                {
                    // Add First column total rows header
                    var row = rowValues[i];
                    values.Add(EscapeCsv(row));

                    // Add Total Columns header
                    for (int j = 1; j < columnValues.Count; j++)
                    {
                        // This throws KeyNotFoundException if the matrix is missing a (row,
                        // column) pair.
                        var value = matrix[(row, columnValues[j])];
                        values.Add(EscapeCsv(value));
                    }

                    values.Add("");
                }
                else
                {
                    // This pads with columnValues.Count + 1 empty cells: the label,
                    // columnValues.Count - 1 pivot cells, and the separator. That keeps the data
                    // columns aligned with the rows that have pivot content.
                    for (int j = 0; j < columnValues.Count + 1; j++)
                    {
                        values.Add("");
                    }
                }

                // Add Data Columns after total
                if (i < dataList.Count)
                {
                    List<string> data = new List<string>();

                    // Add Data Columns
                    for (int j = 0; j < dataMapping.Count; j++)
                    {
                        data.Add(EscapeCsv(dataMapping[j](dataList[i])));
                    }

                    values.AddRange(data);
                }
                else
                {
                    values.AddRange(Enumerable.Repeat("", dataMapping.Count)); // Add empty cells for missing data rows
                }

                stringBuilder.AppendLine(string.Join(",", values));
            }

            // Write to CSV file
            var send = stringBuilder.ToString();
            using (var writer = new StreamWriter(filePath, append: false, Encoding.UTF8))
            {
                writer.Write(send);
            }

            return new List<string> { filePath };
        }
    }
}
