/*
 * Reads and writes attribute mapping rows through OLE DB commands. Each public method picks either
 * a stored procedure name or a SQL text with positional ? placeholders. It passes that text, with
 * a delegate, to an inherited TrsGenericConnectCommand helper, and the delegate binds the
 * parameters onto the command it is given and runs it. Public methods run inside a timing scope,
 * log any failure and throw a new Exception built from CustomErrorDetail. The delegates log and
 * rethrow the original exception, so the conversion happens once, in the public wrapper.
 */
using System;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using log4net.Config;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
	   /// <summary>
	   /// Stores, updates, deletes and looks up rows of velvovo_attrmapping, which map system
	   /// attributes to document-management attributes.
	   /// </summary>
	   public class AttrMappingDBAccess : DBAccess, IAttrMappingDBAccess
	{
		/// <summary>
		/// One logger shared by all methods. Each debug or error call is guarded by IsDebugEnabled
		/// or IsErrorEnabled, so messages are only formatted when that level is on.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public override string Name { get { return "ATTRMAPPING"; } }

		#region ATTRMAPPING
		/// <summary>
		/// OLE DB binds by position. The order of these Add calls must follow the parameters of
		/// spAttrMappingInsert, with the MapKey output first. Returns the new key.
		/// </summary>
		protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoAttrmapping param)
		{
			if (Log.IsDebugEnabled) Log.Debug($"Inside {nameof(AddNewDelegate)}");
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(AddNewDelegate)))
			{
				try
				{
					// The output parameter is bound with size 0 and no Value. The stored procedure
					// fills it, and the method reads it back after execution.
					var dbParam = insertCommand.Parameters.Add("MapKey", OleDbType.BigInt, 0, "MapKey");
					dbParam.Direction = ParameterDirection.Output;
					insertCommand.Parameters.Add("MapType", OleDbType.BigInt, 0, "MapType").Value = param.MapType;
					insertCommand.Parameters.Add("VELVOVOAttr", OleDbType.VarWChar, 2000, "VELVOVOAttr").Value = param.VelvovoAttr;
					insertCommand.Parameters.Add("DmsAttr", OleDbType.VarWChar, 2000, "DmsAttr").Value = param.DmsAttr;
					insertCommand.Parameters.Add("DmsAttrType", OleDbType.BigInt, 0, "DmsAttrType").Value = param.DmsAttrType;
					insertCommand.Parameters.Add("Dms", OleDbType.VarWChar, 2000, "Dms").Value = param.Dms;
					insertCommand.Parameters.Add("Volume", OleDbType.VarWChar, 2000, "Volume").Value = param.Volume;
					insertCommand.Parameters.Add("DocType", OleDbType.VarWChar, 2000, "DocType").Value = param.DocType;
					insertCommand.Parameters.Add("Inherit", OleDbType.Integer, 0, "Inherit").Value = param.Inherit;
					insertCommand.Parameters.Add("Label", OleDbType.VarWChar, 100, "Label").Value = param.Label;
					insertCommand.Parameters.Add("Showlabel", OleDbType.Integer, 0, "Showlabel").Value = param.ShowLabel;
					insertCommand.Parameters.Add("ProductKey", OleDbType.Integer, 0, "ProductKey").Value = param.ProductKey;

					// Output values are available only after the command has executed, so this
					// call must come before dbParam.Value is read.
					insertCommand.ExecuteNonQuery();
					// The boxed output value is unboxed to long?. A null reference yields null.
					return (long?)dbParam.Value;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error($"{nameof(AddNewDelegate)} threw exception: ", ex);
					// A bare throw keeps the original exception and stack for AddNew, which logs
					// it again and wraps it.
					throw;
				}
			}
		}
		// method for update
		protected long UpdateUsermappingDelegate(ITrsDbCommand updateCommand, VelvovoAttrmapping param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(UpdateUsermappingDelegate)))
			{
				try
				{
					// The Add order follows the placeholders in Update's SQL: ten SET values, then
					// MapKey and ProductKey for the WHERE clause. VelvovoAttr fills the isiattr
					// column. Binding is by position, not by name, so reordering these lines
					// without changing the SQL would write values into the wrong columns.
					updateCommand.Parameters.Add("VELVOVOAttr", OleDbType.VarWChar, 2000, "VELVOVOAttr").Value = param.VelvovoAttr;
					updateCommand.Parameters.Add("DmsAttr", OleDbType.VarWChar, 2000, "Dms").Value = param.DmsAttr;
					updateCommand.Parameters.Add("MapType", OleDbType.BigInt, 0, "MapType").Value = param.MapType;
					updateCommand.Parameters.Add("Dms", OleDbType.VarWChar, 2000, "Dms").Value = param.Dms;
					updateCommand.Parameters.Add("Volume", OleDbType.VarWChar, 2000, "Volume").Value = param.Volume;
					updateCommand.Parameters.Add("DmsAttrType", OleDbType.BigInt, 0, "DmsAttrType").Value = param.DmsAttrType;
					updateCommand.Parameters.Add("Inherit", OleDbType.BigInt, 0, "Inherit").Value = param.Inherit;
					updateCommand.Parameters.Add("DocType", OleDbType.VarWChar, 2000, "DocType").Value = param.DocType;
					updateCommand.Parameters.Add("Label", OleDbType.VarWChar, 100, "Label").Value = param.Label;
					updateCommand.Parameters.Add("Showlabel", OleDbType.Integer, 0, "Showlabel").Value = param.ShowLabel;
					// MapKey and ProductKey come last because the WHERE placeholders follow every
					// SET placeholder.
					updateCommand.Parameters.Add("MapKey", OleDbType.BigInt, 0, "MapKey").Value = param.MapKey;
					updateCommand.Parameters.Add("ProductKey", OleDbType.Integer, 0, "ProductKey").Value = param.ProductKey;
					// The affected row count from ExecuteNonQuery is widened to long.
					return updateCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error($"{nameof(UpdateUsermappingDelegate)} threw exception: ", ex);
					throw;
				}
			}
		}

		public long? AddNew(VelvovoAttrmapping param)
		{
			if (Log.IsDebugEnabled) Log.Debug($"Inside {nameof(AddNew)}");
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(AddNew)))
			{
				try
				{
					// The new key comes from the MapKey output parameter that AddNewDelegate
					// reads.
					return TrsGenericConnectCommand1Param(nameof(AddNew), CommandType.StoredProcedure, "spAttrMappingInsert", AddNewDelegate, param);
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(AddNew)} threw exception: ", e);
					// The thrown Exception carries only the composed message text. Callers that
					// catch a specific type such as OleDbException will not see it.
					CustomErrorDetail ce = new CustomErrorDetail($"{nameof(AddNew)} threw exception", e.Message);
					throw new Exception(ce.ErrorString);
				}
			}
		}

		public long? Update(VelvovoAttrmapping param)
		{
			if (Log.IsDebugEnabled) Log.Debug($"Inside {nameof(Update)}");
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(Update)))
			{
				try
				{
					// The provider only chooses between the two SQL strings below.
					DbProvider provider = this.GetDbProvider();
					string sql = string.Empty;
					// Both providers get the same statement, which differs only in whitespace.
					if (provider == DbProvider.Postgres)
					{
						sql = @"update velvovo_attrmapping set isiattr = ?,DmsAttr = ?, MapType = ?,
				            dms = ? ,volume = ?, DmsAttrType = ?, inherit = ?, doctype = ?,
                            label = ?, showlabel = ? where mapkey = ? and ProductKey = ?";
					}
					else
					{
						sql = @"update velvovo_attrmapping set isiattr = ?,DmsAttr = ?, MapType = ?,
				            dms = ?, volume = ?, DmsAttrType = ?, inherit = ?, doctype = ?,
                            label = ?,showlabel = ? where mapkey = ? and ProductKey = ?";
					}

					// The row count is 0 when no row matches both mapkey and ProductKey.
					return TrsGenericConnectCommand1Param(nameof(Update), CommandType.Text, sql, UpdateUsermappingDelegate, param);
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(Update)} threw exception: ", e);
					CustomErrorDetail ce = new CustomErrorDetail($"{nameof(Update)} threw exception", e.Message);
					throw new Exception(ce.ErrorString);
				}
			}
		}

		public long? Delete(long param)
		{
			if (Log.IsDebugEnabled) Log.Debug($"Inside {nameof(Delete)}");
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(Delete)))
			{
				try
				{
					// Returns the number of deleted rows, which is 0 when no mapping has this key.
					string sql = string.Format("delete from velvovo_attrmapping where mapkey = {0} ", param);
					// The key is formatted straight into the SQL text and no parameter is bound.
					// For example, key 42 gives "delete from velvovo_attrmapping where mapkey = 42
					// ". The int row count is then widened to long?.
					int resVal = TrsGenericConnectCommand(nameof(Delete), CommandType.Text, sql, ExecuteNoneQueryDelegate);
					return resVal;
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(Delete)} threw exception: ", e);
					CustomErrorDetail ce = new CustomErrorDetail($"{nameof(Delete)} threw exception", e.Message);
					throw new Exception(ce.ErrorString);
				}
			}
		}

		/// <summary>
		/// Returns two tables. The value mappings are inner-joined, so only values whose mapkey
		/// exists in velvovo_attrmapping are loaded.
		/// </summary>
		public DataSet GetAllAttributeMappings()
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(GetAllAttributeMappings)))
			{
				try
				{
					// The tables are added in order, so Tables[0] holds the mappings and Tables[1]
					// the value mappings.
					DataSet dataSet = new DataSet();

					string sql = "select * from velvovo_attrmapping";
					dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>(nameof(GetAllAttributeMappings), CommandType.Text, sql, QueryTableDelegate, "velvovo_attrmapping"));

					// Selecting attv.* keeps only the value mapping columns. The join is used just
					// to filter rows.
					sql = "select attv.* from velvovo_attrvaluemapping attv join velvovo_attrmapping att on attv.mapkey = att.mapkey";
					dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>(nameof(GetAllAttributeMappings), CommandType.Text, sql, QueryTableDelegate, "velvovo_attrvaluemapping"));

					return dataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(GetAllAttributeMappings)} threw exception", ex);
					CustomErrorDetail ce = new CustomErrorDetail($"{nameof(GetAllAttributeMappings)} threw exception", ex.Message);
					throw new Exception(ce.ErrorString);
				}
			}
		}

		/// <summary>
		/// Returns one table of the mappings whose Volume equals param0.
		/// </summary>
		public override DataSet Query1DataSet(object param0)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(Query1DataSet)))
			{
				try
				{
					DataSet dataSet = new DataSet();
					string sql = "select * from velvovo_attrmapping where Volume = ?";
					// Volume is bound as a parameter rather than formatted into the SQL.
					dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>(nameof(Query1DataSet), CommandType.Text, sql, Query1DataSetDelegate, Convert.ToString(param0)));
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

		protected DataTable Query1DataSetDelegate(ITrsDbCommand cmd, string volume)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(Query1DataSetDelegate)))
			{
				try
				{
					// This single parameter fills the one ? in Query1DataSet's SQL.
					cmd.Parameters.Add("Volume", OleDbType.VarWChar, 2000, "Volume").Value = volume;
					return QueryTableDelegate(cmd, "VelvovoAttrmapping");
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(Query1DataSetDelegate)} threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// values[0] and values[1] are bound as strings, and every later entry is bound as a long.
		/// At least two values are required. Because OLE DB binds by position, the array order must
		/// match the order of the placeholders.
		/// </summary>
		protected DataTable QueryByAttributesDelegate(ITrsDbCommand cmd, object[] values)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(QueryByAttributesDelegate)))
			{
				try
				{
					// Convert.ToString maps null to an empty string, so a null attribute is
					// compared as "" rather than as SQL NULL.
					cmd.Parameters.Add("VELVOVOAttr", OleDbType.VarWChar, 2000, "VELVOVOAttr").Value = Convert.ToString(values[0]);
					cmd.Parameters.Add("DmsAttr", OleDbType.VarWChar, 2000, "DmsAttr").Value = Convert.ToString(values[1]);
					for (int i = 2; i < values.Length; i++)
					{
						// Each later value goes through Convert.ToInt64. A null becomes 0, and a
						// non-numeric string throws FormatException, which the calling Query
						// method wraps. For a three-element array, this loop binds a single
						// parameter named Param2.
						cmd.Parameters.Add($"Param{i}", OleDbType.BigInt, 0, $"Param{i}").Value = Convert.ToInt64(values[i]);
					}
					return QueryTableDelegate(cmd, "VelvovoAttrmapping");
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(QueryByAttributesDelegate)} threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Returns one table of the mappings whose attribute pair and DmsAttrType all match.
		/// </summary>
		public override DataSet Query3DataSet(object param0, object param1, object param2)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(Query3DataSet)))
			{
				try
				{
					DataSet dataSet = new DataSet();
					// param0, param1 and param2 fill isiattr, DmsAttr and DmsAttrType in that
					// order.
					string sql = "select * from velvovo_attrmapping where isiattr = ? and DmsAttr = ? and DmsAttrType = ?";
					// With three values, the first two bind as strings and param2 binds as a long
					// for DmsAttrType.
					dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, object[]>(nameof(Query3DataSet), CommandType.Text, sql, QueryByAttributesDelegate, new object[] { param0, param1, param2 }));
					return dataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(Query3DataSet)} threw exception", ex);
					CustomErrorDetail ce = new CustomErrorDetail($"{nameof(Query3DataSet)} threw exception", ex.Message);
					throw new Exception(ce.ErrorString);
				}
			}
		}
		/// <summary>
		/// Returns one table of the mappings for an attribute pair, a map type and a DmsAttrType.
		/// </summary>
		public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(Query4DataSet)))
			{
				try
				{
					DataSet dataSet = new DataSet();
					// Rows with MapType 2 match whatever map type is requested.
					string sql = "select * from velvovo_attrmapping where isiattr = ? and DmsAttr = ? and ( MapType = ? or Maptype = 2 ) and DmsAttrType = ?";
					// param3 is passed before param2 because the MapType placeholder comes before
					// DmsAttrType. So param2 is the DmsAttrType and param3 is the MapType.
					dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, object[]>(nameof(Query4DataSet), CommandType.Text, sql, QueryByAttributesDelegate, new object[] { param0, param1, param3, param2 }));
					// The DataSet holds one table, even when no row matches.
					return dataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error($"{nameof(Query4DataSet)} threw exception", ex);
					CustomErrorDetail ce = new CustomErrorDetail($"{nameof(Query4DataSet)} threw exception", ex.Message);
					throw new Exception(ce.ErrorString);
				}
			}
		}
		#endregion
	}
}
