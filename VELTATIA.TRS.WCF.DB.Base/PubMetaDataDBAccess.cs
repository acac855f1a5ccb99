/*
 * Data access for the ipub_MetaData table, built on the inherited DBAccess helpers. Each public
 * method opens a timing scope and passes SQL text or a stored procedure name, together with a
 * delegate, to a generic connect-and-command helper. That delegate fills the command's parameters,
 * runs the command and shapes the result. Delegates log and rethrow the original exception. The
 * public methods log it again and replace it with a plain Exception carrying the CustomErrorDetail
 * text, so callers only see that message. Queries with '?' markers bind by position, so parameters
 * are added in marker order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Reflection;
using log4net;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;

using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;


namespace VELTATIA.TRS.WCF.DB.Base
{
	/// <summary>
	/// Base implementation class that contains Query methods for the 'ipub_MetaData' Table
	/// </summary>
	public class PubMetaDataDBAccess : DBAccess, IPubMetaDataDBAccess
	{
		/// <summary>
		/// One logger per declaring type, shared by all instances and used both for error entries
		/// and for the database timing scopes.
		/// </summary>
		private static readonly log4net.ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Properties - Overridable by deriving classes
		/// <summary>
		/// Fixed identifier this class exposes through the overridable Name member of DBAccess.
		/// </summary>
		public override string Name
		{
			get
			{
				return "PUBMETADATA";
			}
		}
		#endregion

		#region Add Methods
		#region AddNewDelegate
		/// <summary>
		/// Trs generic Delegate for adding a new record to the 'ipub_MetaData' table.                             
		/// </summary>
		/// <param name="insertCommand">ITrsDbCommand object that implements individual database command object.</param>
		/// <param name="param">An IpubMetadata object that holds the 'ipub_MetaData' table information.</param>
		/// <returns>Long Value of the MetaData primary key or null</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "No issue found with the objects.")]
		protected long? AddNewDelegate(ITrsDbCommand insertCommand, IpubMetadata param)
		{

			// This timer sits inside the one opened by AddNew, so a single insert is timed twice:
			// once for the whole call and once for this database step.
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					// This output parameter carries the new key back from spIpubMetadataInsert. It
					// starts at 0 and is only meaningful once ExecuteNonQuery has returned.
					IDbDataParameter output = insertCommand.Parameters.Add("MetaDataKey", System.Data.OleDb.OleDbType.BigInt, 0, "MetaDataKey");
					output.Direction = ParameterDirection.Output;output.Value = 0;
					insertCommand.Parameters.Add("MetaDataEntryKey", System.Data.OleDb.OleDbType.BigInt, 0, "MetaDataEntryKey").Value = param.Metadataentrykey;
					// Name and value are sent as Unicode strings with declared sizes of 100 and
					// 2000 characters, and SortOrder is declared as a double.
					insertCommand.Parameters.Add("MetaDataName", System.Data.OleDb.OleDbType.VarWChar, 100, "MetaDataName").Value = param.Metadataname;
					insertCommand.Parameters.Add("MetaDataValue", System.Data.OleDb.OleDbType.VarWChar, 2000, "MetaDataValue").Value = param.Metadatavalue;
					insertCommand.Parameters.Add("SortOrder", System.Data.OleDb.OleDbType.Double, 0, "SortOrder").Value = param.Sortorder;

					insertCommand.ExecuteNonQuery();

					// The cast reads whatever the procedure wrote to the output parameter; if it
					// assigns key 1051, AddNew returns 1051.
					return (long?)output.Value;
				}
				catch (Exception ex)
				{
					// The public caller logs the same failure again, so one error gives two log
					// entries; the bare throw keeps the original stack for that caller.
					if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Adds a new record for 'ipub_MetaData' table
		/// </summary>
		/// <param name="param">An IpubMetadata object that holds the 'ipub_MetaData' table information.</param>
		/// <returns>Long Value of the MetaData primary key</returns>
		public long? AddNew(IpubMetadata param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					// The helper receives the procedure name and AddNewDelegate, whose signature
					// takes the command plus this same param, and returns the delegate's result.
					return TrsGenericConnectCommand1Param<long?, IpubMetadata>("AddNew", CommandType.StoredProcedure, "spIpubMetadataInsert", AddNewDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
					// Only the message text survives in the new Exception; the original type and
					// stack trace are lost to callers, though both were logged just above.
					CustomErrorDetail errObj = new CustomErrorDetail("AddNew threw exception", ex.Message);
					throw new Exception(errObj.ErrorString);
				}
			}
		}
		#endregion
		#endregion

		#region Delete Methods
		/// <summary>
		/// Delete a IpubMetadata record from IpubMetadata table
		/// </summary>
		/// <param name="param">The metadata key of the record to delete.</param>
		/// <returns>Nullable Long like row affected</returns>
		public long? Delete(long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					// The key is a long, so string.Format writes it as a plain number: 42 gives
					// "delete from ipub_metadata where metadatakey = 42", and no parameter is
					// added to the command.
					string commandText = string.Format("delete from ipub_metadata where metadatakey = {0}", param);			
					// The int produced through ExecuteNoneQueryDelegate is widened to long? on
					// return.
					return TrsGenericConnectCommand<int>("AddNew", CommandType.Text, commandText, ExecuteNoneQueryDelegate);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
					CustomErrorDetail errObj = new CustomErrorDetail("Delete threw exception", ex.Message);
					throw new Exception(errObj.ErrorString);
				}
			}
		}
		#endregion

		#region Find Methods
		/// <summary>
		/// Binds the key to the single '?' of the query built in Find and maps at most one row to
		/// an IpubMetadata; when the reader yields no rows the result stays null.
		/// </summary>
		protected IpubMetadata FindDelegate(ITrsDbCommand cmd, long metadataKey)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					cmd.Parameters.Add("MetaDataKey", System.Data.OleDb.OleDbType.BigInt, 0, "MetaDataKey").Value = metadataKey;
					IpubMetadata ipubMetadata = null;

					using (IDataReader readerMetadata = cmd.ExecuteReader())
					{
						while (readerMetadata.Read())
						{
							// Both keys are parsed from their string form, so a DBNull in either
							// makes long.Parse throw, and the catch below logs and rethrows it.
							ipubMetadata = new IpubMetadata()
							{
								Metadatakey = long.Parse(readerMetadata["MetaDataKey"].ToString()),
								Metadataentrykey = long.Parse(readerMetadata["MetaDataEntryKey"].ToString())
							};
							ipubMetadata.Metadataname = readerMetadata["MetaDataName"] == DBNull.Value ? "" : readerMetadata["MetaDataName"].ToString();
							ipubMetadata.Metadatavalue = readerMetadata["MetaDataValue"] == DBNull.Value ? "" : readerMetadata["MetaDataValue"].ToString();
							// A null SortOrder stays null rather than becoming 0; a stored 2.5
							// comes back as 2.5f after the string round trip.
							ipubMetadata.Sortorder = readerMetadata["SortOrder"] == DBNull.Value ? (float?)null : float.Parse(readerMetadata["SortOrder"].ToString());
							// Only the first row is mapped; any further rows are ignored.
							break;                            
						}
					}
					return ipubMetadata;

				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Finds a record from IpubMetadata table
		/// </summary>
		/// <param name="param">The metadata key of the record to find.</param>
		/// <returns>An IpubMetadata object. null if no match was found.</returns>
		public IpubMetadata Find(long param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Find(Ipub_Metadata)");
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					string commandText = "select * from Ipub_Metadata where MetadataKey = ?";
					// The long key is handed to FindDelegate, which binds it to the '?' in
					// commandText.
					return TrsGenericConnectCommand1Param<IpubMetadata, long>("Find", CommandType.Text, commandText, FindDelegate, param);

				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
					CustomErrorDetail errObj = new CustomErrorDetail("Find threw exception", ex.Message);
					throw new Exception(errObj.ErrorString);
				}
			}
		}
		#endregion

		#region Update Methods
		/// <summary>
		/// Only the key, value and sort order are sent to spIpubMetadataUpdate; no parameter
		/// carries the name or entry key. The int from ExecuteNonQuery is returned widened to
		/// long?.
		/// </summary>
		protected long? UpdateDelegate(ITrsDbCommand updateCommand, IpubMetadata param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					updateCommand.Parameters.Add("MetaDataKey", System.Data.OleDb.OleDbType.BigInt, 0, "MetaDataKey").Value = param.Metadatakey;
					updateCommand.Parameters.Add("MetaDataValue", System.Data.OleDb.OleDbType.VarWChar, 2000, "MetaDataValue").Value = param.Metadatavalue;
					updateCommand.Parameters.Add("SortOrder", System.Data.OleDb.OleDbType.Double, 0, "SortOrder").Value = param.Sortorder;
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
		/// Updates a record to the IpubMetadata table
		/// </summary>
		/// <param name="param">An IpubMetadata object that holds the 'IpubMetadata' table information.</param>
		/// <returns>Nullable Long like rows affected</returns>
		public long? Update(IpubMetadata param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					return TrsGenericConnectCommand1Param<long?, IpubMetadata>("Update", CommandType.StoredProcedure, "spIpubMetadataUpdate", UpdateDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
					CustomErrorDetail errObj = new CustomErrorDetail("Update threw exception", ex.Message);
					throw new Exception(errObj.ErrorString);
				}
			}
		}
		#endregion

		#region Special Methods
		/// <summary>
		/// Get list of metadata with the given name, one record per distinct value.
		/// </summary>
		/// <param name="metaDataName">The metadata name to look for.</param>
		/// <returns>A DataSet containing the publication meta data with the given name.</returns>
		public DataSet GetMetaDataByName(string metaDataName)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					// On normal return the DataSet holds exactly one table.
					DataSet resultData = new DataSet();
                    string subQuery = null;
                    // The two branches differ only in the GROUP BY expression. On SQL Server the
                    // value is grouped as varbinary(4000), so values are compared byte by byte
                    // instead of under the column's collation. For example, "abc" and "ABC" form
                    // separate groups there even where a case-insensitive collation would merge
                    // them.
                    if (this.GetDbProvider() == DbProvider.SqlServer)
                    {
                        // Returns full rows with the given name, but only the row with the
                        // smallest key for each distinct value. For example, keys 5 "A", 7 "A" and
                        // 9 "B" give rows 5 and 9. The name fills two '?' markers, which is why
                        // the delegate binds it twice.
                        subQuery = "select * from ipub_metadata " +
                            "  where " +
                            " metadataname " +
                            " = ? " +
                            "and " +
                            "metadatakey " +
                            "in" +
                            "( " +
                            "select min(y.metadatakey) " +
                            "from ipub_metadata y " +
                            "where " +
                            " metadataname " +
                            " = ? " +
                            "group by CAST(y.metadatavalue AS varbinary(4000))" +
                            " )";
                    } else
					{
                        subQuery = "select * from ipub_metadata " +
                            "  where " +
                            " metadataname " +
                            " = ? " +
                            "and " +
                            "metadatakey " +
                            "in" +
                            "( " +
                            "select min(y.metadatakey) " +
                            "from ipub_metadata y " +
                            "where " +
                            " metadataname " +
                            " = ? " +
                            "group by y.metadatavalue" +
                            " )";
                    }

                            // The name goes to GetMetaDataByNameDelegate, and the DataTable it
                            // returns becomes the set's only table.
                            resultData.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetMetaDataByName", CommandType.Text, subQuery, GetMetaDataByNameDelegate, metaDataName));
					return resultData;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetMetaDataByName threw exception: ", ex);
					CustomErrorDetail errObj = new CustomErrorDetail("GetMetaDataByName threw exception", ex.Message);
					throw new Exception(errObj.ErrorString);
				}
			}
		}

		/// <summary>
		/// Adds the name once for each '?' in the query (outer filter first, then the subquery) and
		/// lets QueryTableDelegate run the command into a table named "ipub_metadata". Both
		/// parameters share a name, since binding follows their order.
		/// </summary>
		private DataTable GetMetaDataByNameDelegate(ITrsDbCommand cmd, string metaDataName)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside GetMetaDataByNameDelegate");
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					cmd.Parameters.Add("MetaDataName", System.Data.OleDb.OleDbType.VarWChar, 200, "MetaDataName").Value = metaDataName;
					cmd.Parameters.Add("MetaDataName", System.Data.OleDb.OleDbType.VarWChar, 200, "MetaDataName").Value = metaDataName;
					DataTable dtResult = QueryTableDelegate(cmd, "ipub_metadata");
					return dtResult;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetMetaDataByNameDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Lists all metadata rows of one entry by ascending sortorder. Convert.ToInt64 accepts an
		/// int 12 or a string "12" alike, and a null param becomes 0, so it matches entry key 0. A
		/// non-numeric string throws FormatException, which is wrapped below.
		/// </summary>
		public override DataSet Query1DataSet(object param0)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					DataSet resultData = new DataSet();
					long metaDataEntryKey = Convert.ToInt64(param0);
					string commandText = string.Format(
						"select * from " +
						"ipub_metadata " +
						"where metadataentrykey = {0} order by sortorder asc", metaDataEntryKey);
					// The command text is already complete here, so the only argument passed on to
					// QueryTableDelegate is the table name "ipub_metadata".
					resultData.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, commandText, QueryTableDelegate, "ipub_metadata"));
					return resultData;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("GetMetaDataByName threw exception: ", ex);
					CustomErrorDetail errObj = new CustomErrorDetail("GetMetaDataByName threw exception", ex.Message);
					throw new Exception(errObj.ErrorString);
				}
			}
		}
		#endregion
	}
}
