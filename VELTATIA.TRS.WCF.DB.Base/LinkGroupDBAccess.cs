/*
 * Reads and writes rows of the LM_LINKGROUP table, following the same pattern as
 * LinkAttributeDBAccess. Public methods time the call and pass SQL or a procedure name, plus a
 * protected delegate, to the inherited TrsGenericConnectCommand1Param helper. They turn any
 * failure into a plain Exception whose message CustomErrorDetail builds. Inserting a group,
 * fetching it by key and looking up keys by name are supported; Update and Delete always throw.
 */
using VELTATIA.TRS.Common.Data.Domain;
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
    public class LinkGroupDBAccess : DBAccess, ILinkGroupDBAccess
    {
        /// <summary>
        /// One logger shared by every instance and named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 

        public override string Name
        {
            get { return "LINKGROUP"; }
        }

       #region TrsGenericDelegates

            /// <summary>
            /// Binds the output key parameter first and the name second, because OleDb passes
            /// stored procedure parameters by position. It then returns the key written to the
            /// output; the unboxing cast needs a boxed long or null.
            /// </summary>
            protected long? AddNewDelegate(ITrsDbCommand cmd, LmLinkgroup param)
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
                {
                    try
                    {
                        IDbDataParameter stLinkgroupKey = cmd.Parameters.Add("LINKGROUP_KEY", OleDbType.BigInt, 0, "LINKGROUP_KEY");
                        stLinkgroupKey.Direction = ParameterDirection.Output;
                        // The size of 40 matches the LINKGROUP_NAME parameter in Query1DataSet, so
                        // names are bound the same way for inserts and lookups.
                        cmd.Parameters.Add("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME").Value=param.LinkgroupName;
                        cmd.ExecuteNonQuery();
                        return (long?)stLinkgroupKey.Value;
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("AddNewDelegate threw exception: ", ex);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Maps the first row only, or returns null if there is none. A NULL name becomes "",
            /// while a NULL key would make long.Parse throw FormatException.
            /// </summary>
            protected LmLinkgroup FindDelegate(ITrsDbCommand cmd, long param)
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
                {
                    try
                    {
                        cmd.Parameters.Add("LINKGROUP_KEY", OleDbType.BigInt, 0, "LINKGROUP_KEY").Value = param;
                        LmLinkgroup rValue = null;
                        
                        using (IDataReader dataReader = cmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                rValue = new LmLinkgroup
                                {
                                    LinkgroupKey= long.Parse(dataReader ["LINKGROUP_KEY"].ToString()),
                                    LinkgroupName = (dataReader["LINKGROUP_NAME"]==DBNull.Value) ? "" : dataReader["LINKGROUP_NAME"].ToString()
                                };
                                break;
                            }
                        }
                        return rValue;
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FindDelegate threw exception: ", ex);
                        throw;
                    }
                }
            }
            
        #endregion
         
       /// <summary>
       /// Inserts a group by name through PRLMLINKGROUPINSERT and returns the key from the
       /// procedure's output parameter.
       /// </summary>
       public long? AddNew(LmLinkgroup param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, LmLinkgroup>("AddNew", CommandType.StoredProcedure, "PRLMLINKGROUPINSERT", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail customError = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

       /// <summary>
       /// Always logs an error and throws; no row is deleted here.
       /// </summary>
       public long? Delete(long param)
        {
            if (Log.IsErrorEnabled)
                Log.Error("Delete is not implemented at the dbaccess object.");
            CustomErrorDetail customError = new CustomErrorDetail("Delete is not implemented at the dbaccess object.", "");
            throw new Exception(customError.ErrorString);
        }

       /// <summary>
       /// Returns null when no group has the key, because FindDelegate returns null in that case.
       /// </summary>
       public LmLinkgroup Find(long param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Find");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    string strSqlCmd = @"select * from LM_LINKGROUP where LINKGROUP_KEY = ?";
                    return TrsGenericConnectCommand1Param<LmLinkgroup, long>("Find", CommandType.Text, strSqlCmd, FindDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail customError = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

       /// <summary>
       /// Always logs an error and throws; no row is changed here.
       /// </summary>
       public long? Update(LmLinkgroup param)
        {
            if (Log.IsErrorEnabled)
                Log.Error("Update is not implemented at the dbaccess object.");
            CustomErrorDetail customError = new CustomErrorDetail("Update is not implemented at the dbaccess object.", "");
            throw new Exception(customError.ErrorString);
        }
        
        /// <summary>
        /// Looks up group keys by name and returns them in a DataSet named dsLinkgroup with one
        /// table. The name is passed as a 40-character wide-string parameter. The table holds only
        /// LINKGROUP_KEY, with one row per matching group, so it is empty for an unknown name and
        /// has several rows if names repeat.
        /// </summary>
        public override System.Data.DataSet Query1DataSet(object param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet dsLinkgroup = new DataSet("dsLinkgroup");
                    string strSqlCmd = @"SELECT LINKGROUP_KEY FROM LM_LINKGROUP WHERE LINKGROUP_NAME = ?";
                    List<DBParameter> lstDbParameters = new List<DBParameter> { 
                        new DBParameter("LINKGROUP_NAME",OleDbType.VarWChar, 40, "LINKGROUP_NAME",param), 
                    };
                    DBParameterObject dbParameterObject = new DBParameterObject(lstDbParameters,"tbLinkgroup");
                    DataTable tbLinkgroup = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Query1DataSet", CommandType.Text, strSqlCmd, QueryTableDelegateWithParamObject, dbParameterObject);
                    dsLinkgroup.Tables.Add(tbLinkgroup);
                    return dsLinkgroup;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception: ", ex);
                    // As in the other public methods, the caller receives only a plain Exception
                    // whose message CustomErrorDetail builds from this label and the inner
                    // message.
                    CustomErrorDetail customError = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
    }
}
