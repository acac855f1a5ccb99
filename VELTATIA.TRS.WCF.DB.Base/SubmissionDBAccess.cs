/*
 * Reads and writes submission rows and the node-group, metadata, mapping, history and access-list
 * rows joined to them, returning typed submissions, data sets, tables, key lists, counts and
 * flags. Each public method builds SQL text or names a stored procedure, then hands it with a
 * delegate to TrsGenericConnectCommand or TrsGenericConnectCommand1Param. The delegate binds
 * parameters and executes the command. Delegates log and rethrow the original exception, while
 * public methods log, wrap the message in a CustomErrorDetail and throw a plain Exception carrying
 * its ErrorString. Integer keys go through ToKeyList, while text reaches SQL either escaped by
 * EscapeSqlLiteral or bound to '?' markers. The only shared state is the static logger, so calls
 * may come in any order.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DB.Interface;
using log4net;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Logging.Timer;
using System.Text;
using System.Globalization;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Linq;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Submission data access built on DBAccess. Many members override generic QueryNxxx or
    /// ExecuteNxxx slots whose object arguments must be boxed with the exact types each method
    /// casts to (for example int, not long, for sequence numbers), or the cast throws
    /// InvalidCastException and surfaces as a wrapped Exception.
    /// </summary>
    public class SubmissionDBAccess : DBAccess, ISubmissionDBAccess
    {
        /// <summary>
        /// One logger for the whole class, named after the declaring type; every method's timer and
        /// error messages go through it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Override of the DBAccess Name member; this class supplies the fixed text SUBMISSION.
		/// </summary>
		public override string Name
		{
			get 
			{
				return "SUBMISSION";
			}

        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal: "O'Neil"
        /// becomes "O''Neil". A null input returns null, which string.Format then renders as empty
        /// text, so the literal becomes ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Normalises a comma-separated list of integer keys. The argument is turned into text with
        /// the invariant culture, split on commas, and each piece is trimmed and parsed as a 64-bit
        /// integer, then printed back. Example: " 12, 7 ,003" gives "12,7,3". A null argument
        /// becomes empty text and any empty, non-numeric or out-of-range piece makes long.Parse
        /// throw, so one bad key fails the whole call.
        /// </summary>
        private static string ToKeyList(object keys)
        {
            // NumberStyles.Integer allows surrounding white space and a leading sign, so "-5"
            // survives while "5.0" or "1e3" throw FormatException.
            return string.Join(",", Convert.ToString(keys, CultureInfo.InvariantCulture).Split(',')
                .Select(k => long.Parse(k.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Accepts a list that may already be wrapped in parentheses, strips them, normalises the
        /// keys and re-wraps them. Example: " (4, 5) " gives "(4,5)". A null argument throws on
        /// Trim before any parsing.
        /// </summary>
        private static string ToParenthesizedKeyList(string keys)
        {
            return "(" + ToKeyList(keys.Trim().TrimStart('(').TrimEnd(')')) + ")";
        }

        #region Helper Methods
        /// <summary>
        /// Binds the insert procedure's parameters from the submission and returns the key the
        /// procedure writes back. IsDeleted and SubmissionKey values on the input object are not
        /// sent.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand cmd, EctdSubmission param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // The output parameter is added first; the procedure's parameter list must
                    // accept it in this position.
                    IDbDataParameter parameter = cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey");
                    // Marked as output so the key generated by the insert can be read back after
                    // ExecuteNonQuery.
                    parameter.Direction = ParameterDirection.Output;

                    // Nullable members such as SequenceNumber and Status are assigned as they are;
                    // how a null is sent depends on the command layer.
                    cmd.Parameters.Add("ApplicationKey", OleDbType.BigInt, 0, "ApplicationKey").Value = param.ApplicationKey;
                    cmd.Parameters.Add("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber").Value = param.SequenceNumber;
                    cmd.Parameters.Add("Description", OleDbType.VarWChar, 200, "Description").Value = param.Description;
                    cmd.Parameters.Add("Destination", OleDbType.VarWChar, 200, "Destination").Value = param.Destination;
                    cmd.Parameters.Add("DefaultCopyFolder", OleDbType.VarWChar, 200, "DefaultCopyFolder").Value = param.DefaultCopyFolder;
                    cmd.Parameters.Add("Status", OleDbType.BigInt, 0, "Status").Value = param.Status;
                    cmd.Parameters.Add("CreationDate", OleDbType.Date, 0, "CreationDate").Value = param.CreationDate;
                    cmd.Parameters.Add("LocatorID", OleDbType.VarWChar, 75, "LocatorID").Value = param.LocatorId;
                    cmd.Parameters.Add("IsDetached", OleDbType.BigInt, 0, "IsDetached").Value = param.IsDetached;
                    cmd.Parameters.Add("DefaultOutputFolder", OleDbType.VarWChar, 200, "DefaultOutputFolder").Value = param.DefaultOutputFolder;

                    // The output value is only filled in after execution, so the read below must
                    // follow this call.
                    cmd.ExecuteNonQuery();

                    // Unboxing needs the procedure to hand back a 64-bit integer or a null
                    // reference, which gives null; any other boxed type, DBNull included, throws
                    // InvalidCastException.
                    return (long?)(parameter.Value);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original exception and stack for AddNew, which does
                    // the wrapping.
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts a submission through spSubmissionInsert and returns the new key from
        /// AddNewDelegate, which receives the submission as its second argument.
        /// </summary>
        public long? AddNew(EctdSubmission param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    return TrsGenericConnectCommand1Param(
                      "AddNew",
                      CommandType.StoredProcedure,
                      "spSubmissionInsert",
                      AddNewDelegate,
                      param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    // Only the message of the original exception survives; its type and stack
                    // trace are dropped, so callers see a plain Exception.
                    CustomErrorDetail errorString = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Runs the command as a reader and converts every row to an EctdSubmission; an empty
        /// result gives null rather than an empty list because of how ReaderToList starts.
        /// </summary>
        protected IList<EctdSubmission> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads one submission by key. Returns null when no row matches and throws (wrapped) when
        /// more than one does.
        /// </summary>
        public EctdSubmission Find(long param)
        {

            // The key is a long, so formatting it into the text yields only digits and an optional
            // sign.
            string sql = string.Format(@"select * from ectd_Submission where SubmissionKey={0} ", param);

            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    var ret = TrsGenericConnectCommand(
                                      "Find",
                                      CommandType.Text,
                                      sql,
                                      FindDelegate);

                    // Covers the null that ReaderToList returns for zero rows as well as an empty
                    // list.
                    if (ret == null || !ret.Any()) return default(EctdSubmission);

                    // Thrown inside the try, so the caller receives it rewrapped as a plain
                    // Exception whose text comes from CustomErrorDetail.
                    if (ret.Count != 1) throw new InvalidOperationException("Find retured more than one record");
                    return ret[0];
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds the update procedure's parameters and returns the input key once the command has
        /// run, whether or not a row changed. ApplicationKey, CreationDate and IsDetached are not
        /// sent.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand cmd, EctdSubmission param)
        {

            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param.SubmissionKey;
                    cmd.Parameters.Add("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber").Value = param.SequenceNumber;
                    cmd.Parameters.Add("Description", OleDbType.VarWChar, 200, "Description").Value = param.Description;
                    cmd.Parameters.Add("Destination", OleDbType.VarWChar, 200, "Destination").Value = param.Destination;
                    cmd.Parameters.Add("DefaultCopyFolder", OleDbType.VarWChar, 200, "DefaultCopyFolder").Value = param.DefaultCopyFolder;
                    cmd.Parameters.Add("Status", OleDbType.BigInt, 0, "Status").Value = param.Status;
                    cmd.Parameters.Add("LocatorID", OleDbType.VarWChar, 75, "LocatorID").Value = param.LocatorId;
                    cmd.Parameters.Add("DefaultOutputFolder", OleDbType.VarWChar, 200, "DefaultOutputFolder").Value = param.DefaultOutputFolder;

                    cmd.ExecuteNonQuery();

                    // The key comes from the argument, not from the database, so a key that
                    // matches no row still yields a value.
                    return new long?(param.SubmissionKey);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        // Delegate that queries a Data set on the basis a Date
        protected DataTable QuerySubWithMDLastUpdatesBehindSpecificDateTimeDelegate(ITrsDbCommand cmd, DateTime param)
        {
            // The date is bound to the single '?' marker of the caller's query, so the caller's
            // text must contain exactly one marker.
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    cmd.Parameters.Add("LastUpdate", OleDbType.Date, 0, "LastUpdate").Value = param;

                    // The resulting table is named Submissions, which is how it is found in the
                    // data set later.
                    return QueryTableDelegate(cmd, "Submissions");
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("QuerySubWithMDLastUpdatesBehindSpecificDateTimeDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates a submission through spSubmissionUpdate; the returned value is the key passed
        /// in, as produced by UpdateDelegate.
        /// </summary>
        public long? Update(EctdSubmission param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    return TrsGenericConnectCommand1Param(
                      "Update",
                      CommandType.StoredProcedure,
                      "spSubmissionUpdate",
                      UpdateDelegate,
                      param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

		/// <summary>
		/// Binds the key for spSubmissionDelete, runs it, and returns that same key without
		/// checking how many rows changed.
		/// </summary>
		protected long? DeleteDelegate(ITrsDbCommand cmd, long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param;
					
					cmd.ExecuteNonQuery();
					
					return new long?(param);
				}
				catch(System.Exception ex)
				{
					if (Log.IsErrorEnabled)
					    Log.Error("DeleteDelegate threw exception: " , ex);
					throw;
				}
			}		
		}

		/// <summary>
		/// Deletes through spSubmissionDelete; what the procedure does to the row (removal or
		/// flagging) is decided in the database.
		/// </summary>
		public long? Delete(long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					return TrsGenericConnectCommand1Param(
					  "Delete",
					  CommandType.StoredProcedure,
					  "spSubmissionDelete",
					  DeleteDelegate,
					  param);
				}
				catch(System.Exception ex)
				{
					if (Log.IsErrorEnabled)
					    Log.Error("Delete threw exception: " , ex);
					CustomErrorDetail errorString = new CustomErrorDetail("Delete threw exception", ex.Message);
					throw new Exception(errorString.ErrorString);
				}
			}		
		}

        /// <summary>
        /// Maps each reader row to an EctdSubmission. The list is only created when the first row
        /// arrives, so zero rows return null; callers such as Find test for null as well as for an
        /// empty list.
        /// </summary>
        public IList<EctdSubmission> ReaderToList(IDataReader reader)
        {
            IList<EctdSubmission> aList = null;
            while (reader.Read())
            {
                if (aList == null)
                    aList = new List<EctdSubmission>();
                EctdSubmission ectdSubmission = new EctdSubmission();

                // The key columns are parsed from text; a DBNull value prints as empty text and
                // would make long.Parse throw, so these columns must be non-null.
                ectdSubmission.SubmissionKey = long.Parse(reader["SubmissionKey"].ToString());
                ectdSubmission.ApplicationKey = long.Parse(reader["ApplicationKey"].ToString());
               
                // SequenceNumber, Status, IsDeleted and CreationDate keep a database null as a C#
                // null instead of failing.
                ectdSubmission.SequenceNumber = reader["SequenceNumber"] != System.DBNull.Value ? long.Parse(reader["SequenceNumber"].ToString()) : (long?)null;
                // Text columns use ToString directly, so a DBNull becomes an empty string, never
                // null.
                ectdSubmission.Description = reader["Description"].ToString();
                ectdSubmission.Destination = reader["Destination"].ToString();
                ectdSubmission.DefaultCopyFolder = reader["DefaultCopyFolder"].ToString();
                ectdSubmission.Status = reader["Status"] != System.DBNull.Value ? long.Parse(reader["Status"].ToString()) : (long?)null;
                ectdSubmission.IsDeleted = reader["IsDeleted"] != System.DBNull.Value ? int.Parse(reader["IsDeleted"].ToString()) : (int?)null;
                // A direct cast, so the provider must hand back a DateTime for this column.
                ectdSubmission.CreationDate = reader["CreationDate"] != System.DBNull.Value ? (DateTime)reader["CreationDate"] : (DateTime?)null;
                ectdSubmission.LocatorId = reader["LocatorID"].ToString();
                // Written out explicitly, but the outcome matches the other text columns: a null
                // becomes an empty string.
                ectdSubmission.DefaultOutputFolder = reader["DefaultOutputFolder"] != System.DBNull.Value ? reader["DefaultOutputFolder"].ToString() : String.Empty;
                aList.Add(ectdSubmission);
            }
            // Null when the reader had no rows; otherwise the rows in reader order.
            return aList;
        }
        #endregion
        /// <summary>
        /// Reports whether a live application with the given name has a live submission with the
        /// given sequence number. param0 must be a string and param1 a boxed int.
        /// </summary>
        public override bool Query2Bool(object param0, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    string applicationName = (string)param0;
                    int sequenceNumber = (int)param1;
                 
                    // Mixes a positional '?' marker for the name, bound later by
                    // Query2BoolDelegate, with a {0} slot filled here by the integer sequence
                    // number.
                    string sql = "select count(*) from ectd_application a, ectd_submission s where a.applicationkey = s.applicationkey and a.isdeleted = 0 and s.isdeleted = 0 and a.applicationname = ? and s.sequencenumber = {0}";

                    // Only the sequence number is formatted in; the text keeps its '?' for the
                    // name.
                    sql=String.Format(sql, sequenceNumber); 

                    // The scalar count is converted to int, and any count above zero means at
                    // least one match.
                    return (Convert.ToInt32(TrsGenericConnectCommand1Param(
                                    "Query2Bool",
                                    CommandType.Text,
                                    sql,
                                    Query2BoolDelegate,
                                    applicationName)) > 0);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2Bool threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query2Bool threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Binds the application name to the query's only '?' marker and returns the first column
        /// of the first row from ExecuteScalarQueryDelegate.
        /// </summary>
        protected object Query2BoolDelegate(ITrsDbCommand cmd, string param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param;

                    return ExecuteScalarQueryDelegate(cmd);
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2BoolDelegate threw exception: " , ex);
                    throw;
                }
            }		
        }
        
        /// <summary>
        /// Answers the same question as Query2Bool, but quotes the escaped name straight into the
        /// text instead of binding it. param0 must be a string and param1 a boxed int.
        /// </summary>
        public override bool Query3Bool(object param0, object param1, object param2)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    string applicationName = (string)param0;
                    int sequenceNumber = (int)param1;
                    // The name sits inside quotes in the text, which is why it goes through
                    // EscapeSqlLiteral below.
                    string sql = "select count(*) from ectd_application a, ectd_submission s where a.applicationkey = s.applicationkey and a.isdeleted = 0 and s.isdeleted = 0 and a.applicationname = '{0}' and s.sequencenumber = {1}";
                    sql = string.Format(sql, EscapeSqlLiteral(applicationName), sequenceNumber);

                    // ExecuteScalarQueryDelegate needs no extra argument, so the plain
                    // TrsGenericConnectCommand overload is used.
                    return Convert.ToInt32(
                      TrsGenericConnectCommand(
                            "Query3Bool",
                            CommandType.Text,
                            sql,
                            ExecuteScalarQueryDelegate)) > 0;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3Bool threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query3Bool threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Finds the leaf node that holds a given rendition key within the application of a given
        /// submission. It searches the submission and earlier sequences first, newest first, and
        /// only then later sequences, oldest first. Returns null when neither finds a live leaf.
        /// Both arguments must be boxed longs.
        /// </summary>
        public override long? Query2Long(object param0, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Keys are longs, so the values formatted into the text are plain integers.
                    var submissionID = (long)param0;
                    var dmsRenditionKey = (long)param1;

                    // S2 is the reference submission and S1 runs over the submissions of the same
                    // application. Example: with sequences 0 to 3 and the reference at 2, this
                    // query looks at 2, then 1, then 0.
                    string sql = @"Select L.LeafNodeKey From Ectd_Application A, Ectd_Submission S1, Ectd_Submission S2, Ectd_LeafNode L "
                                + "WHERE S1.IsDeleted = 0 AND L.IsDeleted = 0 AND A.ApplicationKey = S1.ApplicationKey "
                                + "AND S1.ApplicationKey = S2.ApplicationKey AND S1.SubmissionKey = L.SubmissionKey "
                                + "AND S1.SequenceNumber <= S2.SequenceNumber AND S2.SubmissionKey = {0} "
                                + "AND L.DmsRenditionKey = {1} ORDER BY S1.SequenceNumber DESC";

                    sql = String.Format(sql, submissionID, dmsRenditionKey);

                    // A table named leafkey is filled; only its first row is used.
                    var resultTable = TrsGenericConnectCommand1Param(
                                "Query2Long",
                                CommandType.Text,
                                sql,
                                QueryTableDelegate,
                                "leafkey");

                    var rows = resultTable.Rows;

                    // Rows come back sorted, so the first row is the nearest sequence at or below
                    // the reference.
                    if (rows.Count > 0)
                    {
                        var field = rows[0];
                        return Convert.ToInt64(field["LeafNodeKey"]);
                    }

                    // Try above search on more recent submissions
                    sql = @"Select L.LeafNodeKey From Ectd_Application A, Ectd_Submission S1, Ectd_Submission S2, Ectd_LeafNode L "
                                + "WHERE S1.IsDeleted = 0 AND L.IsDeleted = 0 AND A.ApplicationKey = S1.ApplicationKey "
                                + "AND S1.ApplicationKey = S2.ApplicationKey AND S1.SubmissionKey = L.SubmissionKey "
                                + "AND S1.SequenceNumber > S2.SequenceNumber AND S2.SubmissionKey = {0} "
                                + "AND L.DmsRenditionKey = {1} ORDER BY S1.SequenceNumber";

                    // Same join with S1 strictly after the reference, ascending. In the example
                    // above this looks at sequence 3, so an earlier match always wins over a later
                    // one.
                    sql = String.Format(sql, submissionID, dmsRenditionKey);

                    resultTable = TrsGenericConnectCommand1Param(
                                "Query2Long",
                                CommandType.Text,
                                sql,
                                QueryTableDelegate,
                                "leafkey");

                    rows = resultTable.Rows;

                    if (rows.Count > 0)
                    {
                        var field = rows[0];
                        return Convert.ToInt64(field["LeafNodeKey"]);
                    }

                    return null;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2Long threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query2Long threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }            
        }

        /// <summary>
        /// Calls the sequence-edit procedure and reports whether it signalled success through its
        /// integer output.
        /// </summary>
        protected bool UpdateSequenceNumberDelegate(ITrsDbCommand updateCommand, long submissionKey, int newSequenceNumber, int oldSequenceNumber)
        {
            if (Log.IsErrorEnabled)
                Log.Debug("Inside UpdateSequenceNumberDelegate");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Added before the input parameters, so the procedure must expose this output
                    // in the first position.
                    IDbDataParameter reVal =
                     updateCommand.Parameters.Add("@reVal", OleDbType.Integer, 0);
                    reVal.Direction = ParameterDirection.Output;
                    updateCommand.Parameters.Add("submissionKey", OleDbType.BigInt, 0, "submissionKey").Value = submissionKey;
                    // Sequence numbers are sent as text padded to four digits: 7 becomes "0007"
                    // and 123 becomes "0123"; values of five or more digits keep all of their
                    // digits.
                    updateCommand.Parameters.Add("newSequenceNumber", OleDbType.VarChar, 50, "newSequenceNumber").Value = newSequenceNumber.ToString("0000");
                    updateCommand.Parameters.Add("oldSequenceNumber", OleDbType.VarChar, 50, "oldSequenceNumber").Value = oldSequenceNumber.ToString("0000");
                    updateCommand.ExecuteNonQuery();
                    // Read after ExecuteNonQuery because the output is only set then;
                    // Convert.ToInt32 turns a null reference into 0, which counts as failure.
                    int result = Convert.ToInt32(reVal.Value);
                    // Any nonzero output counts as success.
                    return result != 0;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateSequenceNumberDelegate threw exception: " , ex);
                    throw;
                }
            }		
        }

        /// <summary>
        /// Changes a submission's sequence number through spSequenceNumberEdit. The lambda captures
        /// all three arguments, so the plain TrsGenericConnectCommand overload is enough.
        /// </summary>
        public bool UpdateSequenceNumber(long submissionKey, int newSequenceNumber, int oldSequenceNumber)
        {
            if (Log.IsErrorEnabled)
                Log.Debug("Inside UpdateSequenceNumber");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {

                    // Wrapped so both the old and new numbers reach the delegate, which formats
                    // them as four-digit text.
                    return TrsGenericConnectCommand(
                          "UpdateSequenceNumber",
                          CommandType.StoredProcedure,
                          "spSequenceNumberEdit",
                          cmd => UpdateSequenceNumberDelegate(cmd, submissionKey, newSequenceNumber, oldSequenceNumber));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateSequenceNumber threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("UpdateSequenceNumber threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Binds the document-id and sequence-number pairs for spupdatevlmdocid and returns the
        /// affected-row count that ExecuteNonQuery reports.
        /// </summary>
        protected int UpdateVLMDelegate(ITrsDbCommand updateCommand, long newDocId, long oldDocId, string newSeqNumber, string oldSeqNumber)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Debug("Inside UpdateVLMDelegate");
                    updateCommand.Parameters.Add("newDocId", OleDbType.BigInt, 0, "newDocId").Value = newDocId;
                    updateCommand.Parameters.Add("oldDocId", OleDbType.BigInt, 0, "oldDocId").Value = oldDocId;
                    updateCommand.Parameters.Add("newSeqNumber", OleDbType.VarChar, 50, "newSeqNumber").Value = newSeqNumber;
                    updateCommand.Parameters.Add("oldSeqNumber", OleDbType.VarChar, 50, "oldSeqNumber").Value = oldSeqNumber;
                    // The count is whatever the provider reports for the procedure call, and
                    // Query4Long passes it on unchanged.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateVLMDelegate threw exception: " , ex);
                    throw;
                }
            }		
        }

        /// <summary>
        /// Slot override that runs spupdatevlmdocid. param0 and param1 must be boxed longs and
        /// param2 and param3 strings; the int row count comes back widened to long?.
        /// </summary>
        public override long? Query4Long(object param0, object param1, object param2, object param3)
        {
            if (Log.IsErrorEnabled)
                Log.Debug("Inside Query4Long");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Document ids come first, then the sequence-number strings, matching the
                    // order UpdateVLMDelegate binds them.
                    long newDocId = (long)param0;
                    long oldDocId = (long)param1;
                    string newSeqNumber = (string)param2;
                    string oldSeqNumber = (string)param3;

                    // The lambda carries the four typed values into the delegate.
                    return TrsGenericConnectCommand(
                        "Query4Long",
                        CommandType.StoredProcedure,
                        "spupdatevlmdocid",
                        cmd => UpdateVLMDelegate(cmd, newDocId, oldDocId, newSeqNumber, oldSeqNumber));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4Long threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query4Long threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns every submission row, deleted ones included, as a single table named
        /// submissions.
        /// </summary>
        public DataSet GetSubmissions()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // No filter at all, so the table grows with the whole submission table.
                    string sql = "select * from ectd_submission";

                    DataSet dataSet = new DataSet();

                    dataSet.Tables.Add(
                        TrsGenericConnectCommand1Param(
                            "GetSubmissions",
                            CommandType.Text,
                            sql,
                            QueryTableDelegate,
                            "submissions"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissions threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissions threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Returns live submissions with their custom status name and regional template type.
        /// </summary>
        public DataSet GetActiveSubmissions()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // The temp subquery holds distinct regional types per application and joins on
                    // ApplicationKey, so a submission gets one row for each regional type found
                    // anywhere in its application. Example: an application whose submissions use
                    // two regional types returns every one of its submissions twice. The cs join
                    // drops submissions whose Status matches no submission-type custom status.
                    string sql =
                    @"
					select sub.ApplicationKey, cs.CustomStatusKey, cs.StatusName, sub.SubmissionKey, temp.Type
					from
					(select s.Applicationkey, s.Status, s.SubmissionKey, s.IsDeleted from eCTD_Submission s where s.IsDeleted = 0 ) sub
					inner join
					(select distinct temp.Type, sub.ApplicationKey from eCTD_Submission sub, eCTD_NodeGroup nodegroup, eCTD_Template temp
					  where sub.SubmissionKey = nodegroup.SubmissionKey and nodegroup.TemplateKey = temp.TemplateKey and temp.Category = 'REGIONAL') temp
					on temp.ApplicationKey = sub.ApplicationKey
					inner join
					(select cs.CustomStatusKey, cs.StatusName from VELVOVO_CustomStatus cs where cs.StatusType = 'Submission Status') cs
					on cs.CustomStatusKey = sub.Status
					where sub.IsDeleted = 0";

                    DataSet dataSet = new DataSet();

                    dataSet.Tables.Add(
                        TrsGenericConnectCommand1Param(
                            "GetActiveSubmissions",
                            CommandType.Text,
                            sql,
                            QueryTableDelegate,
                            "submissions"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetActiveSubmissions threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetActiveSubmissions threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Same rows as GetActiveSubmissions, kept only where func_ectd_hasprivilege returns 1 for
        /// the user, region list and permission value, sorted by regional type.
        /// </summary>
        public DataSet GetSubmissions(long userKey, string listRegion, long hasPermission)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetActiveSubmissions"))
            {
                try
                {
                    // userKey and hasPermission are longs formatted as numbers, while listRegion
                    // is quoted and escaped because it goes in as a string literal.
                    string sql =
                    string.Format(@"
					select sub.ApplicationKey, cs.CustomStatusKey, cs.StatusName, sub.SubmissionKey, temp.Type
					from
					(select s.Applicationkey, s.Status, s.SubmissionKey, s.IsDeleted from eCTD_Submission s where s.IsDeleted = 0 ) sub
					inner join
					(select distinct temp.Type, sub.ApplicationKey from eCTD_Submission sub, eCTD_NodeGroup nodegroup, eCTD_Template temp
					  where sub.SubmissionKey = nodegroup.SubmissionKey and nodegroup.TemplateKey = temp.TemplateKey and temp.Category = 'REGIONAL') temp
					on temp.ApplicationKey = sub.ApplicationKey
					inner join
					(select cs.CustomStatusKey, cs.StatusName from VELVOVO_CustomStatus cs where cs.StatusType = 'Submission Status') cs
					on cs.CustomStatusKey = sub.Status
					where sub.IsDeleted = 0 and func_ectd_hasprivilege(sub.applicationkey, sub.submissionkey, {0}, temp.type, '{1}', {2}) = 1
					order by temp.Type", userKey, EscapeSqlLiteral(listRegion), hasPermission);

                    DataSet dataSet = new DataSet();

                    dataSet.Tables.Add(
                        TrsGenericConnectCommand1Param(
                            "GetSubmissions",
                            CommandType.Text,
                            sql,
                            QueryTableDelegate,
                            "submissions"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissions threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissions threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Slot override returning the live submissions of one application with the extra regional,
        /// version, deletion and primary-submission columns built by GetSubmissionByApplication.
        /// </summary>
        public override DataSet Query1DataSet(object param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Uses the default isDeleted false, so deleted submissions are left out.
                    return GetSubmissionByApplication(param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }        
        }

        /// <summary>
        /// Returns the live submissions of one application ordered by sequence number, as table
        /// tbSubmissions.
        /// </summary>
        public override DataTable Query1DataTable(object param0)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1DataSet");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // ToKeyList normalises the key; because the text uses '=', the value must hold
                    // exactly one key.
                    string sql = string.Format(
                      "select * from ectd_submission where applicationKey = {0} and isdeleted = 0 order by sequencenumber",
                      ToKeyList(param0));

                    DataTable dTable =
                      TrsGenericConnectCommand1Param(
                            "Query1DataTable",
                            CommandType.Text,
                            sql,
                            QueryTableDelegate,
                            "tbSubmissions");

                    return dTable;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataTable threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query1DataTable threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Reports whether a status name is in use, either as the custom status of a live
        /// submission or as the PubOptions Status property value of a live publication.
        /// </summary>
        public override bool Query1Bool(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    string statusName = (string)param0;
                    // The two branches are joined with UNION, and the same escaped name fills both
                    // {0} slots. The second branch finds each property's child named PubOptions,
                    // then that child's Status value.
                    string sql =
                      string.Format(@"select distinct cus.statusname status from ectd_submission sub, velvovo_customStatus cus where sub.status = cus.customstatuskey and isdeleted = 0 and cus.statusname = '{0}'
UNION 
SELECT DISTINCT VELVOVO_PROPERTYVALUE.Value status         
							FROM IPUB_PUBLICATION 
								INNER JOIN 
								(
									SELECT
										VELVOVO_PROPERTY.PropertyKey RootKey,
										Child_Property.PropertyKey PubOptionKey 
									FROM VELVOVO_PROPERTY 
										INNER JOIN
										(
											SELECT
												PropertyKey, 
												ParentKey,
												Name
											FROM VELVOVO_PROPERTY 
										) Child_Property ON VELVOVO_PROPERTY.PropertyKey = Child_Property.ParentKey AND Child_Property.Name = 'PubOptions' 
								) PropertyTable ON IPUB_PUBLICATION.PropertyKey = PropertyTable.RootKey
								INNER JOIN VELVOVO_PROPERTYVALUE ON VELVOVO_PROPERTYVALUE.PropertyKey = PropertyTable.PubOptionKey and velvovo_propertyvalue.name = 'Status' and velvovo_propertyvalue.value = '{0}'
							WHERE
								IPUB_PUBLICATION.IsDeleted = 0", statusName.Replace("'", "''"));

                    DataSet dataSet = new DataSet();
                    dataSet.Tables.Add(
                      TrsGenericConnectCommand1Param(
                            "Query1Bool",
                            CommandType.Text,
                            sql,
                            QueryTableDelegate,
                            "customStatus"));


                    // The table was just added, so the row count decides: any row in either branch
                    // means the status is in use.
                    if (dataSet.Tables.Count > 0)
                    {
                        return (dataSet.Tables[0].Rows.Count > 0);
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1Bool threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query1Bool threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		

        }

        /// <summary>
        /// Returns the distinct live submission keys of an application that carry a live node group
        /// whose metadata has the given name and value. All three arguments are turned into text
        /// and quoted.
        /// </summary>
        public override System.Collections.ArrayList Query3ArrayList(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query3ArrayList");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // The application key goes in as a quoted literal, while the other two are
                    // metadata text; Convert.ToString turns a null argument into empty text.
                    string sql = "SELECT DISTINCT ecS.SubmissionKey FROM ECTD_SUBMISSION ecS "
                    + "INNER JOIN ECTD_NODEGROUP ecNG ON ecS.SubmissionKey = ecNG.SubmissionKey "
                    + "AND ecNG.IsDeleted = 0 INNER JOIN ECTD_METADATA ecMd ON ecNG.NodeGroupKey = ecMd.NodeGroupKey "
                    + string.Format("WHERE ecS.ApplicationKey = '{0}' AND ecMd.MetadataName = '{1}' " +
                        "AND ecMd.MetadataValue = '{2}' AND ecS.IsDeleted = 0",
                        EscapeSqlLiteral(Convert.ToString(param0)), EscapeSqlLiteral(Convert.ToString(param1)), EscapeSqlLiteral(Convert.ToString(param2)));

                    DataTable dataTable = TrsGenericConnectCommand1Param("Get all Submission Keys by Application Key and Type",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "tbSubKeys");

                    System.Collections.ArrayList result = new System.Collections.ArrayList();
                    // DBNull cells are skipped and the rest parsed as longs, so the list holds
                    // boxed long values.
                    result.AddRange(dataTable?.Rows.Cast<DataRow>().Where(t => t[0] != DBNull.Value).Select(t => long.Parse(t[0].ToString())).ToList());
                    return result;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3ArrayList threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query3ArrayList threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the distinct application keys that have a live submission with a live node group
        /// based on any of the given templates.
        /// </summary>
        public override System.Collections.ArrayList Query1ArrayList(object param0)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1ArrayList");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // param0 may be a single key or a comma list; ToKeyList rewrites it as plain
                    // integers for the IN list.
                    string sql = "SELECT DISTINCT SUB.ApplicationKey FROM ECTD_SUBMISSION SUB "
                    + "INNER JOIN ECTD_NODEGROUP NOD ON SUB.SUBMISSIONKEY = NOD.SUBMISSIONKEY "
                    + string.Format("WHERE SUB.ISDELETED = 0 AND NOD.ISDELETED = 0 AND NOD.TemplateKey IN ({0})", ToKeyList(param0));

                    DataTable dataTable = TrsGenericConnectCommand1Param("Query1ArrayList",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "tbApplicationKeys");
                    
                    System.Collections.ArrayList result = new System.Collections.ArrayList();
                    // Cells are parsed back to long so callers get boxed longs whatever numeric
                    // type the provider returns.
                    result.AddRange(dataTable?.Rows.Cast<DataRow>().Where(t => t[0] != DBNull.Value).Select(t => long.Parse(t[0].ToString())).ToList());
                    return result;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1ArrayList threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query1ArrayList threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Finds applications whose live submissions use the template param0 and carry, in one live
        /// node group, an APPLICATION NUMBER equal to param1 together with APPLICATION CONTAINING
        /// FILES set to TRUE.
        /// </summary>
        public override DataTable Query2DataTable(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataTable");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Despite its name, this value is compared with the APPLICATION NUMBER
                    // metadata value through the query's '?' marker.
                    string regionalType = (string)param1;

                    // The template key is formatted in with '=', so param0 must hold one key. Both
                    // metadata names and the TRUE value are compared in upper case, which makes
                    // those matches case-insensitive, while the application number itself is
                    // compared exactly.
                    string sql = string.Format("SELECT DISTINCT SUB33.applicationkey FROM " +
                                                "(SELECT DISTINCT S.applicationkey, S.SubmissionKey " +
                                                    "FROM ECTD_SUBMISSION S INNER JOIN ECTD_NODEGROUP NOD " +
                                                    "ON S.SubmissionKey = NOD.SubmissionKey AND S.IsDeleted = 0 AND NOD.IsDeleted = 0 " +
                                                "WHERE NOD.TEMPLATEKEY = {0}) SUB33 " +
                                            "INNER JOIN ECTD_NODEGROUP NOD2 ON SUB33.SubmissionKey = NOD2.SubmissionKey AND NOD2.IsDeleted = 0 " +
                                            "INNER JOIN ECTD_METADATA MT ON NOD2.NodeGroupKey = MT.NodeGroupKey " +
                                                    "AND UPPER(MT.MetadataName) = 'APPLICATION NUMBER' " +
                                                    "AND MT.MetadataValue = ? " +
                                            "INNER JOIN ECTD_METADATA MT2 ON MT.NodeGroupKey = MT2.NodeGroupKey " +
                                                    "AND UPPER(MT2.MetadataName) = 'APPLICATION CONTAINING FILES' " +
                                                    "AND UPPER(MT2.MetadataValue) = 'TRUE'", ToKeyList(param0));

                    // Query2DataTableDelegate binds the number to the single '?' and fills
                    // tbApplicationKeys.
                    DataTable appKeys = TrsGenericConnectCommand1Param(
                        "Query2DataTable",
                        CommandType.Text,
                        sql,
                        Query2DataTableDelegate,
                        regionalType);

                    return appKeys;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataTable threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query2DataTable threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Binds the value to the caller's only '?' marker and returns the query result as table
        /// tbApplicationKeys.
        /// </summary>
        public DataTable Query2DataTableDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataTableDelegate");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Declared as a 200-character wide-text parameter; with positional markers the
                    // name given here is only a label.
                    cmd.Parameters.Add("MetadataValue", OleDbType.VarWChar, 200, "MetadataValue").Value = param;
                    DataTable dTable = QueryTableDelegate(cmd, "tbApplicationKeys");

                    return dTable;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataTableDelegate threw exception: " , ex);
                    throw;
                }
            }		
        }

        /// <summary>
        /// Returns the node-group keys for live node groups of live submissions whose application
        /// is in param0 and whose template is in param1. There is no DISTINCT, but each node-group
        /// row appears once through its single submission.
        /// </summary>
        public override System.Collections.ArrayList Query2ArrayList(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2ArrayList");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Both lists pass through ToKeyList, so either may hold one key or several
                    // comma-separated keys.
                    string sql = "SELECT NOD.NodeGroupKey FROM ECTD_SUBMISSION SUB "
                    + "INNER JOIN ECTD_NODEGROUP NOD ON SUB.SUBMISSIONKEY = NOD.SUBMISSIONKEY "
                    + string.Format("WHERE SUB.ISDELETED = 0 AND NOD.ISDELETED = 0 AND SUB.APPLICATIONKEY IN ({0}) AND NOD.TemplateKey IN ({1})",
                    ToKeyList(param0), ToKeyList(param1));

                    DataTable dataTable = TrsGenericConnectCommand1Param("Query2ArrayList",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "tbNodeGroupKeys");

                    System.Collections.ArrayList result = new System.Collections.ArrayList();
                    result.AddRange(dataTable?.Rows.Cast<DataRow>().Where(t => t[0] != DBNull.Value).Select(t => long.Parse(t[0].ToString())).ToList());
                    return result;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2ArrayList threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query2ArrayList threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Counts the live submissions of one application; param0 must hold a single key because of
        /// the '='.
        /// </summary>
        public override int Query1Int32(object param0)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1Int32");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {            
                try
                {
                    string sql = string.Format(
                      "select count(*) from ectd_submission where applicationKey = {0} and isdeleted = 0", ToKeyList(param0));
                    // The scalar is printed and parsed back to int; COUNT(*) always yields one
                    // row, so a value is always present.
                    return int.Parse(
                      TrsGenericConnectCommand("Count all Submissions",
                            CommandType.Text,
                            sql,
                            ExecuteScalarQueryDelegate).ToString());
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1Int32 threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query1Int32 threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }		

        /// <summary>
        /// Live submissions of one application in a data set named dsSubmissions holding a table
        /// named tbSubmissions, in no set order.
        /// </summary>
        public DataSet GetAllSubmissionsbyApplication(long applicationId)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllSubmissionsbyApplication");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // applicationId is a long, so only a number reaches the text.
                    string sql = string.Format("select * from ectd_submission where IsDeleted = 0 and applicationkey = {0}", applicationId);
                    DataSet dataSet = new DataSet("dsSubmissions");
                    DataTable dTable = TrsGenericConnectCommand1Param("Get All submissions",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "tbSubmissions");
                    dataSet.Tables.Add(dTable);
                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsbyApplication threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetAllSubmissionsbyApplication threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Builds an audit-style list of applications and submissions with optional filters.
        /// "[ALL]" (any letter case) for the name or sequence, or 0 for the status, turns that
        /// filter off. param0 and param1 must be strings and param2 a boxed long.
        /// </summary>
        public override DataTable Query3DataTable(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query3DataTable");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    string appName = (string)param0;
                    string seqNumber = (string)param1;
                    long status = (long)param2;

                    // Every column except CreationDate is cast to text in the select list, so the
                    // table's values arrive as strings. The base text holds no WHERE, which the
                    // checks below rely on.
                    string sql = @"SELECT CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR(2000)) ""Application"",CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR(2000)) ""Sequence"", CAST(ECTD_SUBMISSION.Status AS VARCHAR(2000)) ""Status"",ECTD_SUBMISSION.CreationDate ""Creation Date"",CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR(2000)) ""ApplicationKey"",CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR(2000)) ""SubmissionKey"" FROM ECTD_APPLICATION INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey ";
                    // Slot 0 carries the application name and slot 1 the sequence number; a slot
                    // left null tells the delegate to skip that parameter, so bound values always
                    // match the markers added.
                    string[] param = new string[2];

                    // run through the filters one at a time             
                    if (string.Compare(appName, "[ALL]", true) != 0)
                    {
                        // A name other than "[ALL]" must be non-empty, because the delegate skips
                        // empty slots while the marker stays in the text.
                        param[0] = appName;
                        sql += "WHERE ECTD_APPLICATION.ApplicationName = ? ";
                    }

                    if (string.Compare(seqNumber, "[ALL]", true) != 0)
                    {
                        param[1] = seqNumber;
                        // The first filter added opens the WHERE clause and later ones join with
                        // "and". Example: name "[all]" and sequence "5" give "WHERE
                        // ECTD_SUBMISSION.SequenceNumber = ? " with slot 1 = "5".
                        if (sql.IndexOf("WHERE") == -1) sql += "WHERE ECTD_SUBMISSION.SequenceNumber = ? ";
                        else sql += "and ECTD_SUBMISSION.SequenceNumber = ? ";
                    }

                    // Status is formatted in directly as a number and never bound, so it needs no
                    // slot in the array.
                    if (status != 0)
                    {
                        if (sql.IndexOf("WHERE") == -1) sql += String.Format("WHERE ECTD_SUBMISSION.status = {0}", status);
                        else sql += String.Format("and ECTD_SUBMISSION.status = {0} ", status);
                    }

                    // The delegate receives the string array and binds the non-empty slots in
                    // order: name first, then sequence, matching the order of the markers.
                    return TrsGenericConnectCommand1Param("Query3DataTable",
                            CommandType.Text,
                            sql,
                            Query3DataTableDelegate,
                            param);

                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataTable threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query3DataTable threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Binds up to two positional values in the order the markers were appended, then fills
        /// table AuditTrailTable.
        /// </summary>
        public DataTable Query3DataTableDelegate(ITrsDbCommand cmd, string[] param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query3DataTableDelegate");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {

                    // Null and empty slots are skipped, so a filter the caller turned off adds no
                    // parameter.
                    if (!String.IsNullOrEmpty(param[0]))
                    {
                        cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param[0];
                    }

                    if (!String.IsNullOrEmpty(param[1]))
                    {
                        // The sequence text is converted to a 64-bit number; non-numeric text
                        // throws FormatException, which the caller wraps.
                        cmd.Parameters.Add("SequenceNumber", OleDbType.BigInt, 0, "SequenceNumber").Value = Convert.ToInt64(param[1]);
                    }
                    DataTable dTable = QueryTableDelegate(cmd, "AuditTrailTable");
                    return dTable;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataTableDelegate threw exception: " , ex);
                    throw;
                }
            }		
        }

        /// <summary>
        /// Sequence-tracking rows for JP metadata templates. The name is the Property Name row's
        /// value (submission-date or submission-type) and the value comes from the matching
        /// Property Value row of the same node group. Filters equal to "[ALL]" are left out, and
        /// that comparison is case-sensitive.
        /// </summary>
        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query3DataSet");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    string regionalType = (string)param0;
                    string appName = (string)param1;
                    string seqNo = (string)param2;

                    // The self-join on ECTD_METADATA pairs each Property Value row with the
                    // Property Name row of its node group, and the select list renames that name
                    // value to MetadataName.
                    string sql =
					@"SELECT	
									ECTD_APPLICATION.ApplicationName, 
									ECTD_APPLICATION.ApplicationKey,
									ECTD_SUBMISSION.SubmissionKey, 
									ECTD_SUBMISSION.SequenceNumber, 
									ECTD_TEMPLATE.Type,
                                    MT.METADATAVALUE MetadataName,
                                    ECTD_METADATA.MetadataValue
							FROM ECTD_METADATA 
								INNER JOIN ECTD_NODEGROUP on ECTD_NODEGROUP.NodegroupKey = ECTD_METADATA.NodegroupKey AND ECTD_NODEGROUP.IsDeleted = 0
								INNER JOIN ECTD_SUBMISSION on ECTD_SUBMISSION.Submissionkey = ECTD_NODEGROUP.Submissionkey AND ECTD_SUBMISSION.IsDeleted = 0 
								INNER JOIN ECTD_APPLICATION on ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey AND ECTD_APPLICATION.IsDeleted = 0 
								INNER JOIN ECTD_TEMPLATE ON ECTD_NODEGROUP.TemplateKey = ECTD_TEMPLATE.TemplateKey  and ECTD_TEMPLATE.Category = 'METADATA' and  Ectd_template.Type = 'JP'
                                INNER JOIN ECTD_METADATA mt on ECTD_NODEGROUP.NodegroupKey = mt.NodegroupKey and mt.MetadataName = 'Property Name' and  (mt.MetadataValue = 'submission-date' or mt.MetadataValue = 'submission-type')
							WHERE ECTD_METADATA.MetadataName = 'Property Value' and ECTD_METADATA.MetadataValue is not null AND ECTD_TEMPLATE.Type = 'JP'";

                    // Slot 0 holds the regional type and slot 1 the application name, matching
                    // Query3DataSetDelegate.
                    string[] param = new string[2];

                    // Adds a further Type = ? on top of the fixed JP condition already in the base
                    // text.
                    if (regionalType != "[ALL]")
                    {
                        param[0] = regionalType;
                        sql += " AND ECTD_TEMPLATE.Type = ?";
                    }

                    if (appName != "[ALL]")
                    {
                        param[1] = appName;
                        sql += " AND ECTD_APPLICATION.ApplicationName = ? ";
                    }

                    // The sequence is converted with Convert.ToInt32 and written into the text;
                    // non-numeric input throws FormatException, which is wrapped below.
                    if (seqNo != "[ALL]")
                    {
                        // Each clause starts with " AND " because the base text already ends with
                        // a WHERE clause.
                        sql += String.Format(" AND ECTD_SUBMISSION.SequenceNumber = {0} ", Convert.ToInt32(seqNo));
                    }

                    dataSet.Tables.Add(
                      TrsGenericConnectCommand1Param(
                            "Query3DataSet",
                            CommandType.Text,
                            sql,
                            Query3DataSetDelegate,
                            param));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataSet threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query3DataSet threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds the regional type and then the application name, skipping null or empty slots, and
        /// fills table SequenceTrackingTable. GetSequenceTrackingReport shares it, so both callers
        /// must append the markers in this same order.
        /// </summary>
        public DataTable Query3DataSetDelegate(ITrsDbCommand cmd, string[] param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query3DataSetDelegate");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Type is bound before ApplicationName because both callers append the Type
                    // marker first.
                    if (!String.IsNullOrEmpty(param[0]))
                    {
                        cmd.Parameters.Add("Type", OleDbType.VarWChar, 200, "Type").Value = param[0];
                    }

                    if (!String.IsNullOrEmpty(param[1]))
                    {
                        cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param[1];
                    }
                    DataTable dTable = QueryTableDelegate(cmd, "SequenceTrackingTable");
                    return dTable;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataSetDelegate threw exception: " , ex);
                    throw;
                }
            }		
        }

        /// <summary>
        /// Metadata rows (Submission Type, Sequence Type, Submission Date and Country) of live node
        /// groups of live submissions in live applications, for metadata templates of any type.
        /// "[ALL]" turns a filter off and is compared case-sensitively.
        /// </summary>
        public DataTable GetSequenceTrackingReport(string regional, string application, string sequence)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSequenceTrackingReport");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Besides the values, each row carries the template version and node-group
                    // key, so callers can group values by node group.
                    string sql = @"SELECT
								ECTD_APPLICATION.ApplicationName, 
								ECTD_APPLICATION.ApplicationKey,
								ECTD_SUBMISSION.SubmissionKey, 
								ECTD_SUBMISSION.SequenceNumber, 
								ECTD_TEMPLATE.Type,
								ECTD_TEMPLATE.Version,
								ECTD_NODEGROUP.Nodegroupkey,
								ECTD_METADATA.MetadataName,
								ECTD_METADATA.MetadataValue
							FROM ECTD_METADATA 
								INNER JOIN ECTD_NODEGROUP on ECTD_NODEGROUP.NodegroupKey = ECTD_METADATA.NodegroupKey AND ECTD_NODEGROUP.IsDeleted = 0
								INNER JOIN ECTD_SUBMISSION on ECTD_SUBMISSION.Submissionkey = ECTD_NODEGROUP.Submissionkey AND ECTD_SUBMISSION.IsDeleted = 0
								INNER JOIN ECTD_APPLICATION on ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey and ECTD_APPLICATION.IsDeleted = 0
								INNER JOIN ECTD_TEMPLATE ON ECTD_NODEGROUP.TemplateKey = ECTD_TEMPLATE.TemplateKey and ECTD_TEMPLATE.Category = 'METADATA'
							WHERE (ECTD_METADATA.MetadataName = 'Submission Type' OR ECTD_METADATA.MetadataName = 'Sequence Type' OR ECTD_METADATA.MetadataName = 'Submission Date' OR ECTD_METADATA.MetadataName = 'Country') ";

                    string[] param = new string[2];

                    // Same filter-building pattern as Query3DataSet, so Query3DataSetDelegate's
                    // binding order still holds.
                    if (regional != "[ALL]")
                    {
                        param[0] = regional;
                        sql += " AND ECTD_TEMPLATE.Type = ?";
                    }

                    if (application != "[ALL]")
                    {
                        param[1] = application;
                        sql += " AND ECTD_APPLICATION.ApplicationName = ? ";
                    }

                    if (sequence != "[ALL]")
                    {
                        sql += String.Format(" AND ECTD_SUBMISSION.SequenceNumber = {0} ", Convert.ToInt32(sequence));
                    }
                    // Returns the bare table rather than wrapping it in a data set.
                    return TrsGenericConnectCommand1Param("GetSequenceTrackingReport",
                        CommandType.Text,
                        sql,
                        Query3DataSetDelegate,
                        param);

                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequenceTrackingReport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSequenceTrackingReport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// All live submissions sorted by application and then sequence, in table Submissions.
        /// </summary>
        public DataSet GetAllSubmissionsOrderByApplicationSequenceForReport()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllSubmissionsOrderByApplicationSequenceForReport");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    string sql = "select * from ectd_submission where isdeleted = 0 order by applicationkey, sequencenumber";
                    DataSet dataSet = new DataSet();
                    dataSet.Tables.Add(
                      TrsGenericConnectCommand1Param("GetAllSubmissionsOrderByApplicationSequenceForReport",
                            CommandType.Text,
                            sql,
                            QueryTableDelegate,
                            "Submissions"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsOrderByApplicationSequenceForReport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetAllSubmissionsOrderByApplicationSequenceForReport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }            

        /// <summary>
        /// Key, submission and sequence for the live submissions of one application, sorted by
        /// sequence, in table Submission.
        /// </summary>
        public DataSet GetAllSubmissionsByApplicationIDReport(long applicationId)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllSubmissionsByApplicationIDReport");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    string sql = string.Format("select applicationkey,submissionkey,sequencenumber from ectd_submission where applicationkey = {0} and isdeleted = 0 order by applicationkey,sequencenumber", applicationId);

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetAllSubmissionsByApplicationIDReport",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "Submission"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsByApplicationIDReport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetAllSubmissionsByApplicationIDReport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Like GetAllSubmissionsByApplicationIDReport, but for a list of application keys given as
        /// strings.
        /// </summary>
        public DataSet GetAllSubmissionsByApplicationListIDReport(List<string> arr)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllSubmissionsByApplicationIDReport");
                using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllSubmissionsByApplicationIDReport"))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    // An empty list skips the query, so the data set comes back with no tables;
                    // callers must check Tables.Count before reading Tables[0].
                    if (arr.Count > 0)
                    {
                        // Each entry is escaped and quoted. Example: ["10", "O'x"] gives
                        // "'10','O''x'"; the database compares these literals with the numeric key
                        // column.
                        string applnList = string.Join(",", arr.Select(name => "'" + EscapeSqlLiteral(name) + "'"));
                        string sql = string.Format("select applicationkey,submissionkey,sequencenumber from ectd_submission where applicationkey in ({0}) and isdeleted = 0 order by applicationkey,sequencenumber", applnList);

                        dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetAllSubmissionsByApplicationIDReport",
                            CommandType.Text,
                            sql,
                            QueryTableDelegate,
                            "Submission"));
                    }
                    // Reached in both cases; only the non-empty branch adds a table.
                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsByApplicationIDReport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetAllSubmissionsByApplicationIDReport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Key, submission and sequence of every live submission, sorted by application and then
        /// sequence, in table Submission.
        /// </summary>
        public DataSet GetAllSubmissionsReport()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllSubmissionsReport");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    string sql = "select applicationkey,submissionkey,sequencenumber from ectd_submission where isdeleted = 0 order by applicationkey,sequencenumber";
                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetAllSubmissionsReport",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "Submission"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsReport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetAllSubmissionsReport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Distinct sequence numbers of a live application found by name, in ascending order.
        /// Deleted submissions are included because only the application's IsDeleted is tested.
        /// </summary>
        public DataSet GetSequencesForReport(string applicationName)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSequencesForReport");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    // string.Format has no arguments here and the text holds no braces, so it
                    // passes through unchanged; the name is bound to the '?'.
                    string sql = string.Format(@"select distinct s.sequencenumber from ectd_submission s,ectd_application a 
											where a.applicationkey = s.applicationkey and a.IsDeleted = 0 and a.applicationname = ? 
											order by s.sequencenumber");
                    dataSet.Tables.Add(
                        TrsGenericConnectCommand1Param("GetSequencesForReport",
                            CommandType.Text,
                            sql,
                            GetSequencesForReportDelegate,
                            applicationName));
					
                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequencesForReport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSequencesForReport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }
        /// <summary>
        /// Binds the application name to the single '?' and fills table SubmissionList; used by
        /// both sequence-list methods.
        /// </summary>
        public DataTable GetSequencesForReportDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSequencesForReportDelegate");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Added under the name applicationname, but with a positional marker only its
                    // position counts.
                    cmd.Parameters.Add("applicationname", OleDbType.VarWChar, 200, "applicationname").Value = param;
                    DataTable dataTable = QueryTableDelegate(cmd, "SubmissionList");

                    return dataTable;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequencesForReportDelegate threw exception: " , ex);
                    throw;
                }
            }		
        }

        /// <summary>
        /// Same as GetSequencesForReport with s.IsDeleted = 0 added, so deleted submissions'
        /// sequences are left out.
        /// </summary>
        public DataSet GetSequencesNotDeleteForReport(string applicationName)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSequencesNotDeleteForReport");
                using (LogTimerFactory.DatabaseRunTimer(Log, "GetSequencesForReport"))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    // The only change from GetSequencesForReport is the submission IsDeleted test;
                    // both reuse the same delegate.
                    string sql = string.Format(@"select distinct s.sequencenumber from ectd_submission s,ectd_application a 
											where a.applicationkey = s.applicationkey and a.IsDeleted = 0 and  s.IsDeleted = 0 and a.applicationname = ? 
											order by s.sequencenumber");
                    dataSet.Tables.Add(
                        TrsGenericConnectCommand1Param("GetSequencesNotDeleteForReport",
                            CommandType.Text,
                            sql,
                            GetSequencesForReportDelegate,
                            applicationName));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequencesNotDeleteForReport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSequencesNotDeleteForReport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Lists every metadata value attached to the submission's mappings, with each value's name
        /// definition, as table MetaData.
        /// </summary>
        public DataSet GetAllMetaNameValuesBySubKey(long submissionKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllMetaNameValuesBySubKey");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    // No hidden-value or deletion filter is applied, so hidden values appear too.
                    string sql = string.Format(@"
select
	mdn.MetadataNameKey
,	mdn.Name
,	mdn.ExplorerUse
,	mdn.SystemUse
,	mdv.MetadataValueKey
,	mdv.SubPubMappingKey
,	mdv.Value
,	mdv.HintProductKey
,	mdv.HintSourceKey
,	mdv.IsHidden
,	mdv.LastUpdated
from
	velvovo_metadatavalue mdv
join
	velvovo_subpubmapping spm
on
	spm.SubPubMappingKey = mdv.SubPubMappingKey
join
	velvovo_metadataname mdn
on
	mdv.MetadataNameKey = mdn.MetadataNameKey
where
	spm.submissionkey = {0}
", submissionKey);

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetAllMetaNameValuesBySubKey",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "MetaData"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllMetaNameValuesBySubKey threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetAllMetaNameValuesBySubKey threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Visible metadata rows with the given name from the submission's live node groups, with
        /// their template columns, ordered by metadata key.
        /// </summary>
        public DataSet GetEctdMetasBySubKeyAndMetaName(long submissionKey, string metadataName)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetEctdMetasBySubKeyAndMetaName");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();

                    // The key is numeric and the name is escaped and quoted; both md.ishidden = 0
                    // and ng.isdeleted = 0 must hold.
                    string sql = string.Format(@"
select
	md.MetadataKey
,	md.NodeGroupKey
,	md.MetadataName
,	md.MetadataValue
,	md.SortOrder
,	md.IsHidden
,	md.LastUpdate
,	tp.TemplateKey
,	tp.TemplateName
,	tp.Category
,	tp.Type
,	tp.Version
,	tp.ParentTemplateNodeId

from
	ectd_nodegroup ng
join
	ectd_metadata md
on
	md.nodegroupkey = ng.nodegroupkey
join
	ectd_template tp
on
	tp.templatekey = ng.templatekey
where
	ng.submissionkey = {0}
and
	md.metadataname = '{1}'
and
	md.ishidden = 0
and
	ng.isdeleted = 0
order by 
	md.metadatakey
", submissionKey, EscapeSqlLiteral(metadataName));

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetEctdMetasBySubKeyAndMetaName",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "MetaData"));
					
                    return dataSet;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdMetasBySubKeyAndMetaName threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetEctdMetasBySubKeyAndMetaName threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Counterpart of GetEctdMetasBySubKeyAndMetaName for node groups flagged deleted
        /// (isdeleted = 1); hidden rows are not filtered here.
        /// </summary>
        public DataSet GetAllDeletedMetasBySubKeyAndMetaName(long submissionKey, string metadataName)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllDeletedMetasBySubKeyAndMetaName");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();

                    // The only differences from the live query are ng.isdeleted = 1 and the
                    // missing hidden-row filter.
                    string sql = string.Format(@"
select
	md.MetadataKey
,	md.NodeGroupKey
,	md.MetadataName
,	md.MetadataValue
,	md.SortOrder
,	md.IsHidden
,	md.LastUpdate
,	tp.TemplateKey
,	tp.TemplateName
,	tp.Category
,	tp.Type
,	tp.Version
,	tp.ParentTemplateNodeId

from
	ectd_nodegroup ng
join
	ectd_metadata md
on
	md.nodegroupkey = ng.nodegroupkey
join
	ectd_template tp
on
	tp.templatekey = ng.templatekey
where
	ng.submissionkey = {0}
and
	md.metadataname = '{1}'
and
	ng.isdeleted = 1
order by 
	md.metadatakey
", submissionKey, EscapeSqlLiteral(metadataName));

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetAllDeletedMetasBySubKeyAndMetaName",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "MetaData"));

                    return dataSet;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDeletedMetasBySubKeyAndMetaName threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetAllDeletedMetasBySubKeyAndMetaName threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// All visible metadata of the submission's live node groups with template columns, ordered
        /// by node group and then sort order, so each group's values come back together.
        /// </summary>
        public DataSet GetAllMetaDatasBySubmissionKey(long submissionKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllMetaDatasBySubmissionKey");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();

                    // The order by columns are unqualified; nodegroupkey and sortorder resolve to
                    // the node group and metadata rows of the join.
                    string sql = string.Format(@"
select
	md.MetadataKey
,	md.NodeGroupKey
,	md.MetadataName
,	md.MetadataValue
,	md.SortOrder
,	md.IsHidden
,	md.LastUpdate
,	tp.TemplateKey
,	tp.TemplateName
,	tp.Category
,	tp.Type
,	tp.Version
,	tp.ParentTemplateNodeId

from
	ectd_metadata md
join
	ectd_nodegroup ng
on
	ng.nodegroupkey = md.nodegroupkey
join
	ectd_template tp
on
	tp.templatekey = ng.templatekey
where
	md.IsHidden = 0
and
	ng.IsDeleted = 0
and
	ng.submissionkey = {0}
order by nodegroupkey, sortorder
", submissionKey);

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetAllMetaDatasBySubmissionKey",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "MetaData"));

                    return dataSet;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllMetaDatasBySubmissionKey threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetAllMetaDatasBySubmissionKey threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Lists the publication mappings of a submission joined to their publications, in table
        /// Publication.
        /// </summary>
        public DataSet GetMappedPublicationsBySubKey(long submissionKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetMappedPublicationsBySubKey");
            try
            {
                DataSet dataSet = new DataSet();

                // select * across the join, so the table holds the columns of both tables.
                string sql = string.Format(@"
select
	*
from
	velvovo_subpubmapping subpub
join
	ipub_publication pub
on
	pub.PublicationKey = subpub.PublicationKey
where
	subpub.SubmissionKey = {0}
", submissionKey);

                dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetMappedPublicationsBySubKey",
                    CommandType.Text,
                    sql,
                    QueryTableDelegate,
                    "Publication"));

                return dataSet;
            }
            catch (System.Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetMappedPublicationsBySubKey threw exception: ", ex);
                CustomErrorDetail errorString = new CustomErrorDetail("GetMappedPublicationsBySubKey threw exception", ex.Message);
                throw new Exception(errorString.ErrorString);
            }
        }

        /// <summary>
        /// Returns the submission's mapping rows that have no publication (publicationkey is null),
        /// in table SubPubMapping.
        /// </summary>
        public DataSet GetSubPubMappingBySubKey(long submissionKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSubPubMappingBySubKey");
                using (LogTimerFactory.DatabaseRunTimer(Log, "DataSet")) 
            {

                try
                {
                    DataSet dataSet = new DataSet();

                    // Only the null-publication rows are returned; publication mappings are read
                    // by GetMappedPublicationsBySubKey.
                    string sql = string.Format(@"
select
	*
from
	velvovo_subpubmapping subpub
where
	subpub.SubmissionKey = {0}
and
	subpub.publicationkey is null
", submissionKey);

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetSubPubMappingBySubKey",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "SubPubMapping"));

                    return dataSet;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubPubMappingBySubKey threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubPubMappingBySubKey threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Finds submissions that have a top-level mapping (parentkey null) but no metadata values
        /// on any of their top-level mappings.
        /// </summary>
        public DataSet GetSubmissionsInSubPubMappingContainingNoMetaData()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSubmissionsInSubPubMappingContainingNoMetaData");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();

                    // The count subquery is correlated on subpub.submissionkey. DISTINCT collapses
                    // the repeats that appear when a submission has several top-level mappings.
                    string sql = @"
select distinct
  subm.*
from 
  velvovo_subpubmapping subpub
join
  ectd_submission subm
on
  subm.submissionkey = subpub.submissionkey
where 
  0
  =
  (
    select 
      count(*) 
    from 
      velvovo_metadatavalue 
    where 
      subpubmappingkey 
    in 
      (select subpubmappingkey from velvovo_subpubmapping where submissionkey = subpub.submissionkey and parentkey is null)
  )
and
  parentkey is null
";

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetSubmissionsInSubPubMappingContainingNoMetaData",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "SubPubMapping"));

                    return dataSet;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionsInSubPubMappingContainingNoMetaData threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissionsInSubPubMappingContainingNoMetaData threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Returns the submissions that have no top-level mapping row at all.
        /// </summary>
        public DataSet GetSubmissionsNotInSubPubMapping()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSubmissionsNotInSubPubMapping");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet dataSet = new DataSet();

                    // The "is not null" test matters: under SQL rules a single NULL in a NOT IN
                    // list makes the test unknown for every row, and the query would return
                    // nothing.
                    string sql = @"
select 
	subm.* 
from 
	ectd_submission subm
where
	subm.submissionkey 
not in 
	(
		select 
			subpub.submissionkey 
		from 
			velvovo_subpubmapping subpub 
		where 
			subpub.submissionkey is not null
		and
			subpub.parentkey is null
	)
";

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetSubmissionsNotInSubPubMapping",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "SubPubMapping"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionsNotInSubPubMapping threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissionsNotInSubPubMapping threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        // Method for dataset of submissions with Metadata lastUpdates after lastUpdateTime
        public DataSet GetSubWithMDLastUpdatesAfterSpecificDateTime(DateTime lastUpdateTime)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSubWithMDLastUpdatesAfterSpecificDateTime");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {

                try
                {
                    DataSet dataSet = new DataSet();

                    // For each submission, the newest metadata lastupdate across all its node
                    // groups is taken and compared with the bound time. Deleted node groups and
                    // submissions are not excluded.
                    string sql = @"
select
  subm.*
from
  ectd_submission subm
join
  (
    select 
      nodegroup.submissionkey, max(metadata.lastupdate) lastupdate
    from 
      ectd_metadata metadata
    join
      ectd_nodegroup nodegroup
    on
      nodegroup.nodegroupkey = metadata.nodegroupkey
    group by 
      nodegroup.submissionkey
  ) submupdate
on 
  submupdate.submissionkey = subm.submissionkey
where
  submupdate.lastupdate > ?
";

                    // Uses the date delegate, which binds lastUpdateTime to the single '?' and
                    // names the table Submissions.
                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetSubWithMDLastUpdatesAfterSpecificDateTime",
                        CommandType.Text,
                        sql,
                        QuerySubWithMDLastUpdatesBehindSpecificDateTimeDelegate,
                        lastUpdateTime));

                    return dataSet;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubWithMDLastUpdatesAfterSpecificDateTime threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubWithMDLastUpdatesAfterSpecificDateTime threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Live submissions of one application that have mapping rows, each with its mapping key.
        /// </summary>
        public DataSet GetSubmissionsOfAnApplicationInSubPubMapping(long applicationKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSubmissionsOfAnApplicationInSubPubMapping");
                using (LogTimerFactory.DatabaseRunTimer(Log)) 
            {
                try
                {
                    DataSet dataSet = new DataSet();

                    // DISTINCT covers the whole row including subpubmappingkey, so a submission
                    // with two mappings still shows up twice.
                    string sql = string.Format(@"select distinct subm.*, subpub.subpubmappingkey 
								from ectd_submission subm 
								join VELVOVO_SubPubMapping subpub on subpub.submissionkey = subm.submissionkey 
								where subm.applicationKey = {0} and subm.isdeleted = 0", applicationKey);

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetSubmissionsOfAnApplicationInSubPubMapping",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "Submission"));

                    return dataSet;
                }
                catch(System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionsOfAnApplicationInSubPubMapping threw exception: " , ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissionsOfAnApplicationInSubPubMapping threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Finds submissions of an application that have a metadata value whose name is outside the
        /// given list, on a mapping with no visible value for any listed name. names must hold at
        /// least one entry; otherwise both WHERE clauses stay empty and the statement cannot run.
        /// </summary>
        public DataSet GetExplorerNotDefined(IEnumerable<string> names, long applicationKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetExplorerNotDefined");
                using (LogTimerFactory.DatabaseRunTimer(Log)) 
            {
                try
                {
                    DataSet dataSet = new DataSet();

                    // Counts names so the " or " joiner goes only between entries.
                    int i = 0;
                    StringBuilder v = new StringBuilder();
                    StringBuilder w = new StringBuilder();
                    // The sequence is read once to build both predicates. Example: ["A", "B"]
                    // gives " mNameS.Name = 'A'  or  mNameS.Name = 'B' " in v and the same in w.
                    foreach (string name in names)
                    {
                        if (i > 0)
                        {
                            v.Append(" or ");
                            w.Append(" or ");
                        }
                        i++;
                        // Both builders get the same text; v feeds the first subquery and w the
                        // second.
                        v.AppendFormat(" mNameS.Name = '{0}' ", EscapeSqlLiteral(name));
                        w.AppendFormat(" mNameS.Name = '{0}' ", EscapeSqlLiteral(name));
                    }

                    StringBuilder sql = new StringBuilder();
                    // {1} is wrapped in parentheses so its OR terms do not absorb the IsHidden
                    // test before them.
                    sql.AppendFormat(@"select distinct subm.* 
											from ectd_submission  subm 
											join VELVOVO_SubPubMapping subpub on subpub.submissionkey = subm.submissionkey 
											join velvovo_MetadataValue mValue on mValue.SubPubMappingKey = subpub.SubPubMappingKey 
											where mValue.MetadataNameKey not in 
												(
													select mNameS.MetadataNameKey 
													from velvovo_MetadataName mNameS 
													where {0} 
												)
											and mValue.SubPubMappingKey not in 
												(
													select mValueS.SubPubMappingKey 
													from velvovo_MetadataValue mValueS 
													join velvovo_MetadataName mNameS on mNameS.MetadataNameKey = mValueS.MetadataNameKey 
													where mValueS.IsHidden = 0 
													and ( {1} ) 
												)", v.ToString(), w.ToString());

                    // The application filter is appended after the formatted block and closes the
                    // outer WHERE.
                    sql.AppendFormat(" and subm.applicationKey = {0}", applicationKey);

                    string sqlString = sql.ToString();

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetExplorerNotDefined",
                        CommandType.Text,
                        sqlString,
                        QueryTableDelegate,
                        "Submission"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetExplorerNotDefined threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetExplorerNotDefined threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }		
        }

        /// <summary>
        /// Lists live submissions of the given live applications together with the access entries
        /// (ObjectType 4) that the given users hold on them. A submission appears once per matching
        /// entry, sorted by user, application and submission.
        /// </summary>
        public DataTable GetGrantedSubmissions(string userKeys, string applicationKeys)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetGrantedSubmissions");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Both key lists may come with or without parentheses; ToParenthesizedKeyList
                    // normalises them and throws on any non-integer entry.
                    string sql = "SELECT	ECTD_SUBMISSION.*,VELVOVO_ACLENTRY.UserKey,VELVOVO_ACLENTRY.Privilege "
                    + "FROM ECTD_SUBMISSION INNER JOIN VELVOVO_ACLENTRY ON ECTD_SUBMISSION.SubmissionKey = VELVOVO_ACLENTRY.ObjectKey "
                    + "INNER JOIN ECTD_APPLICATION ON ECTD_SUBMISSION.ApplicationKey = ECTD_APPLICATION.ApplicationKey "
                    + "WHERE ECTD_APPLICATION.IsDeleted = 0 AND ECTD_SUBMISSION.IsDeleted = 0 AND VELVOVO_ACLENTRY.ObjectType = 4 "
                    + " AND VELVOVO_ACLENTRY.UserKey IN " + ToParenthesizedKeyList(userKeys) + " AND ECTD_APPLICATION.ApplicationKey IN " + ToParenthesizedKeyList(applicationKeys)
                    + " ORDER BY VELVOVO_ACLENTRY.UserKey, ECTD_SUBMISSION.ApplicationKey, ECTD_SUBMISSION.SubmissionKey";
                    return TrsGenericConnectCommand1Param(
                          "GetGrantedSubmissions",
                          CommandType.Text,
                          sql,
                          QueryTableDelegate,
                          "GrantedSubmissionsTable");
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGrantedSubmissions threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetGrantedSubmissions threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Live submissions of the listed live applications, sorted by application and then
        /// sequence, as table SubmissionsTable.
        /// </summary>
        public DataTable GetActiveSubmissionsFromApplicationList(string applicationKeys)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetActiveSubmissionsFromApplicationList");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // The IN list is built with the same parenthesised normaliser as
                    // GetGrantedSubmissions.
                    string sql = "SELECT ECTD_SUBMISSION.* FROM ECTD_SUBMISSION "
                    + "INNER JOIN ECTD_APPLICATION ON ECTD_SUBMISSION.ApplicationKey = ECTD_APPLICATION.ApplicationKey "
                    + "WHERE ECTD_APPLICATION.IsDeleted = 0 AND ECTD_SUBMISSION.IsDeleted = 0 AND ECTD_APPLICATION.ApplicationKey IN " + ToParenthesizedKeyList(applicationKeys)
                    + " ORDER BY ECTD_APPLICATION.ApplicationKey, ECTD_SUBMISSION.SequenceNumber";

                    return TrsGenericConnectCommand1Param(
                          "GetActiveSubmissionsFromApplicationList",
                          CommandType.Text,
                          sql,
                          QueryTableDelegate,
                          "SubmissionsTable");
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetActiveSubmissionsFromApplicationList threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetActiveSubmissionsFromApplicationList threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns selected metadata of live node groups in live submissions of the given
        /// applications. Only node groups that have metadata named param2 with value 'true' count,
        /// and only rows named param1 or param3 come back. All four arguments must be strings.
        /// </summary>
        public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query4DataSet");
                using (LogTimerFactory.DatabaseRunTimer(Log)) 
            {
                try
                {
                    var provider = GetDbProvider();
                    DataSet dataSet = new DataSet();
                    // The key list is normalised first so it can be split and counted safely.
                    string appKeys = ToKeyList((string)param0);
                    string name1 = EscapeSqlLiteral((string)param1);
                    string seqNumber = EscapeSqlLiteral((string)param2);
                    string mdName = EscapeSqlLiteral((string)param3);
                    // Splitting again is only used to count the keys and to form Oracle chunks.
                    string[] arr = appKeys.Split(',');
                    string sql;
                    // Oracle refuses an IN list of more than 1000 expressions, so for Oracle the
                    // keys are split into chunks of 1000 joined with OR. Example: 2500 keys give
                    // three clauses of 1000, 1000 and 500.
                    if (arr.Length > 1000 && provider == DbProvider.Oracle)
                    {
                        List<string> clauses = new List<string>();
                        // i steps 0, 1000, 2000 and so on; Skip and Take cut out each chunk, and
                        // the last one holds whatever remains.
                        for (int i = 0; i < arr.Length; i += 1000)
                        {
                            clauses.Add(string.Concat("SUB.APPLICATIONKEY IN (",
                                                                        string.Join(",", arr.Skip(i).Take(1000)),
                                                                        ")"));
                        }
                        // The OR chain is wrapped in parentheses so it stays grouped before the
                        // following AND.
                        sql = "SELECT SUB.APPLICATIONKEY, NOD.NODEGROUPKEY, MD.MetadataName, MD.MetadataValue FROM ECTD_SUBMISSION SUB " +
                            "INNER JOIN ECTD_NODEGROUP NOD ON (" + string.Join(" OR ", clauses) + ") AND SUB.SUBMISSIONKEY = NOD.SUBMISSIONKEY " +
                            "INNER JOIN ECTD_METADATA MD ON NOD.NODEGROUPKEY = MD.NODEGROUPKEY " +
                            "WHERE SUB.ISDELETED = 0 AND NOD.ISDELETED = 0 " +
                            "and MD.NODEGROUPKEY in (SELECT nodegroupKey FROM ECTD_METADATA WHERE MetadataName = '" + seqNumber +
                            "' AND MetadataValue = 'true') AND MD.MetadataName IN ('" + name1 + "', '" + mdName + "')";
                    }
                    else
                    {
                        // Other providers, or at most 1000 keys, use a single IN list.
                        sql = "SELECT SUB.APPLICATIONKEY, NOD.NODEGROUPKEY, MD.MetadataName, MD.MetadataValue FROM ECTD_SUBMISSION SUB " +
                            "INNER JOIN ECTD_NODEGROUP NOD ON (SUB.APPLICATIONKEY IN (" + appKeys + ")) AND SUB.SUBMISSIONKEY = NOD.SUBMISSIONKEY " +
                            "INNER JOIN ECTD_METADATA MD ON NOD.NODEGROUPKEY = MD.NODEGROUPKEY " +
                            "WHERE SUB.ISDELETED = 0 AND NOD.ISDELETED = 0 " +
                            "and MD.NODEGROUPKEY in (SELECT nodegroupKey FROM ECTD_METADATA WHERE MetadataName = '" + seqNumber +
                            "' AND MetadataValue = 'true') AND MD.MetadataName IN ('" + name1 + "', '" + mdName + "')";
                    }
                    dataSet.Tables.Add(
                      TrsGenericConnectCommand1Param(
                            "Query4DataSet",
                            CommandType.Text,
                            sql,
                            QueryTableDelegate,
                            "APPLICATIONSEARCH"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataSet threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Query4DataSet threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }
        /// <summary>
        /// Keeps only the live submissions from the given keys that have a live node group whose
        /// metadata has the given name and value. Returns their distinct keys, or null if the
        /// helper returns no table.
        /// </summary>
        public IEnumerable<long> GetSubmissionKeysWithSubmissionType(IEnumerable<long> submissionKeys,
            string submissionTypeName, string submissionTypeValue)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSubmissionKeysWithSubmissionType");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    string sql = "";
                    // Chunk size for the IN lists; the same 1000-item ceiling as in Query4DataSet,
                    // applied here whatever the provider.
                    int limit = 1000;
                    StringBuilder sb = new StringBuilder();
                    submissionTypeName = EscapeSqlLiteral(submissionTypeName);
                    submissionTypeValue = EscapeSqlLiteral(submissionTypeValue);

                    // Count() enumerates the sequence, and the branches enumerate it again, so the
                    // source must give the same items each time. An empty sequence takes the else
                    // branch and produces "IN ()", so callers must pass at least one key.
                    if (submissionKeys.Count() > limit)
                    {
                        List<long> submissionKeyList = submissionKeys.ToList();
                        List<List<long>> submissionKeySubLists = new List<List<long>>();
                        string columnConditionName = "ecS.SubmissionKey";

                        // GetRange's count is capped by what is left. Example: 2300 keys give
                        // chunks starting at 0, 1000 and 2000 of sizes 1000, 1000 and 300.
                        for (int i = 0; i < submissionKeyList.Count; i += limit)
                        {
                            // Each chunk is a new list holding that slice of the keys.
                            submissionKeySubLists.Add(submissionKeyList.GetRange(i, Math.Min(limit, submissionKeyList.Count - i)));
                        }

                        // Turns one chunk into "ecS.SubmissionKey in (...)" using this class's
                        // ToString(List<long>) overload for the item text.
                        Func<string, List<long>, string> getWhereCondForFewSubKeys = (condCol, valList) => string.Format("{0} in ({1})", condCol, ToString(valList));

                        if (submissionKeySubLists.First() != null)
                        {
                            sb.Append(getWhereCondForFewSubKeys(columnConditionName, submissionKeySubLists.First()));
                        }

                        // The chunks after the first are joined with " or ", and the whole chain
                        // is wrapped in parentheses in the WHERE below.
                        foreach (var submissionKeySubList in submissionKeySubLists.Skip(1))
                        {
                            sb.Append(string.Format(" or {0}", getWhereCondForFewSubKeys(columnConditionName, submissionKeySubList)));
                        }

                        sql = "SELECT DISTINCT ecS.SubmissionKey FROM ECTD_SUBMISSION ecS "
                        + "INNER JOIN ECTD_NODEGROUP ecNG ON ecS.SubmissionKey = ecNG.SubmissionKey "
                        + "AND ecNG.IsDeleted = 0 INNER JOIN ECTD_METADATA ecMd ON ecNG.NodeGroupKey = ecMd.NodeGroupKey "
                        + "WHERE (" + sb.ToString() + ") AND ecMd.MetadataName = '" + submissionTypeName + "' AND ecMd.MetadataValue = '"
                        + submissionTypeValue + "' AND ecS.IsDeleted = 0";
                    }
                    else
                    {
                        // Keys are longs, so the joined text holds only numbers.
                        string submissionKeyList = string.Join(",", submissionKeys);
                        sql = "SELECT DISTINCT ecS.SubmissionKey FROM ECTD_SUBMISSION ecS "
                        + "INNER JOIN ECTD_NODEGROUP ecNG ON ecS.SubmissionKey = ecNG.SubmissionKey "
                        + "AND ecNG.IsDeleted = 0 INNER JOIN ECTD_METADATA ecMd ON ecNG.NodeGroupKey = ecMd.NodeGroupKey "
                        + "WHERE ecS.SubmissionKey IN (" + submissionKeyList + ") AND ecMd.MetadataName = '" + submissionTypeName + "' AND ecMd.MetadataValue = '"
                        + submissionTypeValue + "' AND ecS.IsDeleted = 0";
                    }

                    DataTable dataTable = TrsGenericConnectCommand1Param("Get all Submission Keys by Keys and Type", 
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "tbSubKeys");

                    // DBNull cells are skipped; the null-conditional returns null when the helper
                    // returns no table.
                    return dataTable?.Rows.Cast<DataRow>().Where(t => t[0] != DBNull.Value).Select(t => long.Parse(t[0].ToString())).ToList();
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionKeysWithSubmissionType threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissionKeysWithSubmissionType threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Sets one submission's sequence number with an inline UPDATE. Returns the key when
        /// exactly one row changed, otherwise 0. param0 must be a boxed long and param1 a boxed
        /// int.
        /// </summary>
        public override long Execute2Int64(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute2Int64");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    long subKey = (long)param0;
                    int seqNo = (int)param1;
                    // Column names and values are all supplied as format arguments, which gives
                    // "UPDATE ECTD_SUBMISSION SET SequenceNumber = n WHERE SubmissionKey = k".
                    string sql = string.Format(@"UPDATE ECTD_SUBMISSION
								SET {0} = {1}
								WHERE {2} = {3}", "SequenceNumber", seqNo, "SubmissionKey", subKey);

                    int affectedRows = TrsGenericConnectCommand("AdjustSequenceNumber",
                      CommandType.Text,
                      sql,
                      ExecuteNoneQueryDelegate);

                    // Zero rows (unknown key) and several rows both give 0, so 0 means the update
                    // did not hit exactly one row.
                    return (affectedRows == 1) ? subKey : 0;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute2Int64 threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("Execute2Int64 threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Reads the Primary Submission Key metadata from the us-admin-primary node group of an
        /// application's live submission with the given sequence; returns 0 when there is none.
        /// </summary>
        public long GetPrimarySubmissionId(long applicationKey, int sequenceNumber)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetPrimarySubmissionId");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    long result = 0;

                    // Both values are numbers formatted into the text; the template and metadata
                    // names are fixed literals.
                    string sql = String.Format(@"SELECT nonPriM.MetadataValue AS PrimarySubmissionKey FROM ectd_nodegroup nonPriNG 
								INNER JOIN ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
								INNER JOIN ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
								INNER JOIN ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
								WHERE ecT.TemplateName = 'us-admin-primary' 
								AND nonPriS.ApplicationKey = {0} 
								AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
								AND nonPriM.MetadataName = 'Primary Submission Key' 
								AND nonPriS.SequenceNumber = {1}", applicationKey, sequenceNumber);

                    // ExecuteScalar-style access returns the first column of the first row, so if
                    // several rows match, only one is used.
                    object value = TrsGenericConnectCommand("GetPrimarySubmissionId",
                        CommandType.Text,
                        sql,
                        ExecuteScalarQueryDelegate);

                    // A null reference (no rows) and DBNull (a null cell) both leave the result at
                    // 0.
                    if ((value != null) && (value != DBNull.Value))
                    {
                        // The value is stored as metadata text; non-numeric text makes
                        // Convert.ToInt64 throw, which is wrapped below.
                        result = Convert.ToInt64(value);
                    }

                    return result;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPrimarySubmissionId threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetPrimarySubmissionId threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }
        /// <summary>
        /// Binds the key and the IsDetached value for spSubmissionAttachDetach, runs it, and
        /// returns the key without checking how many rows changed.
        /// </summary>
        protected long AttachDetachSubmisionDelegate(ITrsDbCommand cmd, long submissionKey, long isDetached)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = submissionKey;
                    cmd.Parameters.Add("IsDetached", OleDbType.BigInt, 0, "IsDetached").Value = isDetached;

                    cmd.ExecuteNonQuery();

                    // As with the other procedure delegates, the returned key is the argument, not
                    // a database value.
                    return submissionKey;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AttachDetachSubmisionDelegate threw exception: ", ex);
                    throw;
                }
            }		
        }
        /// <summary>
        /// Sets a submission's attached or detached state through the stored procedure; the lambda
        /// passes both values to the delegate.
        /// </summary>
        public override long QueryAttachDetachSubmision(long submissionKey, long isDetached)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    return TrsGenericConnectCommand(
                      "QueryAttachDetachSubmision",
                      CommandType.StoredProcedure,
                      "spSubmissionAttachDetach",
                      cmd => AttachDetachSubmisionDelegate(cmd, submissionKey, isDetached));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("QueryAttachDetachSubmision threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Submission keys and sequences of an application's live submissions that have a given
        /// sequence number, as table Submission.
        /// </summary>
        public DataSet GetSubmissionIDByApplicationIDImport(long applicationId, long sequenceNumber)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSubmissionIDByApplicationIDImport");
                using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllSubmissionsByApplicationIDImport"))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    // Both arguments are longs, so the text contains only numbers.
                    string sql = string.Format("select submissionkey,sequencenumber from ectd_submission where applicationkey = {0} and isdeleted = 0 and sequencenumber = {1}"
                        , applicationId, sequenceNumber);

                    dataSet.Tables.Add(TrsGenericConnectCommand1Param("GetSubmissionIDByApplicationIDImport",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "Submission"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionIDByApplicationIDImport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissionIDByApplicationIDImport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Same as Query1DataSet, but passes isDeleted true so deleted submissions are kept and a
        /// DeletedDate can appear.
        /// </summary>
        public DataSet GetSubmissionByApplicationIncludeDeleted(long applicationId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // Named argument so the application key stays as the object parameter and only
                    // the flag changes.
                    return GetSubmissionByApplication(applicationId,isDeleted:true);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionByApplicationIncludeDeleted threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissionByApplicationIncludeDeleted threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Lists who created each submission with a nonzero status, based on creation history
        /// entries whose ActionDate falls inside the given range. Includes region type and status
        /// name, one row per regional node group.
        /// </summary>
        public DataSet GetSubmissionByOwner(DateTime actionDate, DateTime endDate)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    var dbProvider = GetDbProvider();
                    // The dates are written as provider-specific literals by CreateDateString
                    // rather than bound as parameters.
                    var actionDateString = CreateDateString(dbProvider, actionDate);
                    var endDateString = CreateDateString(dbProvider, endDate);
                    // BETWEEN includes both ends of the range.
                    var filtersDate = " AND ECTD_SUBMISSIONHISTORY.ActionDate BETWEEN " + actionDateString + " AND " + endDateString;

                    // The filter text is appended last so that it extends the WHERE clause; it
                    // starts with AND for that reason.
                    string sql = @"
						SELECT UserName, ApplicationName, ECTD_APPLICATION.ApplicationKey, ECTD_SUBMISSION.SubmissionKey, tmp.Type AS Region, sts.CustomStatusKey AS SubmissionStatus, StatusName, StringResourceId
						FROM ECTD_SUBMISSIONHISTORY, ECTD_SUBMISSION, ECTD_APPLICATION, ectd_nodegroup grp, ectd_template tmp, VELVOVO_CUSTOMSTATUS sts
						WHERE ECTD_SUBMISSIONHISTORY.SubmissionKey = ECTD_SUBMISSION.SubmissionKey
						AND ECTD_SUBMISSION.ApplicationKey = ECTD_APPLICATION.ApplicationKey
						AND sts.CustomStatusKey = ECTD_SUBMISSION.Status
						AND ECTD_SUBMISSION.submissionkey = grp.submissionkey AND grp.templatekey = tmp.templatekey AND tmp.category = 'REGIONAL'
						AND Status <> 0 AND StringResourceId = 'AuditTrail.Submission.Created'  AND UserName IS NOT NULL
						" + filtersDate;

                    DataSet dataSet = new DataSet();

                    dataSet.Tables.Add(
                    TrsGenericConnectCommand1Param("GetSubmissionByOwner",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "submissions"));

                    return dataSet;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionByOwner threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissionByOwner threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the key and creation date of live submissions created within either of two date
        /// ranges; callers group the rows by range themselves.
        /// </summary>
        public DataTable GetYearOverYearDashBoardReport(DateTime firstYearStart, DateTime firstYearEnd, DateTime secondYearStart, DateTime secondYearEnd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    var dbProvider = GetDbProvider();
                    var firstYearStartString = CreateDateString(dbProvider, firstYearStart);
                    var firstYearEndString = CreateDateString(dbProvider, firstYearEnd);
                    var secondYearStartString = CreateDateString(dbProvider, secondYearStart);
                    var secondYearEndString = CreateDateString(dbProvider, secondYearEnd);
                    // Each range uses an inclusive BETWEEN with provider-formatted date literals,
                    // and the two ranges are joined by OR.
                    var filtersDate = @" 
                        CreationDate BETWEEN " + firstYearStartString + " AND " + firstYearEndString + @" 
                        OR CreationDate BETWEEN " + secondYearStartString + " AND " + secondYearEndString;

                    // The ranges sit in parentheses because AND binds tighter than OR; without
                    // them, deleted submissions in the second range would also come back.
                    string sql = @"SELECT SubmissionKey, CreationDate FROM ectd_submission WHERE IsDeleted = 0 AND (" + filtersDate + ")";

                    return TrsGenericConnectCommand1Param("GetYearOverYearDashBoardReport",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "GetYearOverYearDashBoardReport");
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetYearOverYearDashBoardReport threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetYearOverYearDashBoardReport threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Builds the application's submission list with many computed columns, then replaces nulls
        /// in the primary-submission columns. isDeleted false keeps only live submissions and live
        /// node groups, and true drops those filters.
        /// </summary>
        private DataSet GetSubmissionByApplication(object param, bool isDeleted=false)
        {
            var filterAdditionalCondition = string.Empty;
            var additionalTableConditionVersion = string.Empty;
            var dateDeleteCondition = string.Empty;
            // Both filters are empty for the include-deleted case; the subqueries then also
            // consider deleted node groups of submissions.
            if (!isDeleted)
            {
                filterAdditionalCondition = "and IsDeleted = 0";
                additionalTableConditionVersion = "AND ecS.IsDeleted = 0";
            }

            // Condition to fetch the TFF Version for the Specific submission
            var dbProvider = GetDbProvider();
            // This holds the ElnerenVersion subquery, while dateDeleteCondition holds the
            // DeletedDate subquery; each branch writes both with its provider's first-row syntax.
            string tffVersionCondition = string.Empty;
            // Oracle uses ROWNUM = 1 for the version and FETCH FIRST 1 ROW ONLY after ordering the
            // removal history newest first.
            if (dbProvider == DbProvider.Oracle)
            {
                tffVersionCondition = @"SELECT eTe.Version
		                                        FROM ectd_nodegroup ecNG INNER Join ectd_submission s ON ecNG.submissionkey = s.submissionkey 
		                                        INNER Join ectd_template eTe ON ecNG.TemplateKey = eTe.TemplateKey
		                                        WHERE ecNG.SubmissionKey = ecS.SubmissionKey AND  ecNG.IsDeleted = 0 " + additionalTableConditionVersion + " AND eTe.Category = 'ELNEREN' AND ROWNUM = 1";
                // ecS.IsDeleted = 1 inside the subquery makes DeletedDate null for live
                // submissions, whatever history exists.
                dateDeleteCondition = @"SELECT h.ActionDate
                                                FROM ECTD_SUBMISSIONHISTORY h
                                                WHERE ecS.SubmissionKey = h.SubmissionKey
                                                AND  ecS.IsDeleted = 1
                                                AND h.StringResourceId = 'AuditTrail.Submission.Removed'
                                                order by h.ActionDate DESC
                                                fetch first 1 row only";
            }
            else if (dbProvider == DbProvider.PostgreSQL)
            {
                // PostgreSQL branch: LIMIT 1 caps each subquery at one row; lower-case names match
                // the unquoted identifiers PostgreSQL folds to lower case.
                tffVersionCondition = @"SELECT ete.version
                                    FROM ectd_nodegroup ecng
                                      JOIN ectd_submission s
                                        ON ecng.submissionkey = s.submissionkey
                                      JOIN ectd_template ete
                                        ON ecng.templatekey = ete.templatekey
                                    WHERE (
                                      ecng.submissionkey = ecs.submissionkey
                                      AND ecng.isdeleted = 0
                                      " + additionalTableConditionVersion + @"
                                      AND ete.category = 'ELNEREN'
                                    )
                                    LIMIT 1";
                // Takes one removal entry for a deleted submission; this text has no ORDER BY.
                dateDeleteCondition = @"SELECT h.actiondate
                                    FROM ectd_submissionhistory h
                                    WHERE (
                                      ecS.submissionkey = h.submissionkey
                                      AND ecS.isdeleted = 1
                                      AND h.stringresourceid = 'AuditTrail.Submission.Removed'
                                    )
                                    LIMIT 1";
            }
            else
            {
                // Any other provider uses TOP 1, with the removal date ordered newest first.
                tffVersionCondition = @"SELECT top 1 eTe.Version
		                                        FROM ectd_nodegroup ecNG INNER Join ectd_submission s ON ecNG.submissionkey = s.submissionkey 
		                                        INNER Join ectd_template eTe ON ecNG.TemplateKey = eTe.TemplateKey
		                                        WHERE ecNG.SubmissionKey = ecS.SubmissionKey AND  ecNG.IsDeleted = 0 " + additionalTableConditionVersion + " AND eTe.Category = 'ELNEREN'";
                // ORDER BY DESC with TOP 1 picks the latest removal date.
                dateDeleteCondition = @"SELECT top 1 h.ActionDate
		                                        FROM ECTD_SUBMISSIONHISTORY h
		                                        WHERE ecS.SubmissionKey = h.SubmissionKey AND  ecS.IsDeleted = 1 AND h.StringResourceId = 'AuditTrail.Submission.Removed'
												order by h.ActionDate DESC";
            }


            // Each parenthesised subquery in the select list is a scalar subquery, so it must
            // return at most one row per submission; otherwise the database raises an error for
            // the whole statement. RegionType and RegionVersion therefore rely on each submission
            // having at most one live REGIONAL node group, and IchVersion on at most one ICH one.
            // ElnerenVersion and DeletedDate take only the first row through the provider-specific
            // syntax chosen above. Placeholders {0} to {2} all receive the same IsDeleted
            // condition. {5} is the application key, passed through ToKeyList so only digits reach
            // the SQL.
            var sql = string.Format(@"SELECT ecS.*,
                                            (SELECT eTe.Type
		                                        FROM ectd_nodegroup ecNG INNER Join ectd_submission s ON ecNG.submissionkey = s.submissionkey 
		                                        INNER Join ectd_template eTe ON ecNG.TemplateKey = eTe.TemplateKey
		                                        WHERE ecNG.SubmissionKey = ecS.SubmissionKey AND  ecNG.IsDeleted = 0 {0} AND eTe.Category = 'REGIONAL'
	                                        ) AS RegionType,
	                                        (SELECT eTe.Version
		                                        FROM ectd_nodegroup ecNG INNER Join ectd_submission s ON ecNG.submissionkey = s.submissionkey 
		                                        INNER Join ectd_template eTe ON ecNG.TemplateKey = eTe.TemplateKey
		                                        WHERE ecNG.SubmissionKey = ecS.SubmissionKey AND  ecNG.IsDeleted = 0 {1} AND eTe.Category = 'REGIONAL'
	                                        ) AS RegionVersion,
	                                        (SELECT eTe.Version
		                                        FROM ectd_nodegroup ecNG INNER Join ectd_submission s ON ecNG.submissionkey = s.submissionkey 
		                                        INNER Join ectd_template eTe ON ecNG.TemplateKey = eTe.TemplateKey
		                                        WHERE ecNG.SubmissionKey = ecS.SubmissionKey AND  ecNG.IsDeleted = 0 {2} AND eTe.Category = 'ICH'
	                                        ) AS IchVersion,
                                            ({3}) AS ElnerenVersion,
                                            ({4}) AS DeletedDate,
                                            (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
		                                        INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
		                                        INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
		                                        INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
			                                        WHERE t.TemplateName = 'us-admin-primary'
				                                        AND md.MetadataName = 'Primary Submission Key'
				                                        AND ng.SubmissionKey = ecS.SubmissionKey) AS PrimarySubmissionKey,
                                            (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
		                                        INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
		                                        INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
		                                        INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
			                                        WHERE t.TemplateName = 'us-admin-primary'
				                                        AND md.MetadataName = 'Primary Application Key'
				                                        AND ng.SubmissionKey = ecS.SubmissionKey) AS PrimaryApplicationKey,
                                            (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
				                                INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
				                                INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
				                                INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
			                                WHERE t.TemplateName = 'us-admin-primary'
				                                AND md.MetadataName = 'Primary Application Number'
				                                AND ng.SubmissionKey = ecS.SubmissionKey) AS PrimaryApplicationNumber,
	                                        (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
				                                INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
				                                INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
				                                INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
			                                WHERE t.TemplateName = 'us-admin-primary'
				                                AND md.MetadataName = 'Primary Sequence Number'
				                                AND ng.SubmissionKey = ecS.SubmissionKey) AS PrimarySequenceNumber,
                                            (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
				                                INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
				                                INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
				                                INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
			                                WHERE t.TemplateName = 'us-admin-primary'
				                                AND md.MetadataName = 'Primary Application Type Description'
				                                AND ng.SubmissionKey = ecS.SubmissionKey) AS PrimaryAppTypeDescription,
                                            (SELECT COUNT(*) FROM ECTD_NODEGROUP ng
				                                INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
				                                INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
			                                    WHERE t.TemplateName = 'us-admin-application'
				                                AND md.MetadataName = 'Application Containing Files'
				                                AND md.MetadataValue = 'false'
                                                AND ng.IsDeleted = 0
				                                AND ng.SubmissionKey = ecS.SubmissionKey) AS NonPrimaryAppCount
                                        FROM ECTD_SUBMISSION ecS where applicationkey = {5} {6} order by sequencenumber",
                                        additionalTableConditionVersion, additionalTableConditionVersion,
                                        additionalTableConditionVersion, tffVersionCondition,
                                        dateDeleteCondition, ToKeyList(param), filterAdditionalCondition);
            // The table is named group_submissions; the loop below finds it by that name.
            var dataSet = new DataSet();
            dataSet.Tables.Add(TrsGenericConnectCommand1Param("Query1DataSet",
              CommandType.Text,
              sql,
              QueryTableDelegate,
              "group_submissions"));
            // Replaces nulls in the five primary-submission columns so readers need no DBNull
            // checks: the two key columns get -1 and the three text columns get an empty string.
            // Example: a submission without a us-admin-primary node group ends up with
            // PrimarySubmissionKey -1 and PrimaryApplicationNumber "".
            foreach (DataRow row in dataSet.Tables["group_submissions"].Rows)
            {
                // These columns come from scalar subqueries and are null when no matching metadata
                // exists.
                if (row["PrimarySubmissionKey"] is System.DBNull)
                {
                    row["PrimarySubmissionKey"] = -1;
                }

                if (row["PrimaryApplicationKey"] is System.DBNull)
                {
                    row["PrimaryApplicationKey"] = -1;
                }

                if (row["PrimaryApplicationNumber"] is System.DBNull)
                {
                    row["PrimaryApplicationNumber"] = "";
                }

                if (row["PrimarySequenceNumber"] is System.DBNull)
                {
                    row["PrimarySequenceNumber"] = "";
                }

                if (row["PrimaryAppTypeDescription"] is System.DBNull)
                {
                    row["PrimaryAppTypeDescription"] = "";
                }
            }
            return dataSet;
        }
        /// <summary>
        /// Restores a submission through spSubmissionRestore and returns the key passed in.
        /// </summary>
        public long ResoreSubmission(long submissionKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    return TrsGenericConnectCommand(
                      "ResoreSubmission",
                      CommandType.StoredProcedure,
                      "spSubmissionRestore",
                      cmd => ResoreSubmissionDelegate(cmd, submissionKey));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ResoreSubmission threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("ResoreSubmission threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds only the key, runs the procedure, and returns the argument whether or not any row
        /// changed.
        /// </summary>
        protected long ResoreSubmissionDelegate(ITrsDbCommand cmd, long submissionKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = submissionKey;

                    cmd.ExecuteNonQuery();

                    // The returned value is the argument, so success here only means the call did
                    // not throw.
                    return submissionKey;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ResoreSubmissionDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns one row for the submission key given (named sequenceId): destination, creation
        /// date, creating user from history, and the count of its non-deleted leaves other than the
        /// excluded leaf type.
        /// </summary>
        public DataTable GetSubmissionInformation(long sequenceId)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetSubmissionInformation");
                using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    // The enum value is cast to int at compile time, so the excluded type is
                    // written into the SQL as a number.
                    const int leafType = (int)KnownLeafType.UsProviderLeaf;
                    // Produces "AND LeafType NOT IN (n)" with the number from the constant above,
                    // appended to the leaf count subquery.
                    string leafCondition = string.Format("AND LeafType NOT IN ({0})", leafType);

                    // CreatedBy is a scalar subquery, so it needs at most one
                    // AuditTrail.Submission.Created entry per submission. NumberOfLeafs uses
                    // IsDeleted <> 1 rather than = 0.
                    string sql = string.Format(@"
						SELECT
							s.SubmissionKey,
							s.Destination,
							s.CreationDate,
							( SELECT USERNAME FROM ECTD_SUBMISSIONHISTORY WHERE StringResourceId = 'AuditTrail.Submission.Created' AND SubmissionKey =	s.SubmissionKey ) AS CreatedBy,
							( SELECT COUNT (*) FROM ECTD_LEAFNODE WHERE IsDeleted <> 1 AND SubmissionKey = s.SubmissionKey {0}) AS NumberOfLeafs 
						FROM
							ECTD_SUBMISSION s 
						WHERE
							s.SubmissionKey = {1}", leafCondition, sequenceId);

                    return TrsGenericConnectCommand1Param("GetSubmissionInformation",
                        CommandType.Text,
                        sql,
                        QueryTableDelegate,
                        "GetSubmissionInformation");
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionInformation threw exception: ", ex);
                    CustomErrorDetail errorString = new CustomErrorDetail("GetSubmissionInformation threw exception", ex.Message);
                    throw new Exception(errorString.ErrorString);
                }
            }
        }
    }
}
