/*
 * Adds and removes rows that link an annotation to an annotation group, identified by the pair
 * ANNOTATION_KEY and ANNOTATIONGROUP_KEY, on top of the DBAccess base class. Public methods open a
 * timed log scope and hand a stored procedure name and a delegate to the base
 * TrsGenericConnectCommand1Param helper. That helper calls the delegate with the command and the
 * entity, and the delegate binds both keys and executes. The Query*DataSet overrides run
 * caller-supplied text through base query helpers and return one table named
 * LmAnnotationrelationship. Failures are logged and rethrown by the delegates, then logged again
 * and replaced with a plain Exception in the public methods.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;


namespace VELTATIA.TRS.WCF.DB.Base
{
    public class AnnotationRelationshipDBAccess : DBAccess, IAnnotationRelationshipDBAccess
    {
        /// <summary>
        /// One logger per class, named after the declaring type and shared by every instance of
        /// this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name => "ANNOTATIONRELATIONSHIP";

        #region functions
        /// <summary>
        /// Binds the annotation key first and the group key second, because OleDb matches
        /// parameters by position; it returns the result of ExecuteNonQuery, not a generated key.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, LmAnnotationrelationship param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    insertCommand.Parameters.Add("ANNOTATION_KEY", OleDbType.BigInt, 0,
                        "ANNOTATION_KEY").Value = param.AnnotationKey;
                    insertCommand.Parameters.Add("ANNOTATIONGROUP_KEY", OleDbType.BigInt, 0,
                        "ANNOTATIONGROUP_KEY").Value = param.AnnotationgroupKey;
                    return insertCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", e);
                    // A bare throw keeps the original stack; the public method that started the
                    // call does the logging and wrapping.
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the same two keys in the same order as AddNewDelegate and returns the result of
        /// ExecuteNonQuery.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand deleteCommand, LmAnnotationrelationship param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    deleteCommand.Parameters.Add("ANNOTATION_KEY", OleDbType.BigInt, 0,
                       "ANNOTATION_KEY").Value = param.AnnotationKey;
                    deleteCommand.Parameters.Add("ANNOTATIONGROUP_KEY", OleDbType.BigInt, 0,
                        "ANNOTATIONGROUP_KEY").Value = param.AnnotationgroupKey;
                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", e);
                    throw;
                }
            }
        }
        #endregion
        public long? AddNew(LmAnnotationrelationship param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Both keys come from param; the value returned is whatever AddNewDelegate
                    // gets back from the PRLMANNOTRELATIONSHIPINSERT call.
                    return TrsGenericConnectCommand1Param<long?, LmAnnotationrelationship>("AddNew", CommandType.StoredProcedure, "PRLMANNOTRELATIONSHIPINSERT", AddNewDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("AddNew threw exception", e.Message);
                    // The caller gets only the CustomErrorDetail text; the original exception
                    // appears in the log but is not attached as an inner exception.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        public long? DeleteDbObject(LmAnnotationrelationship param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDbObject"))
            {
                try
                {
                    // Runs PRLMANNOTRELATIONSHIPDELETE with the delegate passed here binding the
                    // two keys from param; failures are logged under the name Delete rather than
                    // DeleteDbObject.
                    return TrsGenericConnectCommand1Param<long?, LmAnnotationrelationship>("Delete", CommandType.StoredProcedure, "PRLMANNOTRELATIONSHIPDELETE", AddNewDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("Delete threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        #region Queries

        /// <summary>
        /// Treats param0 as the complete query text, runs it unchanged and returns its result as a
        /// table named LmAnnotationrelationship inside a new DataSet.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    string queryText = Convert.ToString(param0);
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text,
                        queryText,
                        QueryTableDelegate, "LmAnnotationrelationship"));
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
        /// Query2DataSet to Query5DataSet take the query text in param0 and forward the remaining
        /// arguments in order to the base QueryFormat, together with the table name.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    ds.Tables.Add(QueryFormat("Query2DataSet", Convert.ToString(param0), "LmAnnotationrelationship", param1));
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
                    ds.Tables.Add(QueryFormat("Query3DataSet", Convert.ToString(param0), "LmAnnotationrelationship", param1, param2));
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
        public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    ds.Tables.Add(QueryFormat("Query4DataSet", Convert.ToString(param0), "LmAnnotationrelationship", param1, param2, param3));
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
        public override DataSet Query5DataSet(object param0, object param1, object param2, object param3, object param4)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query5DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    ds.Tables.Add(QueryFormat("Query5DataSet", Convert.ToString(param0), "LmAnnotationrelationship", param1, param2, param3, param4));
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
        /// Always throws, with the runtime type's full name in the message; this class changes rows
        /// only through AddNew and DeleteDbObject.
        /// </summary>
        public long? Update(LmAnnotationrelationship param)
        {
            throw new Exception("Update is not implemented at the dbaccess object(" + GetType().FullName + ")");
        }
    }
}
