/*
 * Turns rows returned by the viewer database into entity objects and builds the SQL text that
 * filters dossier lists, as one part of the partial DossierDBAccess class. The row mappers cover
 * archive repositories, eCTD connections, submissions, grouped submissions, non-primary submission
 * info and dossiers; the query methods pass each returned row to one of them. DbToDossier links
 * each dossier to a repository or connection object from lists the caller has already loaded, and
 * it uses which key is set to choose the dossier's stage. GetFilterQueryDossierList, with
 * SplitString, ConfigRepositoryTypeToSystemRepositoryType and ConvertToCondition, builds a WHERE
 * fragment that expects the aliases r, e and d in the outer query. All database work goes through
 * the shared _dbAccess field, and errors are written to the shared _log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using System.Dynamic;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using Newtonsoft.Json;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        /// <summary>
        /// Maps one repository row; every listed column must exist. Any exception while reading,
        /// such as a missing column, is logged, and the method returns null instead of a
        /// half-filled object, so callers must check for null.
        /// </summary>
        private ArchiveRepository DbToRepository(DataRow dataRow)
        {
            var repository = new ArchiveRepository();
            try
            {
                repository.Key = Util.Db2Int(dataRow["RepositoryKey"]);
                repository.ArchiveName = Util.Db2String(dataRow["ArchiveName"]);
                repository.ArchiveType = Util.Db2String(dataRow["ArchiveType"]);
                repository.ArchivePath = Util.Db2String(dataRow["ArchivePath"]);
                repository.SearchingLevel = Util.Db2Int(dataRow["SearchingLevel"]);                
                repository.IsDeleted = Util.Db2Bool(dataRow["IsDeleted"]);
                repository.NonHierarchyStructure = Util.Db2Boolable(dataRow["NonHierarchyStructure"]);

                // The row column is ArchiveRepositoryStatus, not Status, unlike the connection
                // mapper below.
                repository.Status = Util.Db2Int(dataRow["ArchiveRepositoryStatus"]);
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to convert DataRow object to ArchiveRepository.", ex);
                repository = null;
            }

            return repository;
        }

        /// <summary>
        /// Maps one eCTD connection row with no exception handling, so a missing column throws out
        /// of this method, and so does a DBType text that is not a DatabaseType member name
        /// (Enum.Parse). IsDeleted is true only for the exact text "1"; "True" or DBNull give
        /// false.
        /// </summary>
        private EctdConnection DB2Connection(DataRow dataRow)
        {
            EctdConnection connection = new EctdConnection
            {
                ApiAddressUrl = Util.Db2String(dataRow["ApiAddressUrl"]),
                Key = Util.Db2Int(dataRow["EctdConnectionKey"]),
                DBType = (DatabaseType)Enum.Parse(typeof(DatabaseType), dataRow["DBType"].ToString()),
                DataSource = dataRow["DataSource"].ToString(),
                DBUser = dataRow["DBUser"].ToString(),
                DBPassword = dataRow["DBPassword"].ToString(),
                EctdUser = dataRow["EctdUser"].ToString(),
                EctdPassword = dataRow["EctdPassword"].ToString(),
                Catalog = dataRow["SqlCatalog"].ToString(),
                Name = dataRow["ConnectionName"].ToString(),
                Status = Util.Db2Int(dataRow["Status"].ToString()),
                IsDeleted = dataRow["IsDeleted"].ToString() == "1"
            };

            return connection;
        }

        /// <summary>
        /// Maps a submission row. String columns use "as string", so DBNull becomes null rather
        /// than an empty string. Inactive keeps the entity's default when the column is DBNull, and
        /// DossierType is read only when the column exists and has a value, then trimmed.
        /// </summary>
        private Submission DB2Submission(DataRow dataRow)
        {
            var sub = new Submission();
            sub.SubmissionKey = Util.Db2Int(dataRow["SubmissionKey"]);
            sub.DossierKey = Util.Db2Long(dataRow["DossierKey"]);
            sub.ConnectionKey = Util.Db2Int(dataRow["EctdConnectionKey"]);
            sub.ApplicationName = dataRow["ApplicationName"] as string;
            sub.SequenceNumber = dataRow["SequenceNumber"] as string;
            sub.LastModifiedDate = Util.Db2Date(dataRow["LastModifiedDate"]);
            sub.LastCachedDate = Util.Db2Date(dataRow["LastCachedDate"]);
            sub.IndexObjectId = dataRow["IndexObjectId"] as string;
            sub.RegionalObjectId = dataRow["RegionalObjectId"] as string;
            sub.Description = dataRow["Description"] as string;

            // Convert.ToBoolean would throw on DBNull, so it runs only for real values; a numeric
            // 0 or 1 becomes false or true.
            if (!(dataRow["Inactive"] == DBNull.Value))
            {
                sub.Inactive = Convert.ToBoolean(dataRow["Inactive"]);
            }

            if (dataRow.Table.Columns.Contains("DossierType") && dataRow["DossierType"] != DBNull.Value)
            {
                sub.DossierType = dataRow["DossierType"].ToString().Trim();
            }

            return sub;
        }

        /// <summary>
        /// Generic form of the mapper above, for callers that need a subclass of Submission; new()
        /// lets it build T directly. It differs in that Description is optional here.
        /// </summary>
        private T DB2Submission<T>(DataRow dataRow) where T : Submission, new()
        {
            var sub = new T
            {
                SubmissionKey = Util.Db2Int(dataRow["SubmissionKey"]),
                DossierKey = Util.Db2Long(dataRow["DossierKey"]),
                ConnectionKey = Util.Db2Int(dataRow["EctdConnectionKey"]),
                ApplicationName = dataRow["ApplicationName"] as string,
                SequenceNumber = dataRow["SequenceNumber"] as string,
                LastModifiedDate = Util.Db2Date(dataRow["LastModifiedDate"]),
                LastCachedDate = Util.Db2Date(dataRow["LastCachedDate"]),
                IndexObjectId = dataRow["IndexObjectId"] as string,
                RegionalObjectId = dataRow["RegionalObjectId"] as string
            };

            if (!(dataRow["Inactive"] == DBNull.Value))
            {
                sub.Inactive = Convert.ToBoolean(dataRow["Inactive"]);
            }

            // Description is optional because GetSubmissionsWithGroupedSubInfo<T> does not select it.
            if (dataRow.Table.Columns.Contains("Description"))
            {
                sub.Description = dataRow["Description"] as string;
            }

            if (dataRow.Table.Columns.Contains("DossierType") && dataRow["DossierType"] != DBNull.Value)
            {
                sub.DossierType = dataRow["DossierType"].ToString().Trim();
            }

            return sub;
        }

        /// <summary>
        /// Maps a grouped-submission row, which pairs a primary (PR) and a non-primary (NPR)
        /// dossier and submission. Every column is required, and both NPRSeqNumber and
        /// NPRSequenceNumer are filled from the same NPRSeqNumber column.
        /// </summary>
        private GroupedSubmission DB2GroupedSubmission(DataRow row)
        {
            var rv = new GroupedSubmission
            {
                GroupSubKey = Util.Db2Long(row["GROUPSUBKEY"]),
                NPRDossierKey = Util.Db2Long(row["NPRDOSSIERKEY"]),
                NPRSubKey = Util.Db2Long(row["NPRSUBKEY"]),
                PRDossierKey = Util.Db2Long(row["PRDOSSIERKEY"]),
                PRSubKey = Util.Db2Long(row["PRSUBKEY"]),
                NPRAppNumber = Util.Db2String(row["NPRAppNumber"]),
                NPRAppType = Util.Db2String(row["NPRAppType"]),
                NPRSeqNumber = Util.Db2String(row["NPRSeqNumber"]),
                PRDossierName = Util.Db2String(row["PRDossierName"]),
                PRSequenceNumber = Util.Db2String(row["PRSequenceNumber"]),
                NPRDossierName = Util.Db2String(row["NPRDossierName"]),
                NPRSequenceNumer = Util.Db2String(row["NPRSeqNumber"])
            };
            return rv;
        }

        /// <summary>
        /// Every column is optional here, so one mapper serves result sets with different column
        /// lists; an absent column leaves that property at its default. ApplicationName comes from
        /// the DossierName column, and the two submission keys are read as int while the dossier
        /// and group keys are read as long.
        /// </summary>
        private NonPrimarySubmissionInfo DB2NonPrimarySubmissionInfo(DataRow row)
        {
            var rv = new NonPrimarySubmissionInfo();
            if (row.Table.Columns.Contains("NPRAppNumber"))
            {
                rv.ApplicationNumber = Util.Db2String(row["NPRAppNumber"]);
            }

            if (row.Table.Columns.Contains("NPRSeqNumber"))
            {
                rv.SequenceNumber = Util.Db2String(row["NPRSeqNumber"]);
            }

            if (row.Table.Columns.Contains("NPRDOSSIERKEY"))
            {
                rv.DossierKey = Util.Db2Long(row["NPRDOSSIERKEY"]);
            }

            if (row.Table.Columns.Contains("NPRSUBKEY"))
            {
                rv.SequenceKey = Util.Db2Int(row["NPRSUBKEY"]);
            }

            if (row.Table.Columns.Contains("DossierName"))
            {
                rv.ApplicationName = Util.Db2String(row["DossierName"]);
            }

            if (row.Table.Columns.Contains("NPRAppType"))
            {
                rv.ApplicationType = Util.Db2String(row["NPRAppType"]);
            }

            if (row.Table.Columns.Contains("GROUPSUBKEY"))
            {
                rv.GroupedSubmissionKey = Util.Db2Long(row["GROUPSUBKEY"]);
            }

            if (row.Table.Columns.Contains("PRSUBKEY"))
            {
                rv.PriSequenceKey = Util.Db2Int(row["PRSUBKEY"]);
            }

            return rv;
        }

        /// <summary>
        /// Returns true when the VWR_ArchiveDossier table already holds a dossier with the same
        /// name, the same type and the same storage key. If _dbAccess is null, or the dossier has
        /// neither a repository key nor a connection key above zero, no query runs and the result
        /// is false.
        /// </summary>
        private bool IsDossierExisting(Entity.DossierView.Dossier dossier)
        {
            var result = false;
            if (_dbAccess != null)
            {
                var value = -1;
                var fieldKey = string.Empty;
                // The repository key wins when both are set. The column name chosen here goes into
                // the SQL text and also names the third parameter.
                if (dossier.Repository != null && dossier.Repository.Key > 0)
                {
                    value = dossier.Repository.Key;
                    fieldKey = "RepositoryKey";
                }
                else if (dossier.Connection != null && dossier.Connection.Key > 0)
                {
                    value = dossier.Connection.Key;
                    fieldKey = "ECTDConnectionKey";
                }

                if (!string.IsNullOrEmpty(fieldKey))
                {
                    // Only format slots 0, 1, 2, 3 and 5 appear in the text, so the result is
                    // "SELECT COUNT(DossierKey) FROM VWR_ArchiveDossier WHERE DossierName = ? AND
                    // DossierType = ? AND RepositoryKey = ?" (or ECTDConnectionKey). The values
                    // are passed as parameters.
                    var command = string.Format(
                        "SELECT COUNT({0}) FROM {1} WHERE {2} = ? AND {3} = ? AND {5} = ?",
                        "DossierKey",
                        "VWR_ArchiveDossier",
                        "DossierName",
                        "DossierType",
                        dossier.DossierType,
                        fieldKey,
                        value);

                    // The "?" placeholders are positional, so this list must stay in the same
                    // order as the WHERE clause: name, type, key.
                    var parameters = new List<DbParameter>
                    {
                        new DbParameter {Name = "DossierName", Value = dossier.Name},
                        new DbParameter {Name = "DossierType", Value = dossier.DossierType},
                        new DbParameter {Name = fieldKey, Value = value}
                    };

                    result = _dbAccess.ExecuteScalar(command, parameters) > 0;
                }

                if (result)
                {
                    _log.InfoFormat("Dossier {0} on {1} repository is existing in database.", dossier.Name, dossier.ArchiveLocation);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a WHERE fragment for dossier lists, so the outer query must use the aliases r
        /// (archive repository), e (eCTD connection) and d (dossier). For example, repositoryNames
        /// "A, B" and dossierTypes ["eCTD"] give "AND (UPPER(r.ArchiveName) IN (?,?) OR
        /// UPPER(e.ConnectionName) IN (?,?)) AND d.DossierType IN ('eCTD')". With no filters the
        /// result is an empty string.
        /// </summary>
        private string GetFilterQueryDossierList(string repositoryTypes, string repositoryNames, string machineName, Collection<string> dossierTypes)
        {
            string condition = string.Empty;
            _log.Info("Start getting not updating dossiers.");

            // SplitString calls Trim first, so both arguments must not be null; an empty or blank
            // string gives null, which skips that condition.
            string[] archiveTypes = SplitString(repositoryTypes, ",");
            string[] archiveNames = SplitString(repositoryNames, ",");

            string archiveCondition = string.Empty;
            if (archiveTypes != null && archiveTypes.Length > 0)
            {
                // Slot {2} is used twice, so the same literal list filters the repository archive
                // type and the connection DB type. A repository row and a connection row can then
                // match the same configured type.
                archiveCondition = string.Format("AND (r.{0} IN ({2}) OR e.{1} IN ({2}))",
                    "ArchiveType",
                    "DBType",
                    string.Join(",", archiveTypes.Select(e => ConfigRepositoryTypeToSystemRepositoryType(e))
                                                 .ToArray()));
            }

            string archiveNameCondition = string.Empty;
            if (archiveNames != null && archiveNames.Length > 0)
            {
                // The names are not put into the SQL text. There is one "?" per distinct name, and
                // the list appears twice, so the caller must bind the names twice, in SplitString
                // order, to match these placeholders.
                archiveNameCondition = string.Format("AND (UPPER(r.{0}) IN ({2}) OR UPPER(e.{1}) IN ({2}))",
                    "ArchiveName",
                    "ConnectionName",
                    string.Join(",", archiveNames.Select(e => "?").ToArray()));
            }

            string dossierTypeCondition = string.Empty;
            if (dossierTypes != null && dossierTypes.Count > 0)
            {
                // Dossier types are placed in the SQL text as literals, with each single quote
                // doubled.
                dossierTypeCondition = string.Format("AND d.{0} IN ({1})", "DossierType", ConvertToCondition(dossierTypes, item => item?.Replace("'", "''")));
            }

            // An empty part leaves extra spaces, which Trim removes only at the two ends; SQL
            // ignores the inner ones.
            condition = string.Format("{0} {1} {2}", archiveCondition, archiveNameCondition, dossierTypeCondition).Trim();

            return condition;
        }

        /// <summary>
        /// Joins the items as quoted SQL literals after passing each through the given function.
        /// For example, ["eCTD", "Non-eCTD"] gives "'eCTD','Non-eCTD'". An empty collection gives
        /// an empty string, which is why the caller checks Count first.
        /// </summary>
        private string ConvertToCondition(Collection<string> dossierTypes, Func<string, string> function)
        {
            StringBuilder sBuilder = new StringBuilder();
            foreach (string item in dossierTypes)
            {
                sBuilder.AppendFormat("'{0}',", function.Invoke(item));
            }
            return sBuilder.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Turns one configured repository type into the quoted literal list that the matching
        /// ArchiveType or DBType values need in SQL. One configured type can stand for several
        /// stored values. The input is matched upper-cased, but the default case keeps the original
        /// casing and doubles single quotes, so "O'X" becomes "'O''X'".
        /// </summary>
        private string ConfigRepositoryTypeToSystemRepositoryType(string configRepositoryType)
        {
            switch (configRepositoryType.ToUpperInvariant())
            {
                case FILE_SYSTEM:
                    configRepositoryType = string.Format("'{0}'", "File System");
                    break;
                case DOCUMENTUM:
                    configRepositoryType = string.Format("'{0}','{1}'", "Documentum", "FirstDoc");
                    break;
                case SHAREPOINT:
                    configRepositoryType = string.Format("'{0}'", "SharePoint2013");
                    break;
                case ECTDXPRESS:
                    // eCTDXpress storage is matched through the connection's DBType, so this
                    // yields the three DatabaseType names, quoted: 'MSSQL','ORACLE','POSTGRES'.
                    configRepositoryType = string.Format("'{0}','{1}','{2}'", DatabaseType.MSSQL.ToString(), DatabaseType.ORACLE.ToString(), DatabaseType.POSTGRES.ToString());
                    break;
                case TORTENEX_VAULT:
                    configRepositoryType = string.Format("'{0}'", "TortenexVault");
                    break;
                default:
                    configRepositoryType = string.Format("'{0}'", configRepositoryType.Replace("'", "''"));
                    break;
            }

            return configRepositoryType;
        }

        /// <summary>
        /// The delimiter is put into a regular expression without escaping, so it must not contain
        /// regex metacharacters. For example, " A ,, B ,A, " with "," trims to "A ,, B ,A". The
        /// pattern "\s*,+\s*" takes runs of commas along with the spaces around them, which gives
        /// "A", "B", "A", and Distinct reduces this to "A", "B". Duplicates are compared
        /// case-sensitively.
        /// </summary>
        private string[] SplitString(string text, string delimiter)
        {
            text = text.Trim();
            string[] result = null;
            if (!string.IsNullOrEmpty(text))
            {
                string pattern = string.Format("\\s*{0}+\\s*", delimiter);
                result = Regex.Split(text, pattern, RegexOptions.IgnoreCase)
                              .Where(e => !string.IsNullOrEmpty(e))
                              .Distinct()
                              .ToArray();
            }

            return result;
        }

        /// <summary>
        /// Builds a dossier entity from a row, or returns null when DossierType is not one of the
        /// four handled values. The concrete type is chosen by DossierType: EctdApplication for
        /// eCTD, eCTD4 and EAEU, NonEctdApplication for Non-eCTD. Optional columns are checked with
        /// Columns.Contains. The others, such as DossierKey, RelativePath, RepositoryKey and
        /// LastOpenedDate, are read directly, so a result set without them throws.
        /// </summary>
        protected virtual Entity.DossierView.Dossier DbToDossier(List<ArchiveRepository> archiveRepositories,
                                           IList<EctdConnection> ectdConnctions, DataRow dataRow)
        {
            Entity.DossierView.Dossier result = null;

            switch (dataRow["DossierType"].ToString().Trim())
            {
                case "eCTD":
                case "eCTD4":
                case "EAEU":
                    result = new EctdApplication();
                    // Some queries name the count column SubmissionCount and others SequenceCount,
                    // so whichever one exists is used.
                    var sequenceCountColumnName = dataRow.Table.Columns.Contains("SubmissionCount")
                        ? "SubmissionCount"
                        : "SequenceCount";
                    var sequenceCount = Util.Db2Int(dataRow[sequenceCountColumnName]?.ToString());
                    ((EctdApplication) result).SequenceCount = sequenceCount == -1 ? 0 : sequenceCount;
                    // IsMixedDossier is set only when the column has a real value. It is true only
                    // for 1, and otherwise keeps the entity's default.
                    if (dataRow.Table.Columns.Contains("HasMultipleTypes") && dataRow["HasMultipleTypes"] != DBNull.Value && !string.IsNullOrEmpty(dataRow["HasMultipleTypes"].ToString()))
                    {
                        ((EctdApplication)result).IsMixedDossier = Util.Db2Int(dataRow["HasMultipleTypes"].ToString()) == 1;
                    }
                    break;
                case "Non-eCTD":
                    result = new NonEctdApplication
                    {
                        Subtype = dataRow["DossierSubtype"].ToString()
                    };
                    break;
                default:
                    break;
            }

            if (result != null)
            {

                if (dataRow.Table.Columns.Contains("FavoriteDossier"))
                {
                    // Formatting DBNull gives an empty string, which is mapped to -1. The dossier
                    // is a favorite only when the column holds a key greater than zero.
                    var fv = string.Format("{0}", dataRow["FavoriteDossier"]);
                    result.IsFavorite = (!string.IsNullOrEmpty(fv)
                                             ? Util.Db2Long(dataRow["FavoriteDossier"])
                                             : -1) > 0;
                }

                if (dataRow.Table.Columns.Contains("WorkflowStatus"))
                {
                    var ws = string.Format("{0}", dataRow["WorkflowStatus"]);
                    if (!string.IsNullOrEmpty(ws))
                    {
                        var wsEnum = Util.Db2Int(dataRow["WorkflowStatus"]?.ToString());
                        // -1 from Db2Int is skipped, which leaves the default status. Any other
                        // number is cast to WorkflowStatusEnum without a range check.
                        if (wsEnum != -1)
                        {
                            result.WorkflowStatus = (WorkflowStatusEnum) wsEnum;
                        }
                    }
                }

                result.DossierKey = Util.Db2Long(dataRow["DossierKey"].ToString());
                result.Name = dataRow["DossierName"].ToString();
                result.DossierType = dataRow["DossierType"].ToString().Trim();
                result.RelativePath = dataRow["RelativePath"].ToString();
                result.Region = dataRow["Region"].ToString();
                result.ModifiedDate = Util.Db2Date(dataRow["ModifiedDate"]);
                result.Product = dataRow["Product"].ToString();
                var tmpValue = "";

                // The indexer returns DBNull rather than null for an empty cell. DBNull turns into
                // an empty string, which matches neither "1" nor "TRUE", so the flag stays false.
                if (dataRow["IsContainsCorrespondence"] != null)
                {
                    tmpValue = dataRow["IsContainsCorrespondence"].ToString().ToUpper();
                    if (tmpValue == "1" || tmpValue == "TRUE")
                    {
                        result.HasCorrespondence = true;
                    }
                }

                if (dataRow["IsManualClassify"] != null)
                {
                    tmpValue = dataRow["IsManualClassify"].ToString().ToUpper();
                    if (tmpValue == "1" || tmpValue == "TRUE")
                    {
                        result.IsManualClassify = true;
                    }
                }

                // The stage follows which key is set. A repository key gives Final, otherwise a
                // connection key gives Cached, and with neither the stage is Pending. If no item
                // in the passed list has the key, the stage is still set and the Repository or
                // Connection reference stays null. For example, RepositoryKey 7 with no repository
                // keyed 7 gives Final with Repository null.
                if (!Convert.IsDBNull(dataRow["RepositoryKey"]) && Util.Db2Int(dataRow["RepositoryKey"].ToString()) != -1)
                {
                    int key = Util.Db2Int(dataRow["RepositoryKey"].ToString());
                    foreach (ArchiveRepository tmpItem in archiveRepositories)
                    {
                        if (tmpItem.Key == key)
                        {
                            result.Repository = tmpItem;
                            break;
                        }
                    }

                    result.Stage = DossierStage.Final;
                }
                else
                {
                    if (!Convert.IsDBNull(dataRow["ECTDConnectionKey"]) && Util.Db2Int(dataRow["ECTDConnectionKey"].ToString()) != -1)
                    {
                        int key = Util.Db2Int(dataRow["ECTDConnectionKey"].ToString());
                        foreach (EctdConnection tmpItem in ectdConnctions)
                        {
                            if (tmpItem.Key == key)
                            {
                                result.Connection = tmpItem;
                                break;
                            }
                        }

                        result.Stage = DossierStage.Cached;
                    }
                    else
                    {
                        result.Repository = null;
                        result.Connection = null;
                        result.Stage = DossierStage.Pending;
                    }
                }

                // An empty or DBNull cell leaves LastOpenedDate unset. Otherwise it is converted
                // to a nullable date.
                if (dataRow["LastOpenedDate"] != null && !string.IsNullOrEmpty(dataRow["LastOpenedDate"].ToString()))
                {
                    DateTime? lastOpenedDate = Util.DbDateToNullableDate(dataRow["LastOpenedDate"]);
                    result.LastOpenedDate = lastOpenedDate;
                }

                if (dataRow["LastCachingDate"] != null && !string.IsNullOrEmpty(dataRow["LastCachingDate"].ToString()))
                {
                    DateTime? lastCachingDate = Util.DbDateToNullableDate(dataRow["LastCachingDate"]);
                    result.LastCachingDate = lastCachingDate;
                }

                result.ValidationStatus = false;
                if (dataRow.Table.Columns.Contains("ValidationStatus"))
                {
                    // Any positive value means validated; zero, negative or -1 from a failed
                    // conversion leave it false.
                    var validStatus = Util.Db2Int(dataRow["ValidationStatus"].ToString());
                    if (validStatus > 0) result.ValidationStatus = true;
                }

                // IchMetadata is always attached, even when every field is empty. Each field is
                // copied only when the column exists and its text is not empty.
                var ichData = new IchMetadata();
                if (dataRow.Table.Columns.Contains("Substance") && Util.Db2String(dataRow["Substance"].ToString()).Length > 0)
                {
                    ichData.Substance = dataRow["Substance"].ToString();
                }

                if (dataRow.Table.Columns.Contains("Manufacturer") && Util.Db2String(dataRow["Manufacturer"].ToString()).Length > 0)
                {
                    ichData.Manufacturer = dataRow["Manufacturer"].ToString();
                }

                if (dataRow.Table.Columns.Contains("DosageForm") && Util.Db2String(dataRow["DosageForm"].ToString()).Length > 0)
                {
                    ichData.DosageForm = dataRow["DosageForm"].ToString();
                }

                if (dataRow.Table.Columns.Contains("ProductName") && Util.Db2String(dataRow["ProductName"].ToString()).Length > 0)
                {
                    ichData.Product = dataRow["ProductName"].ToString();
                }

                if (dataRow.Table.Columns.Contains("Excipient") && Util.Db2String(dataRow["Excipient"].ToString()).Length > 0)
                {
                    ichData.Excipient = dataRow["Excipient"].ToString();
                }

                if (dataRow.Table.Columns.Contains("Indication") && Util.Db2String(dataRow["Indication"].ToString()).Length > 0)
                {
                    ichData.Indication = dataRow["Indication"].ToString();
                }

                if (dataRow.Table.Columns.Contains("NovelExcipient") && Util.Db2String(dataRow["NovelExcipient"].ToString()).Length > 0)
                {
                    ichData.NovelExcipient = dataRow["NovelExcipient"].ToString();
                }

                if (dataRow.Table.Columns.Contains("Container") && Util.Db2String(dataRow["Container"].ToString()).Length > 0)
                {
                    ichData.Container = dataRow["Container"].ToString();
                }

                if (dataRow.Table.Columns.Contains("Facility") && Util.Db2String(dataRow["Facility"].ToString()).Length > 0)
                {
                    ichData.Facility = dataRow["Facility"].ToString();
                }

                if (dataRow.Table.Columns.Contains("Component") && Util.Db2String(dataRow["Component"].ToString()).Length > 0)
                {
                    ichData.Component = dataRow["Component"].ToString();
                }

                // The column is read as "Descriptior", exactly as spelled, and stored in
                // Descriptor.
                if (dataRow.Table.Columns.Contains("Descriptior") && Util.Db2String(dataRow["Descriptior"].ToString()).Length > 0)
                {
                    ichData.Descriptor = dataRow["Descriptior"].ToString();
                }

                result.IchMetadata = ichData;
            }

            return result;
        }

        /// <summary>
        /// Returns the grouped submissions of a dossier, one entity per row. On any exception the
        /// error is logged and the list is returned as built so far, which may be empty or partial,
        /// so a failure looks like "no groups" to the caller.
        /// </summary>
        public List<GroupedSubmission> ViewGroupSubmission(long dossierKey)
        {
            var rv = new List<GroupedSubmission>();
            try
            {
                if (_dbAccess != null)
                {
                    // The using block disposes the shared _dbAccess instance when the query
                    // finishes, so whatever its Dispose does happens at the end of every call.
                    using (_dbAccess)
                    {
                        IVwrDbCommand command = null;
                        // On PostgreSQL the routine is a set-returning function, so it is called
                        // through SELECT with a positional "?". Other providers run it as a stored
                        // procedure and take the parameter by name.
                        if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                        {
                            string functionCommandText = $"select * from fnVWRGetGroupSubmission(?);";
                            command = _dbAccess.GetCommandInstance(functionCommandText);
                        }
                        else
                        {
                            command = _dbAccess.GetCommandInstance("spVWRGetGroupSubmission");
                            command.CommandType = CommandType.StoredProcedure;
                        }
                        command.AddParameter("DossierKey", dossierKey);
                        
                        DataTable table = _dbAccess.ExecuteQuery(command);
                        if (table != null && table.Rows.Count > 0)
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                GroupedSubmission grs = DB2GroupedSubmission(row);
                                if (grs != null)
                                {
                                    rv.Add(grs);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function ViewGroupSubmission.", ex);
            }

            return rv;
        }

        /// <summary>
        /// Loads the additional data for a dossier's grouped submissions, using the same provider
        /// switch, disposal and error handling as ViewGroupSubmission. Here only the exception
        /// message is logged, without the stack trace.
        /// </summary>
        public List<GroupSubmissionAddtionalData> ViewGSAdditionalData(long dossierKey)
        {
            var rv = new List<GroupSubmissionAddtionalData>();
            try
            {
                if (_dbAccess != null)
                {
                    using (_dbAccess)
                    {
                        IVwrDbCommand command = null;
                        if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                        {
                            string functionCommandText = $"select * from fnVWRGroupSubmissionsAdditionData(?);";
                            command = _dbAccess.GetCommandInstance(functionCommandText);
                        }
                        else
                        {
                            command = _dbAccess.GetCommandInstance("spVWRGSAdditionData");
                            command.CommandType = CommandType.StoredProcedure;
                        }
                        command.AddParameter("DossierKey", dossierKey);

                        DataTable table = _dbAccess.ExecuteQuery(command);
                        if (table != null && table.Rows.Count > 0)
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                GroupSubmissionAddtionalData grs = DB2GSAddtionalData(row);
                                if (grs != null)
                                {
                                    rv.Add(grs);
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex)
            {
                _log.ErrorFormat("Failed to get grouped submission additional data by dossier key. {0}", ex.Message);
            }
            return rv;

        }

        /// <summary>
        /// Every column is optional. A missing column gives 0 for the key and an empty string for
        /// the texts, so the result is never null.
        /// </summary>
        private GroupSubmissionAddtionalData DB2GSAddtionalData(DataRow row)
        {
            var rv = new GroupSubmissionAddtionalData();
            rv.SubmissionKey = row.Table.Columns.Contains("SubmissionKey") ? Util.Db2Long(row["SubmissionKey"]) : 0;
            rv.SequenceNumber = row.Table.Columns.Contains("SequenceNumber") ? Util.Db2String(row["SequenceNumber"]) : "";
            rv.DuplicateDossierName = row.Table.Columns.Contains("DuplicateDossierName") ? Util.Db2String(row["DuplicateDossierName"]) : "";
            rv.DuplicateSequenceNumber = row.Table.Columns.Contains("DuplicateSequenceNumber") ? Util.Db2String(row["DuplicateSequenceNumber"]) : "";
            rv.ApplicationNumber = row.Table.Columns.Contains("ApplicationNumber") ? Util.Db2String(row["ApplicationNumber"]) : "";
            return rv;
        }
    }
}
