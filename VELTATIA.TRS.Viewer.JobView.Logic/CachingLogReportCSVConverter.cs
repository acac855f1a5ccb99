/*
 * Turns a list of caching log entries into CSV text: a header row of captions, then one row per
 * entry, each ending with an extra description column. GetContent reads CachingLog's public
 * properties by reflection. GetHeaderField and ConvertToCsvFields both keep only the names
 * CheckField accepts and rely on the same reflected order to line up cells. The trailing column is
 * built separately. Its caption comes from the "Description" entry of headerReportNames, and its
 * cell from GetCachingLogDescriptionStr, which fills a format string with the entry's parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.JobView.Entity;
using System.Reflection;

namespace VELTATIA.TRS.Viewer.JobView.Logic
{
    public class CachingLogReportCSVConverter : ContentCSVConverter
    {
        /// <summary>
        /// Entries to export, held by reference; an empty list yields only the header line.
        /// </summary>
        private List<CachingLog> logList;

        private const string STRING_RESOURCE_ID_COLUMN = "StringResourceID";
        private const string CACHING_JOB_ID = "CachingJobId";
        private const string JOB_TYPE = "JobType";
        private const string REPOSITORY_NAME = "RepositoryName";
        private const string REPOSITORY_PATH = "RepositoryPath";
        private const string PARAM0_COLUMN = "Param0";
        private const string PARAM1_COLUMN = "Param1";
        private const string PARAM2_COLUMN = "Param3";
        private const string PARAM3_COLUMN = "Param4";
        private const string FOLDER_NAME = "FolderName";
        private const string DESCRIPTION_COLUMN = "Description";
        private const string OBJECTNAME_COLUMN = "ObjectName";
        private const string OBJECTTYPE_COLUMN = "ObjectType";
        private const string SUBMISSION_COLUMN = "Submission";
        private const string STARTDATETIME_COLUMN = "StartDateTime";
        private const string STARTDATETIMESTRING_COLUMN = "StartDateTimeString";

        /// <summary>
        /// Property-name-to-caption map, matched case-insensitively; it also supplies the caption
        /// of the trailing description column.
        /// </summary>
        private Dictionary<string, string> headerReportNames;

        public CachingLogReportCSVConverter(List<CachingLog> logs, Dictionary<string, string> headerReportName)
        {
            this.logList = logs;
            this.headerReportNames = headerReportName;
        }

        public StringBuilder GetCSVContent()
        {
            return GetContent();
        }

        // Get the data in the form of a CSV string
        protected override StringBuilder GetContent()
        {
            var csvData = new StringBuilder();

            // Get the properites for type CachingLog
            PropertyInfo[] properties = typeof(CachingLog).GetProperties();

            csvData.Append(GetHeaderField(properties)); // Add the Header row for CSV file.

            foreach (var log in logList)
            {
                csvData.Append(ConvertToCsvFields(",", log));
            }

            return csvData;
        }

        private StringBuilder GetHeaderField(PropertyInfo[] properties)
        {
            StringBuilder headerBuild = new StringBuilder();
            // isFirst flips to true after the first kept caption, so commas go only between
            // captions.
            bool isFirst = false;
            foreach (var proInfo in properties)
            {
                if (!CheckField(proInfo.Name)) continue;

                if (isFirst)
                    headerBuild.Append(@",");
                else
                    isFirst = true;

                // A missing caption leaves an empty cell after the comma, keeping the header as
                // wide as the rows.
                var headerItem = headerReportNames.FirstOrDefault(x => x.Key.ToLower() == proInfo.Name.ToLower());
                if (!string.IsNullOrEmpty(headerItem.Value))
                {
                    headerBuild.Append(headerItem.Value);
                }
            }
            // The description caption is always added after the reflected columns. With no
            // "description" key, FirstOrDefault yields a pair with a null Value and Append adds
            // nothing, so the cell stays empty.
            headerBuild.Append(@",");
            headerBuild.Append(headerReportNames.FirstOrDefault(x => x.Key.ToLower() == DESCRIPTION_COLUMN.ToLower()).Value);
            return headerBuild.Append("\n");
        }

        protected StringBuilder ConvertToCsvFields(string separater, CachingLog log)
        {
            var line = new StringBuilder();
            PropertyInfo[] properties = typeof(CachingLog).GetProperties();

            // Build the row in the same column order as the CSV header
            bool isFirst = true;
            foreach (var proInfo in properties)
            {
                if (!CheckField(proInfo.Name)) continue;

                if (!isFirst)
                    line.Append(separater);
                else
                    isFirst = false;

                // Rows use the same CheckField filter and reflected order as GetHeaderField, so
                // each cell lands under its caption.
                var value = proInfo.GetValue(log, null);

                // Unlike the job export, a null value appends nothing here and leaves an empty
                // unquoted field. The separator already written keeps later columns in place.
                if (value != null)
                {
                    if ( proInfo.Name == OBJECTNAME_COLUMN)
                    {
                        line.Append("=\"" + ConvertSpecialCharacter(value.ToString()) + "\"");
                    }
                    else if (proInfo.Name != OBJECTNAME_COLUMN)
                    {
                        line.Append(string.Format("\"{0}\"", ConvertSpecialCharacter(value.ToString())));
                    }
                    else
                    {
                        line.Append("\"\"");
                    }
                }
            }
            // Separator before the trailing description cell, matching the comma GetHeaderField
            // always adds before the description caption.
            line.Append(separater);
            // Only a null StringResourceID yields the empty quoted cell. An empty string still
            // goes through GetCachingLogDescriptionStr, which then builds its fallback text.
            if (log.StringResourceID != null)
            {
                line.Append(string.Format("\"{0}\"", ConvertSpecialCharacter(GetCachingLogDescriptionStr(log))));
            }
            else
            {
                line.Append(@"""""");
            }
            
            return line.Append("\n");
        }

        /// <summary>
        /// Columns taken from CachingLog: the seven names listed here. Other properties, such as
        /// ObjectName and the Param values, are not exported as columns, though
        /// GetCachingLogDescriptionStr may use them in the trailing cell.
        /// </summary>
        private bool CheckField(string fieldName)
        {
            bool retVal = false;
            switch (fieldName)
            {
                case CACHING_JOB_ID:
                    {
                        retVal = true;
                        break;
                    }
                case JOB_TYPE:
                    {
                        retVal = true;
                        break;
                    }
                case FOLDER_NAME:
                    {
                        retVal = true;
                        break;
                    }
                case REPOSITORY_NAME:
                    {
                        retVal = true;
                        break;
                    }
                case REPOSITORY_PATH:
                    {
                        retVal = true;
                        break;
                    }
                case STARTDATETIMESTRING_COLUMN:
                    {
                        retVal = true;
                        break;
                    }
                case DESCRIPTION_COLUMN:
                    {
                        retVal = true;
                        break;
                    }
                default: { break; }
            }
            return retVal;
        }

        /// <summary>
        /// Builds the description text in three cases. A null item or null StringResourceID returns
        /// null. A non-empty StringResourceID is used as a composite format string, with
        /// ObjectName, Param0, Param1, Param2, Param3 and ErrorMessage as {0} to {5}. An empty one
        /// falls back to Action, ObjectType, ObjectName, AddtionalInfo and ErrorMessage joined by
        /// spaces.
        /// </summary>
        public string GetCachingLogDescriptionStr(CachingLog item)
        {
            if (item != null && item.StringResourceID != null)
            {
                if (!string.IsNullOrEmpty(item.StringResourceID))
                {
                    // For example, StringResourceID "Moved {0} into {1}" with ObjectName "a.pdf"
                    // and Param0 "Inbox" gives "Moved a.pdf into Inbox". A placeholder above {5}
                    // or an unmatched brace makes string.Format throw FormatException, which is
                    // not caught here.
                    return string.Format(item.StringResourceID, item.ObjectName, item.Param0, item.Param1, item.Param2,
                                                     item.Param3, item.ErrorMessage);
                }
                {
                    // Reached only for an empty StringResourceID, since it follows the return
                    // above. Null parts format as empty text, so missing parts show up as doubled
                    // spaces.
                    return string.Format("{0} {1} {2} {3} {4}", item.Action, item.ObjectType, item.ObjectName,
                        item.AddtionalInfo, item.ErrorMessage);
                }
            }
            return item?.StringResourceID;
        }
    }
}
