/*
 * Reads and writes rows of the ectd_templatemapping table, where each row ties a template node id,
 * a DTD type and a DTD version to an element name and an optional module. Each method that reaches
 * the database builds a stored-procedure name or a parameterised SQL text. It hands that text,
 * along with a delegate, to the base helper TrsGenericConnectCommand1Param, which supplies the
 * command the delegate fills and runs. Results come back as EctdTemplatemapping lists through
 * ReaderToList, or as DataTables wrapped in DataSets. Public methods time themselves, log failures
 * and rethrow them as a plain Exception carrying only the CustomErrorDetail text, while the
 * protected delegates log and rethrow the original exception unchanged.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
	/// <summary>
	/// Typed reads go through ReaderToList, while the DataSet queries go through the base
	/// QueryTableDelegate variants.
	/// </summary>
	public class TemplateMappingDBAccess : DBAccess, ITemplateMappingDBAccess
	{
		public override string Name => "TEMPLATEMAPPING";

		/// <summary>
		/// One logger is shared by all instances and named after this class, so entries from the
		/// delegates and from the public wrappers appear under the same name.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Utility
		/// <summary>
		/// The list is created on the first row, so a reader with no rows yields null rather than
		/// an empty list, and callers must check for null. The reader is not closed or disposed
		/// here.
		/// </summary>
		private IList<EctdTemplatemapping> ReaderToList(IDataReader reader)
		{
			IList<EctdTemplatemapping> retVal = null;
			while (reader.Read())
			{
				if (retVal == null)
					retVal = new List<EctdTemplatemapping>();
				// TemplateMappingKey must be non-null, because long.Parse of a DBNull's empty text
				// throws. String columns map NULL to an empty string, and Module maps NULL to
				// null, so a stored 7 becomes 7 and a NULL becomes null.
				EctdTemplatemapping data = new EctdTemplatemapping
				{
					TemplateMappingKey = long.Parse(reader["TemplateMappingKey"].ToString()),
					TemplateNodeId = (reader["TemplateNodeID"] == DBNull.Value) ? string.Empty : reader["TemplateNodeID"].ToString(),
					ElementName = (reader["ElementName"] == DBNull.Value) ? string.Empty : reader["ElementName"].ToString(),
					DtdType = (reader["DtdType"] == DBNull.Value) ? string.Empty : reader["DtdType"].ToString(),
					DtdVersion = (reader["DtdVersion"] == DBNull.Value) ? string.Empty : reader["DtdVersion"].ToString(),
					Module = (reader["Module"] == DBNull.Value) ? (long?)null : long.Parse(reader["Module"].ToString())
				};
				retVal.Add(data);
			}
			return retVal;
		}

		/// <summary>
		/// A null id is bound as an empty string, so the query matches rows whose TemplateNodeID is
		/// an empty string and never rows where it is NULL. Execution and conversion are left to
		/// FindDelegate.
		/// </summary>
		private IList<EctdTemplatemapping> FindByTemplateNodeIdDelegate(ITrsDbCommand cmd, string templateNodeId)
		{
			cmd.Parameters.Add("TemplateNodeID", OleDbType.VarWChar, 100, "TemplateNodeID").Value = templateNodeId ?? string.Empty;
			return FindDelegate(cmd);
		}
		#endregion
		#region Database methods

		#region IRepository methods
		#region AddNew(Object param)
		/// <summary>
		/// The generated key comes back through an output parameter. It is seeded with 0 and is
		/// read only after ExecuteNonQuery has let the procedure write to it.
		/// </summary>
		protected long? AddNewDelegate(ITrsDbCommand insertCommand, EctdTemplatemapping param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
			{
				try
				{
					IDbDataParameter returnID = insertCommand.Parameters.Add("TemplateMappingKey", OleDbType.BigInt, 0, "TemplateMappingKey");
					returnID.Direction = ParameterDirection.Output;
					returnID.Value = 0;
					insertCommand.Parameters.Add("TemplateNodeID", OleDbType.VarWChar, 100, "TemplateNodeID").Value = param.TemplateNodeId;
					insertCommand.Parameters.Add("ElementName", OleDbType.VarWChar, 500, "ElementName").Value = param.ElementName;
					insertCommand.Parameters.Add("DtdType", OleDbType.VarWChar, 50, "DtdType").Value = param.DtdType;
					insertCommand.Parameters.Add("DtdVersion", OleDbType.VarWChar, 50, "DtdVersion").Value = param.DtdVersion;
					// Casting to object lets ?? fall back to DBNull.Value, so a missing module is
					// sent as SQL NULL rather than as an unset parameter.
					insertCommand.Parameters.Add("Module", OleDbType.Integer, 0, "Module").Value = (object)param.Module ?? DBNull.Value;
					insertCommand.ExecuteNonQuery();
					// The cast unboxes directly, so it succeeds only when the provider has
					// replaced the seeded value with a boxed long or with null.
					return (long?)returnID.Value;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Runs spTemplateMappingInsert through AddNewDelegate and returns the new key. On failure
		/// the rethrown Exception keeps only the message text, so the original type, stack and
		/// inner exception are not passed to callers.
		/// </summary>
		public long? AddNew(EctdTemplatemapping param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
			{
				try
				{
					return TrsGenericConnectCommand1Param(nameof(AddNew), CommandType.StoredProcedure, "spTemplateMappingInsert", AddNewDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
					CustomErrorDetail errDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
					throw new Exception(errDetail.ErrorString);
				}
			}
		}
		#endregion
		#region Find(Object param)
		public EctdTemplatemapping Find(long param)
		{
			throw new NotImplementedException();
		}
		#endregion
		#region Update(Object param)
		/// <summary>
		/// TemplateMappingKey selects the row to change and the other fields are written over it.
		/// The returned value is the row count ExecuteNonQuery reports, widened to long?.
		/// </summary>
		protected long? UpdateDelegate(ITrsDbCommand updateCommand, EctdTemplatemapping param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
			{
				try
				{
					updateCommand.Parameters.Add("TemplateMappingKey", OleDbType.BigInt, 0, "TemplateMappingKey").Value = param.TemplateMappingKey;
					updateCommand.Parameters.Add("TemplateNodeID", OleDbType.VarWChar, 100, "TemplateNodeID").Value = param.TemplateNodeId;
					updateCommand.Parameters.Add("ElementName", OleDbType.VarWChar, 500, "ElementName").Value = param.ElementName;
					updateCommand.Parameters.Add("DtdType", OleDbType.VarWChar, 50, "DtdType").Value = param.DtdType;
					updateCommand.Parameters.Add("DtdVersion", OleDbType.VarWChar, 50, "DtdVersion").Value = param.DtdVersion;
					updateCommand.Parameters.Add("Module", OleDbType.Integer, 0, "Module").Value = (object)param.Module ?? DBNull.Value;
					return updateCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Runs spTemplateMappingUpdate through UpdateDelegate and returns its row count, wrapping
		/// failures the same way as AddNew.
		/// </summary>
		public long? Update(EctdTemplatemapping param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
			{
				try
				{
					return TrsGenericConnectCommand1Param(nameof(Update), CommandType.StoredProcedure, "spTemplateMappingUpdate", UpdateDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
					CustomErrorDetail errDetail = new CustomErrorDetail("Update threw exception", ex.Message);
					throw new Exception(errDetail.ErrorString);
				}
			}
		}
		#endregion
		#region Query(Object param)
		/// <summary>
		/// Shared by the typed queries, this runs the already-parameterised command as a reader and
		/// converts it, so it returns null when nothing matched.
		/// </summary>
		protected IList<EctdTemplatemapping> FindDelegate(ITrsDbCommand cmd)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
			{
				try
				{
					return ReaderToList(cmd.ExecuteReader());
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
					throw;
				}
			}
		}
		#endregion
		#region Delete(long param)
		public long? Delete(long param)
		{
			throw new NotImplementedException();
		}
		#endregion
		#endregion
		#region ITemplateMappingDBAccess methods
		/// <summary>
		/// The single "?" is bound by FindByTemplateNodeIdDelegate. The base helper receives
		/// "Query" as the operation name, and an empty match returns null rather than an empty
		/// list.
		/// </summary>
		public IList<EctdTemplatemapping> GetTemplateMappingsByTemplateNodeId(string templateNodeId)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetTemplateMappingsByTemplateNodeId"))
			{
				try
				{
					string cmdText = "select * from ectd_templatemapping where TemplateNodeID = ?";
					return TrsGenericConnectCommand1Param("Query", CommandType.Text, cmdText, FindByTemplateNodeIdDelegate, templateNodeId);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetTemplateMappingsByTemplateNodeId threw exception: ", ex);
					CustomErrorDetail errDetail = new CustomErrorDetail("GetTemplateMappingsByTemplateNodeId threw exception", ex.Message);
					throw new Exception(errDetail.ErrorString);
				}
			}
		}
		#endregion
		#region Query(object param)
		public override DataSet Query1DataSet(object param0)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
			{
				try
				{
					// The table name is used both as the DataSet's name and as the
					// DBParameterObject's table name.
					string tableName = "ectd_templatemapping";
					DataSet datasetResult = new DataSet(tableName);
					// This formats to "select * from ectd_templatemapping where ElementName = ?".
					string sql = string.Format("select * from ectd_templatemapping where {0} = ?",
						nameof(EctdTemplatemapping.ElementName));

					// param0 is bound as given, without the null-to-empty-string conversion that
					// Query2DataSet applies.
					List<DBParameter> pList = new List<DBParameter>
					{
						new DBParameter(nameof(EctdTemplatemapping.ElementName), OleDbType.VarWChar, 500, nameof(EctdTemplatemapping.ElementName), param0)
					};
					DBParameterObject paramWrapper = new DBParameterObject(pList, tableName);

					System.Data.DataTable resultTable = TrsGenericConnectCommand1Param(nameof(Query1DataSet), CommandType.Text, sql, QueryTableDelegateWithParamObject, paramWrapper);
					datasetResult.Tables.Add(resultTable);

					return datasetResult;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", ex);
					CustomErrorDetail errDetail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
					throw new Exception(errDetail.ErrorString);
				}
			}
		}
		#endregion
		#region Query(object param0, object param1)
		public override DataSet Query2DataSet(object param0, object param1)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
			{
				try
				{
					// This formats to "... where DtdType = ? and DtdVersion = ?". OLE DB binds "?"
					// by position, so the parameter list must stay in this same order.
					string sql = String.Format("select * from ectd_templatemapping where {0} = ? and {1} = ?",
						nameof(EctdTemplatemapping.DtdType),
						nameof(EctdTemplatemapping.DtdVersion));
					// Null arguments become empty strings, and any other object is bound through
					// its ToString text.
					List<DBParameter> pList = new List<DBParameter>
					{
						new DBParameter(nameof(EctdTemplatemapping.DtdType), OleDbType.VarWChar, 50, nameof(EctdTemplatemapping.DtdType), param0?.ToString() ?? string.Empty),
						new DBParameter(nameof(EctdTemplatemapping.DtdVersion), OleDbType.VarWChar, 50, nameof(EctdTemplatemapping.DtdVersion), param1?.ToString() ?? string.Empty)
					};
					DBParameterObject paramWrapper = new DBParameterObject(pList, "ectd_templatemapping");
					System.Data.DataTable resultTable = TrsGenericConnectCommand1Param(nameof(Query2DataSet), CommandType.Text, sql, QueryTableDelegateWithParamObject, paramWrapper);
					// Unlike Query1DataSet, this DataSet is left unnamed.
					DataSet DatasetResult = new DataSet();
					DatasetResult.Tables.Add(resultTable);

					return DatasetResult;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception: ", ex);
					CustomErrorDetail errDetail = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
					throw new Exception(errDetail.ErrorString);
				}
			}
		}
		#endregion
		#region Additional methods
		//Description :GetMappedElementNameByDtdAndTemplateNodeId
		//Parameter   :dtdType, dtdVersion, templateNodeId
		//Return      :MappedElementName
		public string GetMappedElementNameByDtdAndTemplateNodeId(string dtdType, string dtdVersion, string templateNodeId)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetMappedElementNameByDtdAndTemplateNodeId"))
			{
				try
				{
					// An empty string is returned when no row matches or when the matched
					// ElementName is NULL.
					string strMappedElementName = string.Empty;
					string sql = "select ElementName from ectd_templatemapping";
					ArrayList arrOrClause = new ArrayList();
					arrOrClause.Add(String.Format("{0} = ?", nameof(EctdTemplatemapping.DtdType)));
					arrOrClause.Add(String.Format("{0} = ?", nameof(EctdTemplatemapping.DtdVersion)));
					arrOrClause.Add(String.Format("{0} = ?", "TemplateNodeID"));
					// The three clauses join into "select ElementName from ectd_templatemapping
					// where DtdType = ? and DtdVersion = ? and TemplateNodeID = ?". The parameters
					// below follow that same order for positional binding.
					sql += String.Format(" where {0}", String.Join(" and ", (string[])arrOrClause.ToArray(typeof(string))));

					// Each null argument becomes an empty string, so it matches stored empty
					// strings rather than NULL columns.
					List<DBParameter> pList = new List<DBParameter>
					{
						new DBParameter(nameof(EctdTemplatemapping.DtdType), OleDbType.VarWChar, 50, nameof(EctdTemplatemapping.DtdType), dtdType ?? string.Empty),
						new DBParameter(nameof(EctdTemplatemapping.DtdVersion), OleDbType.VarWChar, 50, nameof(EctdTemplatemapping.DtdVersion), dtdVersion ?? string.Empty),
						new DBParameter("TemplateNodeID", OleDbType.VarWChar, 100, "TemplateNodeID", templateNodeId ?? string.Empty)
					};
					DBParameterObject paramWrapper = new DBParameterObject(pList, "ectd_templatemapping");

					System.Data.DataTable resultTable = TrsGenericConnectCommand1Param(nameof(GetMappedElementNameByDtdAndTemplateNodeId), CommandType.Text, sql, QueryTableDelegateWithParamObject, paramWrapper);
					// Only the first row is read. If several rows share the same DTD type, version
					// and node id, the one returned depends on the order the database produces.
					if (resultTable != null && resultTable.Rows.Count > 0)
					{
						DataRow rowElement = resultTable.Rows[0];
						if (rowElement[nameof(EctdTemplatemapping.ElementName)] != DBNull.Value)
						{
							strMappedElementName = rowElement[nameof(EctdTemplatemapping.ElementName)].ToString();
						}
					}
					return strMappedElementName;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetMappedElementNameByDtdAndTemplateNodeId threw exception: ", ex);
					CustomErrorDetail errDetail = new CustomErrorDetail("GetMappedElementNameByDtdAndTemplateNodeId threw exception", ex.Message);
					throw new Exception(errDetail.ErrorString);
				}
			}
		}

		/// <summary>
		/// Returns the whole table unfiltered. QueryTableDelegate receives only the table name as
		/// its argument, since no parameters are bound.
		/// </summary>
		public DataSet GetAllTemplateMappings()
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllTemplateMappings"))
			{
				try
				{
					string sql = "select * from ectd_templatemapping";
					DataSet DatasetResult = new DataSet();
					DatasetResult.Tables.Add(TrsGenericConnectCommand1Param(nameof(GetAllTemplateMappings), CommandType.Text, sql, QueryTableDelegate, "ectd_templatemapping"));

					return DatasetResult;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetAllTemplateMappings threw exception: ", ex);
					CustomErrorDetail errDetail = new CustomErrorDetail("GetAllTemplateMappings threw exception", ex.Message);
					throw new Exception(errDetail.ErrorString);
				}
			}
		}
		#endregion
		#endregion
	}
}
