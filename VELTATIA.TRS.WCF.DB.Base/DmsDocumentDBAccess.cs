/*
 * Reads and writes rows of the velvovo_dmsdocument table, and builds lookup and report queries
 * that join those documents to eCTD submission and publishing structures. Single-record work goes
 * through AddNew, Find, Update, Delete and FindDmsDocumenByContent. Each of these hands a stored
 * procedure name or SQL text, plus one of the protected delegates, to the inherited
 * TrsGenericConnectCommand or TrsGenericConnectCommand1Param helpers; the delegate binds
 * parameters, executes and shapes the result. The Query, Execute and report methods assemble SQL
 * text, varying it by GetDbProvider for PostgreSql casts, and return a DataSet or DataTable. Each
 * public method except Name logs a caught exception and throws a new Exception built from
 * CustomErrorDetail and the original message, while the delegates log and rethrow the original
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
	/// <summary>
	/// This class is to provide SQL functions for dms store parts executions to perform transaction against database.
	/// </summary>
	public class DmsDocumentDBAccess : DBAccess, IDmsDocumentDBAccess
	{
		#region fields and constants

		/// <summary>
		/// Logger for the logging
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region properties

		/// <summary>
		/// Name property for this database dynamic adapter
		/// </summary>
		public override string Name
		{
			// A constant key for this adapter; every instance reports the same string.
			get { return "DMSDOCUMENT"; }
		}
		#endregion

		#region delegates code

		/// <summary>
		/// This method is to return a list of Dms Document properties from a IDataReader object.
		/// </summary>
		/// <param name="reader">the reader with the data from the database</param>
		/// <returns>a list of dms document properties</returns>
		private IList<VelvovoDmsdocument> ReaderToList(IDataReader reader)
		{
			// Stays null until the first row is read, so a query with no rows yields null rather
			// than an empty list; Find checks for that null before calling SingleOrDefault.
			IList<VelvovoDmsdocument> r = null;
			while (reader.Read())
			{
				if (r == null)
					r = new List<VelvovoDmsdocument>();
				// Text columns map DBNull to String.Empty, so a stored NULL and an empty string
				// look the same afterwards. DmsDocumentKey is instead parsed with long.Parse from
				// its string form, which throws FormatException for a NULL key, because
				// DBNull.ToString() returns an empty string.
				VelvovoDmsdocument by = new VelvovoDmsdocument
				{
					Dms = reader["Dms"] == DBNull.Value ? String.Empty : reader["Dms"].ToString(),
					DmsDocumentKey = long.Parse(reader["DmsDocumentKey"].ToString()),
					Volume = reader["Volume"] == DBNull.Value ? String.Empty : reader["Volume"].ToString(),
					InitialId = reader["InitialId"] == DBNull.Value ? String.Empty : reader["InitialId"].ToString(),
					Name = reader["Name"] == DBNull.Value ? string.Empty : reader["Name"].ToString()
				};
				by.CreationDate = reader["CreationDate"] != DBNull.Value ? (DateTime?)reader["CreationDate"] : null;
				by.ReferencePath = reader["ReferencePath"] == DBNull.Value ? String.Empty : reader["ReferencePath"].ToString();

				// CreationDate above is the only field left null for a database NULL; its direct
				// (DateTime?) cast needs the reader to hand back a DateTime object for that
				// column.
				var t = by;
				r.Add(t);
			}
			return r;
		}

		/// <summary>
		/// This method returns a long value that's the newly added record identifier.
		/// </summary>
		/// <param name="insertCommand">the OledDb connection command object</param>
		/// <param name="param">the dms document properties</param>
		/// <returns>new added record identifier</returns>
		protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoDmsdocument param)
		{
			// Binds one parameter per column of the insert procedure and returns the key that the
			// procedure writes back; AddNew pairs this delegate with spVELVOVODmsDocumentInsert.
			if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
			using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
			{
				try
				{
					// The key is an output parameter filled by spVELVOVODmsDocumentInsert, and its
					// value is read only after ExecuteNonQuery. The procedure must set it, because
					// unboxing DBNull into long? throws InvalidCastException.
					IDbDataParameter pirKey = insertCommand.Parameters.Add("DmsDocumentKey", OleDbType.BigInt, 0, "DmsDocumentKey");
					pirKey.Direction = ParameterDirection.Output;
					// Dms, Volume, InitialId and ReferencePath are bound as they are, null
					// included; only Name below is turned into DBNull.Value. Sizes are 200 for Dms
					// and Volume and 1500 for InitialId and ReferencePath.
					insertCommand.Parameters.Add("Dms", OleDbType.VarWChar, 200, "Dms").Value = param.Dms;
					insertCommand.Parameters.Add("Volume", OleDbType.VarWChar, 200, "Volume").Value = param.Volume;
					insertCommand.Parameters.Add("InitialId", OleDbType.VarWChar, 1500, "InitialId").Value = param.InitialId;
					insertCommand.Parameters.Add("ReferencePath", OleDbType.VarWChar, 1500, "ReferencePath").Value = param.ReferencePath;

					// A null Name becomes DBNull.Value, so the procedure receives SQL NULL for it.
					var name = param.Name != null ? (object)param.Name : DBNull.Value;
					insertCommand.Parameters.Add("Name", OleDbType.VarWChar, 200, "Name").Value = name;

					// On PostgreSql the date is re-tagged as DateTimeKind.Unspecified before
					// binding; the clock value stays the same and only its Kind changes. This
					// branch reads CreationDate.Value, so CreationDate must have a value here or
					// InvalidOperationException is thrown. Other providers receive the nullable
					// value as it is.
					if (GetDbProvider() == DbProvider.PostgreSql)
					{
						insertCommand.Parameters.Add("CreationDate", OleDbType.Date, 0, "CreationDate").Value = DateTime.SpecifyKind(param.CreationDate.Value, DateTimeKind.Unspecified);
					}
					else
					{
						insertCommand.Parameters.Add("CreationDate", OleDbType.Date, 0, "CreationDate").Value = param.CreationDate;
					}
					// Each bound value is written at debug level before execution; String.Format
					// renders a null CreationDate as an empty string.
					Log.Debug("Dms: " + param.Dms);
					Log.Debug("Volume: " + param.Volume);
					Log.Debug("InitialId: " + param.InitialId);
					Log.Debug("ReferencePath: " + param.ReferencePath);
					Log.Debug("Name: " + param.Name);
					Log.Debug(String.Format("Created Date: {0}", param.CreationDate));
					Log.Debug("SQL : " + insertCommand.ToString());

					insertCommand.ExecuteNonQuery();
					return ((long?)pirKey.Value);
				}
				catch (Exception ex)
				{
					// A bare throw rethrows the original exception with its stack trace intact for
					// whatever catches it next.
					if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// This method is to return the numbers of rows updated in the dms document. </summary>
		/// <param name="updateCommand">The OledDb connection command object.</param>
		/// <param name="param">The dms document properties.</param>
		/// <returns>The number of rows updated. </returns>
		protected long? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoDmsdocument param)
		{
			// Same parameter set as AddNewDelegate, except that DmsDocumentKey is an input naming
			// the row to change, and the result is the row count from ExecuteNonQuery rather than
			// a key.
			if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");
			using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
			{
				try
				{
					// DmsDocumentKey is bound first, in the same place it holds as the output
					// parameter of the insert.
					updateCommand.Parameters.Add("DmsDocumentKey", OleDbType.BigInt, 0, "DmsDocumentKey").Value = param.DmsDocumentKey;
					updateCommand.Parameters.Add("Dms", OleDbType.VarWChar, 200, "Dms").Value = param.Dms;
					updateCommand.Parameters.Add("Volume", OleDbType.VarWChar, 200, "Volume").Value = param.Volume;
					updateCommand.Parameters.Add("InitialId", OleDbType.VarWChar, 1500, "InitialId").Value = param.InitialId;
					updateCommand.Parameters.Add("ReferencePath", OleDbType.VarWChar, 1500, "ReferencePath").Value = param.ReferencePath;
					// The null coalescing gives Name the same NULL handling as in the insert; the
					// other strings are bound as they are.
					updateCommand.Parameters.Add("Name", OleDbType.VarWChar, 200, "Name").Value = param.Name ?? (object)DBNull.Value;

					// Same PostgreSql Kind adjustment as in AddNewDelegate, so CreationDate must
					// have a value in that branch here too.
					if (GetDbProvider() == DbProvider.PostgreSql)
					{
						updateCommand.Parameters.Add("CreationDate", OleDbType.Date, 0, "CreationDate").Value = DateTime.SpecifyKind(param.CreationDate.Value, DateTimeKind.Unspecified);
					}
					else
					{
						updateCommand.Parameters.Add("CreationDate", OleDbType.Date, 0, "CreationDate").Value = param.CreationDate;
					}

					// The int row count from ExecuteNonQuery is widened to long? for the return
					// value.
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
		/// This method is to return dms document record identified by the parameter.
		/// </summary>
		/// <param name="cmd">A OledDb connection command object.</param>
		/// <returns>A IList VelvovoDmsdocument object.</returns>
		protected IList<VelvovoDmsdocument> FindDelegate(ITrsDbCommand cmd)
		{
			// Executes the command as a reader and turns every row into an entity through
			// ReaderToList; the result is null when no row matches.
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

		/// <summary>
		/// This method is to return a DataTable containing a list of dms document properties.
		/// </summary>
		/// <param name="cmd">The OleDb connection command object.</param>
		/// <param name="param">The array of IDs.</param>
		/// <returns>The result of the query.</returns>
		protected DataTable GetSpecificEctdDmsDocumentDMSsForReportDelegate(ITrsDbCommand cmd, string[] param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetSpecificEctdDmsDocumentDMSsForReportDelegate");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetSpecificEctdDmsDocumentDMSsForReportDelegate"))
			{
				try
				{
					// param[0] holds the InitialId and param[1] the Dms filter, filled by
					// GetSpecificEctdDmsDocumentDMSsForReport, and a parameter is added only for a
					// non-empty entry. The SQL built by GetSpecificEctdDmsDocumentDMSsForReportSql
					// places the InitialId marker before the Dms marker. The ? markers are filled
					// in the order parameters are added, so these two blocks must keep this order.
					if (!String.IsNullOrEmpty(param[0]))
					{
						cmd.Parameters.Add("InitialId", OleDbType.VarWChar, 1500, "InitialId").Value = param[0];
					}
					if (!String.IsNullOrEmpty(param[1]))
					{
						cmd.Parameters.Add("Dms", OleDbType.VarWChar, 200, "Dms").Value = param[1];
					}

					// QueryTableDelegate runs the parameterised command under the name
					// ECTDFileManagement.
					var dt = QueryTableDelegate(cmd, "ECTDFileManagement");
					return dt;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetSpecificEctdDmsDocumentDMSsForReportDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// This method is to return a DataTable containing a list of dms document properties.
		/// </summary>
		/// <param name="cmd">The OleDb connection command object.</param>
		/// <param name="param">The dms document properties.</param>
		/// <returns>A DataTable containing the result of the query.</returns>
		protected DataTable FindDmsDocumentByContentDelegate(ITrsDbCommand cmd, VelvovoDmsdocument param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside FindDmsDocumentByContentDelegate");
			using (LogTimerFactory.DatabaseRunTimer(Log, "FindDmsDocumentByContentDelegate"))
			{
				try
				{
					// Bound in the order Dms, Volume, InitialId to match the three ? markers in
					// the SQL from FindDmsDocumenByContent; reordering these lines would compare
					// each column with the wrong value.
					cmd.Parameters.Add("Dms", OleDbType.VarWChar, 200, "Dms").Value = param.Dms;
					cmd.Parameters.Add("Volume", OleDbType.VarWChar, 200, "Volume").Value = param.Volume;
					cmd.Parameters.Add("InitialId", OleDbType.VarWChar, 1500, "InitialId").Value = param.InitialId;

					var dt = QueryTableDelegate(cmd, "VelvovoDmsdocument");
					return dt;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("FindDmsDocumentByContentDelegate threw exception: ", ex);
					throw;
				}
			}
		}
		#endregion

		#region functions

		/// <summary>
		/// Doubles the single quotes of a value that is placed inside a quoted sql literal.
		/// </summary>
		/// <param name="value">the value to place inside the literal.</param>
		/// <returns>the value with its single quotes doubled.</returns>
		private static string EscapeSqlLiteral(string value)
		{
			// Example: a'b becomes a''b, which a quoted SQL literal reads back as a'b. A null
			// value is returned as null.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Add a new record in the dms document </summary>
		/// <param name="param">The dms document properties</param>
		/// <returns>A long that is the record identifier</returns>
		public long? AddNew(VelvovoDmsdocument param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
			using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
			{
				try
				{
					// Runs spVELVOVODmsDocumentInsert as a stored procedure, with AddNewDelegate
					// binding param; the returned key is the output value that the delegate reads.
					return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure, "spVELVOVODmsDocumentInsert", AddNewDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
					// A failure is logged and replaced by a new Exception whose message is the
					// CustomErrorDetail.ErrorString built from the original message; the original
					// exception is not attached as InnerException.
					CustomErrorDetail errdetails = new CustomErrorDetail(@"${ nameof(AddNew)} threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This method is to return a VelvovoDmsdocument entity identified by the tag id
		/// </summary>
		/// <param name="param">This is record identifier</param>
		/// <returns>The VelvovoDmsdocument entity that found</returns>
		public VelvovoDmsdocument Find(long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
			{
				try
				{
					if (Log.IsErrorEnabled) Log.Error("inside function Find");
					//Find String
					string sql = string.Format(@"select * from velvovo_dmsdocument where dmsdocumentkey = {0}", param);
					var entries = TrsGenericConnectCommand("Query", CommandType.Text, sql, FindDelegate);
					// A null from FindDelegate means no row and gives a null result.
					// SingleOrDefault returns the one entity, and more than one matching row
					// throws InvalidOperationException, which the catch turns into a new
					// Exception.
					return entries == null ? null : entries.SingleOrDefault();
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Find threw exception", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail(@"Find threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This method is to update a record in the dms document. </summary>
		/// <param name="param">The dms document properties. </param>
		/// <returns>The number of rows updated. </returns>
		public long? Update(VelvovoDmsdocument param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Update");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
			{
				try
				{
					// Runs spVELVOVODmsDocumentUpdate through UpdateDelegate; the value returned
					// is the row count that delegate reports.
					return TrsGenericConnectCommand1Param("Update", CommandType.StoredProcedure, "spVELVOVODmsDocumentUpdate", UpdateDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail(@"Update threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This method is to delete a record identified by the parameter. </summary>
		/// <param name="param">The record identifier. </param>
		/// <returns>The number of rows deleted. </returns>
		public long? Delete(long param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
			{
				try
				{
					// Deletes by key with plain SQL text; the result comes from the inherited
					// ExecuteNoneQueryDelegate.
					string sql = string.Format(@"delete from velvovo_dmsdocument where dmsdocumentkey = {0}", param);
					return TrsGenericConnectCommand("Delete", CommandType.Text, sql, ExecuteNoneQueryDelegate);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail(@"Delete threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This method is to return a VelvovoDmsdocument entity identified by the content(Dms + Volume + InitialId).
		/// </summary>
		/// <param name="dms">the dms + id.</param>
		/// <param name="volume">the volume id.</param>
		/// <param name="initialId">the initial id.</param>
		/// <returns>the dms document properties.</returns>
		public VelvovoDmsdocument FindDmsDocumenByContent(string dms, string volume, string initialId)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "FindDmsDocumenByContent"))
			{
				try
				{
					// Volume and InitialId are upper-cased here, so a null for either throws
					// NullReferenceException, which is rethrown below as a new Exception. dms is
					// left as given and compared exactly.
					volume = volume.ToUpper();
					initialId = initialId.ToUpper();

					if (Log.IsErrorEnabled) Log.Error("inside function FindDmsDocumenByContent (dms = '" + dms + "', volume = '" + volume + "', initialId='" + initialId + "')");

					//Find String
					var dbProvider = GetDbProvider();

					// For providers other than SqlServer, both sides of the Volume and InitialId
					// tests are upper-cased, so a stored Volume of Vol1 matches an input of vol1,
					// which is sent as VOL1. The SqlServer form compares the columns without
					// UPPER, leaving case to the server's own comparison of those columns.
					string sql = "select * from velvovo_dmsdocument where Dms = ? and UPPER(Volume) = ? and UPPER(InitialId) = ?";

					if (dbProvider == DbProvider.SqlServer)
					{
						sql = "select * from velvovo_dmsdocument where Dms = ? and Volume = ? and InitialId = ?";
					}

					//Create Command String
					DataTable entries = TrsGenericConnectCommand1Param("FindDmsDocumenByContent", CommandType.Text, sql, FindDmsDocumentByContentDelegate, new VelvovoDmsdocument() { Dms = dms, Volume = volume, InitialId = initialId });

					// Only the first row returned is converted to the entity (the query has no
					// ORDER BY); further rows with the same content are ignored, and no rows give
					// null.
					if (entries != null && entries.Rows.Count > 0)
					{
						return entries.Rows[0].ConvertToModel<VelvovoDmsdocument>();
					}
					return null;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("FindDmsDocumenByContent threw exception", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail(@"FindDmsDocumenByContent threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This method is to return a records of the dms document from the OleDb connection query object.</summary>
		/// <param name="param0">The application key.</param>
		/// <returns>A dataset as a result of the query.</returns>
		public override DataSet Query1DataSet(object param0)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSet");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
			{
				try
				{
					// The DataSet is named velvovo_dmsdocument and receives the one table the
					// query returns.
					var ds = new DataSet("velvovo_dmsdocument");

					// Selects each document that has a version, rendition and leaf node in a
					// folder node, node group and submission of the given application, with
					// IsDeleted = 0 required at each of those four levels. Distinct keeps a
					// document once even when several renditions lead to it. param0 goes through
					// Convert.ToInt64, so a non-numeric value throws before any SQL runs.
					var sql = @"select distinct d.* from velvovo_dmsdocument d join velvovo_dmsversion v on d.dmsdocumentkey = v.dmsdocumentkey join velvovo_dmsrendition r on v.dmsversionkey = r.dmsversionkey join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 " +
						string.Format(@"join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {0}", Convert.ToInt64(param0));

					var dt1 = TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, sql, QueryTableDelegate, "velvovo_dmsdocument");

					ds.Tables.Add(dt1);

					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// param0 is the application key and param1 a template node id tested against the node
		/// groups' parenttemplatenodeid. The result unions the application's own documents with
		/// documents reached through its primary submissions.
		/// </summary>
		public override DataSet Query2DataSet(object param0, object param1)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataSet");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
			{
				try
				{
					var dbProvider = GetDbProvider();

					string primaryWherePostgres = string.Empty;                    
					// PostgreSql gets the submission key cast to character varying, so the IN
					// comparison with MetadataValue is made on character values; other providers
					// compare the key uncast.
					if (dbProvider == DbProvider.PostgreSql)
					{
						primaryWherePostgres = @"CAST(ecPriS.SubmissionKey as character varying)";
					}
					else
					{
						primaryWherePostgres = @"ecPriS.SubmissionKey";
					}

#pragma warning disable S3358 // Ternary operators should not be nested
					// string.Format turns a null param1 into an empty string, so null and empty
					// both take the branch matching node groups whose parenttemplatenodeid is NULL
					// or ''. A value such as m1 gives " and n.parenttemplatenodeid='m1' ", with
					// any single quote doubled by EscapeSqlLiteral.
					string templateNodeId = string.Format("{0}", param1);
					string templateNodeIdFilter = (StringHelper.IsNullOrEmpty(templateNodeId, true)) ? " and (n.parenttemplatenodeid is null or n.parenttemplatenodeid='') " : " and n.parenttemplatenodeid='" + EscapeSqlLiteral(templateNodeId) + "' ";
					// The same filter for the primary branch, written against the ecPriNG alias.
					string templateNodeIdFilter2 = (StringHelper.IsNullOrEmpty(templateNodeId, true)) ? " and (ecPriNG.parenttemplatenodeid is null or ecPriNG.parenttemplatenodeid='') " : " and ecPriNG.parenttemplatenodeid='" + EscapeSqlLiteral(templateNodeId) + "' ";
#pragma warning restore S3358 // Ternary operators should not be nested

					var ds = new DataSet("velvovo_dmsdocument");

					// The first filter is placed right after the node group join, so it becomes
					// part of that join's ON condition. The second follows the IN subquery, so it
					// adds to the WHERE of the primary branch. That branch takes documents whose
					// submission key is listed as 'Primary Submission Key' metadata of node groups
					// built from the 'us-admin-primary' template in this application. UNION merges
					// both branches and drops duplicate rows.
					var sql = @"select distinct d.* from velvovo_dmsdocument d join velvovo_dmsversion v on d.dmsdocumentkey = v.dmsdocumentkey 
								join velvovo_dmsrendition r on v.dmsversionkey = r.dmsversionkey 
								join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 
								join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 " +
								templateNodeIdFilter + " " +
								string.Format(@"join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {0} ", Convert.ToInt64(param0)) + 
								@"UNION
								SELECT DISTINCT velvovoPriDD.* FROM VELVOVO_DMSDOCUMENT velvovoPriDD 
									INNER JOIN VELVOVO_DMSVERSION velvovoPriDV ON velvovoPriDD.DmsDocumentKey = velvovoPriDV.DmsDocumentKey 
									INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
									INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
									INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
									INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
									INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
								WHERE " + primaryWherePostgres + @" in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG 
																						INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
																						INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
																						INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
																							WHERE ecT.TemplateName = 'us-admin-primary' " +
									string.Format(@"AND nonPriS.ApplicationKey = {0} ", Convert.ToInt64(param0)) +
									@"AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
																				AND nonPriM.MetadataName = 'Primary Submission Key') "
									+ templateNodeIdFilter2 + " ";

					// No parameters are bound; every value is already in the text, and
					// QueryTableDelegate runs it under the name velvovo_dmsdocument.
					var dt1 = TrsGenericConnectCommand1Param("Query2DataSet", CommandType.Text, sql, QueryTableDelegate, "velvovo_dmsdocument");

					ds.Tables.Add(dt1);

					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}


		/// <summary>
		/// Same inputs and UNION as Query2DataSet, but the template node id is tested against the
		/// folder node's own templatenodeid instead of the node group's parenttemplatenodeid. The
		/// first branch reaches the submission through the folder node, with no node group join.
		/// </summary>
		public override DataSet Execute2DataSet(object param0, object param1)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Execute2DataSet");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2DataSet"))
			{
				try
				{
					var dbProvider = GetDbProvider();

					string primaryWherePostgres = string.Empty;
					if (dbProvider == DbProvider.PostgreSql)
					{
						primaryWherePostgres = @"CAST(ecPriS.SubmissionKey as character varying)";
					}
					else
					{
						primaryWherePostgres = @"ecPriS.SubmissionKey";
					}

#pragma warning disable S3358 // Ternary operators should not be nested
					string templateNodeId = string.Format("{0}", param1);
					// A null or empty param1 matches folder nodes whose templatenodeid is NULL or
					// ''; any other value must match exactly after quote doubling. The first
					// filter lands in the ON clause of the folder node join and the second in the
					// WHERE of the primary branch.
					string templateNodeIdFilter = (StringHelper.IsNullOrEmpty(templateNodeId, true)) ? " and (f.templatenodeid is null or f.templatenodeid='') " : " and f.templatenodeid='" + EscapeSqlLiteral(templateNodeId) + "' ";
					string templateNodeIdFilter2 = (StringHelper.IsNullOrEmpty(templateNodeId, true)) ? " and (ecPriFN.templatenodeid is null or ecPriFN.templatenodeid='') " : " and ecPriFN.templatenodeid='" + EscapeSqlLiteral(templateNodeId) + "' ";
#pragma warning restore S3358 // Ternary operators should not be nested


					var ds = new DataSet("velvovo_dmsdocument");

					// Because the first branch has no node group join, a node group's IsDeleted
					// flag does not narrow it, unlike in Query2DataSet.
					var sql = @"select distinct d.* from velvovo_dmsdocument d join velvovo_dmsversion v on d.dmsdocumentkey = v.dmsdocumentkey 
								join velvovo_dmsrendition r on v.dmsversionkey = r.dmsversionkey 
								join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 " +
							templateNodeIdFilter + " " + 
							string.Format(@"join ectd_submission s on f.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {0} ", Convert.ToInt64(param0)) +
							@"UNION
								SELECT DISTINCT velvovoPriDD.* FROM VELVOVO_DMSDOCUMENT velvovoPriDD 
									INNER JOIN VELVOVO_DMSVERSION velvovoPriDV ON velvovoPriDD.DmsDocumentKey = velvovoPriDV.DmsDocumentKey 
									INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
									INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
									INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
									INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
									INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
								WHERE " + primaryWherePostgres + @" in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG 
																						INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
																						INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
																						INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
																							WHERE ecT.TemplateName = 'us-admin-primary' " +
								string.Format(@"AND nonPriS.ApplicationKey = {0} ", Convert.ToInt64(param0)) +
								@"AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
																				AND nonPriM.MetadataName = 'Primary Submission Key') " 
								+ templateNodeIdFilter2 +  " ";

					var dt1 = TrsGenericConnectCommand1Param("Execute2DataSet", CommandType.Text, sql, QueryTableDelegate, "velvovo_dmsdocument");

					ds.Tables.Add(dt1);

					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Execute2DataSet threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("Execute2DataSet threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This method is to return a records of the dms document from the OleDb connection query table object.</summary>
		/// <param name="param0">The Application Name.</param>
		/// <param name="param1">The Sequence Number.</param>
		/// <param name="param2">The Dms Id.</param>
		/// <param name="param3">The Initial Id.</param>
		/// <param name="param4">The Start Date.</param>
		/// <param name="param5">The End Date.</param>
		/// <returns>A dataset as a result of the query.</returns>
		public override DataTable Query6DataTable(object param0, object param1, object param2, object param3, object param4, object param5)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query6DataTable");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query6DataTable"))
			{
				try
				{
					// Direct casts: param0 to param3 must be strings or null, and param4 and
					// param5 must be boxed DateTime values; anything else throws, and the
					// exception is rethrown below as a new Exception.
					var application = (string)param0;
					var sequence = (string)param1;
					var dms = (string)param2;
					var initialId = (string)param3;
					var startDate = (DateTime)param4;
					var endDate = (DateTime)param5;

					var dbProvider = GetDbProvider();

					// The base query has no WHERE of its own, so the first filter appended below
					// opens the WHERE clause and each later one is joined with 'and', decided by
					// searching the text for "WHERE". The node group join requires its IsDeleted
					// to equal the leaf node's, so a leaf node and its node group must carry the
					// same flag.
					var sql = @"SELECT CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR(2000)) ""Application"", CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR(2000)) ""Sequence"", CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR(2000)) ""Module"", VELVOVO_DMSDOCUMENT.CreationDate ""Creation Date"", CAST(VELVOVO_DMSDOCUMENT.Dms AS VARCHAR(2000)) ""DMS"", CAST(ECTD_LEAFNODE.Title AS VARCHAR(2000)) ""File Title"",CAST(VELVOVO_DMSDOCUMENT.Volume AS VARCHAR(2000)) ""Volume"", CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR(2000)) ""File ID"",CAST(ECTD_LEAFNODE.IsDeleted AS VARCHAR(2000)) ""IsDeleted"", CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR(2000)) ""Application Key"", CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR(2000)) ""Submission Key"", CAST(ECTD_LEAFNODE.LeafNodeKey AS VARCHAR(2000)) ""LeafNodeKey"", CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR(2000)) ""Location"", CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR(2000)) ""ReferenceLeafNodeKey"" FROM ECTD_APPLICATION INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey INNER JOIN ECTD_NODEGROUP ON ECTD_NODEGROUP.NodeGroupKey = ECTD_FOLDERNODE.NodeGroupKey AND ECTD_NODEGROUP.IsDeleted = ECTD_LEAFNODE.IsDeleted ";
					// [ALL] is compared case-insensitively for the application, so [all] also
					// means no filter; the sequence and dms checks below compare "[ALL]" exactly.
					if (application.ToLower() != "[ALL]".ToLower())
						sql += string.Format(@"WHERE ECTD_APPLICATION.ApplicationName = '{0}' ", EscapeSqlLiteral(application));
					// A sequence other than [ALL] must be numeric, since Convert.ToInt64 parses
					// it. Example: application [ALL], sequence 0003, empty initialId, dms [ALL]
					// and startDate DateTime.MaxValue add only "WHERE
					// ECTD_SUBMISSION.SequenceNumber = 3 ".
					if (sequence != "[ALL]")
					{
						if (sql.IndexOf("WHERE") == -1)
							sql += string.Format(@"WHERE ECTD_SUBMISSION.SequenceNumber = {0} ", Convert.ToInt64(sequence));
						else
							sql += string.Format(@"and ECTD_SUBMISSION.SequenceNumber = {0} ", Convert.ToInt64(sequence));
					}

					// An empty initialId skips the file filter; otherwise the value is matched
					// exactly after quote doubling.
					if (initialId != string.Empty)
					{
						if (sql.IndexOf("WHERE") == -1)
							sql += string.Format(@"WHERE VELVOVO_DMSDOCUMENT.InitialId = '{0}' ", EscapeSqlLiteral(initialId));
						else
							sql += string.Format(@"and VELVOVO_DMSDOCUMENT.InitialId = '{0}' ", EscapeSqlLiteral(initialId));
					}
					if (dms != "[ALL]")
					{
						if (sql.IndexOf("WHERE") == -1)
							sql += string.Format(@"WHERE VELVOVO_DMSDOCUMENT.Dms = '{0}' ", EscapeSqlLiteral(dms));
						else
							sql += string.Format(@"and VELVOVO_DMSDOCUMENT.Dms = '{0}' ", EscapeSqlLiteral(dms));
					}
					// DateTime.MaxValue as the start date turns the date filter off; endDate is
					// used only when startDate is set. Both bounds are rendered by
					// CreateDateString for the current provider and used with BETWEEN, which
					// includes both ends.
					if (startDate != DateTime.MaxValue)
					{
						if (sql.IndexOf("WHERE") == -1)
							sql += string.Format(@"WHERE VELVOVO_DMSDOCUMENT.CreationDate BETWEEN  {0} AND {1} ", CreateDateString(dbProvider, startDate), CreateDateString(dbProvider, endDate));
						else
							sql += string.Format(@"and VELVOVO_DMSDOCUMENT.CreationDate BETWEEN  {0} AND {1} ", CreateDateString(dbProvider, startDate), CreateDateString(dbProvider, endDate));
					}

					// The table is requested under the name FileManagement.
					var dt1 = TrsGenericConnectCommand1Param("Query6DataTable", CommandType.Text, sql, QueryTableDelegate, "FileManagement");

					return dt1;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query6DataTable threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("Query6DataTable threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This method is to return a records of the dms document from the OleDb connection query table object.</summary>
		/// <param name="param0">The Application Name.</param>
		/// <param name="param1">The Sequence Number.</param>
		/// <param name="param2">The Leaf Node Status.</param>
		/// <param name="param3">The Dms Id.</param>
		/// <returns>A dataset as a result of the query.</returns>
		public override DataTable Query4DataTable(object param0, object param1, object param2, object param3)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query4DataTable");
			using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTable"))
			{
				try
				{
					// Casts as in Query6DataTable; param2 must be a boxed int status, where -1
					// means any status.
					var strApplication = (string)param0;
					var strSequence = (string)param1;
					var iStatus = (int)param2;
					var strDMS = (string)param3;

					var dbProvider = GetDbProvider();

					// Unlike Query6DataTable, this query requires IsDeleted = 0 on the
					// application, submission, folder node and leaf node inside its joins, and it
					// has no node group join.
					var sql = @"SELECT CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR(2000)) ""Module"", CAST(VELVOVO_DMSDOCUMENT.Dms AS VARCHAR(2000)) ""DMS"", CAST(ECTD_LEAFNODE.LeafNodeStatus AS VARCHAR(2000)) ""Status"", CAST(VELVOVO_DMSRENDITION.CONTENTTYPE AS VARCHAR(2000)) ""File Type"", CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR(2000)) ""Location"", CAST(ECTD_LEAFNODE.Title AS VARCHAR(2000)) ""Title"", CAST(VELVOVO_DMSDOCUMENT.Volume AS VARCHAR(2000)) ""Volume"", CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR(2000)) ""File ID"", CAST(VELVOVO_DMSVERSION.VersionLabel AS VARCHAR(2000)) ""Bind Version"", CAST(ECTD_LEAFNODE.IsDeleted AS VARCHAR(2000)) ""IsDeleted"" FROM ECTD_APPLICATION INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey and ECTD_APPLICATION.IsDeleted = 0 and ECTD_SUBMISSION.IsDeleted=0 INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey and ECTD_FOLDERNODE.IsDeleted=0 INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey and ECTD_LEAFNODE.IsDeleted=0 INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey ";

					// The application filter is added every time, so WHERE exists from here on and
					// each later filter is joined with 'and'. Example: application Demo, sequence
					// 2, status -1 and dms [ALL] give "WHERE ECTD_APPLICATION.ApplicationName =
					// 'Demo' and ECTD_SUBMISSION.SequenceNumber = 2 ".
					sql += string.Format(@"WHERE ECTD_APPLICATION.ApplicationName = '{0}' ", EscapeSqlLiteral(strApplication));
					// The sequence must be numeric: there is no [ALL] check here, and
					// Convert.ToInt64 throws FormatException for [ALL].
					if (sql.IndexOf("WHERE") == -1)
						sql += string.Format(@"WHERE ECTD_SUBMISSION.SequenceNumber = {0} ", Convert.ToInt64(strSequence));
					else
						sql += string.Format(@"and ECTD_SUBMISSION.SequenceNumber = {0} ", Convert.ToInt64(strSequence));
					// A status other than -1 is placed in an IN list that holds that single value.
					if (iStatus != -1)
					{
						if (sql.IndexOf("WHERE") == -1)
							sql += string.Format(@"where ECTD_LEAFNODE.LeafNodeStatus IN ({0})", iStatus);
						else
							sql += string.Format(@"and ECTD_LEAFNODE.LeafNodeStatus IN ({0}) ", iStatus);
					}

					// An exact "[ALL]" skips the dms filter; any other value is matched exactly
					// after quote doubling.
					if (strDMS != "[ALL]")
					{
						if (sql.IndexOf("WHERE") == -1)
							sql += string.Format(@"WHERE VELVOVO_DMSDOCUMENT.Dms = '{0}' ", EscapeSqlLiteral(strDMS));
						else
							sql += string.Format(@"and VELVOVO_DMSDOCUMENT.Dms = '{0}' ", EscapeSqlLiteral(strDMS));
					}

					// The table is requested under the name AuditTrailTable.
					var dt1 = TrsGenericConnectCommand1Param("Query4DataTable", CommandType.Text, sql, QueryTableDelegate, "AuditTrailTable");

					return dt1;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Query4DataTable threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("Query4DataTable threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This method is to return a DataTable containing a list of dms document properties.
		/// </summary>
		/// <param name="fileID">the file initial id.</param>
		/// <param name="dms">The dms + id.</param>
		/// <param name="startDate">the begin date.</param>
		/// <param name="endDate">the end date.</param>
		/// <returns>A data table object from the result of a query.</returns>
		public DataTable GetSpecificEctdDmsDocumentDMSsForReport(string fileID, string dms, DateTime startDate, DateTime endDate)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetSpecificEctdDmsDocumentDMSsForReport");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetSpecificEctdDmsDocumentDMSsForReport"))
			{
				try
				{
					// The SQL carries ? markers instead of the InitialId and Dms values. It and
					// param apply the same tests on fileID and dms: a null or empty fileID, or a
					// dms of "[ALL]", leaves out both the marker and its value.
					var sql = GetSpecificEctdDmsDocumentDMSsForReportSql(fileID, dms, startDate, endDate);
					string[] param = new String[2];

					if (fileID == null || fileID == string.Empty)
					{
						param[0] = string.Empty;
					}
					else
					{
						param[0] = fileID;
					}

					if (dms == "[ALL]")
					{
						param[1] = string.Empty;
					}
					else
					{
						param[1] = dms;
					}

					// The date range is already written into the SQL text; only the InitialId and
					// Dms values travel as parameters, bound by
					// GetSpecificEctdDmsDocumentDMSsForReportDelegate.
					return TrsGenericConnectCommand1Param("GetSpecificEctdDmsDocumentDMSsForReport", CommandType.Text, sql, GetSpecificEctdDmsDocumentDMSsForReportDelegate, param);

				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetSpecificEctdDmsDocumentDMSsForReport threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("GetSpecificEctdDmsDocumentDMSsForReport threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This local function is to create a Sql Query for getting a specific ectd dms documents for reports.
		/// </summary>
		/// <param name="fileID">the file initial id.</param>
		/// <param name="dms">The dms + id.</param>
		/// <param name="startDate">the begin date.</param>
		/// <param name="endDate">the end date.</param>
		/// <returns>A string that is a query to get a specific ectd dms document for reports.</returns>
		private string GetSpecificEctdDmsDocumentDMSsForReportSql(string fileID, string dms, DateTime startDate, DateTime endDate)
		{
			// The template has three slots: {0} the optional InitialId marker, {1} the optional
			// Dms marker and {2} the date range. The order keeps the InitialId marker ahead of the
			// Dms marker. Every output column is cast to VARCHAR(2000) text, Creation Date
			// included, and Folder is an empty string column.
			var sql1 = @"SELECT CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR(2000)) ""Application"", CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR(2000)) ""Sequence"", CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR(2000)) ""Module"", CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR(2000)) ""Location"", CAST('' AS VARCHAR(2000)) ""Folder"",CAST(VELVOVO_DMSDOCUMENT.CreationDate AS VARCHAR(2000)) ""Creation Date"", CAST(VELVOVO_DMSDOCUMENT.Dms AS VARCHAR(2000)) ""DMS"", CAST(ECTD_LEAFNODE.Title AS VARCHAR(2000)) ""File Title"",CAST(VELVOVO_DMSDOCUMENT.Volume AS VARCHAR(2000)) ""Dms Volume"", CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR(2000)) ""File ID"",CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR(2000)) ""Application Key"",CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR(2000)) ""Submission Key"",CAST(ECTD_LEAFNODE.LeafNodeKey AS VARCHAR(2000)) ""LeafNodeKey"", CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR(2000)) ""ReferenceLeafNodeKey"" FROM ECTD_APPLICATION INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey WHERE ECTD_APPLICATION.IsDeleted = '0' and ECTD_SUBMISSION.IsDeleted = '0' and ECTD_LEAFNODE.IsDeleted = '0' and ECTD_FOLDERNODE.IsDeleted = '0' {0} {1} {2}";

			var dbProvider = GetDbProvider();
			string[] queryParameters = new string[3];

			if (fileID == null || fileID == string.Empty)
			{
				queryParameters[0] = string.Empty;
			}
			else
			{
				queryParameters[0] = @"and VELVOVO_DMSDOCUMENT.InitialId = ?";
			}

			if (dms == "[ALL]")
			{
				queryParameters[1] = string.Empty;
			}
			else
			{
				queryParameters[1] = @"and VELVOVO_DMSDOCUMENT.Dms = ?";
			}

			// The date range is applied every time, with both bounds formatted by CreateDateString
			// for the current provider; unlike Query6DataTable, no value turns it off.
			queryParameters[2] = string.Format(@"and VELVOVO_DMSDOCUMENT.CreationDate BETWEEN  {0} AND {1}", CreateDateString(dbProvider, startDate), CreateDateString(dbProvider, endDate));

			// Example: an empty fileID and dms [ALL] leave {0} and {1} blank, so the query ends
			// with the IsDeleted tests followed only by the date range.
			return string.Format(sql1, queryParameters[0], queryParameters[1], queryParameters[2]);
		}

		/// <summary>
		/// This method is to return a DataTable containing a list of dms document properties.
		/// </summary>
		/// <param name="fileID">the file initial id.</param>
		/// <param name="dms">the dms + id.</param>
		/// <param name="startDate">the begin date.</param>
		/// <param name="endDate">the end date</param>
		/// <returns>a data table object from the result of a query.</returns>
		public DataTable GetSpecificPubDmsDocumentDMSsForReport(string fileID, string dms, DateTime startDate, DateTime endDate)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetSpecificPubDmsDocumentDMSsForReport");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetSpecificPubDmsDocumentDMSsForReport"))
			{
				try
				{
					// Unlike the eCTD report, the filter values are written into the SQL text as
					// escaped literals, so no parameters are bound.
					var sql = GetSpecificPubDmsDocumentDMSsForReportSql(fileID, dms, startDate, endDate);
					return TrsGenericConnectCommand1Param("GetSpecificEctdDmsDocumentDMSsForReport", CommandType.Text, sql, QueryTableDelegate, "IPUBFileManagement");
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetSpecificPubDmsDocumentDMSsForReport threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("GetSpecificPubDmsDocumentDMSsForReport threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}

		/// <summary>
		/// This local function is to create a Sql Query for getting a specific publishing dms documents for reports.
		/// </summary>
		/// <param name="fileID">the file initial id.</param>
		/// <param name="dms">The dms + id.</param>
		/// <param name="startDate">the begin date.</param>
		/// <param name="endDate">the end date.</param>
		/// <returns>A string that is a query to get a specific publishing dms document for reports.</returns>
		private string GetSpecificPubDmsDocumentDMSsForReportSql(string fileID, string dms, DateTime startDate, DateTime endDate)
		{
			// The template is a UNION of cover-page nodes (IPUB_NODE.TYPE 1 or 8, joined to
			// IPUB_COVERPAGE) and document nodes (joined to IPUB_DOCUMENT), both reaching the
			// document through rendition and version. {0}, {1} and {2} each appear in both halves,
			// so string.Format places the same filters in each. DocumentNodeKey holds the cover
			// page key in the first half and the document key in the second.
			var sql2 = @"SELECT CAST(IPUB_PUBLICATION.PublicationName AS VARCHAR(2000)) ""Publication"", CAST(IPUB_VOLUME.VolumeName AS VARCHAR(2000)) ""Volume Name"", CAST(IPUB_NODE.NodeTitle AS VARCHAR(2000)) ""Node Title"", CAST(VELVOVO_DMSDOCUMENT.CreationDate AS VARCHAR(2000)) ""Creation Date"", CAST(VELVOVO_DMSDOCUMENT.Dms AS VARCHAR(2000)) ""DMS"", CAST(IPUB_NODE.NodeTitle AS VARCHAR(2000)) ""File Title"",CAST(VELVOVO_DMSDOCUMENT.Volume AS VARCHAR(2000)) ""Dms Volume"", CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR(2000)) ""File ID"",CAST(IPUB_NODE.PublicationKey AS VARCHAR(2000)) ""PublicationKey"", CAST(IPUB_COVERPAGE.CoverPageKey AS VARCHAR(2000)) ""DocumentNodeKey"", CAST(IPUB_NODE.ReferenceObjectKey AS VARCHAR(2000)) ""ReferenceObjectKey"" FROM IPUB_NODE INNER JOIN IPUB_VOLUME ON IPUB_NODE.VolumeKey = IPUB_VOLUME.VolumeKey INNER JOIN IPUB_PUBLICATION ON IPUB_VOLUME.PublicationKey = IPUB_PUBLICATION.PublicationKey  INNER JOIN IPUB_COVERPAGE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey and (IPUB_NODE.TYPE = 1 or IPUB_NODE.TYPE = 8) INNER JOIN VELVOVO_DMSRENDITION ON IPUB_COVERPAGE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey WHERE IPUB_PUBLICATION.IsDeleted = '0' and IPUB_VOLUME.IsDeleted = '0' and IPUB_NODE.IsDeleted = '0' and IPUB_COVERPAGE.IsDeleted = '0' {0} {1} {2} UNION SELECT CAST(IPUB_PUBLICATION.PublicationName AS VARCHAR(2000)) ""Publication"", CAST(IPUB_VOLUME.VolumeName AS VARCHAR(2000)) ""Volume Name"", CAST(IPUB_NODE.NodeTitle AS VARCHAR(2000)) ""Node Title"", CAST(VELVOVO_DMSDOCUMENT.CreationDate AS VARCHAR(2000)) ""Creation Date"", CAST(VELVOVO_DMSDOCUMENT.Dms AS VARCHAR(2000)) ""DMS"", CAST(IPUB_NODE.NodeTitle AS VARCHAR(2000)) ""File Title"", CAST(VELVOVO_DMSDOCUMENT.Volume AS VARCHAR(2000)) ""Dms Volume"", CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR(2000)) ""File ID"", CAST(IPUB_NODE.PublicationKey AS VARCHAR(2000)) ""PublicationKey"", CAST(IPUB_DOCUMENT.DocumentKey AS VARCHAR(2000)) ""DocumentNodeKey"", CAST(IPUB_NODE.ReferenceObjectKey AS VARCHAR(2000)) ""ReferenceObjectKey"" FROM IPUB_NODE INNER JOIN IPUB_VOLUME ON IPUB_NODE.VolumeKey = IPUB_VOLUME.VolumeKey INNER JOIN IPUB_PUBLICATION ON IPUB_VOLUME.PublicationKey = IPUB_PUBLICATION.PublicationKey INNER JOIN IPUB_DOCUMENT ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey INNER JOIN VELVOVO_DMSRENDITION ON IPUB_DOCUMENT.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey WHERE IPUB_PUBLICATION.IsDeleted = '0' and IPUB_VOLUME.IsDeleted = '0' and IPUB_NODE.IsDeleted = '0' and IPUB_DOCUMENT.IsDeleted = '0' {0} {1} {2}";

			var dbProvider = GetDbProvider();
			string[] queryParameters = new string[3];

			if (fileID == null || fileID == string.Empty)
			{
				queryParameters[0] = string.Empty;
			}
			else
			{
				// Filters are built as quoted literals with single quotes doubled by
				// EscapeSqlLiteral, since this query binds no parameters.
				queryParameters[0] = string.Format(@"and VELVOVO_DMSDOCUMENT.InitialId = '{0}'", EscapeSqlLiteral(fileID));
			}

			if (dms == "[ALL]")
			{
				queryParameters[1] = string.Empty;
			}
			else
			{
				queryParameters[1] = string.Format(@"and VELVOVO_DMSDOCUMENT.Dms = '{0}'", EscapeSqlLiteral(dms));
			}

			// The same always-on date range as the eCTD report, filling both halves of the UNION.
			queryParameters[2] = string.Format(@"and VELVOVO_DMSDOCUMENT.CreationDate BETWEEN  {0} AND {1}", CreateDateString(dbProvider, startDate), CreateDateString(dbProvider, endDate));
			return string.Format(sql2, queryParameters[0], queryParameters[1], queryParameters[2]);
		}

		/// <summary>
		/// This function is to return the min creation date for the dmsdocument.
		/// </summary>
		/// <returns>The minimum creation date.</returns>
		public DateTime GetDmsDocumentMinCreateDate()
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetDmsDocumentMinCreateDate");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetDmsDocumentMinCreateDate"))
			{
				try
				{
					// The current time at the call is returned when no minimum date exists.
					DateTime dtMinDate = DateTime.Now;
					var sql = @"SELECT MIN(CreationDate) CreationDate FROM VELVOVO_DMSDOCUMENT";

					DataTable dt1 = TrsGenericConnectCommand1Param("GetDmsDocumentMinCreateDate", CommandType.Text, sql, QueryTableDelegate, "FilesMinDate");

					// MIN over an empty table, or over only NULL dates, still yields one row
					// holding NULL; the DBNull test sends that case to the DateTime.Now fallback.
					if (dt1.Rows.Count > 0 && dt1.Rows[0]["CreationDate"] != DBNull.Value)
					{
						dtMinDate = Convert.ToDateTime(dt1.Rows[0]["CreationDate"]);
					}

					return dtMinDate;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetDmsDocumentMinCreateDate threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("GetDmsDocumentMinCreateDate threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}
		#endregion functions

		/// <summary>
		/// Get the records of the dms documents along with primary template.
		/// </summary>
		/// <param name="applicationId">the application key.</param>
		/// <returns>A dataset as a result of the query.</returns>
		public DataSet GetDocumentsIncludePrimaryByApplication(long applicationId)
		{
			// Returns the same UNION as Query2DataSet without any template node filter: the
			// application's documents through its node groups, plus those in its primary
			// submissions. applicationId is already a long, so it is formatted directly into both
			// places in the SQL.
			if (Log.IsDebugEnabled) Log.Debug("Inside GetDocumentsIncludePrimaryByApplication");
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetDocumentsIncludePrimaryByApplication"))
			{
				try
				{
					var dbProvider = GetDbProvider();

					string primaryWherePostgres = string.Empty;
					// Same PostgreSql cast of the submission key for the IN comparison with
					// MetadataValue as in Query2DataSet.
					if (dbProvider == DbProvider.PostgreSql)
					{
						primaryWherePostgres = @"CAST(ecPriS.SubmissionKey as character varying)";
					}
					else
					{
						primaryWherePostgres = @"ecPriS.SubmissionKey";
					}

					var ds = new DataSet("velvovo_dmsdocument");

					var sql = @"select distinct d.* from velvovo_dmsdocument d join velvovo_dmsversion v on d.dmsdocumentkey = v.dmsdocumentkey 
								join velvovo_dmsrendition r on v.dmsversionkey = r.dmsversionkey 
								join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 
								join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 " +
								string.Format(@"join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {0} ", applicationId) +
								@"UNION
								SELECT DISTINCT velvovoPriDD.* FROM VELVOVO_DMSDOCUMENT velvovoPriDD 
									INNER JOIN VELVOVO_DMSVERSION velvovoPriDV ON velvovoPriDD.DmsDocumentKey = velvovoPriDV.DmsDocumentKey 
									INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
									INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
									INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
									INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
									INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
								WHERE " + primaryWherePostgres + @" in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG 
																						INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
																						INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
																						INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
																							WHERE ecT.TemplateName = 'us-admin-primary' " +
									string.Format(@"AND nonPriS.ApplicationKey = {0} ", applicationId) +
									@"AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
																				AND nonPriM.MetadataName = 'Primary Submission Key') ";

					// A single table is added to a DataSet named velvovo_dmsdocument, the same
					// shape that Query1DataSet and Query2DataSet return.
					var dt1 = TrsGenericConnectCommand1Param("GetDocumentsIncludePrimaryByApplication", CommandType.Text, sql, QueryTableDelegate, "velvovo_dmsdocument");

					ds.Tables.Add(dt1);

					return ds;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetDocumentsIncludePrimaryByApplication threw exception: ", ex);
					CustomErrorDetail errdetails = new CustomErrorDetail("GetDocumentsIncludePrimaryByApplication threw exception", ex.Message);
					throw new Exception(errdetails.ErrorString);
				}
			}
		}
	}
}
