/*
 * Writes and reads application history records through the DBAccess base helpers. AddNew runs the
 * stored procedure spApplicationHistoryInsert by handing AddNewDelegate to
 * TrsGenericConnectCommand1Param. The delegate binds the record's fields, executes the procedure
 * and returns the generated HistoryKey from an output parameter. Query1DataSet selects every
 * history row for one application key into a DataSet holding a single table named
 * EctdApplicationhistory. Public methods log failures and rethrow a new Exception whose message is
 * CustomErrorDetail.ErrorString.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using log4net.Config;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
	   public class ApplicationHistoryDBAccess : DBAccess, IApplicationHistoryDBAccess
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public override string Name { get { return "APPLICATIONHISTORY"; } }

		#region APPLICATIONHISTORY
		protected long? AddNewDelegate(ITrsDbCommand insertCommand, EctdApplicationhistory param)
		{
			if (Log.IsDebugEnabled) Log.Debug($"Inside {nameof(AddNewDelegate)}");
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(AddNewDelegate)))
			{
				try
				{
					// OleDb binds stored-procedure parameters by position, not by name. The output
					// HistoryKey and the Add calls below must therefore follow the procedure's
					// parameter order.
					var dbParam = insertCommand.Parameters.Add("HistoryKey", OleDbType.BigInt, 0, "HistoryKey");
					dbParam.Direction = ParameterDirection.Output;
					insertCommand.Parameters.Add("ApplicationKey", OleDbType.BigInt, 0, "ApplicationKey").Value = param.ApplicationKey;
					insertCommand.Parameters.Add("ActionCode", OleDbType.Integer, 0, "ActionCode").Value = param.ActionCode;
					insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 0x64, "UserName").Value = param.UserName;
					// The action date is taken from GetCurrentDateTime at insert time, not from
					// param.
					insertCommand.Parameters.Add("ActionDate", OleDbType.Date, 0x8, "ActionDate").Value = GetCurrentDateTime();
					insertCommand.Parameters.Add("ReasonForChange", OleDbType.VarWChar, 2500, "ReasonForChange").Value = param.ReasonForChange;
					insertCommand.Parameters.Add("StringResourceId", OleDbType.VarWChar, 400, "StringResourceId").Value = param.StringResourceId;
					insertCommand.Parameters.Add("Param0", OleDbType.VarWChar, 2000, "Param0").Value = param.Param0;
					insertCommand.Parameters.Add("Param1", OleDbType.VarWChar, 2000, "Param1").Value = param.Param1;
					insertCommand.Parameters.Add("Param2", OleDbType.VarWChar, 2000, "Param2").Value = param.Param2;
					insertCommand.Parameters.Add("Param3", OleDbType.VarWChar, 2000, "Param3").Value = param.Param3;
					insertCommand.Parameters.Add("Param4", OleDbType.VarWChar, 2000, "Param4").Value = param.Param4;
					insertCommand.Parameters.Add("Param5", OleDbType.VarWChar, 2000, "Param5").Value = param.Param5;
					insertCommand.ExecuteNonQuery();
					// The output parameter is read only after ExecuteNonQuery, because that is
					// when the provider fills in its Value.
					return (long?)dbParam.Value;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error($"{nameof(AddNewDelegate)} threw exception: ", ex);
					throw;
				}
			}
		}

		public long? AddNew(EctdApplicationhistory param)
		{
			if (Log.IsDebugEnabled) Log.Debug($"Inside {nameof(AddNew)}");
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(AddNew)))
			{
				try
				{
					// The base helper supplies the command and passes it, together with param, to
					// AddNewDelegate.
					return TrsGenericConnectCommand1Param(nameof(AddNew), CommandType.StoredProcedure, "spApplicationHistoryInsert", AddNewDelegate, param);
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(AddNew)} threw exception: ", e);
					CustomErrorDetail ce = new CustomErrorDetail($"{nameof(AddNew)} threw exception", e.Message);
					// Callers receive only the ErrorString text. The original exception is logged
					// above but is not attached as an inner exception.
					throw new Exception(ce.ErrorString);
				}
			}
		}

		public override DataSet Query1DataSet(object param0)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(Query1DataSet)))
			{
				try
				{
					DataSet dataSet = new DataSet();
					// Convert.ToInt64 makes the inlined key a number. A param0 that cannot be
					// converted throws here and ends in the catch below. Each row also carries
					// applicationkey a second time under the alias SubjectKey.
					string sql = string.Format($"select applicationkey as SubjectKey, ectd_applicationhistory.* from ectd_applicationhistory where applicationkey = {Convert.ToInt64(param0)}");
					dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>(nameof(Query1DataSet), CommandType.Text, sql, QueryTableDelegate, "EctdApplicationhistory"));
					return dataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(Query1DataSet)} threw exception", ex);
					CustomErrorDetail ce = new CustomErrorDetail($"{nameof(Query1DataSet)} threw exception", ex.Message);
					throw new Exception(ce.ErrorString);
				}
			}
		}
		#endregion
	}
}
