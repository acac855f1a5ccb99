/*
 * Turns the datasets of a transport file into XptData objects and saves them as JSON. Process must
 * run first. It replaces XportDataSets with one entry per dataset that has a data table, holding
 * the column names as variables and each row as an observation of cells. ToJsonFile then
 * serializes that list as compact JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File;
using VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities;

namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
    /// <summary>
    /// Reads the datasets of a SAS transport (XPT) file and writes them out as JSON.
    /// </summary>
    public class XptConverter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public XptConverter()
        {
            // Starting with an empty list means ToJsonFile called before any Process writes an
            // empty JSON array instead of failing on null.
            XportDataSets = new List<XptData>();
        }

        /// <summary>
        ///     The datasets read by the last Process call; empty when the file could not be read.
        /// </summary>
        public List<XptData> XportDataSets { get; private set; }

        public void Process(string fileName)
        {
            // Each call discards earlier results instead of appending to them.
            XportDataSets = new List<XptData>();
            var transportFile = new TransportFile(fileName);
            foreach (SASDataset dataset in transportFile.Datasets)
            {
                DataTable table = dataset.Data;
                // Datasets without a data table are skipped, so the list can hold fewer entries
                // than the file has datasets.
                if (table == null)
                {
                    continue;
                }

                var xptData = new XptData { Name = dataset.Name, Label = dataset.Label };
                foreach (DataColumn column in table.Columns)
                {
                    xptData.Variables.Add(column.ColumnName);
                }

                for (int row = 0; row < table.Rows.Count; row++)
                {
                    var observation = new Observation { Row = row };
                    for (int column = 0; column < table.Columns.Count; column++)
                    {
                        object value = table.Rows[row][column];
                        // DBNull becomes null so that it serializes as JSON null. Row and Column
                        // are zero-based: the third column of the first row is Row 0, Column 2.
                        observation.Cells.Add(new Cell { Column = column, Value = value == DBNull.Value ? null : value });
                    }
                    xptData.AddObservation(observation);
                }
                XportDataSets.Add(xptData);
            }
            if (Log.IsDebugEnabled) Log.Debug($"Read {XportDataSets.Count} dataset(s) from '{fileName}'");
        }

        public void ToJsonFile(string fileName)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(XportDataSets, Formatting.None));
        }
    }
}
