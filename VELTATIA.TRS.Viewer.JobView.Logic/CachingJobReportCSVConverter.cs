/*
 * Turns a list of caching job records into CSV text: one header row of display captions, then one
 * quoted row per job. GetCSVContent calls the GetContent override, which reads the public
 * properties of CachingJobReportCSVModel by reflection and hands them to the header builder. Each
 * job row then enumerates the same properties again. Both passes keep only the names CheckField
 * accepts, so header cells and row cells line up only as long as reflection returns the properties
 * in the same order each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.JobView.Entity;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.Viewer.JobView.Logic
{
    internal class CachingJobReportCSVConverter : ContentCSVConverter
    {
        private static ILog _log = LogManager.GetLogger(typeof(CachingJobReportCSVConverter));

        /// <summary>
        /// Rows to export, held by reference from the constructor; an empty list yields a CSV with
        /// only the header line.
        /// </summary>
        private List<CachingJobReportCSVModel> jobList;

        private const string ID = "Id";
        private const string JOB_START_DATE = "StartDateTimeString";
        private const string JOB_END_DATE = "EndDateTimeString";
        private const string STATUS_FLAG = "StatusFlag";
        private const string JOB_TYPE = "JobType";
        private const string UPDATING_BY = "UpdatingBy";
        private const string FOLDER_NAME = "FolderName";
        private const string DOSSIER_TYPE = "DossierType";
        private const string REPOSITORY_KEY = "RepositoryKey";
        private const string REPOSITORY_NAME = "RepositoryName";
        private const string IS_ARCHIVED_REPOSITORY = "IsArchivedRepository";

        /// <summary>
        /// Maps property names to header captions; matched case-insensitively, so a key
        /// "folderName" serves property FolderName.
        /// </summary>
        private Dictionary<string, string> headerReportNames;

        public CachingJobReportCSVConverter(List<CachingJobReportCSVModel> jobs, Dictionary<string, string> headerReportName)
        {
            this.jobList = jobs;
            this.headerReportNames = headerReportName;
        }

        /// <summary>
        /// Each call rebuilds the whole CSV from jobList; nothing is cached between calls.
        /// </summary>
        public StringBuilder GetCSVContent()
        {
            return GetContent();
        }

        // Get the data in the form of a CSV string
        protected override StringBuilder GetContent()
        {
            var csvData = new StringBuilder();

            // Get the properites for type CachingJobReportCSVModel
            PropertyInfo[] properties = typeof(CachingJobReportCSVModel).GetProperties();

            csvData.Append(GetHeaderField(properties)); // Add the Header row for CSV file.

            foreach (var job in jobList)
            {
                csvData.Append(ConvertToCsvFields(",", job));
            }

            return csvData;
        }

        // Build the CSV header from the translated column names
        private StringBuilder GetHeaderField(PropertyInfo[] properties)
        {
            StringBuilder headerBuild = new StringBuilder();
            // isFirst starts false and is set once the first kept column is written, so a comma
            // goes before every later column and the line never starts with one.
            bool isFirst = false;
            foreach (var proInfo in properties)
            {
                if (!CheckField(proInfo.Name)) continue;

                if (isFirst)
                    headerBuild.Append(@",");
                else
                    isFirst = true;

                // A dictionary with no matching key gives a default pair whose Value is null, so
                // no caption is written. The comma was already added, leaving an empty header cell
                // so the column count still matches the rows.
                var headerItem = headerReportNames.FirstOrDefault(x => x.Key.ToLower() == proInfo.Name.ToLower());
                if (!string.IsNullOrEmpty(headerItem.Value))
                {
                    headerBuild.Append(headerItem.Value);
                }
            }
            // Header and rows both end with a bare \n, not \r\n.
            return headerBuild.Append("\n");
        }

        private string GetHeaderName(string propertyName)
        {
            string stringResource = string.Empty;
            switch (propertyName)
            {
                case JOB_START_DATE:
                    {
                        stringResource = "JobStartDate";
                        break;
                    }
                case JOB_END_DATE:
                    {
                        stringResource = "JobEndDate";
                        break;
                    }
                default:
                    {
                        stringResource = propertyName;
                        break;
                    }
            }

            return stringResource;
        }

        /// <summary>
        /// Whitelist of exported columns: the eight property names listed here. Any other property,
        /// including Id, RepositoryKey and IsArchivedRepository, is left out of both header and
        /// rows. Column order follows the reflected property order, not the order of these cases.
        /// </summary>
        private bool CheckField(string fieldName)
        {
            bool retVal = false;
            switch (fieldName)
            {
                case JOB_START_DATE:
                    {
                        retVal = true;
                        break;
                    }
                case JOB_END_DATE:
                    {
                        retVal = true;
                        break;
                    }
                case STATUS_FLAG:
                    {
                        retVal = true;
                        break;
                    }
                case UPDATING_BY:
                    {
                        retVal = true;
                        break;
                    }
                case FOLDER_NAME:
                    {
                        retVal = true;
                        break;
                    }
                case JOB_TYPE:
                    {
                        retVal = true;
                        break;
                    }
                case DOSSIER_TYPE:
                    {
                        retVal = true;
                        break;
                    }
                case REPOSITORY_NAME:
                    {
                        retVal = true;
                        break;
                    }
                default: { break; }
            }
            return retVal;
        }

        /// <summary>
        /// Builds one CSV line for a job, with separater between fields and \n at the end; it
        /// applies the same CheckField filter as the header so the cells match the captions.
        /// </summary>
        protected StringBuilder ConvertToCsvFields(string separater, CachingJobReportCSVModel job)
        {
            var line = new StringBuilder();
            var properties = typeof(CachingJobReportCSVModel).GetProperties();

            // Build the row in the same column order as the CSV header
            bool isFirst = true;
            foreach (var proInfo in properties)
            {
                if (!CheckField(proInfo.Name)) continue;

                if (!isFirst)
                    line.Append(separater);
                else
                    isFirst = false;

                // Each kept field is quoted after the base ConvertSpecialCharacter pass, and a
                // null value becomes an empty quoted field. For example, StatusFlag 2 followed by
                // FolderName null writes "2","" so the row still has one cell per header column.
                var value = proInfo.GetValue(job, null);

                    if (value != null)
                        line.Append(string.Format("\"{0}\"", ConvertSpecialCharacter(value.ToString())));
                    else
                        line.Append("\"\"");
            }
            return line.Append("\n");
        }
    }
}
