/*
 * Runs every database read and write for annotation records in LM_ANNOTATION. Each public method
 * builds SQL text or names a stored procedure, then hands it to a generic helper inherited from
 * DBAccess together with one of the delegates defined here or in the base class; the delegate
 * binds the parameters and executes the command. Reads come back as a DataTable, usually wrapped
 * in a new DataSet, under a fixed table name such as "LmAnnotation" or "LmUser". The report
 * queries are assembled per database provider, with optional filter clauses slotted into format
 * placeholders. Every public method logs a failure and rethrows it as a plain Exception built from
 * a CustomErrorDetail, so callers see a message string rather than the original exception type.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;



namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access object for annotations: it implements IAnnotationDBAccess for insert, update and
    /// delete, and overrides the base class's generic Execute/Query entry points so that they run
    /// against LM_ANNOTATION.
    /// </summary>
    public class AnnotationDBAccess : DBAccess, IAnnotationDBAccess
    {


      

        /// <summary>
        /// One logger for the whole class, named after the declaring type found through reflection;
        /// every method checks IsDebugEnabled or IsErrorEnabled before it formats a message.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);



        #region Properties
        /// <summary>
        /// Overrides the base class's Name and always returns the fixed string "ANNOTATION".
        /// </summary>
        public override string Name
        {
            get { return "ANNOTATION"; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// This function provides some more emphasis to our introduction of delegates. By changing the arbitrary
        /// delegate TrsGenericDelegate1Param to a different one, we can create new functionality.
        /// </summary>
        /// <param name="insertCommand"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, LmAnnotation param)
        {
            // Binds the parameters for the insert stored procedure in the order the procedure
            // expects, runs it, and reads back the new key from the output parameter. The two blob
            // parameters are sent as 1-byte placeholders. Once the key is known, Update writes the
            // real blobs and every other column in a second command, so an insert costs two round
            // trips.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // Example of adding direction parameters && types -[UpdateDelegate for other types]
                    // For Output Fields the size is not so significant, we can afford to be generous
                    IDbDataParameter idParam = insertCommand.Parameters.Add("ANNOTATION_KEY", OleDbType.BigInt, 0, "ANNOTATION_KEY"); // Output
                    // The key parameter must be marked Output before execution, or the procedure's
                    // generated key is never copied back into idParam.Value.
                    idParam.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY").Value = param.DocumentKey;
                    insertCommand.Parameters.Add("AUTHOR", OleDbType.VarWChar, 100, "AUTHOR").Value = param.Author;
                    insertCommand.Parameters.Add("OWNER", OleDbType.VarWChar, 100, "OWNER").Value = param.Owner;
                    // A fresh 1-byte array (its single byte is zero) is sent regardless of
                    // param.AnnotationData; the real data is written by the Update call after the
                    // insert.
                    byte[] bytearray = new byte[1];
                    // if none add empty byte array so it don't break old sp.
                    insertCommand.Parameters.Add("ANNOTATION_DATA", OleDbType.LongVarBinary, 1, "ANNOTATION_DATA").Value = bytearray;
                    // Same placeholder for the private blob; UpdateDelegate later binds
                    // param.PrivateAnnotData with its real length.
                    byte[] privateAnnotarray = new byte[1];
                    insertCommand.Parameters.Add("PRIVATE_ANNOT_DATA", OleDbType.LongVarBinary, 1, "PRIVATE_ANNOT_DATA").Value = privateAnnotarray;
                    insertCommand.Parameters.Add("ISMIGRATE", OleDbType.BigInt, 0, "ISMIGRATE").Value = param.Ismigrate;
                    insertCommand.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value = param.Deleted;
                    // Execute
                    insertCommand.ExecuteNonQuery();
                    // Unboxing to long? yields null when the value is null and the key when it is
                    // a boxed long; any other boxed type, including DBNull, throws
                    // InvalidCastException, which the catch below logs and rethrows.
                    long? result = (long?)idParam.Value;
                    // Only a returned key lets the follow-up update run, because its WHERE clause
                    // matches on ANNOTATION_KEY; with no key the row stays holding only the
                    // placeholder blobs.
                    if (result != null)
                    {
                        // Writes the generated key into the caller's object, so after AddNew
                        // returns the same LmAnnotation carries its database key.
                        param.AnnotationKey = (long)result;
                        // Update runs its own command through the generic helper and wraps any
                        // failure in a new Exception; that exception is rethrown here and wrapped
                        // again by AddNew.
                        Update(param);
                    }
                    // The value returned is the generated key, not the row count of the insert or
                    // of the follow-up update.
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    // Rethrow keeps the original exception for the generic helper and for AddNew,
                    // which builds the outward message.
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the eight values for the UPDATE text built in Update. Positional "?" markers are
        /// matched by order, so the seven SET columns come first and ANNOTATION_KEY last, exactly
        /// as in the SQL. The blob parameter sizes come from the arrays' lengths, so a null
        /// AnnotationData or PrivateAnnotData throws NullReferenceException before any SQL runs.
        /// The result is the count that ExecuteNonQuery returns.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, LmAnnotation param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // Data DocumentKey, Author, Owner, AnnotationData, PrivateAnnotData, Ismigrate, Deleted
                    updateCommand.Parameters.Add("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY").Value = param.DocumentKey;
                    updateCommand.Parameters.Add("AUTHOR", OleDbType.VarWChar, 100, "AUTHOR").Value = param.Author;
                    updateCommand.Parameters.Add("OWNER", OleDbType.VarWChar, 100, "OWNER").Value = param.Owner;
                    // Size equals the array length, e.g. a 2048-byte annotation gives a size of
                    // 2048, so the whole blob is sent rather than a truncated prefix.
                    updateCommand.Parameters.Add("ANNOTATION_DATA", OleDbType.LongVarBinary, param.AnnotationData.Length, "ANNOTATION_DATA").Value = param.AnnotationData;
                    updateCommand.Parameters.Add("PRIVATE_ANNOT_DATA", OleDbType.LongVarBinary, param.PrivateAnnotData.Length, "PRIVATE_ANNOT_DATA").Value = param.PrivateAnnotData;
                    updateCommand.Parameters.Add("ISMIGRATE", OleDbType.BigInt, 0, "ISMIGRATE").Value = param.Ismigrate;
                    updateCommand.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value = param.Deleted;
                    // Conditional part
                    updateCommand.Parameters.Add("ANNOTATION_KEY", OleDbType.BigInt, 0, "ANNOTATION_KEY").Value = param.AnnotationKey;
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds only the three values used by the narrow UPDATE in Execute3Int64:
        /// PRIVATE_ANNOT_DATA and DELETED for the SET list, then ANNOTATION_KEY for WHERE. The
        /// order must match those markers. It returns long rather than long?, which matches the
        /// generic type Execute3Int64 asks for.
        /// </summary>
        protected long UpdateObjectDelegate(ITrsDbCommand updateCommand, LmAnnotation param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateObjectDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateObjectDelegate"))
            {
                try
                {
                    // Size is taken from the array, so a null PrivateAnnotData throws here;
                    // Execute3Int64 casts param0 straight through, so a null byte array from the
                    // caller lands here.
                    updateCommand.Parameters.Add("PRIVATE_ANNOT_DATA", OleDbType.LongVarBinary, param.PrivateAnnotData.Length, "PRIVATE_ANNOT_DATA").Value = param.PrivateAnnotData;
                    updateCommand.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value = param.Deleted;
                    // Conditional part
                    updateCommand.Parameters.Add("ANNOTATION_KEY", OleDbType.BigInt, 0, "ANNOTATION_KEY").Value = param.AnnotationKey;
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateObjectDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the single key for the delete stored procedure and returns the count
        /// ExecuteNonQuery reports. Unlike the other delegates it writes no debug message on entry.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand cmd, long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("ANNOTATION_KEY", OleDbType.BigInt, 0, "ANNOTATION_KEY").Value = param;
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }


        #endregion



        #region IAnnotationDBAccess Members
        /// <summary>
        /// Create a new record.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? AddNew(LmAnnotation param)
        {
            // Inserts a record by running the stored procedure prLMAnnotEntryInsert with
            // AddNewDelegate. On success param.AnnotationKey holds the new key and the blob data
            // has been written by a follow-up update. The return value is that key, or null if the
            // procedure set none.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The first string names the operation, and the generic arguments say the
                    // delegate takes an LmAnnotation and yields a long?.
                    return TrsGenericConnectCommand1Param<long?, LmAnnotation>("AddNew", CommandType.StoredProcedure, "prLMAnnotEntryInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    // The replacement exception keeps only the original message inside
                    // ErrorString, so callers cannot catch by the original exception type; the
                    // full exception is logged above.
                    CustomErrorDetail errorDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// updates the specific annotation record.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? Update(LmAnnotation param)
        {
            // Overwrites every data column of the row whose ANNOTATION_KEY equals
            // param.AnnotationKey. It uses plain SQL text with positional markers bound by
            // UpdateDelegate. If no row has that key, no error is raised and the count from
            // ExecuteNonQuery is what comes back.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // The marker order here (seven SET columns, then the key) is the contract
                    // UpdateDelegate binds against; adding or reordering a column means changing
                    // both places together.
                    string sqlQuery = @"update LM_ANNOTATION
                            set
                                DOCUMENT_KEY        = ?,
								AUTHOR              = ?,
                                OWNER               = ?,
                                ANNOTATION_DATA     = ?,
                                PRIVATE_ANNOT_DATA  = ?,
                                ISMIGRATE           = ?,
                                DELETED             = ?
                            where
                                ANNOTATION_KEY      = ?";

                    return TrsGenericConnectCommand1Param<long?, LmAnnotation>("Update", CommandType.Text, sqlQuery, UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Delete the specific record based on id given.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? Delete(long param)
        {
            // Deletes by key through the stored procedure prLMAnnotEntryDelete, bound by
            // DeleteDelegate. It returns whatever count ExecuteNonQuery reports for that procedure
            // call.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // The generic arguments pair a long key input with a long? result, matching
                    // DeleteDelegate's signature.
                    return TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.StoredProcedure, "prLMAnnotEntryDelete", DeleteDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        #endregion



        #region DbAccess Query methods
        /// <summary>
        /// Exclusively used to convert a SQL Datareader to the standard IList of LMAnnotation
        /// This kind of simplifies the code. Since we are streamlining the results to mainly
        /// Ilist<LmAnnotation>, we write the results to this as opposed to writing them to the 
        /// 3 database provider specific objects
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private IList<LmAnnotation> ReaderToList(IDataReader reader)
        {
            // Starts as null and is only created when the first row is read, so a reader with no
            // rows makes the method return null rather than an empty list; callers must check for
            // null.
            IList<LmAnnotation> result = null;
            // Each Read advances one row, and one LmAnnotation is built per row until the reader
            // is exhausted.
            while (reader.Read())
            {
                if (result == null)
                    result = new List<LmAnnotation>();
                LmAnnotation annot = new LmAnnotation();
                // Numeric columns are read through ToString and long.Parse so that any provider
                // type whose text is a whole number works, e.g. a decimal 42 gives "42" and then
                // 42L; a DBNull gives "" and long.Parse throws FormatException.
                annot.AnnotationKey = long.Parse(reader["ANNOTATION_KEY"].ToString());
                annot.DocumentKey = long.Parse(reader["DOCUMENT_KEY"].ToString());
                // Direct casts to string and byte[] throw InvalidCastException when the column
                // holds DBNull, so every row read here must have non-null AUTHOR, OWNER and both
                // blob columns.
                annot.Author = (string)reader["AUTHOR"];
                annot.Owner = (string)reader["OWNER"];
                annot.AnnotationData = (byte[])reader["ANNOTATION_DATA"];
                annot.Ismigrate = long.Parse(reader["ISMIGRATE"].ToString());
                annot.Deleted = long.Parse(reader["DELETED"].ToString());
                annot.PrivateAnnotData = (byte[])reader["PRIVATE_ANNOT_DATA"];
                result.Add(annot);
            }
            return result;
        }
        #endregion

        #region Protected Delegates
        /// <summary>
        /// Runs a caller-supplied SQL statement and returns a long. param0 must be the SQL string
        /// and param1 must be exactly "ExecuteScalar" or "ExecuteNonQuery" (case-sensitive). The
        /// scalar path returns the first value as a long. The non-query path returns the count the
        /// base delegate yields.
        /// </summary>
        public override long Execute2Int64(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute2Int64");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2Int64"))
            {
                try
                {
                    // The "as" casts give null instead of throwing when the arguments are not
                    // strings, so a non-string param0 is caught by the check below and a
                    // non-string param1 fails the mode check.
                    string query = param0 as string;
                    string nonQuery = param1 as string;
                    if (query == null)
                    {
                        throw new Exception("Invalid Arguement at 'VCM.ANNOTATION' query\n");
                    }
                    // Any other mode text, including null or a different case such as
                    // "executescalar", is rejected before the database is touched.
                    if (nonQuery != "ExecuteScalar" && nonQuery != "ExecuteNonQuery")
                    {
                        throw new Exception("Param 2 should be 'ExecuteScalar' or 'ExecuteNonQuery' at 'VCM.ANNOTATION' query\n");
                    }
                    if (nonQuery == "ExecuteScalar")
                    {
                        // The scalar is turned into text and parsed, e.g. a COUNT returned as int
                        // 7 gives "7" and then 7L; a null result makes ToString throw and a DBNull
                        // gives an empty string that long.Parse rejects, both ending in the
                        // wrapped exception below.
                        return long.Parse(TrsGenericConnectCommand<object>("Execute2Int64", CommandType.Text, query, ExecuteScalarQueryDelegate).ToString());
                    }
                    else if (nonQuery == "ExecuteNonQuery")
                    {
                        // The base delegate's int result widens to long implicitly.
                        return TrsGenericConnectCommand<int>("Execute2Int64", CommandType.Text, query, ExecuteNoneQueryDelegate);
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute2Int64 threw exception: ", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Execute2Int64 threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Updates only PRIVATE_ANNOT_DATA and DELETED for one row. param0 is the private blob,
        /// param1 the deleted flag and param2 the key. The values are packed into a temporary
        /// LmAnnotation so that UpdateObjectDelegate can bind them in marker order.
        /// </summary>
        public override long Execute3Int64(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute3Int64");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute3Int64"))
            {
                try
                {
                    string sqlQuery = @"update LM_ANNOTATION
                    set
                        PRIVATE_ANNOT_DATA  = ?,
                        DELETED             = ?
                    where
                        ANNOTATION_KEY      = ?";
                    // The casts unbox exactly, so param1 and param2 must arrive as boxed long; a
                    // boxed int such as 1 throws InvalidCastException, and param0 must be a byte[]
                    // or null.
                    return TrsGenericConnectCommand1Param<long, LmAnnotation>("Execute3Int64", CommandType.Text, sqlQuery, UpdateObjectDelegate, new LmAnnotation { PrivateAnnotData = (byte[])param0, Deleted = (long)param1, AnnotationKey = (long)param2 });
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute3Int64 threw exception: ", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Execute3Int64 threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Runs caller-supplied SQL text unchanged and returns its rows as a table named
        /// "LmAnnotation" inside a new DataSet. Convert.ToString turns a null param0 into an empty
        /// string, which is still sent as the command text.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = Convert.ToString(param0);
                    // The string passed as the delegate parameter is the name given to the
                    // resulting DataTable, not a query value.
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, query, QueryTableDelegate, "LmAnnotation"));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Hands the SQL in param0 and one extra value to the base class's QueryFormat, and wraps
        /// the resulting table, named "LmAnnotation", in a new DataSet; how param1 is applied is
        /// decided by QueryFormat.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    DataSet result = new DataSet();
                    result.Tables.Add(QueryFormat("Query2DataSet", Convert.ToString(param0), "LmAnnotation", param1));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataSet threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Same as Query2DataSet but passes two extra values, param1 and param2, to QueryFormat in
        /// that order.
        /// </summary>
        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
            {
                try
                {
                    DataSet result = new DataSet();
                    result.Tables.Add(QueryFormat("Query3DataSet", Convert.ToString(param0), "LmAnnotation", param1, param2));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataSet threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Query3DataSet threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Same pattern with three extra values passed to QueryFormat in order.
        /// </summary>
        public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSet"))
            {
                try
                {
                    DataSet result = new DataSet();
                    result.Tables.Add(QueryFormat("Query4DataSet", Convert.ToString(param0), "LmAnnotation", param1, param2, param3));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataSet threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Query4DataSet threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Same pattern with four extra values passed to QueryFormat in order; the result table is
        /// again named "LmAnnotation".
        /// </summary>
        public override DataSet Query5DataSet(object param0, object param1, object param2, object param3, object param4)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query5DataSet"))
            {
                try
                {
                    DataSet result = new DataSet();
                    result.Tables.Add(QueryFormat("Query5DataSet", Convert.ToString(param0), "LmAnnotation", param1, param2, param3, param4));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query5DataSet threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Query5DataSet threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        #endregion

        #region FaultTolerantViewer
        /// <summary>
        /// Returns every column of the annotations on one document that belong to one owner and sit
        /// in the named annotation group and are not deleted. Although the joins are outer, the
        /// equality test on ANNOTATIONGROUP_NAME drops annotations with no group, since a null name
        /// never equals the parameter.
        /// </summary>
        public DataSet GetSpecificAnnotation(long srcDocKey, string owner, string groupName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetSpecificAnnotation"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = @"
select 
	A.*
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
    A.DOCUMENT_KEY = ? and A.OWNER = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";
                    // The three parameters are added in the same order as the three markers in the
                    // WHERE clause: document, owner, then group name.
                    List<DBParameter> values = new List<DBParameter>();
                    values.Add(new DBParameter("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY", srcDocKey));
                    values.Add(new DBParameter("OWNER", OleDbType.VarWChar, 100, "OWNER", owner));
                    // Group names are sent with a size of 40 characters, while owner uses 100;
                    // longer values are bound with that size.
                    values.Add(new DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40, "ANNOTATIONGROUP_NAME", groupName));

                    // Wraps the parameter list with the result table name, so
                    // QueryTableDelegateWithParamObject both binds the values and names the
                    // DataTable "LmAnnotation".
                    DBParameterObject obj = new DBParameterObject(values, "LmAnnotation");
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetSpecificAnnotation", CommandType.Text, query, QueryTableDelegateWithParamObject, obj));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificAnnotation threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetSpecificAnnotation threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the owner's non-deleted annotations on a document that have no named group. "is
        /// null" matches annotations with no relationship row, relationships whose group key finds
        /// no group, and groups whose name is null, because each case leaves G.ANNOTATIONGROUP_NAME
        /// null.
        /// </summary>
        public DataSet GetGeneralAnnotation(long srcDocKey, string owner)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetGeneralAnnotation"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = @"
select 
	A.*
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
    A.DOCUMENT_KEY = ? and A.OWNER = ? and G.ANNOTATIONGROUP_NAME is null  and A.DELETED = 0
";
                    // Only two markers remain once the group test becomes "is null", so only
                    // document key and owner are bound, in that order.
                    List<DBParameter> values = new List<DBParameter>();
                    values.Add(new DBParameter("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY", srcDocKey));
                    values.Add(new DBParameter("OWNER", OleDbType.VarWChar, 100, "OWNER", owner));

                    DBParameterObject obj = new DBParameterObject(values, "LmAnnotation");
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetGeneralAnnotation", CommandType.Text, query, QueryTableDelegateWithParamObject, obj));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGeneralAnnotation threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetGeneralAnnotation threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Same filter as GetSpecificAnnotation but selects only ANNOTATION_KEY, returning a table
        /// named "LmAnnotationKey" so callers can find existing keys without loading the blobs.
        /// </summary>
        public DataSet GetSpecificAnnotationKey(long srcDocKey, string owner, string groupName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetGeneralAnnotationKey"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = @"
select 
	A.ANNOTATION_KEY
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
    A.DOCUMENT_KEY = ? and A.OWNER = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";
                    // Order matches the markers: document key, owner, group name.
                    List<DBParameter> values = new List<DBParameter>();
                    values.Add(new DBParameter("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY", srcDocKey));
                    values.Add(new DBParameter("OWNER", OleDbType.VarWChar, 100, "OWNER", owner));
                    values.Add(new DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40, "ANNOTATIONGROUP_NAME", groupName));

                    DBParameterObject obj = new DBParameterObject(values, "LmAnnotationKey");
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Query", CommandType.Text, query, QueryTableDelegateWithParamObject, obj));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificAnnotationKey threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetSpecificAnnotationKey threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Key-only counterpart of GetGeneralAnnotation: document and owner match, no named group,
        /// not deleted, result table "LmAnnotationKey".
        /// </summary>
        public DataSet GetGeneralAnnotationKey(long srcDocKey, string owner)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetGeneralAnnotationKey"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = @"
select 
	A.ANNOTATION_KEY
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
    A.DOCUMENT_KEY = ? and A.OWNER = ? and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0
";
                    List<DBParameter> values = new List<DBParameter>();
                    values.Add(new DBParameter("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY", srcDocKey));
                    values.Add(new DBParameter("OWNER", OleDbType.VarWChar, 100, "OWNER", owner));

                    DBParameterObject obj = new DBParameterObject(values, "LmAnnotationKey");
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetGeneralAnnotationKey", CommandType.Text, query, QueryTableDelegateWithParamObject, obj));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGeneralAnnotationKey threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetGeneralAnnotationKey threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }


        /// <summary>
        /// Lists annotation rows for a document in the named group without any blob columns,
        /// regardless of owner, under the table name "LmUser". Each row carries AUTHOR and OWNER,
        /// so callers can see who holds annotations on the document.
        /// </summary>
        public DataSet GetSpecificUsers(long srcDocKey, string groupName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetSpecificUsers"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = @"
select 
	A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ISMIGRATE
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";
                    // Two markers, document key then group name, so two parameters in that order.
                    List<DBParameter> values = new List<DBParameter>();
                    values.Add(new DBParameter("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY", srcDocKey));
                    values.Add(new DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40, "ANNOTATIONGROUP_NAME", groupName));
                    DBParameterObject obj = new DBParameterObject(values, "LmUser");
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetSpecificUsers", CommandType.Text, query, QueryTableDelegateWithParamObject, obj));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificUsers threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetSpecificUsers threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Group-less counterpart of GetSpecificUsers. The document key is formatted straight into
        /// the SQL text instead of being bound, so the overload that takes only the table name
        /// "LmUser" is used.
        /// </summary>
        public DataSet GetGeneralUsers(long srcDocKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetGeneralUsers"))
            {
                try
                {
                    DataSet result = new DataSet();
                    // srcDocKey is a long, so the formatted text is a plain integer such as 1234
                    // and needs no quoting.
                    string query = string.Format(@"
select 
	A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ISMIGRATE
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = {0} and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0
", srcDocKey);
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetGeneralUsers", CommandType.Text, query, QueryTableDelegate, "LmUser"));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGeneralUsers threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetGeneralUsers threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Counts non-deleted rows for a document in the named group and returns a one-row,
        /// one-column table "LmAnnotationCount" whose column is TOTAL_COUNT. The count is taken
        /// over the joined rows, so it counts relationship rows that reach that group name.
        /// </summary>
        public DataSet GetSpecificAnnotationCount(long srcDocKey, string groupName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetSpecificAnnotationCount"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = @"
select 
	COUNT(*) TOTAL_COUNT
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";
                    List<DBParameter> values = new List<DBParameter>();
                    values.Add(new DBParameter("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY", srcDocKey));
                    values.Add(new DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40, "ANNOTATIONGROUP_NAME", groupName));


                    DBParameterObject obj = new DBParameterObject(values, "LmAnnotationCount");
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetSpecificAnnotationCount", CommandType.Text, query, QueryTableDelegateWithParamObject, obj));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificAnnotationCount threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetSpecificAnnotationCount threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Group-less counterpart of GetSpecificAnnotationCount, with the document key formatted
        /// into the text like GetGeneralUsers; it returns the TOTAL_COUNT table named
        /// "LmAnnotationCount".
        /// </summary>
        public DataSet GetGeneralAnnotationCount(long srcDocKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetGeneralAnnotationCount"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = string.Format(@"
select 
	COUNT(*) TOTAL_COUNT
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = {0} and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0
", srcDocKey);
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetGeneralAnnotationCount", CommandType.Text, query, QueryTableDelegate, "LmAnnotationCount"));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGeneralAnnotationCount threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetGeneralAnnotationCount threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns true when at least one non-deleted annotation on the document, in the named
        /// group, has ISMIGRATE = 1. It runs the count as a scalar instead of filling a table.
        /// </summary>
        public bool ExistMigratedSpecificAnnotation(long srcDocKey, string groupName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "ExistMigratedSpecificAnnotation"))
            {
                try
                {
                    string query = @"
select 
	COUNT(*) TOTAL_COUNT
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0 and A.ISMIGRATE = 1
";
                    List<DBParameter> values = new List<DBParameter>();
                    values.Add(new DBParameter("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY", srcDocKey));
                    values.Add(new DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40, "ANNOTATIONGROUP_NAME", groupName));
                    // The table name is left empty because the scalar delegate returns a single
                    // value and builds no DataTable.
                    DBParameterObject obj = new DBParameterObject(values, "");
                    // Convert.ToInt64 accepts whatever numeric type the provider returns for
                    // COUNT(*), e.g. an int 0 becomes 0L and the method returns false.
                    long count = Convert.ToInt64(TrsGenericConnectCommand1Param<object, DBParameterObject>("ExistMigratedSpecificAnnotation", CommandType.Text, query, ExecuteScalarQueryDelegateWithParamObject, obj));
                    return count > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ExistMigratedSpecificAnnotation threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("ExistMigratedSpecificAnnotation threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Group-less counterpart of ExistMigratedSpecificAnnotation: the key is formatted into the
        /// SQL and the count runs through the base scalar delegate without parameters; any count
        /// above zero returns true.
        /// </summary>
        public bool ExistMigratedGeneralAnnotation(long srcDocKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "ExistMigratedGeneralAnnotation"))
            {
                try
                {
                    string query = string.Format(@"
select 
	COUNT(*) TOTAL_COUNT
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = {0} and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0 and A.ISMIGRATE = 1
", srcDocKey);
                    long count = Convert.ToInt64(TrsGenericConnectCommand<object>("ExistMigratedGeneralAnnotation", CommandType.Text, query, ExecuteScalarQueryDelegate));
                    return count > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ExistMigratedGeneralAnnotation threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("ExistMigratedGeneralAnnotation threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Like GetGeneralUsers but also selects ANNOTATION_DATA, and names the table
        /// "LmPublicUser" so callers can tell the two shapes apart.
        /// </summary>
        public DataSet GetPublicGeneralUsers(long srcDocKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPublicGeneralUsers"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = string.Format(@"
select 
	A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ISMIGRATE, A.ANNOTATION_DATA
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = {0} and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0
", srcDocKey);
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetPublicGeneralUsers", CommandType.Text, query, QueryTableDelegate, "LmPublicUser"));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublicGeneralUsers threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetPublicGeneralUsers threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Like GetSpecificUsers but includes ANNOTATION_DATA and names the table "LmPublicUser";
        /// document key and group name are bound in marker order.
        /// </summary>
        public DataSet GetPublicSpecificUsers(long srcDocKey, string groupName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPublicSpecificUsers"))
            {
                try
                {
                    DataSet result = new DataSet();
                    string query = @"
select 
	A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ISMIGRATE, A.ANNOTATION_DATA
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";
                    List<DBParameter> values = new List<DBParameter>();
                    values.Add(new DBParameter("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY", srcDocKey));
                    values.Add(new DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40, "ANNOTATIONGROUP_NAME", groupName));
                    DBParameterObject obj = new DBParameterObject(values, "LmPublicUser");
                    result.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetPublicSpecificUsers", CommandType.Text, query, QueryTableDelegateWithParamObject, obj));
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublicSpecificUsers threw exception", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetPublicSpecificUsers threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        #endregion

        #region Annotation Report                  

        /// <summary>
        /// Builds and runs the application/submission annotation report. GetEctdQueryAnnotationSql
        /// fills paramList as a side effect while it builds the SQL, so the list must be created
        /// empty here and passed in before the query runs. The table comes back directly, named
        /// "EctdVirtualAnnotationTable".
        /// </summary>
        public DataTable GetEctdVirtualAnnotationForReport(string sourceApplication,
            string sourceSequence,
            string destApplication,
            string destSequence,
            string title,
            string file,
            DateTime sourceStartDate,
            DateTime sourceEndDate,
            DateTime destStartDate,
            DateTime destEndDate)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetEctdVirtualAnnotationForReport");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdVirtualAnnotationForReport"))
            {
                try
                {
                    // Make a parameter list from values selected
                    List<DBParameter> paramList = new List<DBParameter>();
                    // Make query
                    string query = GetEctdQueryAnnotationSql(sourceApplication, sourceSequence, destApplication, destSequence,
                                                                title, file, sourceStartDate, sourceEndDate,
                                                                destStartDate, destEndDate, paramList);
                    // Run query
                    if (paramList.Count > 0)
                    {
                        DBParameterObject parameter = new DBParameterObject(paramList, "EctdVirtualAnnotationTable");
                        return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetEctdVirtualAnnotationForReport", CommandType.Text, query, QueryTableDelegateWithParamObject, parameter);
                    }
                    else
                        return TrsGenericConnectCommand1Param<DataTable, string>("GetEctdVirtualAnnotationForReport", CommandType.Text, query, QueryTableDelegate, "EctdVirtualAnnotationTable");

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdVirtualAnnotationForReport threw exception: ", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetEctdVirtualAnnotationForReport threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Chooses the report SQL for the current provider, then fills its seven {n} slots with
        /// optional filter clauses. Each non-"[ALL]" filter adds both a clause and a parameter, in
        /// slot order, so the order of paramList always matches the order of "?" markers in the
        /// final text. A provider other than the three handled leaves the template empty, and the
        /// method then returns an empty string.
        /// </summary>
        private string GetEctdQueryAnnotationSql(string sourceApplicationName,
                                                string sourceSequenceNumber,
                                                string destApplicationName,
                                                string destSequenceNumber,
                                                string title,
                                                string file,
                                                DateTime sourceStartDate,
                                                DateTime sourceEndDate,
                                                DateTime destStartDate,
                                                DateTime destEndDate,
                                                List<DBParameter> paramList)
        {
            string query = "";
            // The provider decides the cast target type in the select list, which is the only
            // difference between the three templates that follow.
            DbProvider dbProvider = GetDbProvider();

            if (dbProvider == DbProvider.SqlClient)
            {
                // SQL Server form: every column is cast to NVARCHAR(2000) so the report gets
                // uniform text columns. The join from the rendition key to
                // LM_ANNOTATION.Document_Key ties each annotation to a leaf node's document. The
                // final condition keeps rows that either have a matching LM_LEAFRELATION entry
                // (PRODUCTKEY 1, TYPE 3, same link key) or belong to no annotation group.
                query = @"SELECT    DISTINCT 
											CAST(ECTD_APPLICATION.ApplicationName AS NVARCHAR(2000)) ""Source Application"",
											CAST(ECTD_SUBMISSION.SequenceNumber AS NVARCHAR(2000)) ""Source Sequence"",
											CAST(ECTD_FOLDERNODE.TemplateNodeID AS NVARCHAR(2000)) ""Source Module"",
--											CAST(ECTD_APPLICATION.ApplicationName AS NVARCHAR(2000)) ""Destination Application"",
--											CAST(ECTD_SUBMISSION.SequenceNumber AS NVARCHAR(2000)) ""Destination Sequence"",
--											CAST(ECTD_FOLDERNODE.TemplateNodeID AS NVARCHAR(2000)) ""Destination Module"",
											CAST(VELVOVO_DMSDOCUMENT.Name AS NVARCHAR(2000)) ""Source file name"",
											CAST(ECTD_LEAFNODE.XlinkHref AS NVARCHAR(2000)) ""Source file path"",
											CAST(VELVOVO_DMSDOCUMENT.InitialID AS NVARCHAR(2000)) ""Source File ID"",
--											CAST(LM_ANNOTATION.Title AS NVARCHAR(2000)) ""Title"",
--											CAST(ECTD_LEAFNODE.XlinkHref AS NVARCHAR(2000)) ""Destination file path"",
--											CAST(VELVOVO_DMSDOCUMENT.InitialID AS NVARCHAR(2000)) ""Destination File ID"",
--											CAST(TB_DEST.""Dest_PG"" AS NVARCHAR(2000)) ""Destination page"", 
											CAST(ECTD_APPLICATION.ApplicationKey AS NVARCHAR(2000)) ""Source Application Key"",
											CAST(ECTD_SUBMISSION.SubmissionKey AS NVARCHAR(2000)) ""Source Submission Key"",
											CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS NVARCHAR(2000)) ""Source ReferenceLeafNodeKey"",
--											CAST(ECTD_APPLICATION.ApplicationKey AS NVARCHAR(2000)) ""Dest Application Key"",
--											CAST(ECTD_SUBMISSION.SubmissionKey AS NVARCHAR(2000)) ""Dest Submission Key"",
--											CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS NVARCHAR(2000)) ""Dest ReferenceLeafNodeKey"",
											CAST(LM_ANNOTATION.Annotation_Key AS NVARCHAR(2000)) ""Hyperlink/Bookmark Key"",
											CAST(LM_ANNOTATIONGROUP.AnnotationGroup_Name AS NVARCHAR(2000)) ""Status"" 
									FROM ECTD_APPLICATION 
										INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey 
										INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey 
										INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey 
										INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey 
										INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey 
										INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
										INNER JOIN LM_ANNOTATION ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_ANNOTATION.Document_Key 										
										LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.SOURCELEAFKEY 										
										LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP ON LM_ANNOTATION.Annotation_Key = LM_ANNOTATIONRELATIONSHIP.Annotation_Key 
										LEFT OUTER JOIN LM_ANNOTATIONGROUP ON LM_ANNOTATIONRELATIONSHIP.AnnotationGroup_Key = LM_ANNOTATIONGROUP.AnnotationGroup_Key 
									WHERE ECTD_APPLICATION.IsDeleted = '0' 
										AND ECTD_SUBMISSION.IsDeleted = '0' 
										AND ECTD_LEAFNODE.IsDeleted = '0' 
										AND ECTD_FOLDERNODE.IsDeleted = '0' 
										AND LM_ANNOTATION.Deleted = '0' 
										AND ((LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 3 AND LM_ANNOTATION.Annotation_key = LM_LEAFRELATION.LinkKey)
											OR
											(LM_ANNOTATIONRELATIONSHIP.Annotation_Key IS NULL)) 
										{0} {1} {2} {3} {4} {5} {6}";
            }
            else if (dbProvider == DbProvider.OleDb)
            {
                // Same query with VARCHAR2(2000) casts, the type name used by the OleDb target.
                query = @"SELECT    DISTINCT 
											CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Source Application"",
											CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Source Sequence"",
											CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Source Module"",
--											CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Destination Application"",
--											CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Destination Sequence"",
--											CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Destination Module"",
											CAST(VELVOVO_DMSDOCUMENT.Name AS VARCHAR2(2000)) ""Source file name"",
											CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Source file path"",
											CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Source File ID"",
--											CAST(LM_ANNOTATION.Title AS VARCHAR2(2000)) ""Title"",
--											CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Destination file path"",
--											CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Destination File ID"",
--											CAST(TB_DEST.""Dest_PG"" AS VARCHAR2(2000)) ""Destination page"", 
											CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Source Application Key"",
											CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Source Submission Key"",
											CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Source ReferenceLeafNodeKey"",
--											CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Dest Application Key"",
--											CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Dest Submission Key"",
--											CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Dest ReferenceLeafNodeKey"",
											CAST(LM_ANNOTATION.Annotation_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
											CAST(LM_ANNOTATIONGROUP.AnnotationGroup_Name AS VARCHAR2(2000)) ""Status"" 
									FROM ECTD_APPLICATION 
										INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey 
										INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey 
										INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey 
										INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey 
										INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey 
										INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
										INNER JOIN LM_ANNOTATION ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_ANNOTATION.Document_Key 										
										LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.SOURCELEAFKEY 										
										LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP ON LM_ANNOTATION.Annotation_Key = LM_ANNOTATIONRELATIONSHIP.Annotation_Key 
										LEFT OUTER JOIN LM_ANNOTATIONGROUP ON LM_ANNOTATIONRELATIONSHIP.AnnotationGroup_Key = LM_ANNOTATIONGROUP.AnnotationGroup_Key 
									WHERE ECTD_APPLICATION.IsDeleted = '0' 
										AND ECTD_SUBMISSION.IsDeleted = '0' 
										AND ECTD_LEAFNODE.IsDeleted = '0' 
										AND ECTD_FOLDERNODE.IsDeleted = '0' 
										AND LM_ANNOTATION.Deleted = '0' 
										AND ((LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 3 AND LM_ANNOTATION.Annotation_key = LM_LEAFRELATION.LinkKey)
											OR
											(LM_ANNOTATIONRELATIONSHIP.Annotation_Key IS NULL)) 
										{0} {1} {2} {3} {4} {5} {6}";
            }
            else if (dbProvider == DbProvider.Npgsql)
            {
                // Same query with the PostgreSQL type name character varying(2000).
                query = @"SELECT    DISTINCT 
											CAST(ECTD_APPLICATION.ApplicationName AS character varying(2000)) ""Source Application"",
											CAST(ECTD_SUBMISSION.SequenceNumber AS character varying(2000)) ""Source Sequence"",
											CAST(ECTD_FOLDERNODE.TemplateNodeID AS character varying(2000)) ""Source Module"",
--											CAST(ECTD_APPLICATION.ApplicationName AS character varying(2000)) ""Destination Application"",
--											CAST(ECTD_SUBMISSION.SequenceNumber AS character varying(2000)) ""Destination Sequence"",
--											CAST(ECTD_FOLDERNODE.TemplateNodeID AS character varying(2000)) ""Destination Module"",
											CAST(VELVOVO_DMSDOCUMENT.Name AS character varying(2000)) ""Source file name"",
											CAST(ECTD_LEAFNODE.XlinkHref AS character varying(2000)) ""Source file path"",
											CAST(VELVOVO_DMSDOCUMENT.InitialID AS character varying(2000)) ""Source File ID"",
--											CAST(LM_ANNOTATION.Title AS character varying(2000)) ""Title"",
--											CAST(ECTD_LEAFNODE.XlinkHref AS character varying(2000)) ""Destination file path"",
--											CAST(VELVOVO_DMSDOCUMENT.InitialID AS character varying(2000)) ""Destination File ID"",
--											CAST(TB_DEST.""Dest_PG"" AS character varying(2000)) ""Destination page"", 
											CAST(ECTD_APPLICATION.ApplicationKey AS character varying(2000)) ""Source Application Key"",
											CAST(ECTD_SUBMISSION.SubmissionKey AS character varying(2000)) ""Source Submission Key"",
											CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS character varying(2000)) ""Source ReferenceLeafNodeKey"",
--											CAST(ECTD_APPLICATION.ApplicationKey AS character varying(2000)) ""Dest Application Key"",
--											CAST(ECTD_SUBMISSION.SubmissionKey AS character varying(2000)) ""Dest Submission Key"",
--											CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS character varying(2000)) ""Dest ReferenceLeafNodeKey"",
											CAST(LM_ANNOTATION.Annotation_Key AS character varying(2000)) ""Hyperlink/Bookmark Key"",
											CAST(LM_ANNOTATIONGROUP.AnnotationGroup_Name AS character varying(2000)) ""Status"" 
									FROM ECTD_APPLICATION 
										INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey 
										INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey 
										INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey 
										INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey 
										INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey 
										INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
										INNER JOIN LM_ANNOTATION ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_ANNOTATION.Document_Key 										
										LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.SOURCELEAFKEY 										
										LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP ON LM_ANNOTATION.Annotation_Key = LM_ANNOTATIONRELATIONSHIP.Annotation_Key 
										LEFT OUTER JOIN LM_ANNOTATIONGROUP ON LM_ANNOTATIONRELATIONSHIP.AnnotationGroup_Key = LM_ANNOTATIONGROUP.AnnotationGroup_Key 
									WHERE ECTD_APPLICATION.IsDeleted = '0' 
										AND ECTD_SUBMISSION.IsDeleted = '0' 
										AND ECTD_LEAFNODE.IsDeleted = '0' 
										AND ECTD_FOLDERNODE.IsDeleted = '0' 
										AND LM_ANNOTATION.Deleted = '0' 
										AND ((LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 3 AND LM_ANNOTATION.Annotation_key = LM_LEAFRELATION.LinkKey)
											OR
											(LM_ANNOTATIONRELATIONSHIP.Annotation_Key IS NULL)) 
										{0} {1} {2} {3} {4} {5} {6}";
            }

            // Queried again so the file-match clause below can pick a provider-specific string
            // function; the value is the same GetDbProvider result used for the template.
            DbProvider dbCheck = GetDbProvider();
            // Seven entries, one per {0} to {6} in the template; every entry is set below, so none
            // is left null when formatted.
            string[] selected = new string[7];

            // Source Application
            if (sourceApplicationName == "[ALL]")
                selected[0] = string.Empty;
            else
            {
                selected[0] = "AND ECTD_APPLICATION.ApplicationName = ?";
                paramList.Add(new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", sourceApplicationName));
            }
            // Source Sequence Number
            if (sourceSequenceNumber == "[ALL]")
                selected[1] = string.Empty;
            else
            {
                selected[1] = "AND ECTD_SUBMISSION.SequenceNumber = ?";
                // Convert.ToInt32 turns text such as "0003" into 3; non-numeric text throws
                // FormatException before the query runs, and the caller wraps it.
                paramList.Add(new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(sourceSequenceNumber)));
            }
            // Destination Application Name
            if (destApplicationName == "[ALL]")
                selected[2] = string.Empty;
            else
            {
                // This slot writes another equality on ECTD_APPLICATION.ApplicationName, so when
                // both application filters are set the two values are bound in order, source
                // first, then destination.
                selected[2] = "AND ECTD_APPLICATION.ApplicationName = ?";
                paramList.Add(new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName));
            }
            // Destination Sequence Number
            if (destSequenceNumber == "[ALL]")
                selected[3] = string.Empty;
            else
            {
                selected[3] = "AND ECTD_SUBMISSION.SequenceNumber = ?";
                paramList.Add(new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber)));
            }
            // Title
            selected[4] = string.Empty;

            // File
            if (file == null || file == string.Empty)
                selected[5] = string.Empty;
            else
            {
                // The function differs by dialect, and so does the argument order: INSTR and
                // strpos take the text then the search value, while CHARINDEX takes the search
                // value first.
                if (dbCheck == DbProvider.OleDb)
                    selected[5] = "And INSTR(ECTD_LEAFNODE.XlinkHref, ?) > 0";
                else if (dbCheck == DbProvider.Npgsql)
                    selected[5] = "And strpos(ECTD_LEAFNODE.XlinkHref, ?) > 0";
                else
                    selected[5] = "And CHARINDEX(?, ECTD_LEAFNODE.XlinkHref) > 0";
                // Only one marker is in each variant of the clause, so exactly one parameter is
                // added, after any application and sequence parameters.
                paramList.Add(new DBParameter("XlinkHref", OleDbType.VarWChar, 2000, "XlinkHref", file));
            }
            // startDate - endDate
            selected[6] = string.Format("AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN  {0} AND {1} ", CreateDateString(dbCheck, sourceStartDate), CreateDateString(dbCheck, sourceEndDate));
            // Create Query
            return string.Format(query, selected);
        }

        /// <summary>
        /// Builds and runs the publication/volume annotation report, in the same way as the
        /// application report: the SQL builder fills paramList while it builds the text, and the
        /// list's count chooses which delegate runs. The table comes back directly, named
        /// "PubVirtualAnnotationTable".
        /// </summary>
        public DataTable GetPubVirtualAnnotationForReport(string publication,
            string volume,
            string title,
            string file,
            DateTime sourceStartDate,
            DateTime sourceEndDate,
            DateTime destStartDate,
            DateTime destEndDate)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetPubVirtualAnnotationForReport");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPubVirtualAnnotationForReport"))
            {
                try
                {

                    // Make a parameter list from values selected
                    List<DBParameter> paramList = new List<DBParameter>();
                    // Make query
                    string query = GetQueryPubAnnotationSql(publication, volume, title, file,
                                                                sourceStartDate, sourceEndDate, destStartDate, destEndDate, paramList);

                    // An empty list means no markers are in the text, which happens when
                    // publication and volume are "[ALL]" and no file is given.
                    if (paramList.Count > 0)
                    {
                        DBParameterObject parameter = new DBParameterObject(paramList, "PubVirtualAnnotationTable");
                        return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetPubVirtualAnnotationForReport", CommandType.Text, query, QueryTableDelegateWithParamObject, parameter);
                    }             
                    else
                        return TrsGenericConnectCommand1Param<DataTable, string>("GetPubVirtualAnnotationForReport", CommandType.Text, query, QueryTableDelegate, "PubVirtualAnnotationTable");

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPubVirtualAnnotationForReport threw exception: ", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetPubVirtualAnnotationForReport threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Chooses the publication report SQL for the current provider, then fills five {n} slots
        /// with optional filters. Parameters are added in slot order, matching the marker order. As
        /// in the application report, a provider other than the three handled leaves the template
        /// empty and the method returns an empty string.
        /// </summary>
        private string GetQueryPubAnnotationSql(string publicationName,
                                                string volumeName,
                                                string title,
                                                string file,
                                                DateTime sourceStartDate,
                                                DateTime sourceEndDate,
                                                DateTime destStartDate,
                                                DateTime destEndDate,
                                                List<DBParameter> paramList)
        {
            string query = "";
            DbProvider dbProvider = GetDbProvider();

            if ( dbProvider == DbProvider.SqlClient)
            {
                // SQL Server form. The inner UNION gathers the keys of publication documents and
                // of cover pages (node TYPE 1 or 8) together with their DMS version keys, so that
                // nodes pointing at either kind reach LM_ANNOTATION through the version and
                // rendition tables. Relation rows here are matched with PRODUCTKEY 2 instead of 1.
                query = @"SELECT DISTINCT 
									CAST(IPUB_PUBLICATION.PublicationName AS NVARCHAR(2000)) ""Publication"",
									CAST(IPUB_VOLUME.VolumeName AS NVARCHAR(2000)) ""Volume"",
									CAST(IPUB_NODE.NodeTitle AS NVARCHAR(2000)) ""Node"",
									CAST(VELVOVO_DMSDOCUMENT.Name AS NVARCHAR(2000)) ""Source file name"",
									CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS NVARCHAR(2000)) ""Source file path"",
									CAST(VELVOVO_DMSDOCUMENT.InitialID AS NVARCHAR(2000)) ""Source File ID"",
--									CAST(LM_ANNOTATION.Title AS NVARCHAR(2000)) ""Title"",
--									CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS NVARCHAR(2000)) ""Destination file path"",
--									CAST(VELVOVO_DMSDOCUMENT.InitialID AS NVARCHAR(2000)) ""Destination File ID"",
--									CAST(TB_DEST.""Dest_PG"" AS NVARCHAR(2000)) ""Destination page"", 
									CAST(IPUB_NODE.ReferenceObjectKey AS NVARCHAR(2000)) ""Source ReferenceObjectKey"",
--									CAST(IPUB_NODE.ReferenceObjectKey AS NVARCHAR(2000)) ""Dest ReferenceObjectKey"",
									CAST(LM_ANNOTATION.Annotation_Key AS NVARCHAR(2000)) ""Hyperlink/Bookmark Key"",
									CAST(LM_ANNOTATIONGROUP.AnnotationGroup_Name AS NVARCHAR(2000)) ""Status"" 
								FROM IPUB_PUBLICATION 
									INNER JOIN IPUB_VOLUME ON IPUB_PUBLICATION.PublicationKey = IPUB_VOLUME.PublicationKey 
									INNER JOIN IPUB_NODE ON IPUB_VOLUME.VolumeKey = IPUB_NODE.VolumeKey 
									INNER JOIN 
									(
										SELECT 
											CAST(IPUB_DOCUMENT.DocumentKey AS NVARCHAR(2000)) ""DocumentKey"",
											CAST(VELVOVO_DMSVERSION.DmsVersionKey AS NVARCHAR(2000)) ""DmsVersionKey"" 
										FROM IPUB_DOCUMENT 
											INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_DOCUMENT.DmsRenditionKey 
											INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
											INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey AND  IPUB_DOCUMENT.IsDeleted = 0  
										UNION 
										SELECT 
											CAST(IPUB_COVERPAGE.CoverPageKey AS NVARCHAR(2000)) ""DocumentKey"",
											CAST(VELVOVO_DMSVERSION.DmsVersionKey AS NVARCHAR(2000)) ""DmsVersionKey"" 
										FROM IPUB_COVERPAGE 
											INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_COVERPAGE.DmsRenditionKey 
											INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
											INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey AND (CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 1 OR CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 8) AND CAST(IPUB_COVERPAGE.IsDeleted AS numeric(1,0)) = 0 
									) tb_Document ON IPUB_NODE.REFERENCEOBJECTKEY = tb_Document.""DocumentKey""  
									INNER JOIN VELVOVO_DMSVERSION ON tb_Document.""DmsVersionKey"" = VELVOVO_DMSVERSION.DmsVersionKey 
									INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
									INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
									INNER JOIN LM_ANNOTATION ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_ANNOTATION.Document_Key 									
									LEFT OUTER JOIN LM_LEAFRELATION ON IPUB_NODE.NodeKey = LM_LEAFRELATION.SourceLeafKey 
									LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP ON LM_ANNOTATION.Annotation_Key = LM_ANNOTATIONRELATIONSHIP.Annotation_Key 
									LEFT OUTER JOIN LM_ANNOTATIONGROUP ON LM_ANNOTATIONRELATIONSHIP.AnnotationGroup_Key = LM_ANNOTATIONGROUP.AnnotationGroup_Key 
								WHERE 
									IPUB_PUBLICATION.IsDeleted = '0' 
									AND IPUB_VOLUME.IsDeleted = '0'
									AND IPUB_NODE.IsDeleted = '0' 
									AND LM_ANNOTATION.Deleted = '0' 
									AND ((LM_LEAFRELATION.PRODUCTKEY = 2 AND LM_LEAFRELATION.TYPE = 3 AND LM_ANNOTATION.Annotation_key = LM_LEAFRELATION.LinkKey)
										OR
										(LM_ANNOTATIONRELATIONSHIP.Annotation_Key IS NULL)) 
									{0} {1} {2} {3} {4}";
            }
            else if ( dbProvider == DbProvider.OleDb)
            {
                // Same query with VARCHAR2(2000) casts for the OleDb target.
                query = @"SELECT DISTINCT 
									CAST(IPUB_PUBLICATION.PublicationName AS VARCHAR2(2000)) ""Publication"",
									CAST(IPUB_VOLUME.VolumeName AS VARCHAR2(2000)) ""Volume"",
									CAST(IPUB_NODE.NodeTitle AS VARCHAR2(2000)) ""Node"",
									CAST(VELVOVO_DMSDOCUMENT.Name AS VARCHAR2(2000)) ""Source file name"",
									CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS VARCHAR2(2000)) ""Source file path"",
									CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Source File ID"",
--									CAST(LM_ANNOTATION.Title AS VARCHAR2(2000)) ""Title"",
--									CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS VARCHAR2(2000)) ""Destination file path"",
--									CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Destination File ID"",
--									CAST(TB_DEST.""Dest_PG"" AS VARCHAR2(2000)) ""Destination page"", 
									CAST(IPUB_NODE.ReferenceObjectKey AS VARCHAR2(2000)) ""Source ReferenceObjectKey"",
--									CAST(IPUB_NODE.ReferenceObjectKey AS VARCHAR2(2000)) ""Dest ReferenceObjectKey"",
									CAST(LM_ANNOTATION.Annotation_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
									CAST(LM_ANNOTATIONGROUP.AnnotationGroup_Name AS VARCHAR2(2000)) ""Status"" 
								FROM IPUB_PUBLICATION 
									INNER JOIN IPUB_VOLUME ON IPUB_PUBLICATION.PublicationKey = IPUB_VOLUME.PublicationKey 
									INNER JOIN IPUB_NODE ON IPUB_VOLUME.VolumeKey = IPUB_NODE.VolumeKey 
									INNER JOIN 
									(
										SELECT 
											CAST(IPUB_DOCUMENT.DocumentKey AS VARCHAR2(2000)) ""DocumentKey"",
											CAST(VELVOVO_DMSVERSION.DmsVersionKey AS VARCHAR2(2000)) ""DmsVersionKey"" 
										FROM IPUB_DOCUMENT 
											INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_DOCUMENT.DmsRenditionKey 
											INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
											INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey AND  IPUB_DOCUMENT.IsDeleted = 0  
										UNION 
										SELECT 
											CAST(IPUB_COVERPAGE.CoverPageKey AS VARCHAR2(2000)) ""DocumentKey"",
											CAST(VELVOVO_DMSVERSION.DmsVersionKey AS VARCHAR2(2000)) ""DmsVersionKey"" 
										FROM IPUB_COVERPAGE 
											INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_COVERPAGE.DmsRenditionKey 
											INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
											INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey AND (CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 1 OR CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 8) AND CAST(IPUB_COVERPAGE.IsDeleted AS numeric(1,0)) = 0 
									) tb_Document ON IPUB_NODE.REFERENCEOBJECTKEY = tb_Document.""DocumentKey""  
									INNER JOIN VELVOVO_DMSVERSION ON tb_Document.""DmsVersionKey"" = VELVOVO_DMSVERSION.DmsVersionKey 
									INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
									INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
									INNER JOIN LM_ANNOTATION ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_ANNOTATION.Document_Key 									
									LEFT OUTER JOIN LM_LEAFRELATION ON IPUB_NODE.NodeKey = LM_LEAFRELATION.SourceLeafKey 
									LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP ON LM_ANNOTATION.Annotation_Key = LM_ANNOTATIONRELATIONSHIP.Annotation_Key 
									LEFT OUTER JOIN LM_ANNOTATIONGROUP ON LM_ANNOTATIONRELATIONSHIP.AnnotationGroup_Key = LM_ANNOTATIONGROUP.AnnotationGroup_Key 
								WHERE 
									IPUB_PUBLICATION.IsDeleted = '0' 
									AND IPUB_VOLUME.IsDeleted = '0'
									AND IPUB_NODE.IsDeleted = '0' 
									AND LM_ANNOTATION.Deleted = '0' 
									AND ((LM_LEAFRELATION.PRODUCTKEY = 2 AND LM_LEAFRELATION.TYPE = 3 AND LM_ANNOTATION.Annotation_key = LM_LEAFRELATION.LinkKey)
										OR
										(LM_ANNOTATIONRELATIONSHIP.Annotation_Key IS NULL)) 
									{0} {1} {2} {3} {4}";
            }
            else if (dbProvider == DbProvider.Npgsql)
            {
                // PostgreSQL form. Because the UNION casts both keys to character varying, the
                // joins cast them back to bigint before comparing with key columns; the other two
                // templates compare the text columns directly.
                query = @"SELECT DISTINCT 
									CAST(IPUB_PUBLICATION.PublicationName AS character varying(2000)) ""Publication"",
									CAST(IPUB_VOLUME.VolumeName AS character varying(2000)) ""Volume"",
									CAST(IPUB_NODE.NodeTitle AS character varying(2000)) ""Node"",
									CAST(VELVOVO_DMSDOCUMENT.Name AS character varying(2000)) ""Source file name"",
									CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS character varying(2000)) ""Source file path"",
									CAST(VELVOVO_DMSDOCUMENT.InitialID AS character varying(2000)) ""Source File ID"",
--									CAST(LM_ANNOTATION.Title AS character varying(2000)) ""Title"",
--									CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS character varying(2000)) ""Destination file path"",
--									CAST(VELVOVO_DMSDOCUMENT.InitialID AS character varying(2000)) ""Destination File ID"",
--									CAST(TB_DEST.""Dest_PG"" AS character varying(2000)) ""Destination page"", 
									CAST(IPUB_NODE.ReferenceObjectKey AS character varying(2000)) ""Source ReferenceObjectKey"",
--									CAST(IPUB_NODE.ReferenceObjectKey AS character varying(2000)) ""Dest ReferenceObjectKey"",
									CAST(LM_ANNOTATION.Annotation_Key AS character varying(2000)) ""Hyperlink/Bookmark Key"",
									CAST(LM_ANNOTATIONGROUP.AnnotationGroup_Name AS character varying(2000)) ""Status"" 
								FROM IPUB_PUBLICATION 
									INNER JOIN IPUB_VOLUME ON IPUB_PUBLICATION.PublicationKey = IPUB_VOLUME.PublicationKey 
									INNER JOIN IPUB_NODE ON IPUB_VOLUME.VolumeKey = IPUB_NODE.VolumeKey 
									INNER JOIN 
									(
										SELECT 
											CAST(IPUB_DOCUMENT.DocumentKey AS character varying(2000)) ""DocumentKey"",
											CAST(VELVOVO_DMSVERSION.DmsVersionKey AS character varying(2000)) ""DmsVersionKey"" 
										FROM IPUB_DOCUMENT 
											INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_DOCUMENT.DmsRenditionKey 
											INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
											INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey AND  IPUB_DOCUMENT.IsDeleted = 0  
										UNION 
										SELECT 
											CAST(IPUB_COVERPAGE.CoverPageKey AS character varying(2000)) ""DocumentKey"",
											CAST(VELVOVO_DMSVERSION.DmsVersionKey AS character varying(2000)) ""DmsVersionKey"" 
										FROM IPUB_COVERPAGE 
											INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_COVERPAGE.DmsRenditionKey 
											INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
											INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey AND (CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 1 OR CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 8) AND CAST(IPUB_COVERPAGE.IsDeleted AS numeric(1,0)) = 0 
									) tb_Document ON IPUB_NODE.REFERENCEOBJECTKEY = CAST(tb_Document.""DocumentKey"" as bigint) 
									INNER JOIN VELVOVO_DMSVERSION ON CAST(tb_Document.""DmsVersionKey"" as bigint) = VELVOVO_DMSVERSION.DmsVersionKey 
									INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
									INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
									INNER JOIN LM_ANNOTATION ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_ANNOTATION.Document_Key 									
									LEFT OUTER JOIN LM_LEAFRELATION ON IPUB_NODE.NodeKey = LM_LEAFRELATION.SourceLeafKey 
									LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP ON LM_ANNOTATION.Annotation_Key = LM_ANNOTATIONRELATIONSHIP.Annotation_Key 
									LEFT OUTER JOIN LM_ANNOTATIONGROUP ON LM_ANNOTATIONRELATIONSHIP.AnnotationGroup_Key = LM_ANNOTATIONGROUP.AnnotationGroup_Key 
								WHERE 
									IPUB_PUBLICATION.IsDeleted = '0' 
									AND IPUB_VOLUME.IsDeleted = '0'
									AND IPUB_NODE.IsDeleted = '0' 
									AND LM_ANNOTATION.Deleted = '0' 
									AND ((LM_LEAFRELATION.PRODUCTKEY = 2 AND LM_LEAFRELATION.TYPE = 3 AND LM_ANNOTATION.Annotation_key = LM_LEAFRELATION.LinkKey)
										OR
										(LM_ANNOTATIONRELATIONSHIP.Annotation_Key IS NULL)) 
									{0} {1} {2} {3} {4}";
            }

            DbProvider dbCheck = GetDbProvider();
            // Five entries, one per {0} to {4}; each is set below before formatting.
            string[] selected = new string[5];

            // Source Publication
            if (publicationName == "[ALL]")
                selected[0] = string.Empty;
            else
            {
                selected[0] = "AND IPUB_PUBLICATION.PublicationName = ?";
                paramList.Add(new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", publicationName));
            }
            // Source Volume
            if (volumeName == "[ALL]")
                selected[1] = string.Empty;
            else
            {
                selected[1] = "AND IPUB_VOLUME.VolumeName = ?";
                paramList.Add(new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", volumeName));
            }

            // Slot 2 is always empty, so the title argument has no effect on this query.
            selected[2] = string.Empty;

            // File
            if (file == null || file == string.Empty)
                selected[3] = string.Empty;
            else
            {
                // The substring test here runs on the DMS document name, not on a path, with the
                // same dialect-specific argument order as in the application report.
                if (dbCheck == DbProvider.OleDb)
                    selected[3] = "And INSTR(VELVOVO_DMSDOCUMENT.Name, ?) > 0";
                else if (dbCheck == DbProvider.Npgsql)
                    selected[3] = "And strpos(VELVOVO_DMSDOCUMENT.Name, ?) > 0";
                else
                    selected[3] = "And CHARINDEX(? ,VELVOVO_DMSDOCUMENT.Name) > 0";
                // The file value is bound with a size of 500 characters here, against 2000 for the
                // path match in the application report.
                paramList.Add(new DBParameter("Name", OleDbType.VarWChar, 500, "Name", file));
            }

            // startDate - endDate
            selected[4] = string.Format("AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN  {0} AND {1} ", CreateDateString(dbCheck, sourceStartDate), CreateDateString(dbCheck, sourceEndDate));

            // Create Query
            return string.Format(query, selected);
        }

        /// <summary>
        /// Returns all columns for non-deleted annotations whose document's ReferencePath matches
        /// dmsSource, or destSource when that is given, and whose group name matches submissionKey.
        /// All comparisons are upper-cased on both sides, so they ignore case. The table comes back
        /// directly, named "AnnotationReportTable".
        /// </summary>
        public System.Data.DataTable GetDataFromSourcePath(string submissionKey, string dmsSource, string destSource)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetDataFromSourcePath");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAnnotationReportForViewer"))
            {
                try
                {
                    System.Text.StringBuilder query = new System.Text.StringBuilder();
                    List<DBParameter> values = new List<DBParameter>();


                    query.AppendLine("SELECT * FROM LM_ANNOTATION an ");
                    query.AppendLine("	LEFT JOIN VELVOVO_DMSRENDITION r ON an.DOCUMENT_KEY = r.DmsRenditionKey "); ;
                    query.AppendLine("	LEFT JOIN VELVOVO_DMSVERSION v ON r.DmsVersionKey = v.DmsVersionKey ");
                    query.AppendLine("	LEFT JOIN VELVOVO_DMSDOCUMENT d ON v.DmsDocumentKey = d.DmsDocumentKey ");
                    query.AppendLine(" LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP related ON an.ANNOTATION_KEY = related.ANNOTATION_KEY ");
                    query.AppendLine(" LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON related.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY  ");

                    // The 0 is formatted into the text, so this condition adds no marker and no
                    // parameter.
                    query.AppendFormat(" WHERE  DELETED = {0} ", 0);
                    // The IN list gets one marker, or two when destSource is non-empty, e.g.
                    // destSource "" gives "in (?)" while "B.PDF" gives "in (?,?)"; the parameters
                    // added just below follow the same rule.
                    query.AppendFormat(" AND UPPER(d.ReferencePath) in (?{0}) ", (string.IsNullOrEmpty(destSource) ? string.Empty : ",?"));
                    // dmsSource is upper-cased before binding, so a null dmsSource throws
                    // NullReferenceException, which the catch wraps.
                    values.Add(new DBParameter("ReferencePath", OleDbType.VarWChar, 2000, "ReferencePath", dmsSource.ToUpper()));
                    if (!string.IsNullOrEmpty(destSource))
                        values.Add(new DBParameter("DestReferencePath", OleDbType.VarWChar, 2000, "DestReferencePath", destSource.ToUpper()));
                    // The group-name marker comes last in the text, so its parameter must be added
                    // after both path parameters.
                    query.Append(" AND  UPPER(G.ANNOTATIONGROUP_NAME) in (?)  ");
                    // submissionKey is compared against ANNOTATIONGROUP_NAME, upper-cased, with
                    // size 100; a null submissionKey throws before the query runs.
                    values.Add(new DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 100, "ANNOTATIONGROUP_NAME", submissionKey.ToUpper()));

                    //This had to include the document name to query against.
                    DBParameterObject obj = new DBParameterObject(values, "AnnotationReportTable");
                    return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetAnnotationReportForViewer", CommandType.Text, query.ToString(), QueryTableDelegateWithParamObject, obj);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDataFromSourcePath threw exception: ", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetDataFromSourcePath threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }

        }


        /// <summary>
        /// Returns all columns for non-deleted annotations whose group name matches any of the
        /// given names, ignoring case, as a table named "AnnotationReportTable". One marker and one
        /// parameter are created per name.
        /// </summary>
        public System.Data.DataTable GetAnnos(string[] groupNames)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAnnos");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAnnotationReportForViewer"))
            {
                try
                {
                    System.Text.StringBuilder query = new System.Text.StringBuilder();
                    List<DBParameter> values = new List<DBParameter>();
                    // One "?" per name, e.g. three names give "in (?,?,?)" with parameters
                    // ANNOTATIONGROUP_NAME0 to ANNOTATIONGROUP_NAME2 bound in that order; an empty
                    // array leaves the IN list empty.
                    string[] placeholders = new string[groupNames.Length];
                    for (int i = 0; i < groupNames.Length; i++)
                    {
                        placeholders[i] = "?";
                        // Each name is upper-cased to match UPPER(G.ANNOTATIONGROUP_NAME), so a
                        // null element throws NullReferenceException and a null array fails at the
                        // Length read; both are wrapped by the catch.
                        values.Add(new DBParameter("ANNOTATIONGROUP_NAME" + i, OleDbType.VarWChar, 100, "ANNOTATIONGROUP_NAME" + i, groupNames[i].ToUpper()));
                    }


                    query.AppendLine("SELECT * FROM LM_ANNOTATION an ");
                    query.AppendLine("	LEFT JOIN VELVOVO_DMSRENDITION r ON an.DOCUMENT_KEY = r.DmsRenditionKey "); ;
                    query.AppendLine("	LEFT JOIN VELVOVO_DMSVERSION v ON r.DmsVersionKey = v.DmsVersionKey ");
                    query.AppendLine("	LEFT JOIN VELVOVO_DMSDOCUMENT d ON v.DmsDocumentKey = d.DmsDocumentKey ");
                    query.AppendLine(" LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP related ON an.ANNOTATION_KEY = related.ANNOTATION_KEY ");
                    query.AppendLine(" LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON related.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY  ");

                    query.AppendFormat(" WHERE  DELETED = {0} ", 0);
                    // string.Join builds the comma list from the placeholders made in the loop
                    // above, so the markers and the bound names always agree in count and order.
                    query.AppendFormat(" AND  UPPER(G.ANNOTATIONGROUP_NAME) in ({0})  ", string.Join(",", placeholders));

                    //This had to include the document name to query against.
                    DBParameterObject obj = new DBParameterObject(values, "AnnotationReportTable");
                    return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetAnnotationReportForViewer", CommandType.Text, query.ToString(), QueryTableDelegateWithParamObject, obj);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAnnos threw exception: ", ex);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetAnnos threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }

            }

        }
        #endregion


    }
}
