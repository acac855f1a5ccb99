/*
 * Stores and reads rows of velvovo_attrvaluemapping, each holding a ValueKey, a MapKey and two
 * text values of up to 200 characters. AddNew and Update pass a stored procedure name and a
 * protected delegate to the inherited TrsGenericConnectCommand1Param helper; the delegate binds
 * parameters to the command it is given and executes it. Delete, GetAllAttributeValueMappings and
 * the Query overrides build SQL text and pass it with a query or non-query delegate from the base
 * class. If a public method fails, it logs the exception and throws a new Exception that carries
 * only a CustomErrorDetail string built from the original message.
 */
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using System.Data.OleDb;
using System;
using System.Data;
using System.Collections.Generic;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Reads and writes velvovo_attrvaluemapping rows. Inserts and updates go through stored
    /// procedures. Reads and deletes use SQL text.
    /// </summary>
    public class AttrValueMappingDBAccess : DBAccess, IAttrValueMappingDBAccess
    {

        /// <summary>
        /// One logger for all instances, named after the declaring type that reflection finds when
        /// the type is initialised.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Identifier that this accessor reports through the overridden DBAccess member.
        /// </summary>
        public override string Name
        {
            get
            {
                return "ATTRVALUEMAPPING";
            }
        }

        /// <summary>
        /// Binds the parameters for spAttrValueMappingInsert in the order ValueKey, MapKey,
        /// DmsValue, VELVOVOValue, then runs it. The result is the new ValueKey, which the
        /// procedure writes to its output parameter. Keep this order in step with the insert
        /// procedure's parameter list.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoAttrvaluemapping param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");

            using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {

                    var _with3 = insertCommand;
                    // Output parameter, so no value is set; the handle is kept in _Parameter2
                    // because its value is read after ExecuteNonQuery.
                    IDbDataParameter _Parameter2 = _with3.Parameters.Add("ValueKey", OleDbType.BigInt, 0, "ValueKey");
                    _Parameter2.Direction = ParameterDirection.Output;

                    _with3.Parameters.Add("MapKey", OleDbType.BigInt, 0, "MapKey").Value = param.MapKey;
                    _with3.Parameters.Add("DmsValue", OleDbType.VarWChar, 200, "DmsValue").Value = param.DmsValue;
                    _with3.Parameters.Add("VELVOVOValue", OleDbType.VarWChar, 200, "VELVOVOValue").Value = param.VelvovoValue;

                    insertCommand.ExecuteNonQuery();

                    // Unboxing cast: a boxed long or a null reference works, but any other type,
                    // DBNull included, raises InvalidCastException, which the catch below logs and
                    // rethrows.
                    return (long?)_Parameter2.Value;

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace, so the public caller's catch
                    // logs the same exception a second time before wrapping it.
                    throw;			// Rethrow after logging errors       
                }
            }
        }

        /// <summary>
        /// Binds the parameters for spAttrValueMappingUpdate, where ValueKey selects the row.
        /// VELVOVOValue comes before DmsValue here, the reverse of the insert, so keep this order in
        /// step with the update procedure and not with AddNewDelegate.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoAttrvaluemapping param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateDelegate");

            using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {

                    var _with5 = updateCommand;
                    // ValueKey is an input here, where the insert uses it as output, so param must
                    // already carry the key of an existing row.
                    _with5.Parameters.Add("ValueKey", OleDbType.BigInt, 0, "ValueKey").Value = param.ValueKey;
                    _with5.Parameters.Add("VELVOVOValue", OleDbType.VarWChar, 200, "VELVOVOValue").Value = param.VelvovoValue;
                    _with5.Parameters.Add("DmsValue", OleDbType.VarWChar, 200, "DmsValue").Value = param.DmsValue;


                    // Returns the affected-row count from ExecuteNonQuery, widened to long?, and
                    // not a key.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;			// Rethrow after logging errors       
                }
            }
        }

        /// <summary>
        /// Returns the ValueKey produced by AddNewDelegate. A failure inside the delegate is logged
        /// twice, once there and once here, and then replaced by a plain Exception, so callers lose
        /// the original exception type.
        /// </summary>
        public long? AddNew(VelvovoAttrvaluemapping param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param("AddNew", System.Data.CommandType.StoredProcedure, "spAttrValueMappingInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    Objects.CustomErrorDetail lCustomErrorDetail = new Objects.CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(lCustomErrorDetail.ErrorString);
                }
            }
        }

        public VelvovoAttrvaluemapping Find(long param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns UpdateDelegate's row count. Errors are logged and rewrapped in the same way as
        /// in AddNew.
        /// </summary>
        public long? Update(VelvovoAttrvaluemapping param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");

            using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param("Update", System.Data.CommandType.StoredProcedure, "spAttrValueMappingUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);

                    Objects.CustomErrorDetail lCustomErrorDetail = new Objects.CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(lCustomErrorDetail.ErrorString);
                }
            }
        }

        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");

            using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // param is a long, so {0} formats only digits: 42 gives "delete from
                    // velvovo_attrvaluemapping where valuekey = 42".
                    string _SQLStatement = string.Format("delete from velvovo_attrvaluemapping where valuekey = {0} ", param);
                    // The type argument int is the result type of the base class's
                    // ExecuteNoneQueryDelegate; the value reaches callers as long? through the
                    // implicit widening conversion.
                    return TrsGenericConnectCommand<int>("Delete", System.Data.CommandType.Text, _SQLStatement, ExecuteNoneQueryDelegate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    Objects.CustomErrorDetail lCustomErrorDetail = new Objects.CustomErrorDetail("Delete(VelvovoAttrvaluemapping) threw exception", ex.Message);
                    throw new Exception(lCustomErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Unlike the other public methods, this one writes no debug line. The table from
        /// QueryTableDelegate, produced with the name argument VelvovoAttrvaluemapping, is the only
        /// table in the new DataSet.
        /// </summary>
        public DataSet GetAllAttributeValueMappings()
        {
            using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "GetAllAttributeValueMappings"))
            {
                try
                {                  
                    DataSet DataSet = new DataSet();
                    string SQLStatement = "select * from velvovo_attrvaluemapping";
                    DataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetAllAttributeValueMappings", System.Data.CommandType.Text, SQLStatement, QueryTableDelegate, "VelvovoAttrvaluemapping"));
                    return DataSet;
                }
                catch (Exception Exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllAttributeValueMappings threw exception", Exception);
                    Objects.CustomErrorDetail _CustomErrorDetail = new Objects.CustomErrorDetail("GetAllAttributeValueMappings threw exception", Exception.Message);
                    throw new Exception(_CustomErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// param0 must be a boxed long, because the (long) unboxing cast throws
        /// InvalidCastException for an int or a string, and the catch then rewraps that. For any
        /// provider other than Pgsql the key goes inside a Unicode string literal, so 7 gives
        /// mapkey = N'7'.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {

                    Common.Data.Interface.Enums.DbProvider _DbProvider = GetDbProvider();

                    DataSet DataSet = new DataSet();
                    string SqlStatement = string.Format("select * from velvovo_attrvaluemapping where mapkey = N'{0}'", (long)param0);
                    // For Pgsql the quoted statement is replaced by a bare number, so 7 gives
                    // mapkey = 7.
                    if (_DbProvider == Common.Data.Interface.Enums.DbProvider.Pgsql) {
                        SqlStatement = string.Format("select * from velvovo_attrvaluemapping where mapkey = {0}", (long)param0);
                    }
                    
                    DataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", System.Data.CommandType.Text, SqlStatement, QueryTableDelegate, "VelvovoAttrvaluemapping"));
                    return DataSet;
                }
                catch (Exception Exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception", Exception);
                    Objects.CustomErrorDetail _CustomErrorDetail = new Objects.CustomErrorDetail("Query1DataSet threw exception", Exception.Message);
                    throw new Exception(_CustomErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// The four conditions are joined with AND, so a row must match all of them. The parameter
        /// list fills the ? marks by position, so the Add calls must stay in the order valuekey,
        /// mapkey, isivalue, Dmsvalue.
        /// </summary>
        public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSet"))
            {
                try
                {
                    DataSet DataSet = new DataSet();

                    string SqlStatement = "select * from velvovo_attrvaluemapping where valuekey = ? and mapkey = ? and isivalue = ? and Dmsvalue = ?";
                    List<Objects.DBParameter> _Parameters = new List<Objects.DBParameter>();
                    _Parameters.Add(new Objects.DBParameter("VALUEKEY", OleDbType.BigInt, 0, "VALUEKEY", param0));
                    _Parameters.Add(new Objects.DBParameter("MAPKEY", OleDbType.BigInt, 0, "MAPKEY", param1));
                    // ISIVALUE and DMSVALUE are bound as text of up to 200 characters, the same
                    // size the insert and update use for the text columns.
                    _Parameters.Add(new Objects.DBParameter("ISIVALUE", OleDbType.VarWChar, 200, "ISIVALUE", param2));
                    _Parameters.Add(new Objects.DBParameter("DMSVALUE", OleDbType.VarWChar, 200, "DMSVALUE", param3));
                    // Bundles the parameter list with the result table name, so
                    // QueryTableDelegateWithParamObject gets both in one argument.
                    Objects.DBParameterObject _DbParameterObject = new Objects.DBParameterObject(_Parameters, "VelvovoAttrvaluemapping");
                    DataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, Objects.DBParameterObject>("Query4DataSet", System.Data.CommandType.Text, SqlStatement, QueryTableDelegateWithParamObject, _DbParameterObject));

                    return DataSet;
                }
                catch (Exception Exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataSet threw exception", Exception);
                    Objects.CustomErrorDetail _CustomErrorDetail = new Objects.CustomErrorDetail("Query4DataSet threw exception", Exception.Message);
                    throw new Exception(_CustomErrorDetail.ErrorString);
                }
            }
        }
    }

}
