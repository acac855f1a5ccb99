/*
 * Reads and writes rows of the LM_ANNOTATIONGROUP table on top of the DBAccess base class. Each
 * public method opens a timed log scope and hands a command text or stored procedure name, plus a
 * delegate, to a base TrsGenericConnectCommand helper; that delegate binds parameters and runs the
 * command. AddNew goes through the PRLMANNOTGROUPINSERT procedure and reads a key back from an
 * output parameter, while Find, GetAnnotationGroupKey and the Query*DataSet overloads run text
 * queries. Inner delegates log and rethrow unchanged. Public methods log and replace any failure
 * with a plain Exception built from CustomErrorDetail, so callers see only that message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;


namespace VELTATIA.TRS.WCF.DB.Base
{
    public class AnnotationGroupDBAccess : DBAccess, IAnnotationGroupDBAccess
    {
        /// <summary>
        /// One logger per class, named after the declaring type and shared by all instances; the
        /// debug and error calls test the level first, so nothing is formatted when that level is
        /// off.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name => "ANNOTATIONGROUP";


        #region functions
        /// <summary>
        /// Called by the base helper with a command already prepared for the PRLMANNOTGROUPINSERT
        /// stored procedure, which AddNew supplies.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, LmAnnotationgroup param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            // The using block disposes the timer on both normal return and rethrow, so the timed
            // scope always ends.
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The output parameter is added before the name, and OleDb binds parameters by
                    // position, so this order has to match the procedure's parameter order.
                    var keyStatement = insertCommand.Parameters.Add("ANNOTATION_KEY", OleDbType.BigInt, 0,
                        "ANNOTATION_KEY");
                    keyStatement.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40,
                        "ANNOTATIONGROUP_NAME").Value =
                        param.AnnotationgroupName;

                    insertCommand.ExecuteNonQuery();
                    // An output parameter is filled only once the command has executed, so its
                    // value is read after ExecuteNonQuery; it is the key the procedure wrote.
                    return (long?) keyStatement.Value;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", e);
                    // A bare throw keeps the original stack trace; wrapping into a plain Exception
                    // happens only in the public caller.
                    throw;
                }
            }
        }


        /// <summary>
        /// Runs the command as a reader and maps the rows through ReaderToList, so a query that
        /// matches nothing comes back as null rather than as an empty list.
        /// </summary>
        protected IList<LmAnnotationgroup> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", e);
                    throw;
                }
            }
        }
        #endregion


        public long? AddNew(LmAnnotationgroup param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The base helper provides the connection and the stored procedure command,
                    // then calls AddNewDelegate with param; the key it returns is passed straight
                    // through.
                    return TrsGenericConnectCommand1Param<long?, LmAnnotationgroup>("AddNew", CommandType.StoredProcedure, "PRLMANNOTGROUPINSERT", AddNewDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("AddNew threw exception", e.Message);
                    // Only the message survives: the original exception is logged above but is not
                    // attached as an inner exception.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        public LmAnnotationgroup Find(long annotationgroupKey)
        {
            // The key is a long, so interpolation yields only digits; for example 42 gives
            // ANNOTATIONGROUP_KEY= 42.
            var queryString = $"select * from LM_ANNOTATIONGROUP where ANNOTATIONGROUP_KEY= {annotationgroupKey}";

            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    var resultList = TrsGenericConnectCommand<IList<LmAnnotationgroup>>("Query", CommandType.Text,
                        queryString, FindDelegate);
                    // ReaderToList returns null when no row matches, so both null and an empty
                    // list mean not found, and Find returns null.
                    if (resultList == null) return null;
                    if (!resultList.Any()) return null;
                    // Two or more rows for one key raise InvalidOperationException, which the
                    // catch below logs and turns into a plain Exception carrying that message.
                    if (resultList.Count != 1)
                        throw new InvalidOperationException("Find retured more than one record");
                    return resultList[0];
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("Find threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Creates the list only when the first row arrives, so a reader with no rows yields null;
        /// callers must check for null before using Count or Any.
        /// </summary>
        public IList<LmAnnotationgroup> ReaderToList(IDataReader reader)
        {
            IList<LmAnnotationgroup> objList = null;
            while (reader.Read())
            {
                if (objList == null)
                    objList = new List<LmAnnotationgroup>();
                // The key goes through ToString and long.Parse, so any numeric provider type that
                // prints as an integer is accepted; the name column is cast directly and must hold
                // a string.
                var curObject = new LmAnnotationgroup
                {
                    AnnotationgroupKey = long.Parse(reader["ANNOTATIONGROUP_KEY"].ToString()),
                    AnnotationgroupName = (string) reader["ANNOTATIONGROUP_NAME"]
                };
                objList.Add(curObject);
            }

            return objList;
        }

        #region Queries

        /// <summary>
        /// Runs the given text unchanged as a query and wraps the resulting table, named
        /// LmAnnotationgroup, in a new DataSet.
        /// </summary>
        public override DataSet Query1DataSet(object queryString)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    string queryText = Convert.ToString(queryString);
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text,
                        queryText,
                        QueryTableDelegate, "LmAnnotationgroup"));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", e);
                    var errorDetail =
                        new CustomErrorDetail("Query1DataSet threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        /// <summary>
        /// Query2DataSet to Query5DataSet differ only in how many extra arguments they forward to
        /// the base QueryFormat, together with the query text and the table name LmAnnotationgroup.
        /// </summary>
        public override DataSet Query2DataSet(object queryString, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    ds.Tables.Add(QueryFormat("Query2DataSet", Convert.ToString(queryString), "LmAnnotationgroup", param1));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception", e);
                    var errorDetail =
                        new CustomErrorDetail("Query2DataSet threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    ds.Tables.Add(QueryFormat("Query3DataSet", Convert.ToString(param0), "LmAnnotationgroup", param1, param2));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query3DataSet threw exception", e);
                    var errorDetail =
                        new CustomErrorDetail("Query3DataSet threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        public override DataSet Query4DataSet(object queryString, object param1, object param2, object param3)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    ds.Tables.Add(QueryFormat("Query", Convert.ToString(queryString), "LmAnnotationgroup", param1, param2, param3));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query4DataSet threw exception", e);
                    var errorDetail =
                        new CustomErrorDetail("Query4DataSet threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        public override DataSet Query5DataSet(object queryString, object param1, object param2, object param3, object param4)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query5DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    ds.Tables.Add(QueryFormat("Query", Convert.ToString(queryString), "LmAnnotationgroup", param1, param2, param3, param4));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query5DataSet threw exception", e);
                    var errorDetail =
                        new CustomErrorDetail("Query5DataSet threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        #endregion

        /// <summary>
        /// Looks up the key for a group name and returns it inside a DataSet holding one table
        /// named LmAnnotationGroupKey, not as a scalar value.
        /// </summary>
        public DataSet GetAnnotationGroupKey(string groupName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAnnotationGroupKey"))
            {
                try
                {
                    var ds = new DataSet();
                    var queryText = GetAnnotGroupKey;
                    // One parameter for the single placeholder in GetAnnotGroupKey; its
                    // 40-character size matches the size AddNewDelegate uses for the name.
                    var paramList = new List<DBParameter>
                    {
                        new DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40,
                            "ANNOTATIONGROUP_NAME", groupName)
                    };
                    var dbParamObject =
                        new DBParameterObject(paramList, "LmAnnotationGroupKey");
                    // QueryTableDelegateWithParamObject receives the parameter object, which
                    // carries both the parameter list and the name to give the result table.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetAnnotationGroupKey", CommandType.Text,
                        queryText, QueryTableDelegateWithParamObject, dbParamObject));
                    
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAnnotationGroupKey threw exception", e);
                    var errorDetail =
                        new CustomErrorDetail("GetAnnotationGroupKey threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        /// <summary>
        /// The ? placeholder is filled by position from the parameter list built in
        /// GetAnnotationGroupKey.
        /// </summary>
        public const string GetAnnotGroupKey = "\r\nselect \r\n\tANNOTATIONGROUP_KEY\r\nfrom \r\n\tLM_ANNOTATIONGROUP \r\nwhere \r\n\tANNOTATIONGROUP_NAME = ?\r\n";
    }
}
