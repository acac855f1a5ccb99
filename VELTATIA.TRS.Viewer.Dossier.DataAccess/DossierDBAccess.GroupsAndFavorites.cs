/*
 * Reads and writes two kinds of mapping kept in the viewer's archive database. The first is
 * grouped-submission rows in VWR_GROUPEDSUBMISSION, which link a primary submission and dossier to
 * non-primary ones. The second is per-user favorite dossiers in VWR_FavoriteDossier. Every method
 * goes through the shared _dbAccess object and, when it is null, does nothing or returns an empty,
 * default or false result. Grouped-submission reads join the grouping table to archive dossiers
 * and indexed submissions and pass each row to this class's converter helpers.
 * FillDataToNonPrimarySubmissions fills dossier keys and names onto non-primary entries in place,
 * and the insert and update methods store those keys, writing non-positive ones as NULL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>
    /// Dossier database access layer class.
    /// </summary>
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess
    {
        #region Grouped Submission methods

        /// <summary>
        /// Get grouped submission info by ectd dossier key.
        /// <param name="dosserKey"> Specifies ectd dossier key value. </param>
        /// </summary>
        /// <returns>The group submision collection</returns>
        public List<GroupedSubmission> GetAllGroupedSubmissionInfor(long dosserKey)
        {
            // Stays empty when _dbAccess is null or the query finds nothing, so the method never
            // returns null.
            List<GroupedSubmission> resultList = new List<GroupedSubmission>();
            GroupedSubmission tmp;
            if (_dbAccess != null)
            {
                // The shared _dbAccess stays open so later calls on this instance can use it.
                {
                    try
                    {
                        // Two halves are joined by UNION ALL. The first matches rows where the
                        // given dossier is the non-primary side (NPRDOSSIERKEY), the second where
                        // it is the primary side (PRDOSSIERKEY). Each half uses inner joins to
                        // both submissions and both archive dossiers, so a grouping row whose
                        // submission or dossier row is absent is left out. UNION ALL keeps
                        // duplicates, so a row naming the same dossier on both sides comes back
                        // twice.
                        string query = string.Format(@"select GroupSub.* ,
													PR_Dossier.DossierName  PRDossierName,PR_Submission.SequenceNumber PRSequenceNumber,
													NPR_Dossier.DossierName NPRDossierName, NPR_Submission.SequenceNumber  NPRSequenceNumer
													from {0} GroupSub
													inner join {1} NPR_Submission
													on NPR_Submission.{2} = GroupSub.{3}
													inner join {1} PR_Submission
													on PR_Submission.{2} = GroupSub.{6}
													inner join {8} PR_Dossier
													on PR_Dossier.DossierKey = GroupSub.PRDossierKey
													inner join {8} NPR_Dossier
													on NPR_Dossier.DossierKey = GroupSub.NPRDossierKey
													where GroupSub.{4} = ?
													UNION all
													select GroupSub.*,
													PR_Dossier.DossierName  PRDossierName,PR_Submission.SequenceNumber PRSequenceNumber,
													NPR_Dossier.DossierName, NPR_Submission.SequenceNumber  NPRSequenceNumer
													from {0} GroupSub
													inner join {1} PR_Submission
													on PR_Submission.{2} = GroupSub.{6}
													inner join {1} NPR_Submission
													on NPR_Submission.{2} = GroupSub.{3}
													inner join {8} NPR_Dossier
													on NPR_Dossier.DossierKey = GroupSub.NPRDossierKey
													inner join {8} PR_Dossier
													on PR_Dossier.DossierKey = GroupSub.PRDossierKey
													where GroupSub.{7} = ?",
                        "VWR_GROUPEDSUBMISSION",//0
                        "VWR_Indx_Submission",//1
                        "SubmissionKey",//2
                        "NPRSUBKEY",//3
                        "NPRDOSSIERKEY",//4
                        dosserKey, //5
                        "PRSUBKEY",//6
                        "PRDOSSIERKEY",//7
                        "VWR_ArchiveDossier"//8
                        );

                        IVwrDbCommand cmd = _dbAccess.GetCommandInstance(query);
                        // The two parameters fill the two ? placeholders in order, and both carry
                        // the same dossier key: the first for the non-primary filter, the second
                        // for the primary filter.
                        cmd.AddParameter("NPRDOSSIERKEY", dosserKey);
                        cmd.AddParameter("NPRDOSSIERKEY", dosserKey);
                        DataTable dt = _dbAccess.ExecuteQuery(cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Rows that the converter turns into null are skipped rather than
                                // added.
                                tmp = DB2GroupedSubmission(row);
                                if (tmp != null)
                                {
                                    resultList.Add(tmp);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, and the exception is rethrown so
                        // callers still see the failure.
                        _log.ErrorFormat("Failed to get grouped submission by dossier key and sequence number. {0}", ex.Message);
                        throw ex;
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Get all related non-primary information.
        /// <param name="ectdDossier"> Specifies ectd application or ectd closed county. </param>
        /// <param name="nPRappNumber"> Specifies non-primary application number. </param>
        /// </summary>
        /// <returns>The non-primary submission collection</returns>
        public List<NonPrimarySubmissionInfo> GetRelatedNonPRSubInfo(EctdApplication ectdDossier, string nPRappNumber)
        {
            List<NonPrimarySubmissionInfo> resultList = new List<NonPrimarySubmissionInfo>();
            // A null or empty application number yields an empty list without any query being run.
            if (_dbAccess != null && !string.IsNullOrEmpty(nPRappNumber))
            {
                StringBuilder query = new StringBuilder();

                // Preview dossiers are located by repository key and every other stage by eCTD
                // connection key. The chosen column name and key value are both written into the
                // WHERE clause below.
                var stmp = "ECTDConnectionKey";
                int itmp = -1;
                if (ectdDossier.Stage == DossierStage.Preview)
                {
                    stmp = "RepositoryKey";
                    itmp = ectdDossier.Repository.Key;
                }
                else
                {
                    itmp = ectdDossier.Connection.Key;
                }

                // Get grouped submission information
                query.AppendFormat(" SELECT DISTINCT G.* FROM {0} G INNER JOIN {1} A ON G.{2} = A.{3} ",
                    "VWR_GROUPEDSUBMISSION", //0
                    "VWR_ArchiveDossier",    //1
                    "PRDOSSIERKEY",          //2
                    "DossierKey");          //3

                // The submission join can return the same grouped row once per matching
                // submission; DISTINCT keeps one of each.
                query.AppendFormat("INNER JOIN {0} s on s.{1} = a.{2} ",
                    "VWR_Indx_Submission",   //0
                    "DossierKey",            //1
                    "DossierKey"             //2
                    );
                
                // The key is an int written straight into the SQL, while the application number is
                // bound to the ? placeholder. For example, a Preview dossier in repository 4 gives
                // WHERE A.RepositoryKey = 4 AND G.NPRAppNumber = ?.
                query.AppendFormat(" WHERE A.{0} = {1} AND G.{2} = ? ",
                    stmp, //0
                    itmp, //1
                    "NPRAppNumber"); //2

                // Uses the submission's dossier type when it has one, otherwise the archive
                // dossier's type, so the same type value is bound to both remaining placeholders.
                query.Append(" AND (s.dossiertype = ? or (s.dossiertype is null and a.dossiertype = ?))");

                string dossierType = Convert.ToString(ectdDossier.DossierType);
                // Parameters are listed in placeholder order: the application number, then the
                // dossier type twice.
                DataTable dt = _dbAccess.ExecuteQuery(query.ToString(), new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>(){
                    new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter{Name = "NPRAppNumber",Value = nPRappNumber},
                    new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter{Name = "SubDossierType",Value = dossierType},
                    new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter{Name = "ArchiveDossierType",Value = dossierType}
                });

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        resultList.Add(DB2NonPrimarySubmissionInfo(row));
                    }
                }
            }
            // Empty when no grouped row matches the application number, the location key and the
            // dossier type.
            return resultList;
        }

        /// <summary>
        /// Get related primary submissions by non-primary submissions
        /// </summary>
        /// <typeparam name="T">Primary submission always</typeparam>
        /// <param name="nonPriSubs"></param>
        /// <returns></returns>
        public List<T> GetRelatedPriSubmissions<T>(List<NonPrimarySubmissionInfo> nonPriSubs) where T : VELTATIA.TRS.Viewer.Ectd.Entity.Submission, new()
        {
            List<T> subs = new List<T>();
            
            if (_dbAccess != null)
            {
                // Keys of zero or less are dropped, and the rest are joined with ',' inside the
                // quoted IN list. For example, keys 3 and 7 give IN ('3','7'), compared with
                // GROUPSUBKEY as literals. A null list throws from the LINQ call, outside any
                // catch.
                string groupSubKey = string.Join("','", nonPriSubs.Where(item => item.GroupedSubmissionKey > 0).Select(item => item.GroupedSubmissionKey.ToString()).ToArray());
                // Each matching grouping row contributes the indexed submission named by its
                // PRSUBKEY, so two groups sharing one primary submission return that submission
                // twice.
                string query = string.Format(@" SELECT S.* FROM {0} S INNER JOIN {1} G ON S.{2} = G.{3} WHERE G.{4} IN ('{5}')",
                    "VWR_Indx_Submission",
                    "VWR_GROUPEDSUBMISSION",
                    "SubmissionKey",
                    "PRSUBKEY",
                    "GROUPSUBKEY",
                    groupSubKey);
                DataTable dt = _dbAccess.ExecuteQuery(query);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // DB2Submission<T> builds the requested Submission subtype from each row,
                        // which is why T needs the parameterless constructor required by the
                        // constraint.
                        subs.Add(DB2Submission<T>(row));
                    }
                }
            }
            return subs;
        }

        /// <summary>
        /// Updates Group Sequence information.
        /// <param name="nonPriSubInfo"> Specifies non-primary submission.</param>
        /// </summary>
        public void UpdateNonPrimarySubmissionInfo(NonPrimarySubmissionInfo nonPriSubInfo)
        {
            // Without a positive GroupedSubmissionKey there is no row to target, so the call does
            // nothing.
            if (_dbAccess != null && nonPriSubInfo.GroupedSubmissionKey > 0)
            {
                string query = string.Empty;
                int affRows = 0;
                try
                {
                    // Only the non-primary dossier and submission keys are rewritten. The
                    // application number, type and sequence number stored by the insert stay as
                    // they were.
                    query = string.Format(" UPDATE {0} SET {1} = ?, {2} = ? WHERE {3} = ? ",
                    "VWR_GROUPEDSUBMISSION", //0
                    "NPRDOSSIERKEY",//1
                    "NPRSUBKEY", //2
                    "GROUPSUBKEY");//3
                    List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> paraList = new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>();
                    // A dossier key of zero or less is written as NULL, which clears the stored
                    // link. The submission key below follows the same rule.
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "NPRDOSSIERKEY",
                        Value = nonPriSubInfo.DossierKey > 0 ? nonPriSubInfo.DossierKey : System.DBNull.Value
                    });
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "NPRSUBKEY",
                        Value = nonPriSubInfo.SequenceKey > 0 ? nonPriSubInfo.SequenceKey : System.DBNull.Value
                    });
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "GROUPSUBKEY",
                        Value = nonPriSubInfo.GroupedSubmissionKey
                    });
                    // Zero affected rows means no grouping row had that key. This is only logged
                    // at debug level and is not reported to the caller.
                    affRows = _dbAccess.ExecuteNonQuery(query, paraList);
                    _log.DebugFormat("There are {0} rows affected by the update", affRows);
                }
                catch (Exception ex)
                {
                    // The exception is logged with its details and then rethrown to the caller.
                    _log.Error("Failed to update group submission information.", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the non-primary dossiers and submissions that are mapped in VWR_GROUPEDSUBMISSION table
        /// </summary>
        /// <param name="primarySubmissionKey"></param>
        /// <returns></returns>
        public List<NonPrimarySubmissionInfo> GetNonPrimarySubmissionInfo(int primarySubmissionKey)
        {
            // Empty when _dbAccess is null or the primary submission has no grouping rows.
            List<NonPrimarySubmissionInfo> retVal = new List<NonPrimarySubmissionInfo>();
            if (_dbAccess != null)
            {
                StringBuilder query = new StringBuilder();
                // Selects the archive dossier name together with the grouping row's non-primary
                // fields for the converter.
                query.AppendFormat(" SELECT A.{0}, G.{1}, G.{2}, G.{3}, G.{4}, G.{5}, G.{6}, G.{7}, G.{8} ",
                    "DossierName", "NPRSeqNumber", "NPRSUBKEY",
                    "NPRDOSSIERKEY", "NPRAppNumber", "NPRAppType",
                    "GROUPSUBKEY", "PRSUBKEY", "NPRSeqNumber");
                // The LEFT JOIN keeps grouping rows whose NPRDOSSIERKEY is NULL or has no archive
                // dossier. For those rows DossierName comes back NULL instead of the row being
                // dropped.
                query.AppendFormat(" FROM ({0} G LEFT JOIN {1} A ON G.{2} = A.{3}) ",
                    "VWR_GROUPEDSUBMISSION", "VWR_ArchiveDossier", "NPRDOSSIERKEY", "DossierKey");
                query.AppendFormat("  WHERE G.{0} = ? ", "PRSUBKEY", primarySubmissionKey);

                IVwrDbCommand cmd = _dbAccess.GetCommandInstance(query.ToString());
                // The primary submission key is bound to the single ? placeholder.
                cmd.AddParameter("PRSUBKEY", primarySubmissionKey);
                DataTable dt = _dbAccess.ExecuteQuery(cmd);

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        NonPrimarySubmissionInfo nonPri = DB2NonPrimarySubmissionInfo(row);
                        retVal.Add(nonPri);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Looks up one non-primary submission by dossier name, sequence number and repository key.
        /// </summary>
        public NonPrimarySubmissionInfo GetNPSubmissionDBByAppNumberSeqNumber(string AppNumber, string SeqNumber, int repositoryKey)
        {
            // When nothing matches or _dbAccess is null, callers get this fresh object with none
            // of the fields below set, never null.
            NonPrimarySubmissionInfo retVal = new NonPrimarySubmissionInfo();
            if (_dbAccess != null)
            {
                // The repository join adds no columns, but it requires the dossier's repository
                // row to exist. Only dossiers in the given repository with that name and sequence
                // number match.
                string query = @"SELECT A.DossierName, A.DossierKey, B.ApplicationName, B.SubmissionKey, B.SequenceNumber FROM VWR_ArchiveDossier A 
								INNER JOIN VWR_Indx_Submission B On A.DossierKey = B.DossierKey 
								INNER JOIN VWR_ArchiveRepository C On C.RepositoryKey = A.RepositoryKey
								WHERE A.DossierName = ? AND B.SequenceNumber = ? AND A.RepositoryKey = ?";

                IVwrDbCommand cmd = _dbAccess.GetCommandInstance(query);
                cmd.AddParameter("DossierName", AppNumber);
                cmd.AddParameter("SequenceNumber", SeqNumber);
                cmd.AddParameter("RepositoryKey", repositoryKey);
                DataTable dt = _dbAccess.ExecuteQuery(cmd);                

                if (dt != null && dt.Rows.Count > 0)
                {
                    // When several rows match, only the first is used.
                    DataRow row = dt.Rows[0];
                    retVal = new NonPrimarySubmissionInfo();
                    // ApplicationNumber and ApplicationName are both filled from the dossier name
                    // column.
                    retVal.ApplicationNumber = Util.Db2String(row["DossierName"]);
                    retVal.SequenceNumber = Util.Db2String(row["SequenceNumber"]);
                    retVal.DossierKey = Util.Db2Long(row["DossierKey"]);
                    retVal.SequenceKey = Util.Db2Int(row["SubmissionKey"]);
                    retVal.ApplicationName = Util.Db2String(row["DossierName"]);
                }
            }
            return retVal;        
        }

        /// <summary>
        /// Fills more data into column in NonPrimarySubmissionInfo Class
        /// </summary>
        /// <param name="nonPriSubmissions"></param>
        public void FillDataToNonPrimarySubmissions(int repositoryKey, DossierStage dossierType, List<NonPrimarySubmissionInfo> nonPriSubmissions, KeyValuePair<string, string> regionAppNumber = default(KeyValuePair<string, string>))
        {
            if (_dbAccess != null)
            {
                // Default US
                if (string.IsNullOrEmpty(regionAppNumber.Key))
                {
                    // With no region given, the lookup uses region US and the metadata attribute
                    // named application-number.
                    regionAppNumber = new KeyValuePair<string, string>("US", "application-number");
                }
                try
                {
                    StringBuilder query;
                    var ecStmp = "ECTDConnectionKey";
                    // Preview filters on RepositoryKey and every other stage on ECTDConnectionKey,
                    // but the same repositoryKey argument supplies the value in both cases.
                    if (dossierType == DossierStage.Preview)
                    {
                        ecStmp = "RepositoryKey";
                    }

                    // Check each non-primary submission
                    foreach (var sub in nonPriSubmissions)
                    {
                        // A separate query runs for each entry, so cost grows with the length of
                        // the list.
                        query = new StringBuilder();
                        // Finds dossiers whose submissions carry a metadata value equal to the
                        // entry's application number under the chosen attribute name.
                        query.AppendFormat(" SELECT D.{0}, D.{1}, M.{2} ", "DossierName", "DossierKey", "Value");
                        query.AppendFormat(" FROM (({0} D INNER JOIN {1} S ON D.{2} = S.{3}) ",
                            "VWR_ArchiveDossier",
                            "VWR_Indx_Submission",
                            "DossierKey", "DossierKey");
                        query.AppendFormat(" INNER JOIN {0} M ON S.{1} = M.{2}) ",
                            "VWR_Indx_Metadata", "SubmissionKey", "SubmissionKey");
                        query.AppendFormat(" INNER JOIN {0} Att ON M.{1} = Att.{2} ",
                            "VWR_Indx_AttributeName", "AttrNameKey", "AttrNameKey");
                        // Region is compared with LIKE against the bound value, which gets no
                        // wildcards added here. Only dossiers whose type begins with eCTD qualify.
                        query.AppendFormat(" WHERE Att.{0} = ? AND D.{1} like ? AND D.{2} like '{3}%' ",
                            "AttrName", "Region",
                            "DossierType", "eCTD");
                        // The key is written into the SQL, while the metadata value is bound to
                        // the last placeholder.
                        query.AppendFormat(" AND D.{0} = {1} AND M.{2} = ? ",
                            ecStmp, repositoryKey, "Value");

                        List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> paraList = new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>();
                        paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                        {
                            Name = "AttrName",
                            Value = regionAppNumber.Value
                        });
                        paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                        {
                            Name = "Region",
                            Value = regionAppNumber.Key
                        });
                        // The application number is trimmed before it is compared with the
                        // metadata value. A null ApplicationNumber throws here, and the catch logs
                        // and rethrows; entries already filled earlier in the loop keep their new
                        // values.
                        paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                        {
                            Name = "Value",
                            Value = sub.ApplicationNumber.Trim()
                        });
                        DataTable dt = _dbAccess.ExecuteQuery(query.ToString(), paraList);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Only the first matching dossier is taken. Entries with no match keep
                            // their existing DossierKey and ApplicationName.
                            sub.DossierKey = Util.Db2Long(dt.Rows[0]["DossierKey"]);
                            sub.ApplicationName = Util.Db2String(dt.Rows[0]["DossierName"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged with its details and rethrown, which stops the loop
                    // partway through.
                    _log.Error("There is an error while executing FillDataToNonPrimarySubmissions method.", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Inserts group submission information to db.
        /// </summary>
        /// <param name="sub"></param>
        public void InsertNonPrimarySubmissionInfo(NonPrimarySubmissionInfo sub, int primarySubmissionKey, long primaryDossierKey)
        {
            if (_dbAccess != null)
            {
                string query = string.Empty;
                try
                {
                    // Seven values are inserted, and GROUPSUBKEY is not among them, so this
                    // statement does not set it.
                    query = string.Format(
                    "INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}) VALUES (?, ?, ?, ?, ?, ?, ?) ",
                    "VWR_GROUPEDSUBMISSION",
                    "PRDOSSIERKEY",
                    "PRSUBKEY",
                    "NPRDOSSIERKEY",
                    "NPRSUBKEY",
                    "NPRAppNumber",
                    "NPRAppType",
                    "NPRSeqNumber");

                    List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> paraList = new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>();
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "PRDOSSIERKEY",
                        Value = primaryDossierKey
                    });
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "PRSUBKEY",
                        Value = primarySubmissionKey
                    });
                    // Non-positive non-primary keys are stored as NULL, the same rule
                    // UpdateNonPrimarySubmissionInfo applies. An entry without resolved keys is
                    // therefore still recorded with its application number, type and sequence
                    // number.
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "NPRDOSSIERKEY",
                        Value = sub.DossierKey > 0 ? sub.DossierKey : System.DBNull.Value
                    });
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "NPRSUBKEY",
                        Value = sub.SequenceKey > 0 ? sub.SequenceKey : System.DBNull.Value
                    });
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "NPRAppNumber",
                        Value = sub.ApplicationNumber
                    });
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "NPRAppType",
                        Value = sub.ApplicationType
                    });
                    paraList.Add(new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter
                    {
                        Name = "NPRSeqNumber",
                        Value = sub.SequenceNumber
                    });
                    // The affected-row count is discarded, so only an exception signals failure.
                    _dbAccess.ExecuteNonQuery(query, paraList);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to insert group submission mapping.", ex);
                    throw ex;
                }
            }
        }
        #endregion

        #region Favorite Dossier methods

        /// <summary>
        /// Check whether the dossier(dorssierKey) IS-a favorite dossier of the user(userKye) .
        /// <param name="dossierKey">The dosserKey of the dossier to be check.</param>
        /// <param name="userKey">The userKey of the user to be check.</param>
        /// </summary>
        /// <returns>Ture or False.</returns>
        public bool IsFavoriteDossier(long dossierKey, long userKey)
        {
            if (_dbAccess == null)
            {
                return false;
            }

            // Matches on user and dossier only. A row with any TMFViewKey counts, unlike
            // DeleteFavorite and InsertFavorite, which consider only rows where TMFViewKey is
            // NULL.
            string sql = string.Format("Select * from {0} where {1} = ? and {3} = ?",
                "VWR_FavoriteDossier",
                "UserKey",
                userKey,
                "DossierKey",
                dossierKey);
            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
            cmd.AddParameter("UserKey", userKey);
            cmd.AddParameter("DossierKey", dossierKey);
            DataTable dt = _dbAccess.ExecuteQuery(cmd);
            // True when at least one row exists. Query exceptions are not caught here and reach
            // the caller.
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Get all favorite dossiers.
        /// <param name="userKey">The userKey of the user to be query.</param>
        /// </summary>        
        public Collection<FavoriteDossier> GetAllFavoriteDossiers(long userKey)
        {
            // Returned empty when _dbAccess is null or the user has no favorite rows.
            var retDoss = new Collection<FavoriteDossier>();

            if (_dbAccess == null)
            {
                return retDoss;
            }

            // Only the user key is bound; every favorite row of that user is read, whatever its
            // view key.
            string sql = string.Format("Select * from {0} where {1} = ?", "VWR_FavoriteDossier", "UserKey", userKey);
            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
            cmd.AddParameter("UserKey", userKey);
            DataTable dt = _dbAccess.ExecuteQuery(cmd);
            foreach (DataRow dr in dt.Rows)
            {
                // Each row keeps its own TMFViewKey, so a dossier stored with several view keys
                // appears once per row. UserKey is taken from the argument rather than read from
                // the row.
                long favoriteKey = Util.Db2Long(dr["FavoriteKey"]);
                long dossierKey = Util.Db2Long(dr["DossierKey"]);
                long viewKey = Util.Db2Long(dr["TMFViewKey"]);
                retDoss.Add(new FavoriteDossier
                {
                    FavoriteKey = favoriteKey,
                    UserKey = userKey,
                    DossierKey = dossierKey,
                    TMFViewKey = viewKey
                });

            }
            return retDoss;
        }

        /// <summary>
        /// Returns the dossier keys of a user's favorite rows, one per row. Any failure yields an
        /// empty list, which looks the same as having no favorites.
        /// </summary>
        public List<Int64> GetFavoriteKeyList(Int64 userkey)
        {
            if (_dbAccess == null)
            {
                return new List<Int64>();
            }
            try
            {
                var retList = new List<Int64>();
                string sql = string.Format("Select {0} from {1} where {2} = ?",
                    "DossierKey", "VWR_FavoriteDossier", "UserKey", userkey);
                IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
                cmd.AddParameter("UserKey", userkey);
                DataTable dt = _dbAccess.ExecuteQuery(cmd);
                foreach (DataRow dr in dt.Rows)
                {
                    // The value goes through its string form and Db2Int before it is widened to
                    // Int64, so each key is read as an int.
                    retList.Add(Util.Db2Int(dr["DossierKey"].ToString()));
                }
                return retList;
            }
            catch (Exception)
            {
                return new List<Int64>();
            }
        }

        /// <summary>
        /// Get favorite dossiers.
        /// <param name="userKey">The userKey of the user to be query.</param>
        /// </summary>
        /// <returns>The favorite dossier list.</returns>
        public List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> GetFavoriteList(long userKey)
        {
            if (_dbAccess == null)
            {
                return new List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>();
            }
            try
            {
                var retList = new List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>();
                string sql = string.Format("Select {0} from {1} where {2} = ?", "DossierKey", "VWR_FavoriteDossier", "UserKey", userKey);
                IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
                cmd.AddParameter("UserKey", userKey);
                DataTable dt = _dbAccess.ExecuteQuery(cmd);
                foreach (DataRow dr in dt.Rows)
                {
                    long id = Util.Db2Long(dr["DossierKey"].ToString());
                    // Each stored key is resolved to a full dossier. When GetDossier returns null,
                    // an InvalidApplication carrying only the key and Preview stage is added
                    // instead, so the list keeps one entry per stored row.
                    VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier = GetDossier(id);
                    if (dossier == null)
                    {
                        dossier = new InvalidApplication();
                        dossier.DossierKey = id;
                        dossier.Stage = DossierStage.Preview; // invalid application because we don't know ectd connection
                    }
                    retList.Add(dossier);
                }
                return retList;
            }
            catch (Exception)
            {
                // Any exception, including one from a single dossier lookup, discards the whole
                // list and returns it empty.
                return new List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>();
            }
        }

        /// <summary>
        /// Delete the favoriate dossier with dossier key.
        /// <param name="userKey">The userKey of the user to be query.</param>
        /// <param name="dossierKey">The dossierKey of the dossier to be delete.</param>
        /// </summary>
        /// <returns>True or False.</returns>
        public bool DeleteFavorite(long userKey, int dossierKey)
        {
            if (_dbAccess == null)
            {
                return false;
            }
            try
            {
                string queryStr = string.Empty;
                // Only the plain favorite with a NULL TMFViewKey is removed; rows tied to a view
                // stay.
                queryStr = string.Format("delete from {0} where {1} = ? and {3}= ? and {5} is NULL ",
                    "VWR_FavoriteDossier",
                    "UserKey",
                    userKey,
                    "DossierKey",
                    dossierKey,
                    "TMFViewKey");

                IVwrDbCommand cmd = _dbAccess.GetCommandInstance(queryStr);
                cmd.AddParameter("UserKey", userKey);
                cmd.AddParameter("DossierKey", dossierKey);
                int notUsed = _dbAccess.ExecuteNonQuery(cmd);
                // True only when at least one row was deleted. A missing favorite and an exception
                // both give false.
                return notUsed > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Insert a favoriate dossier.
        /// <param name="userKey">The userKey of the user to be query.</param>
        /// <param name="dossierKey">The dossierKey of the dossier to be inserted.</param>
        /// </summary>
        /// <returns>True or False.</returns>
        public bool InsertFavorite(long userKey, int dossierKey)
        {
            // Returns false without touching the database when _dbAccess is null.
            if (_dbAccess == null)
            {
                return false;
            }
            try
            {
                string queryStr = string.Empty;
                IVwrDbCommand cmd = null;
                // Looks for an existing plain favorite first. A repeated call therefore returns
                // true without adding a duplicate row.
                queryStr = string.Format("select * from {0} where {1} = ? and {3}=? and {5} is NULL",
                    "VWR_FavoriteDossier",
                    "UserKey",
                    userKey,
                    "DossierKey",
                    dossierKey,
                    "TMFViewKey");
                cmd = _dbAccess.GetCommandInstance(queryStr);
                cmd.AddParameter("UserKey", userKey);
                cmd.AddParameter("DossierKey", dossierKey);
                if (_dbAccess.ExecuteQuery(cmd).Rows.Count > 0)
                {
                    return true;
                }
                // Only UserKey and DossierKey are inserted, so this statement leaves TMFViewKey
                // unset.
                queryStr = string.Format("Insert into {0} ({1},{2}) values (?,?)",
                    "VWR_FavoriteDossier",
                    "UserKey",
                    "DossierKey",
                    userKey,
                    dossierKey);
                cmd = _dbAccess.GetCommandInstance(queryStr);
                cmd.AddParameter("UserKey", userKey);
                cmd.AddParameter("DossierKey", dossierKey);
                int notUsed = _dbAccess.ExecuteNonQuery(cmd);
                // True when the insert reports at least one affected row; any exception from the
                // check or the insert gives false.
                return notUsed > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
