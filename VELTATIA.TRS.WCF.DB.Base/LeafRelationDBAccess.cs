/*
 * Provides data access for leaf-relation rows, which link a source leaf to a target leaf through a
 * link key, a relation type and a product. Each public method builds SQL text or names a stored
 * procedure, then hands it to the inherited TrsGenericConnectCommand1Param helper along with a
 * protected delegate method and that delegate's argument. The delegate receives the command, binds
 * parameters in the order the placeholders appear, and then executes the command or passes it to
 * the inherited QueryTableDelegate. Both layers log failures and rethrow, and the public layer
 * replaces the exception with a plain Exception carrying a CustomErrorDetail string.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Text;

namespace VELTATIA.TRS.WCF.DB.Base
{
	/// <summary>
	/// Relation type 1 rows are joined to hyperlink tables and other types to bookmark tables
	/// throughout, so type decides which link table a relation belongs to.
	/// </summary>
	public class LeafRelationDBAccess :
		DBAccess, ILeafRelationDBAccess
	{
		/// <summary>
		/// One logger per class, shared by every method, including the timers created through
		/// LogTimerFactory.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Repository implementation
		/// <summary>
		/// Fixed repository name returned to callers of the base repository contract.
		/// </summary>
		public override string Name
		{
			get { return "LEAFRELATION"; }
		}
		#endregion

		#region Table specific delegate methonds
		/// <summary>
		/// Binds the insert procedure's arguments and returns the new relation key, which the
		/// procedure writes into an output parameter.
		/// </summary>
		protected long? AddNewDelegate(ITrsDbCommand cmd, Common.Data.Domain.LmLeafrelation param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
			{
				try
				{
					// The output key parameter is added first, so it occupies the first position
					// in the call, ahead of the five input columns.
					IDbDataParameter parLeafRelationKey = cmd.Parameters.Add("LeafRelationKey", OleDbType.BigInt, 0, "LeafRelationKey");
					parLeafRelationKey.Direction = ParameterDirection.Output;
					cmd.Parameters.Add("ProductKey", OleDbType.BigInt, 0, "ProductKey").Value = param.ProductKey;
					cmd.Parameters.Add("Type", OleDbType.BigInt, 0, "Type").Value = param.Type;
					cmd.Parameters.Add("LinkKey", OleDbType.BigInt, 0, "LinkKey").Value = param.LinkKey;
					cmd.Parameters.Add("SourceLeafKey", OleDbType.BigInt, 0, "SourceLeafKey").Value = param.SourceLeafKey;
					cmd.Parameters.Add("TargetLeafKey", OleDbType.BigInt, 0, "TargetLeafKey").Value = param.TargetLeafKey;

					// After execution the output parameter holds the key, so the read below must
					// come after this call.
					cmd.ExecuteNonQuery();

					// The result is the output parameter's value cast to long?, not the
					// affected-row count.
					return (long?)parLeafRelationKey.Value;
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", e);
					throw;
				}
			}
		}//AddNewDelegate

		/// <summary>
		/// Binds the five data columns for the update procedure, with no LeafRelationKey parameter,
		/// and returns the affected-row count widened to long?.
		/// </summary>
		protected long? UpdateDelegate(ITrsDbCommand cmd, Common.Data.Domain.LmLeafrelation param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
			{
				try
				{
					cmd.Parameters.Add("ProductKey", OleDbType.BigInt, 0, "ProductKey").Value = param.ProductKey;
					cmd.Parameters.Add("Type", OleDbType.BigInt, 0, "Type").Value = param.Type;
					cmd.Parameters.Add("LinkKey", OleDbType.BigInt, 0, "LinkKey").Value = param.LinkKey;
					cmd.Parameters.Add("SourceLeafKey", OleDbType.BigInt, 0, "SourceLeafKey").Value = param.SourceLeafKey;
					cmd.Parameters.Add("TargetLeafKey", OleDbType.BigInt, 0, "TargetLeafKey").Value = param.TargetLeafKey;

					return cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", e);
					throw;
				}
			}
		}//UpdateDelegate

		/// <summary>
		/// Binds a single relation key for the text DELETE in Delete and returns the number of rows
		/// removed; 0 means no row had that key.
		/// </summary>
		protected long? DeleteDelegate(ITrsDbCommand cmd, long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
			{
				try
				{
					cmd.Parameters.Add("LeafRelationKey", OleDbType.BigInt, 0, "LeafRelationKey").Value = param;

					return cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", e);
					throw;
				}
			}
		}//DeleteDelegate

		/// <summary>
		/// Declared with new, so it hides any inherited member of the same name rather than
		/// overriding it. Deletion is by type, link key and source leaf, so one call can remove
		/// several relations.
		/// </summary>
		protected new long DeleteObjectDelegate(ITrsDbCommand cmd, Common.Data.Domain.LmLeafrelation param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteObjectDelegate"))
			{
				try
				{
					cmd.Parameters.Add("Type", OleDbType.BigInt, 0, "Type").Value = param.Type;
					cmd.Parameters.Add("LinkKey", OleDbType.BigInt, 0, "LinkKey").Value = param.LinkKey;
					cmd.Parameters.Add("SourceLeafKey", OleDbType.BigInt, 0, "SourceLeafKey").Value = param.SourceLeafKey;

					return cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("DeleteObjectDelegate threw exception: ", e);
					throw;
				}
			}
		}//DeleteObjectDelegate

		/// <summary>
		/// Runs the key lookup and maps at most one row into a domain object; it returns null when
		/// the reader yields no rows.
		/// </summary>
		protected Common.Data.Domain.LmLeafrelation FindDelegate(ITrsDbCommand cmd, long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
			{
				try
				{
					cmd.Parameters.Add("LeafRelationKey", OleDbType.BigInt, 0, "LeafRelationKey").Value = param;

					Common.Data.Domain.LmLeafrelation result = null;

					using (IDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							// Nullable columns map DBNull to null, except Type, which maps DBNull
							// to 0. LeafRelationKey, LinkKey and SourceLeafKey are parsed without
							// a null check, so a DBNull there throws.
							result = new Common.Data.Domain.LmLeafrelation
							{
								LeafRelationKey = long.Parse(dr["LeafRelationKey"].ToString()),
								ProductKey = dr["ProductKey"] == DBNull.Value ? null : (int?)int.Parse(dr["ProductKey"].ToString()),
								Type = dr["Type"] == DBNull.Value ? 0 : int.Parse(dr["Type"].ToString()),
								LinkKey = long.Parse(dr["LinkKey"].ToString()),
								SourceLeafKey = long.Parse(dr["SourceLeafKey"].ToString()),
								TargetLeafKey = dr["TargetLeafKey"] == DBNull.Value ? null : (long?)long.Parse(dr["TargetLeafKey"].ToString())
							};
							// Only the first row is used; any further rows are ignored.
							break;
						}//while

					}//using dr

					return result;
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", e);
					throw;
				}
			}
		}//FindDelegate

		/// <summary>
		/// Binds every element of param as a BigInt named Param0, Param1 and so on, in array order.
		/// For example, Query3DataSet passes three values, which fill the three ? placeholders left
		/// to right.
		/// </summary>
		protected DataTable QueryBigIntParamsDelegate(ITrsDbCommand cmd, object[] param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "QueryBigIntParamsDelegate"))
			{
				try
				{
					for (int i = 0; i < param.Length; i++)
					{
						string parName = string.Format("Param{0}", i);
						cmd.Parameters.Add(parName, OleDbType.BigInt, 0, parName).Value = param[i];
					}//for

					// The result table is named tbLeafRelation, the same name every query here
					// uses for its table.
					return QueryTableDelegate(cmd, "tbLeafRelation");
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("QueryBigIntParamsDelegate threw exception: ", e);
					throw;
				}
			}
		}//QueryBigIntParamsDelegate

		/// <summary>
		/// Binds product name, type and link key for the three-placeholder product queries and
		/// wraps the resulting table in a data set.
		/// </summary>
		protected DataSet Query3ParamDelegate(ITrsDbCommand cmd, object[] param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query3ParamDelegate"))
			{
				try
				{
					// The product name is formatted and upper-cased to match UPPER(P.ProductName)
					// in the SQL. A null name formats as an empty string instead of throwing.
					cmd.Parameters.Add("ProductName", OleDbType.VarWChar, 200, "ProductName").Value = string.Format("{0}", param[0]).ToUpper();
					cmd.Parameters.Add("Type", OleDbType.BigInt, 0, "Type").Value = param[1];
					cmd.Parameters.Add("LinkKey", OleDbType.BigInt, 0, "LinkKey").Value = param[2];

					DataSet ds = new DataSet("dsLeafRelation");
					DataTable dt = QueryTableDelegate(cmd, "tbLeafRelation");
					ds.Tables.Add(dt);

					return ds;
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("Query3ParamDelegate threw exception: ", e);
					throw;
				}
			}
		}//Query3ParamDelegate

		/// <summary>
		/// Same as Query3ParamDelegate plus a fourth placeholder for the source leaf key.
		/// </summary>
		protected DataSet Query4ParamDelegate(ITrsDbCommand cmd, object[] param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query4ParamDelegate"))
			{
				try
				{
					cmd.Parameters.Add("ProductName", OleDbType.VarWChar, 200, "ProductName").Value = string.Format("{0}", param[0]).ToUpper();
					cmd.Parameters.Add("Type", OleDbType.BigInt, 0, "Type").Value = param[1];
					cmd.Parameters.Add("LinkKey", OleDbType.BigInt, 0, "LinkKey").Value = param[2];
					cmd.Parameters.Add("SourceLeafKey", OleDbType.BigInt, 0, "SourceLeafKey").Value = param[3];

					DataSet ds = new DataSet("dsLeafRelation");
					DataTable dt = QueryTableDelegate(cmd, "tbLeafRelation");
					ds.Tables.Add(dt);

					return ds;
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("Query4ParamDelegate threw exception: ", e);
					throw;
				}
			}
		}//Query4ParamDelegate

		/// <summary>
		/// Expects five elements. Elements 0 to 3 fill the four placeholders, and element 4 is the
		/// flag Query4DataSet computed when it chose which SQL to build.
		/// </summary>
		protected DataSet Query4DataSetDelegate(ITrsDbCommand cmd, object[] param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSetDelegate"))
			{
				try
				{
					// Unlike the other product delegates, this one binds the product name as
					// given, without upper-casing, to match the case-sensitive comparison in
					// Query4DataSet's SQL.
					cmd.Parameters.Add("ProductName", OleDbType.VarWChar, 200, "ProductName").Value = param[0];
					cmd.Parameters.Add("Type", OleDbType.BigInt, 0, "Type").Value = param[1];
					cmd.Parameters.Add("LinkKey", OleDbType.BigInt, 0, "LinkKey").Value = param[2];

					// Either branch binds param[3] in the fourth position, and only the parameter
					// name differs. The true branch pairs with the SQL that ends in L2.LeafNodeKey
					// = ?, the false branch with R.SourceLeafKey = ?.
					if (Convert.ToBoolean(param[4]))
					{
						cmd.Parameters.Add("LeafNodeKey", OleDbType.BigInt, 0, "LeafNodeKey").Value = param[3];
					}//if
					else
					{
						cmd.Parameters.Add("SourceLeafKey", OleDbType.BigInt, 0, "SourceLeafKey").Value = param[3];
					}//else

					DataSet ds = new DataSet("dsLeafRelation");
					DataTable dt = QueryTableDelegate(cmd, "tbLeafRelation");
					ds.Tables.Add(dt);

					return ds;
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("Query4DataSetDelegate threw exception: ", e);
					throw;
				}
			}
		}//Query4DataSetDelegate

		/// <summary>
		/// Binds the six placeholders of Query3ArrayList's UNION and flattens the first column of
		/// the result into a list of longs.
		/// </summary>
		protected ArrayList Query3ArrayListDelegate(ITrsDbCommand cmd, object[] param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query3ArrayListDelegate"))
			{
				try
				{
					cmd.Parameters.Add("ProductName", OleDbType.VarWChar, 200, "ProductName").Value = param[0];
					cmd.Parameters.Add("TargetLeafKey", OleDbType.BigInt, 0, "TargetLeafKey").Value = param[1];
					cmd.Parameters.Add("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME").Value = param[2];
					// The second half of the UNION has its own three placeholders, so product name
					// and target leaf are bound again, and param[2] is reused as the bookmark
					// group name.
					cmd.Parameters.Add("ProductName", OleDbType.VarWChar, 200, "ProductName").Value = param[0];
					cmd.Parameters.Add("TargetLeafKey", OleDbType.BigInt, 0, "TargetLeafKey").Value = param[1];
					cmd.Parameters.Add("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME").Value = param[2];

					DataTable dt = QueryTableDelegate(cmd, "tbLeafRelation");
					ArrayList result = new ArrayList();
					// Column 0 is SourceLeafKey in both halves of the UNION. The null-conditional
					// makes a null table yield a null sequence instead of throwing.
					IEnumerable<long> srcLeafKeys = dt?.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0]));
					// When nothing matched, the list is returned empty rather than null.
					if (srcLeafKeys != null && srcLeafKeys.Any())
					{
						result.AddRange(srcLeafKeys.ToList());
					}
					return result;
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("Query3ArrayListDelegate threw exception: ", e);
					throw;
				}
			}
		}//Query3ArrayListDelegate

		/// <summary>
		/// Binds product, type and link for the COUNT query and returns the scalar as an int.
		/// </summary>
		protected int Query3Int32Delegate(ITrsDbCommand cmd, object[] param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query3Int32Delegate"))
			{
				try
				{
					cmd.Parameters.Add("ProductName", OleDbType.VarWChar, 200, "ProductName").Value = string.Format("{0}", param[0]).ToUpper();
					cmd.Parameters.Add("Type", OleDbType.BigInt, 0, "Type").Value = param[1];
					cmd.Parameters.Add("LinkKey", OleDbType.BigInt, 0, "LinkKey").Value = param[2];

					object val = cmd.ExecuteScalar();
					// A null scalar becomes 0, so the parse below yields 0 rather than throwing.
					val = val ?? 0;

					// The scalar is parsed from its string form, so a count above int.MaxValue
					// would throw here.
					return int.Parse(val.ToString());
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("Query3Int32Delegate threw exception: ", e);
					throw;
				}
			}
		}//Query3Int32Delegate
		#endregion

		#region ILeafRelationDBAccess Members
		/// <summary>
		/// Inserts a relation through the insert procedure and returns the generated key from
		/// AddNewDelegate.
		/// </summary>
		public long? AddNew(Common.Data.Domain.LmLeafrelation param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
			using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
			{
				try
				{
					return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure, "prLMLeafRelationInsert",
														  AddNewDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("AddNew threw exception", ex.Message);
					// The rethrown Exception carries only CustomErrorDetail's string built from
					// the message, so the original exception type and stack are not passed on. The
					// error is logged both here and in the delegate.
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Deletes one relation by its primary key using a parameterised text command.
		/// </summary>
		public long? Delete(long param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
			{
				try
				{
					string sql = "delete from LM_LEAFRELATION where LeafRelationKey = ?";

					return TrsGenericConnectCommand1Param("Delete", CommandType.Text, sql,
														  DeleteDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Delete threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Reads the deletion criteria from a dictionary and calls the delete procedure through
		/// DeleteObjectDelegate.
		/// </summary>
		public override long DeleteObject(IDictionary<string, object> param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside DeleteObject");
			using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteObject"))
			{
				try
				{
					// The casts unbox exactly: Type must be a boxed int and both keys boxed longs.
					// A boxed long under Type, or a missing key, throws, and the error is wrapped
					// below.
					Common.Data.Domain.LmLeafrelation data =
						new Common.Data.Domain.LmLeafrelation
						{
							Type = (int)param["Type"],
							LinkKey = (long)param["LinkKey"],
							SourceLeafKey = (long)param["SourceLeafKey"]
						};

					return TrsGenericConnectCommand1Param("DeleteObject", CommandType.StoredProcedure, "prLMLeafRelationDelete",
														  DeleteObjectDelegate, data);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("DeleteObject threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("DeleteObject threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Updates a relation through the update procedure and returns the affected-row count.
		/// </summary>
		public long? Update(Common.Data.Domain.LmLeafrelation param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Update");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
			{
				try
				{
					return TrsGenericConnectCommand1Param("Update", CommandType.StoredProcedure, "prLMLeafRelationUpdate",
														  UpdateDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Update threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Loads one relation by key; the result is null when no row has that key.
		/// </summary>
		public Common.Data.Domain.LmLeafrelation Find(long param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Find");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
			{
				try
				{
					string sql = "select * from LM_LEAFRELATION where LeafRelationKey = ?";

					return TrsGenericConnectCommand1Param("Find", CommandType.Text, sql,
														  FindDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Find threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}
		#endregion

		#region IDBAccess Members

		/// <summary>
		/// Returns, for one document key, every live type-1 relation whose link is a hyperlink in
		/// that document, as LinkKey and TargetLeafKey pairs.
		/// </summary>
		public override DataSet Query1DataSet(object param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSet");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
			{
				try
				{
					DataSet ds = new DataSet("dsLeafRelation");
					//Query actually is querying 'ALL links' data for leaf links only, but not for bookmark links
					string sql = "SELECT LR.LinkKey, LR.TargetLeafKey FROM LM_LEAFRELATION LR JOIN LM_HYPERLINK HL ON LR.LinkKey = HL.hyperlink_key " +
								 "WHERE HL.deleted = 0 AND LR.Type = 1 AND HL.document_key = ?";
					// The single argument is wrapped in an array so QueryBigIntParamsDelegate can
					// bind it as Param0 for the one placeholder.
					object[] par = new object[] { param };

					DataTable dt = TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, sql,
																  QueryBigIntParamsDelegate, par);

					ds.Tables.Add(dt);
					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Bookmark counterpart of Query1DataSet: relations of any type other than 1 whose link is
		/// a non-deleted bookmark in the given document.
		/// </summary>
		public DataSet Query(long sourceDocKey)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query"))
			{
				try
				{
					DataSet ds = new DataSet("dsLeafRelation");
					//Query actually is querying 'ALL bookmark' data for bookmark links only, but not for leaf/virtual links
					string sql = "SELECT LR.LinkKey, LR.TargetLeafKey FROM LM_LEAFRELATION LR JOIN LM_BOOKMARK BK ON LR.LinkKey = BK.bookmark_key " +
								 string.Format("WHERE BK.deleted = 0 AND LR.Type != 1 AND BK.document_key = {0}", sourceDocKey);


					// The document key is already formatted into the SQL, so no parameters are
					// bound. QueryTableDelegate receives only the result table name.
					DataTable dt = TrsGenericConnectCommand1Param("Query", CommandType.Text, sql,
																  QueryTableDelegate, "tbLeafRelation");

					ds.Tables.Add(dt);
					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Query threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Like Query1DataSet, but narrowed to one source leaf. Both keys are formatted into the
		/// SQL text.
		/// </summary>
		public DataSet GetVirtualLinkLeafs(long sourceDocKey, long sourceLeafKey)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetVirtualLinkLeafs");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetVirtualLinkLeafs"))
			{
				try
				{
					DataSet ds = new DataSet("dsLeafRelation");
					//Query actually is querying 'ALL links' data for leaf links only, but not for bookmark links
					string sql = "SELECT LR.LinkKey, LR.TargetLeafKey FROM LM_LEAFRELATION LR JOIN LM_HYPERLINK HL ON LR.LinkKey = HL.hyperlink_key " +
								 string.Format("WHERE HL.deleted = 0 AND LR.Type = 1 AND HL.document_key = {0} AND LR.SourceLeafKey = {1}", sourceDocKey, sourceLeafKey);

					DataTable dt = TrsGenericConnectCommand1Param("GetVirtualLinkLeafs", CommandType.Text, sql,
																  QueryTableDelegate, "tbLeafRelation");

					ds.Tables.Add(dt);
					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetVirtualLinkLeafs threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("GetVirtualLinkLeafs threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Like Query, but narrowed to one source leaf, with both keys formatted into the SQL text.
		/// </summary>
		public DataSet GetBookmarkLeafs(long sourceDocKey, long sourceLeafKey)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetBookmarkLeafs");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetBookmarkLeafs"))
			{
				try
				{
					DataSet ds = new DataSet("dsLeafRelation");
					//Query actually is querying 'ALL bookmark' data for bookmark links only, but not for leaf/virtual links
					string sql = "SELECT LR.LinkKey, LR.TargetLeafKey FROM LM_LEAFRELATION LR JOIN LM_BOOKMARK BK ON LR.LinkKey = BK.bookmark_key " +
								 string.Format("WHERE BK.deleted = 0 AND LR.Type != 1 AND BK.document_key = {0} AND LR.SourceLeafKey = {1}", sourceDocKey, sourceLeafKey);

					DataTable dt = TrsGenericConnectCommand1Param("GetBookmarkLeafs", CommandType.Text, sql,
																  QueryTableDelegate, "tbLeafRelation");

					ds.Tables.Add(dt);
					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetBookmarkLeafs threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("GetBookmarkLeafs threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Returns all columns of relations matching a type and link key. Both arguments are bound
		/// positionally as BigInt.
		/// </summary>
		public override DataSet Query2DataSet(object param0, object param1)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataSet");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
			{
				try
				{
					DataSet ds = new DataSet("dsLeafRelation");
					string sql = "SELECT * FROM LM_LeafRelation WHERE Type = ? AND LinkKey = ?";
					object[] par = new object[] { param0, param1 };

					DataTable dt = TrsGenericConnectCommand1Param("Query2DataSet", CommandType.Text, sql,
																  QueryBigIntParamsDelegate, par);

					ds.Tables.Add(dt);
					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Adds the source leaf to Query2DataSet's filter. The three arguments must be in the order
		/// type, link key, source leaf.
		/// </summary>
		public override DataSet Query3DataSet(object param0, object param1, object param2)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query3DataSet");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
			{
				try
				{
					DataSet ds = new DataSet("dsLeafRelation");
					string sql = "SELECT * FROM LM_LeafRelation WHERE Type = ? AND LinkKey = ?" +
								 " AND SourceLeafKey = ?";
					object[] par = new object[] { param0, param1, param2 };

					DataTable dt = TrsGenericConnectCommand1Param("Query3DataSet", CommandType.Text, sql,
																  QueryBigIntParamsDelegate, par);

					ds.Tables.Add(dt);
					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query3DataSet threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Query3DataSet threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Returns the relations for a product, type and link. The product is matched
		/// case-insensitively because both sides are upper-cased.
		/// </summary>
		public DataSet GetTargetLeafsbyProductTypeandLink(string productName, long type, long linkKey)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetTargetLeafsbyProductTypeandLink");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetTargetLeafsbyProductTypeandLink"))
			{
				try
				{
					string sql = "SELECT R.* FROM LM_LeafRelation R, VELVOVO_Products P " +
								 "WHERE R.ProductKey = P.ProductKey AND UPPER(P.ProductName) = ? " +
								 "AND R.Type = ? AND R.LinkKey = ?";
					object[] par = new object[] { productName, type, linkKey };

					return TrsGenericConnectCommand1Param("GetTargetLeafsbyProductTypeandLink",
						CommandType.Text, sql, Query3ParamDelegate, par);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetTargetLeafsbyProductTypeandLink threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("GetTargetLeafsbyProductTypeandLink threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Same as GetTargetLeafsbyProductTypeandLink, further narrowed by source leaf key.
		/// </summary>
		public DataSet GetTargetLeafNodeKey(string productName, long type, long linkKey, long sourceLeafKey)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetTargetLeafNodeKey");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetTargetLeafNodeKey"))
			{
				try
				{
					string sql = "SELECT R.* FROM LM_LeafRelation R, VELVOVO_Products P " +
								 "WHERE R.ProductKey = P.ProductKey AND UPPER(P.ProductName) = ? " +
								 "AND R.Type = ? AND R.LinkKey = ? AND R.SourceLeafKey = ?";
					object[] par = new object[] { productName, type, linkKey, sourceLeafKey };

					return TrsGenericConnectCommand1Param("GetTargetLeafNodeKey",
						CommandType.Text, sql, Query4ParamDelegate, par);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetTargetLeafNodeKey threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("GetTargetLeafNodeKey threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Returns relations for an exact product name, type and link, filtered by a fourth key
		/// whose meaning depends on the product.
		/// </summary>
		public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query4DataSet");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSet"))
			{
				try
				{
					// rc records whether the product name matches one particular name, using
					// StringHelper.Equals with three true options. It switches both the SQL shape
					// and the parameter naming in Query4DataSetDelegate.
					bool rc = StringHelper.Equals(string.Format("{0}", param0), "eCTDXPress", true, true, true);

					StringBuilder sbSql = new StringBuilder();
					sbSql.Append("SELECT R.* FROM LM_LeafRelation R, VELVOVO_Products P");
					// For the matching product, the query also joins the leaf-node table twice.
					if (rc)
					{
						sbSql.Append(", Ectd_LeafNode L1, Ectd_LeafNode L2");
					}//if
					sbSql.Append(" WHERE R.ProductKey = P.ProductKey");
					sbSql.Append(" AND P.ProductName = ? AND R.Type = ? AND R.LinkKey = ?");
					// When rc is true, param3 is a leaf node key, and any relation whose source
					// leaf is in the same submission as that node matches. Otherwise param3 must
					// equal the source leaf key directly.
					if (rc)
					{
						sbSql.Append(" AND R.SourceLeafKey = L1.LeafNodeKey AND L1.SubmissionKey = L2.SubmissionKey");
						sbSql.Append(" AND L2.LeafNodeKey = ?");
					}//if
					else
					{
						sbSql.Append(" AND R.SourceLeafKey = ?");
					}//else

					string sql = sbSql.ToString();
					// rc is appended as a fifth element so the delegate can pick the matching
					// parameter name without repeating the string test.
					object[] par = new object[] { param0, param1, param2, param3, rc };

					return TrsGenericConnectCommand1Param("Query4DataSet",
						CommandType.Text, sql, Query4DataSetDelegate, par);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query4DataSet threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Query4DataSet threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Returns the distinct source leaf keys that point at a target leaf within a product.
		/// Hyperlink relations (type 1) are taken from the named link group and bookmark relations
		/// (type 2) from the named bookmark group, and in both the destination document key must be
		/// non-zero.
		/// </summary>
		public override ArrayList Query3ArrayList(object param0, object param1, object param2)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query3ArrayList");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query3ArrayList"))
			{
				try
				{
					// Queries below can return duplicate results when there is more than one link of same type (leaf or bookmark) between same source and target files
					// Added a union to remove the duplicates and return the results
					string sql = "SELECT R.SourceLeafKey FROM LM_LeafRelation R, LM_HyperLink H, LM_LinkRelationship LR, LM_LinkGroup LG, VELVOVO_Products P " +
								 "WHERE R.ProductKey = P.ProductKey AND UPPER(P.ProductName) = ? AND R.TargetLeafKey = ? AND " +
								 "LG.LinkGroup_Name = ? AND LG.LinkGroup_Key = LR.LinkGroup_Key " +
								 "AND R.Type = 1 " +
								 "AND LR.HyperLink_Key = R.LinkKey " +
								 "AND H.HyperLink_Key = R.LinkKey " +
								 "AND H.DestDoc_Key != 0 " +
					" UNION " +
					"SELECT R.SourceLeafKey FROM LM_LeafRelation R, LM_Bookmark B, LM_BookmarkRelationship BR, LM_Bookmarkgroup BG, VELVOVO_Products P " +
						"WHERE R.ProductKey = P.ProductKey AND UPPER(P.ProductName) = ? AND R.TargetLeafKey = ? AND " +
						"BG.BookmarkGroup_Name = ? AND BG.BookmarkGroup_Key = BR.BookmarkGroup_Key " +
						"AND R.Type = 2 " +
						"AND BR.Bookmark_Key = R.LinkKey " +
						"AND B.Bookmark_Key = R.LinkKey " +
						"AND B.DestDoc_Key != 0";

					// The product name is upper-cased here, before binding, because
					// Query3ArrayListDelegate binds param[0] unchanged. The as-cast gives null for
					// a non-string argument.
					string productName = param0 as string;
					productName = productName.ToUpper();
					object[] par = new object[] { productName, param1, param2 };

					return TrsGenericConnectCommand1Param("Query3ArrayList",
						CommandType.Text, sql, Query3ArrayListDelegate, par);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query3ArrayList threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Query3ArrayList threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}

		/// <summary>
		/// Counts the relations for a product, type and link. The result is 0 when none match.
		/// </summary>
		public override int Query3Int32(object param0, object param1, object param2)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query3Int32");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query3Int32"))
			{
				try
				{
					string sql = "SELECT Count(R.LeafRelationKey) FROM LM_LeafRelation R, VELVOVO_Products P " +
								 "WHERE R.ProductKey = P.ProductKey AND UPPER(P.ProductName) = ? " +
								 "AND R.Type = ? AND R.LinkKey = ?";
					// The product name is passed as received, since Query3Int32Delegate
					// upper-cases it when binding.
					object[] par = new object[] { param0, param1, param2 };

					return TrsGenericConnectCommand1Param("Query3Int32",
						CommandType.Text, sql, Query3Int32Delegate, par);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query3Int32 threw exception: ", ex);

					CustomErrorDetail custErr = new CustomErrorDetail("Query3Int32 threw exception", ex.Message);
					throw new Exception(custErr.ErrorString);
				}
			}
		}
		#endregion
	}
}
