/*
 * Builds a three-level tracking report of ELNEREN metadata. GetVariables defines four criteria and
 * GetDataListForVariable fills their pick lists. GetData reads the chosen values and loads three
 * source tables through the metadata repository. Format turns each table into a report table,
 * after FilterPrivilegeAndModule deletes rows the user may not read or whose module does not
 * match, and links the tables by a composite key. GetReportDataSource then nests category rows
 * under ELNEREN rows and content rows under category rows by comparing that key. GetData must set
 * _module and IsAllApplications before Format runs, because the filter reads both.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.ISM.Report.Logic;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Unity;
using VELTATIA.TRS.ISM.Report.Interface;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    /// <summary>
    /// Tracking report of study tagging file (ELNEREN) metadata. Each ELNEREN row nests its category rows,
    /// and those nest their content rows. All three levels are joined on one composite key string.
    /// </summary>
    public class ELNERENMetadataTracking : AbstractEctdReport
    {
        /// <summary>
        /// Cached repository instance. It is filled on the first read of DBEctdMetaDataRepository
        /// and reused for the life of this report object.
        /// </summary>
        private IDBEctdMetaDataRepository _dbEctdMetaDataRepository;
        private IDBLeafNodeRepository _dbLeafNodeRepository;
        /// <summary>
        /// Module criterion chosen in GetData, either "[ALL]" or a value compared with the
        /// upper-cased module derived in FilterPrivilegeAndModule. It is instance state, so GetData
        /// must assign it before Format runs.
        /// </summary>
        private string _module = string.Empty;

        /// <summary>
        /// Factory injected by Unity. The getter below calls it only while the cached instance is
        /// still null, so a factory that returns an object is called once.
        /// </summary>
        [Dependency]
        public Func<IDBEctdMetaDataRepository> GetDBEctdMetaDataRepository { get; set; }
        protected IDBEctdMetaDataRepository DBEctdMetaDataRepository
        {
            get
            {
                // With no injected factory this returns null. The first repository call in GetData
                // then throws a NullReferenceException, which the general catch turns into an
                // error message.
                if (_dbEctdMetaDataRepository == null && GetDBEctdMetaDataRepository != null)
                {
                    _dbEctdMetaDataRepository = GetDBEctdMetaDataRepository();
                }
                return _dbEctdMetaDataRepository;
            }
        }

        /// <summary>
        /// Resolved and cached in the same lazy way as the metadata repository. It is used only by
        /// GetStfs to list ELNEREN titles.
        /// </summary>
        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }
        protected IDBLeafNodeRepository DBLeafNodeRepository
        {
            get
            {
                if (_dbLeafNodeRepository == null && GetDBLeafNodeRepository != null)
                {
                    _dbLeafNodeRepository = GetDBLeafNodeRepository();
                }
                return _dbLeafNodeRepository;
            }
        }

        #region VariableOverride
        public override string Category
        {
            get
            {
                return "Tracking";
            }
        }

        public override string Product
        {
            get
            {
                return "eCTDXPress";
            }
        }

        public override string Name
        {
            get
            {
                return ResourceManager.GetString("Report.ISM.eCTDXPressApplicationSubmissionELNERENMetadataReport");
            }
        }

        public override string Description
        {
            get
            {
                return ResourceManager.GetString("Report.eCTD.ViewTheELNERENMetadataInApplicationSubmission");
            }
        }

        public override long ID
        {
            get
            {
                return -1018L;
            }
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Name and Description start as resource keys and are localized in the loop at the end.
        /// The submission and ELNEREN lists depend on the columns named in DependableColumns.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            var variables = new List<ReportVariable>();

            ReportVariable variable = new ReportVariable(this);
            variable.ID = 1;
            variable.Name = "Report.eCTD.Application";
            variable.Type = DataType.SELECTION;
            variable.Description = "Report.eCTD.Application";
            // Every default is "[ALL]", the same literal that GetData, GetDataListForVariable and
            // FilterPrivilegeAndModule compare against to mean no restriction.
            variable.DefaultValue = "[ALL]";
            variables.Add(variable);

            variable = new ReportVariable(this);
            variable.ID = 2;
            variable.Name = "Report.ISM.Submission";
            variable.Type = DataType.SELECTION;
            variable.Description = "Report.ISM.Submission";
            variable.DefaultValue = "[ALL]";
            variable.DependableColumns = new string[] { "Application" };
            variables.Add(variable);

            variable = new ReportVariable(this);
            variable.ID = 3;
            variable.Name = "Report.eCTD.Module";
            // Module is typed STRING, although case 3 of GetDataListForVariable offers M4 and M5.
            // FilterPrivilegeAndModule compares it case-sensitively with an upper-cased module, so
            // a typed value such as "m5" matches no row.
            variable.Type = DataType.STRING;
            variable.Description = "Report.eCTD.Module";
            variable.DefaultValue = "[ALL]";
            variables.Add(variable);

            variable = new ReportVariable(this);
            variable.ID = 4;
            variable.Name = "Report.ISM.ELNEREN";
            variable.Type = DataType.STRING;
            variable.Description = "Report.ISM.ELNEREN";
            variable.DefaultValue = "[ALL]";
            variable.DependableColumns = new string[] { "Application", "Submission" };
            variables.Add(variable);

            foreach (ReportVariable var in variables)
            {
                // Names are always resource keys at this point, so they are localized
                // unconditionally. Description is checked for null first.
                var.Name = ResourceManager.GetString(var.Name);
                if (var.Description != null)
                {
                    var.Description = ResourceManager.GetString(var.Description);
                }
            }
            return variables;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            // Switches on the numeric ID set in GetVariables, not on the localized name, so the
            // IDs there and the cases here must stay in step.
            switch (var.ID)
            {
                // application
                case 1:
                    return GetApplicationList("[ALL]");

                // submission
                case 2:
                    // Reads the application criterion (ID 1), so the list holds submissions of the
                    // chosen application only.
                    return GetSubmissionNotDeleteList(Convert.ToString(dataRequest.GetCriteriaValueById(1)), "[ALL]");

                // module
                case 3:
                    // Offers only M4 and M5, which match the upper-case module codes derived in
                    // FilterPrivilegeAndModule.
                    return ReportUtility.StringList(true, "M4", "M5");

                // elneren
                case 4:
                    {
                        // The ELNEREN list is only filled for a single application. With "[ALL]"
                        // selected, only the "[ALL]" entry is offered.
                        string application = Convert.ToString(dataRequest.GetCriteriaValueById(1));
                        // A sequence of "[ALL]" makes GetStfs skip the submission lookup.
                        string sequence = Convert.ToString(dataRequest.GetCriteriaValueById(2));

                        ArrayList array = new ArrayList();
                        array.Add("[ALL]");
                        if (application != "[ALL]")
                        {
                            ArrayList stfs = GetStfs(application, sequence);
                            // GetStfs returns null when the application or the chosen submission
                            // is not found. The list then holds only "[ALL]".
                            if (stfs != null)
                            {
                                array.AddRange(stfs);
                            }
                        }

                        return array;
                    }

                default:
                    return base.GetDataListForVariable(dataRequest, var);
            }
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // Criteria are read by position, so their order must match the IDs from
                // GetVariables: application, submission, module, ELNEREN.
                var application = (dataRequest.CriteriaValues[0].Value).ToString();
                var sequence = (dataRequest.CriteriaValues[1].Value).ToString();
                // Stored on the instance because FilterPrivilegeAndModule, called from Format,
                // reads the field and takes no parameter for it.
                _module = (dataRequest.CriteriaValues[2].Value).ToString();
                var elnerenTitle = (dataRequest.CriteriaValues[3].Value).ToString();

                // Module and ELNEREN may be empty strings here, because only application and
                // submission are required. A null Value would already have made ToString throw
                // above, and that ends in the general catch.
                if (string.IsNullOrEmpty(application) ||
                    string.IsNullOrEmpty(sequence))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }
                // elnerenTitle, including "[ALL]", is passed to the repository exactly as chosen.
                var ds = DBEctdMetaDataRepository.GetELNERENMetaDataForReport(application, sequence, elnerenTitle);
                // Tables are fetched by name. A missing name yields null, so
                // FilterPrivilegeAndModule later throws on it, and the general catch handles that.
                DataTable dtSM = ds.Tables["ELNERENMetadata"];
                DataTable dtSMCategory = ds.Tables["ELNERENCategoryMetadata"];
                DataTable dtSMContent = ds.Tables["ELNERENContentMetadata"];

                // Set after the query but before Format, because FilterPrivilegeAndModule uses
                // this flag to choose between the granted-application lookup and the
                // per-submission privilege check.
                IsAllApplications = (application == "[ALL]");

                return ReportUtility.ApplyDataRequestOption(
                    GetReportDataSource(Format(dtSM, dtSMCategory, dtSMContent, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (System.ServiceModel.FaultException serviceEx)
            {
                // A fault whose detail GetCustomErrorDetail can read is logged and its detail text
                // returned. Any other fault returns its plain message and is not logged.
                var messageFault = serviceEx.CreateMessageFault();
                if (messageFault.HasDetail)
                {
                    var errorDetail = GetCustomErrorDetail(messageFault);
                    if (errorDetail != null)
                    {
                        Log.Error(errorDetail.ErrorDetails, serviceEx);
                        return new ReportDataSource() { ErrorMessage = errorDetail.ErrorDetails };
                    }
                }
                return new ReportDataSource() { ErrorMessage = serviceEx.Message };
            }
            catch (CustomException ceEx)
            {
                // Covers the validation message thrown above. Its text is returned to the caller
                // as it is.
                Log.Error(ceEx.Message, ceEx);
                return new ReportDataSource() { ErrorMessage = ceEx.Message };
            }
            catch (Exception ex)
            {
                // Anything else, such as key parse failures in FilterPrivilegeAndModule or a
                // missing table, is turned into a message by ApiLogHelper.
                var er = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource() { ErrorMessage = er };
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Builds the three-level data set. Tables are merged in the order ELNEREN, category, content,
        /// because the relations below find them by index 0, 1 and 2, and each table's key sits in
        /// column 0.
        /// </summary>
        DataSet Format(DataTable dtSMSource, DataTable dtSMCategorySource, DataTable dtSMContentSource, bool useDefaultSort)
        {
            // Each builder runs FilterPrivilegeAndModule on its own source table. A category or
            // content row is therefore kept or dropped on its own row values, independently of its
            // ELNEREN row.
            DataTable dtSM = GetELNERENMetaDataTable(dtSMSource);
            DataTable dtSMCategory = GetELNERENCategoryMetaDataTable(dtSMCategorySource);
            DataTable dtSMContent = GetELNERENContentMetaDataTable(dtSMContentSource);

            // Every ELNEREN row gets at least one category row, even an empty one holding just its
            // key. Without it, the ELNEREN row would have no category level to show under it.
            foreach (DataRow dr in dtSM.Rows)
            {
                string key = dr["Key"].ToString();

                // Single quotes in the key are doubled, so a title such as O'Neil's study does not
                // break the filter expression.
                DataRow[] drs = dtSMCategory.Select("Key='" + key.Replace("'", "''") + "'");

                if (drs.Length == 0)
                {
                    DataRow emptyDr = dtSMCategory.NewRow();
                    emptyDr["Key"] = key;
                    dtSMCategory.Rows.Add(emptyDr);
                }
            }

            DataSet newDS = new DataSet();
            // Merge adds each table to newDS under its own name. The order of these three calls
            // sets the table indexes used below and in GetReportDataSource.
            newDS.Merge(dtSM);
            newDS.Merge(dtSMCategory);
            newDS.Merge(dtSMContent);

            // createConstraints is false, so the parent key column gets no unique constraint and
            // child rows without a matching parent are still allowed.
            DataRelation relation = new DataRelation("ELNERENCategory", newDS.Tables[0].Columns[0], newDS.Tables[1].Columns[0], false);
            newDS.Relations.Add(relation);

            relation = new DataRelation("ELNERENContent", newDS.Tables[1].Columns[0], newDS.Tables[2].Columns[0], false);
            newDS.Relations.Add(relation);

            return newDS;
        }

        private DataTable GetELNERENMetadataTableStructure()
        {
            // Column order matters because GetELNERENMetaDataTable fills rows by ItemArray
            // position. Index 0 must stay Key, and indexes 6 and 7 must stay Study ID and Study
            // Title.
            DataTable dtCopy = new DataTable("ELNERENMetadata");
            ArrayList columns = new ArrayList();
            columns.Add(new DataColumn("Key", typeof(string)));
            columns.Add(new DataColumn("Application ID", typeof(string)));
            columns.Add(new DataColumn("Sequence", typeof(string)));
            columns.Add(new DataColumn("Module", typeof(string)));
            columns.Add(new DataColumn("Folder", typeof(string)));
            columns.Add(new DataColumn("Leaf ELNEREN Title", typeof(string)));
            columns.Add(new DataColumn("Study ID", typeof(string)));
            columns.Add(new DataColumn("Study Title", typeof(string)));
            dtCopy.Columns.AddRange((DataColumn[])columns.ToArray(typeof(DataColumn)));
            return dtCopy;
        }

        private DataTable GetELNERENCategoryMetadataTableStructure()
        {
            // Positions match rowData in GetELNERENCategoryMetaDataTable: 1 Info-Type, 2 Species,
            // 3 Route of Administration, 4 Duration, 5 Type of Control.
            DataTable dtCopy = new DataTable("ELNERENCategoryMetadata");
            ArrayList columns = new ArrayList();
            columns.Add(new DataColumn("Key", typeof(string)));
            columns.Add(new DataColumn("Info-Type", typeof(string)));
            columns.Add(new DataColumn("Species", typeof(string)));
            columns.Add(new DataColumn("Route of Administration", typeof(string)));
            columns.Add(new DataColumn("Duration", typeof(string)));
            columns.Add(new DataColumn("Type of Control", typeof(string)));
            dtCopy.Columns.AddRange((DataColumn[])columns.ToArray(typeof(DataColumn)));
            return dtCopy;
        }

        private DataTable GetELNERENContentMetadataTableStructure()
        {
            // Rows are filled by column name, but GetReportDataSource reads column 0 as the key,
            // so Key must remain first.
            DataTable dtCopy = new DataTable("ELNERENContentMetadata");
            ArrayList columns = new ArrayList();
            columns.Add(new DataColumn("Key", typeof(string)));
            columns.Add(new DataColumn("Title", typeof(string)));
            columns.Add(new DataColumn("File Tag", typeof(string)));
            columns.Add(new DataColumn("Site ID", typeof(string)));
            dtCopy.Columns.AddRange((DataColumn[])columns.ToArray(typeof(DataColumn)));
            return dtCopy;
        }

        /// <summary>
        /// Flattens the name/value source rows into one row per ELNEREN. This relies on rows with the
        /// same Key being consecutive in DefaultView. A row is written when the key changes, and
        /// the last group is written at the final index.
        /// </summary>
        DataTable GetELNERENMetaDataTable(DataTable dtSource)
        {
            DataTable dataTable = GetELNERENMetadataTableStructure();
            // The composite key is made of source Key, application name, four-digit sequence,
            // module and title. For example, Key 17, application ABC, sequence 3, module m5 and
            // title Pivotal give "17-ABC-0003-m5-Pivotal".
            string keyFormat = "{0}-{1}-{2}-{3}-{4}";
            string previousKey = string.Empty;
            // Replaced by an eight-slot array on the first row before anything is written, because
            // the first row always starts a group.
            string[] rowData = new string[6];

            // Filtering deletes rows in place. DefaultView hides deleted rows, so the loop below
            // sees only the rows that passed.
            FilterPrivilegeAndModule(dtSource);

            for (int i = 0; i < dtSource.DefaultView.Count; i++)
            {
                DataRowView row = dtSource.DefaultView[i];
                string key = row.Row["Key"].ToString();

                if (previousKey == string.Empty || previousKey != key)
                {
                    if (previousKey != string.Empty)
                    {
                        // Writes the previous ELNEREN's collected values before starting the row for
                        // the new key.
                        var newRow = dataTable.NewRow();
                        newRow.ItemArray = rowData;
                        dataTable.Rows.Add(newRow);
                    }

                    previousKey = key;
                    // Eight slots match the eight columns. Slots 6 and 7 stay null until matching
                    // metadata rows are seen.
                    rowData = new string[8];
                    // The key parts come from the group's first row. Later rows with the same key
                    // only supply metadata values.
                    rowData[0] = string.Format(keyFormat,
                        row.Row["Key"].ToString(),
                        row.Row["ApplicationName"].ToString(),
                        Convert.ToInt32(row.Row["SequenceNumber"]).ToString("0000"),
                        row["Module"].ToString(),
                        row.Row["Title"].ToString()
                        );

                    string location = row.Row["Location"].ToString();
                    string module = string.Empty;
                    string folder = string.Empty;
                    // ParseHref leaves module and folder as empty strings when the location has no
                    // m1 to m5 segment, so those columns are blank.
                    ParseHref(location, ref module, ref folder);

                    rowData[1] = row.Row["ApplicationName"].ToString();
                    rowData[2] = Convert.ToInt32(row.Row["SequenceNumber"]).ToString("0000");
                    rowData[3] = module;
                    rowData[4] = folder;
                    rowData[5] = row.Row["Title"].ToString();
                }

                // Each assignment overwrites the slot, so when a key has two Study ID rows, the
                // later one in view order wins. Other metadata names are ignored.
                switch (row.Row["MetadataName"].ToString())
                {
                    case "Title":
                        rowData[7] = row.Row["MetadataValue"].ToString();
                        break;
                    case "Study ID":
                        rowData[6] = row.Row["MetadataValue"].ToString();
                        break;
                    default:
                        break;
                }

                // The final row is followed by no key change, so the open group is written here.
                // This runs after the switch, so the last row's metadata is included.
                if (i == dtSource.DefaultView.Count - 1)
                {
                    var newRow = dataTable.NewRow();
                    newRow.ItemArray = rowData;
                    dataTable.Rows.Add(newRow);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Builds one category row per ELNEREN key. Inside a key, "Category" and "Value" pairs are
        /// collected per node group into a hashtable. Only the first value per category is kept,
        /// because of the ContainsKey check. Category names that are not among the four known ones
        /// are ignored.
        /// </summary>
        DataTable GetELNERENCategoryMetaDataTable(DataTable dtSource)
        {
            DataTable dataTable = GetELNERENCategoryMetadataTableStructure();
            string keyFormat = "{0}-{1}-{2}-{3}-{4}";
            string previousKey = string.Empty;
            string previousNodegroupKey = string.Empty;
            string infoType = string.Empty;
            string infoTypeValue = string.Empty;
            // Maps category names to values for the current key. It is recreated at each key
            // change.
            Hashtable attribute = null;

            string[] rowData = new string[6];

            FilterPrivilegeAndModule(dtSource);

            for (int i = 0; i < dtSource.DefaultView.Count; i++)
            {
                DataRowView row = dtSource.DefaultView[i];
                string key = row.Row["Key"].ToString();
                // Within one key, each node group carries one Category/Value pair. A change of
                // node group is what closes the pending pair.
                string nodegroupKey = row.Row["NodeGroupKey"].ToString();

                if (previousKey == string.Empty || previousKey != key)
                {
                    if (previousKey != string.Empty)
                    {
                        // Closes the last pair of the previous key before its row is written. An
                        // empty category name is never stored.
                        if (infoType != null && infoType != string.Empty && !attribute.ContainsKey(infoType))
                        {
                            attribute.Add(infoType, infoTypeValue);
                        }
                        // Each known name fills its own slot, so Hashtable order does not matter.
                        // For example, the pairs species=rat and duration=13 weeks give Species
                        // rat and Duration 13 weeks, and the other two columns stay null.
                        foreach (DictionaryEntry entry in attribute)
                        {
                            switch (entry.Key.ToString())
                            {
                                case "species":
                                    rowData[2] = entry.Value.ToString();
                                    break;
                                case "route-of-admin":
                                    rowData[3] = entry.Value.ToString();
                                    break;
                                case "duration":
                                    rowData[4] = entry.Value.ToString();
                                    break;
                                case "type-of-control":
                                    rowData[5] = entry.Value.ToString();
                                    break;
                                default:
                                    break;
                            }
                        }
                        var newRow = dataTable.NewRow();
                        newRow.ItemArray = rowData;
                        dataTable.Rows.Add(newRow);
                        // Reset so that the first node group of the next key counts as new without
                        // flushing a pair into the new key's hashtable.
                        previousNodegroupKey = string.Empty;
                    }

                    previousKey = key;
                    attribute = new Hashtable();
                    // Six slots, matching the six category columns.
                    rowData = new string[6];
                    // Same composite key format as the ELNEREN table, so the relation and the detail
                    // lookup can match the two.
                    rowData[0] = string.Format(keyFormat,
                        row.Row["Key"].ToString(),
                        row.Row["ApplicationName"].ToString(),
                        Convert.ToInt32(row.Row["SequenceNumber"]).ToString("0000"),
                        row["Module"].ToString(),
                        row.Row["Title"].ToString()
                        );
                }

                // Example: rows of one key in node group A give Category species and Value rat.
                // When node group B starts, the pair species=rat is added. B's own pair waits for
                // the next node-group change, key change or the end.
                if (previousNodegroupKey != nodegroupKey)
                {
                    if (previousNodegroupKey != string.Empty)
                    {
                        if (infoType != null && infoType != string.Empty && !attribute.ContainsKey(infoType))
                        {
                            attribute.Add(infoType, infoTypeValue);
                        }
                    }
                    previousNodegroupKey = nodegroupKey;
                }

                switch (row.Row["MetadataName"].ToString())
                {
                    case "Category":
                        infoType = row.Row["MetadataValue"].ToString();
                        break;
                    case "Info Type":
                        // Only the first Info Type per key is kept, unlike the study metadata in
                        // the ELNEREN table, where the last value wins.
                        if (rowData[1] == null || rowData[1] == string.Empty)
                        {
                            rowData[1] = row.Row["MetadataValue"].ToString();
                        }
                        break;
                    case "Value":
                        infoTypeValue = row.Row["MetadataValue"].ToString();
                        break;
                    default:
                        break;
                }

                // Performs the same flush as a key change for the final group, because no later
                // row triggers it.
                if (i == dtSource.DefaultView.Count - 1)
                {
                    if (infoType != null && infoType != string.Empty && !attribute.ContainsKey(infoType))
                    {
                        attribute.Add(infoType, infoTypeValue);
                    }
                    foreach (DictionaryEntry entry in attribute)
                    {
                        switch (entry.Key.ToString())
                        {
                            case "species":
                                rowData[2] = entry.Value.ToString();
                                break;
                            case "route-of-admin":
                                rowData[3] = entry.Value.ToString();
                                break;
                            case "duration":
                                rowData[4] = entry.Value.ToString();
                                break;
                            case "type-of-control":
                                rowData[5] = entry.Value.ToString();
                                break;
                            default:
                                break;
                        }
                    }
                    var newRow = dataTable.NewRow();
                    newRow.ItemArray = rowData;
                    dataTable.Rows.Add(newRow);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Makes one content row per source row. The key is built from "ELNEREN Title" rather than
        /// "Title", so that it equals the key of the owning category row.
        /// </summary>
        DataTable GetELNERENContentMetaDataTable(DataTable dtSource)
        {
            DataTable dataTable = GetELNERENContentMetadataTableStructure();
            string keyFormat = "{0}-{1}-{2}-{3}-{4}";

            // Deleted rows drop out of DefaultView, so no content row is emitted for entries the
            // user cannot read or that belong to another module.
            FilterPrivilegeAndModule(dtSource);

            foreach (DataRowView row in dtSource.DefaultView)
            {
                var newRow = dataTable.NewRow();
                // The sequence is formatted to four digits, as in the other tables. A null or
                // non-numeric SequenceNumber throws here and ends GetData in its general catch.
                newRow["Key"] = string.Format(keyFormat,
                        row.Row["Key"].ToString(),
                        row.Row["ApplicationName"].ToString(),
                        Convert.ToInt32(row.Row["SequenceNumber"]).ToString("0000"),
                        row["Module"].ToString(),
                        row.Row["ELNEREN Title"].ToString()
                        );
                newRow["Title"] = row.Row["Title"].ToString();
                newRow["File Tag"] = row.Row["File Tag"].ToString();
                newRow["Site ID"] = row.Row["Site ID"].ToString();

                dataTable.Rows.Add(newRow);
            }
            return dataTable;
        }

        /// <summary>
        /// Deletes, in place, every source row the user may not read, whose module cannot be
        /// derived, or whose module differs from _module. It returns nothing, so callers rely on
        /// DefaultView skipping deleted rows.
        /// </summary>
        void FilterPrivilegeAndModule(DataTable dtSource)
        {
            // Caches the privilege result per submission key, so each submission is checked only
            // once.
            Hashtable submisisonPrivilage = new Hashtable();
            foreach (DataRow row in dtSource.Rows)
            {
                // Int64.Parse sits outside the try below, so a missing or non-numeric key throws
                // out of the method instead of deleting the row.
                long applicationId = Int64.Parse(row["Application Key"].ToString());
                long submissionId = Int64.Parse(row["Submission Key"].ToString());

                bool pass;
                if (submisisonPrivilage.ContainsKey(submissionId))
                {
                    pass = Boolean.Parse(submisisonPrivilage[submissionId].ToString());
                }
                else
                {
                    // For all applications, the decision comes from GrantedAppplications by
                    // application ID and is not cached. For a single application, the
                    // per-submission READ check is called and its result is cached.
                    if (IsAllApplications)
                    {
                        pass = (GrantedAppplications.ContainsKey(applicationId));
                    }
                    else
                    {
                        pass = EctdApplication.HasPrivilege(applicationId, submissionId, AccessPrivileges.READ);
                        submisisonPrivilage.Add(submissionId, pass);
                    }
                }

                if (!pass)
                {
                    row.Delete();
                    continue;
                }

                string module = row["Module"].ToString();

                try
                {
                    if (!StringHelper.IsNullOrEmpty(module, true))
                    {
                        // Takes the two characters after the first hyphen and upper-cases them:
                        // "ctd-m5x" gives "M5". With no hyphen, IndexOf returns -1, so the first
                        // two characters are used. A value that is too short throws, and the catch
                        // deletes the row.
                        module = module.Substring(module.IndexOf("-") + 1, 2).ToUpper();
                    }
                    else
                    {
                        // With no module value, the module is taken from the first m1 to m5 path
                        // segment of Location, using the same pattern as ParseHref. Rows with
                        // neither a module nor such a segment are deleted.
                        module = row["Location"].ToString();
                        if (StringHelper.IsNullOrEmpty(module, true))
                        {
                            row.Delete();
                            continue;
                        }
                        // Matches mN either at the start followed by a slash, or between slashes.
                        // Both "m4/42/x.xml" and "a/m4/42/x.xml" give M4.
                        Regex regEx = new Regex("(^(?<Module>m[1-5])/)|(\\s*/(?<Module>m[1-5])/)");
                        Match match = regEx.Match(module);
                        if (match.Success)
                        {
                            module = match.Groups["Module"].Value.ToUpper();
                        }
                        else
                        {
                            row.Delete();  // do not contains module chain
                            continue;
                        }

                    }

                    // The comparison is case-sensitive, and the derived module is upper case, so
                    // the criterion must be upper case too.
                    if (_module != "[ALL]")
                    {
                        if (_module != module)
                        {
                            row.Delete();
                            continue;
                        }
                    }
                }
                catch
                {
                    // Any failure in the module step, such as a value that is too short, deletes
                    // the row instead of failing the report.
                    row.Delete();
                }
            }
        }

        IEctdApplication GetApplication(string applicationName)
        {
            return EctdApplication.GetApplication(applicationName);
        }

        /// <summary>
        /// Returns null when the application is unknown, or when the result is not a
        /// SubmissionCollection because of the as cast.
        /// </summary>
        SubmissionCollection GetSubmissions(string applicationName)
        {
            IEctdApplication application = GetApplication(applicationName);
            if (application == null)
                return null;

            return (EctdApplication.GetSubmisisons(application.Name)) as SubmissionCollection;
        }

        ISubmission GetSubmission(string applicationName, string sequenceNumber)
        {
            SubmissionCollection submissions = GetSubmissions(applicationName);
            if (submissions == null)
                return null;

            // A non-numeric sequence throws here. Otherwise the first submission with that number
            // is returned, or null when none has it.
            int number = Convert.ToInt32(sequenceNumber);
            foreach (ISubmission submission in submissions)
                if (submission.SequenceNumber == number) return submission;

            return null;
        }

        ArrayList GetStfs(string applicationName, string sequence)
        {
            IEctdApplication application = GetApplication(applicationName);
            if (application == null)
                return null;

            // Stays int.MaxValue when sequence is "[ALL]" and is passed to GetELNERENTitles
            // unchanged.
            int submissionId = int.MaxValue;

            if (sequence != "[ALL]")
            {
                ISubmission submission = GetSubmission(applicationName, sequence);

                if (submission == null)
                    return null;
                // The sequence number, not a database key, is what is passed on as submissionId.
                submissionId = submission.SequenceNumber;
            }

            DataTable dt = DBLeafNodeRepository.GetELNERENTitles(application.ID, submissionId);
            ArrayList stfs = new ArrayList();
            foreach (DataRow row in dt.Rows)
            {
                // Titles are added in the order of the returned rows, and duplicates are not
                // removed.
                stfs.Add(row["Title"]);
            }

            return stfs;
        }

        /// <summary>
        /// Splits an href into its module and folder. For example,
        /// "m5/53-clin-stud-rep/535/elneren.xml" gives module "M5" and folder "53-clin-stud-rep/535".
        /// Returns false, leaving both values unchanged, when the href is empty or has no m1 to m5
        /// segment.
        /// </summary>
        private bool ParseHref(string href, ref string module, ref string folder)
        {
            if (StringHelper.IsNullOrEmpty(href, true))
            {
                return false;
            }

            // Uses the same pattern as FilterPrivilegeAndModule, and only the first match in the
            // string counts.
            Regex regEx = new Regex("(^(?<Module>m[1-5])/)|(\\s*/(?<Module>m[1-5])/)");
            Match match = regEx.Match(href);
            if (match.Success)
            {
                module = match.Groups["Module"].Value.ToUpper();
                // Next Character is '/'
                int index = match.Index;
                // Skips the matched "mN/" (three characters) at the start, or "/mN/" (four
                // characters) elsewhere. For example, "a/m4/42/x.xml" matches at 1, so the folder
                // starts at 5 as "42/x.xml" and becomes "42". With no slash left, as in
                // "m5/x.xml", the folder is the file name "x.xml".
                folder = href.Substring(index == 0 ? index + 3 : index + 4);
                index = folder.LastIndexOf("/");
                if (index >= 0)
                    folder = folder.Substring(0, index);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// log4net logger named after this class and used by the catch blocks in GetData.
        /// </summary>
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        ReportDataSource GetReportDataSource(DataSet ds)
        {
            // Each ReportColumn Field must equal a property name of the anonymous objects built in
            // Data below, at the matching level. Total counts only the top-level ELNEREN rows.
            var dataSource = new ReportDataSource()
            {
                Columns = new[]
                {
                    new ReportColumn{Field = "appID", Title = "Report.eCTD.ApplicationID"},
                    new ReportColumn{Field = "sequence", Title = "Report.eCTD.Sequence"},
                    new ReportColumn{Field = "module", Title = "Report.eCTD.Module"},
                    new ReportColumn{Field = "folder", Title = "Report.eCTD.Folder"},
                    new ReportColumn{Field = "elnerenTitle", Title = "Report.eCTD.LeafELNERENTitle"},
                    new ReportColumn{Field = "studyID", Title = "Report.eCTD.StudyID"},
                    new ReportColumn{Field = "studyTitle", Title = "Report.eCTD.StudyTitle"},
                },
                Detail = new ReportDetailDataSource()
                {
                    Columns = new[]
                    {
                        new ReportColumn{Field = "infoType", Title = "Report.eCTD.InfoType"},
                        new ReportColumn{Field = "species", Title = "Report.eCTD.Species"},
                        new ReportColumn{Field = "roa", Title = "Report.eCTD.RouteOfAdministration"},
                        new ReportColumn{Field = "duration", Title = "Report.eCTD.Duration"},
                        new ReportColumn{Field = "toc", Title = "Report.eCTD.TypeOfControl"},
                    },
                    Detail = new ReportDetailDataSource()
                    {
                        Columns = new[]
                        {
                            new ReportColumn{Field = "title", Title = "Report.eCTD.Title"},
                            new ReportColumn{Field = "fileTag", Title = "Report.eCTD.FileTag"},
                            new ReportColumn{Field = "siteID", Title = "Report.eCTD.SiteID"},
                        }
                    }
                },

                Data = (from DataRowView row in ds.Tables[0].DefaultView
                        select new
                        {
                            // The ELNEREN key in column 0 is not exposed as a field. It only
                            // drives the matching of category rows.
                            appID = row["Application ID"],
                            sequence = row["Sequence"],
                            module = row["Module"],
                            folder = row["Folder"],
                            elnerenTitle = row["Leaf ELNEREN Title"],
                            studyID = row["Study ID"],
                            studyTitle = row["Study Title"],
                            Detail = (from DataRowView x in ds.Tables[1].DefaultView
                                      where Convert.ToString(x[0]) == Convert.ToString(row[0])
                                      select new
                                      {
                                          // Category rows are matched by comparing their column 0
                                          // string with the ELNEREN row's key. A key without
                                          // category rows would give an empty array, which the
                                          // empty rows added in Format prevent.
                                          infoType = x["Info-Type"],
                                          species = x["Species"],
                                          roa = x["Route of Administration"],
                                          duration = x["Duration"],
                                          toc = x["Type of Control"],
                                          Detail = (from DataRowView y in ds.Tables[2].DefaultView
                                                    where Convert.ToString(y[0]) == Convert.ToString(x[0])
                                                    select new
                                                    {
                                                        // Content rows are matched to their category row by
                                                        // the same key string, so they nest under the
                                                        // category row of their ELNEREN.
                                                        title = y["Title"],
                                                        fileTag = y["File Tag"],
                                                        siteID = y["Site ID"],
                                                    }).ToArray(),
                                      }).ToArray(),
                        }).ToArray<dynamic>(),
                Total = ds.Tables[0].DefaultView.Count
            };

            // Titles hold resource keys until this point. Each of the three column levels is
            // localized separately.
            foreach (ReportColumn column in dataSource.Columns)
            {
                column.Title = ResourceManager.GetString(column.Title);
            }
            foreach (ReportColumn column in dataSource.Detail.Columns)
            {
                column.Title = ResourceManager.GetString(column.Title);
            }
            foreach (ReportColumn column in dataSource.Detail.Detail.Columns)
            {
                column.Title = ResourceManager.GetString(column.Title);
            }

            return dataSource;
        }
        #endregion
    }
}
