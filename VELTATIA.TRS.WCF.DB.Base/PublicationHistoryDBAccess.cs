/*
 * Data access for the ipub_publicationhistory table. Public methods open a timer and pass SQL text
 * or a stored procedure name, with a delegate, to the inherited generic helpers. Any failure is
 * turned into a plain Exception carrying the CustomErrorDetail text. New entries go through
 * spIPUBPublicationHistoryInsert, which returns the new key. Reads build single-table DataSets
 * from SQL text with the values formatted straight into it. Find and Update throw
 * NotSupportedException, so entries can be added, deleted and listed but not fetched or changed by
 * key.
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
using VELTATIA.TRS.DB.Interface.Tables;

using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
	/// <summary>
	/// Publication History class contains CRUD operations on the 'ipub_publicationhistory' Table
	/// </summary>
	public class PublicationHistoryDBAccess : DBAccess, IPublicationHistoryDBAccess
	{
		/// <summary>
		/// Per-type logger shared by all instances and used by the timing scopes.
		/// </summary>
		private static readonly log4net.ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Properties - Overridable by deriving classes
		public override string Name
		{
			get
			{
				return "PUBLICATIONHISTORY";
			}
		}
		#endregion

		#region Add Methods
		#region AddNewDelegate
		/// <summary>
		/// Trs generic Delegate for adding the history to the 'ipub_publicationhistory' table. An new history entry for every added record is added                             
		/// </summary>
		/// <param name="insertCommand">ITrsDbCommand object that implements individual database command object.</param>
		/// <param name="param">An IpubPublicationhistory object that holds the 'ipub_publicationhistory' table information.</param>
		/// <returns>Long Value of the History primary key or null</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "No issue found with the objects.")]
		protected long? AddNewDelegate(ITrsDbCommand insertCommand, IpubPublicationhistory param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{

					// The new history key comes back through this output parameter and is read
					// after ExecuteNonQuery; unlike the metadata insert, no initial value is set.
					IDbDataParameter output = insertCommand.Parameters.Add("HistoryKey", System.Data.OleDb.OleDbType.BigInt, 0, "HistoryKey");
					output.Direction = ParameterDirection.Output;
					insertCommand.Parameters.Add("PublicationKey", System.Data.OleDb.OleDbType.BigInt, 0, "PublicationKey").Value = param.PublicationKey;
					insertCommand.Parameters.Add("ActionCode", System.Data.OleDb.OleDbType.Integer, 0, "ActionCode").Value = param.ActionCode;
					insertCommand.Parameters.Add("UserName", System.Data.OleDb.OleDbType.VarWChar, 100, "UserName").Value = param.UserName;                    
					// The action date comes from the inherited GetCurrentDateTime at insert time,
					// not from param.
					insertCommand.Parameters.Add("ActionDate", System.Data.OleDb.OleDbType.Date, 8, "ActionDate").Value = GetCurrentDateTime();
					insertCommand.Parameters.Add("ReasonForChange", System.Data.OleDb.OleDbType.VarWChar, 2500, "ReasonForChange").Value = param.ReasonForChange;
					insertCommand.Parameters.Add("StringResourceId", System.Data.OleDb.OleDbType.VarWChar, 400, "StringResourceId").Value = param.StringResourceId;

					// Param0 to Param5 are free-text slots of up to 2000 characters each.
					// GetAllPublicationHistoryInfo casts Param5 to a number, so non-empty
					// non-numeric text there makes that query fail for the entry's action code.
					insertCommand.Parameters.Add("Param0", System.Data.OleDb.OleDbType.VarWChar, 2000, "Param0").Value = param.Param0;
					insertCommand.Parameters.Add("Param1", System.Data.OleDb.OleDbType.VarWChar, 2000, "Param1").Value = param.Param1;
					insertCommand.Parameters.Add("Param2", System.Data.OleDb.OleDbType.VarWChar, 2000, "Param2").Value = param.Param2;
					insertCommand.Parameters.Add("Param3", System.Data.OleDb.OleDbType.VarWChar, 2000, "Param3").Value = param.Param3;
					insertCommand.Parameters.Add("Param4", System.Data.OleDb.OleDbType.VarWChar, 2000, "Param4").Value = param.Param4;
					insertCommand.Parameters.Add("Param5", System.Data.OleDb.OleDbType.VarWChar, 2000, "Param5").Value = param.Param5;                    
					
					insertCommand.ExecuteNonQuery();

					// The key assigned by the procedure, say 3120, becomes AddNew's return value.
					return (long?)output.Value;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Adds a new history for 'ipub_publicationhistory' table
		/// </summary>
		/// <param name="param">An IpubPublicationhistory object that holds the 'ipub_publicationhistory' table information.</param>
		/// <returns>Long Value of the HistoryKey </returns>
		public long? AddNew(IpubPublicationhistory param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside AddNew(IpubPublicationhistory)");
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					return TrsGenericConnectCommand1Param<long?, IpubPublicationhistory>("AddNew", CommandType.StoredProcedure, "spIPUBPublicationHistoryInsert", AddNewDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNew(IpubPublicationhistory) threw exception: ", ex);
					CustomErrorDetail errObj = new CustomErrorDetail("AddNew(IpubPublicationhistory) threw exception", ex.Message);                    
					throw new Exception(errObj.ErrorString);
				}
			}
		}
		#endregion
		#endregion

		#region Delete Methods
		/// <summary>
		/// Delete a history record from the 'ipub_publicationhistory' table
		/// </summary>
		/// <param name="param">The history key of the record to delete.</param>
		/// <returns>Nullable Long like rows affected</returns>
		public long? Delete(long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{

					// The long key is written into the text as a plain number, e.g. 77 gives "...
					// where historykey = 77".
					string commandText = string.Format("delete from ipub_publicationhistory where historykey = {0}", param);

					return TrsGenericConnectCommand<int>("Delete", CommandType.Text, commandText, ExecuteNoneQueryDelegate);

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
		/// param must be a boxed long, because the cast unboxes: a boxed int such as 5 throws
		/// InvalidCastException, which is then wrapped below.
		/// </summary>
		public override DataSet Query1DataSet(object param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log))
			{
				try
				{
					DataSet resultData = new DataSet();
					long publicationKey = (long)param;
					// This constant is written into every row as a SubjectType column, next to a
					// PublicationKey alias.
					int subjectType = 8;
					// For key 42 this yields "select publicationkey as PublicationKey, 8 as
					// SubjectType, ipub_publicationhistory.* from ipub_publicationhistory where
					// publicationkey = 42 order by actiondate DESC", so the newest entry comes
					// first.
					string commandText = string.Format(
						"select publicationkey as {0}, {1} as {2}, ipub_publicationhistory.* from ipub_publicationhistory " +
						"where publicationkey = {3} order by actiondate DESC",
						"PublicationKey",
						subjectType,
						"SubjectType",
						publicationKey);
					resultData.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, commandText, QueryTableDelegate,
						"ipub_publicationhistory"));

					return resultData;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNew(IpubPublicationhistory) threw exception: ", ex);
					CustomErrorDetail errObj = new CustomErrorDetail("AddNew(IpubPublicationhistory) threw exception", ex.Message);
					throw new Exception(errObj.ErrorString);
				}
			}
		}

        /// <summary>
        /// Returns one row per publication for the given action code. ACTION_DATE and MAX_JOB_KEY
        /// are separate maxima, so they can come from different history rows. PARAM5 is text, so
        /// it is cast to a number before its maximum is taken; an empty PARAM5 counts as null.
        /// </summary>
        public DataSet GetAllPublicationHistoryInfo(long actionCode)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log))
            {
                try
                {
                    DataSet resultData = new DataSet();
                    System.Text.StringBuilder sbCommandText = new System.Text.StringBuilder();
                    sbCommandText.Append(" SELECT PUBLICATIONKEY as \"PUBLICATION_KEY\", ");
                    sbCommandText.Append("			MAX(ACTIONDATE) as \"ACTION_DATE\", ");
                    // For rows with PARAM5 "12", "" and "9" the result is 12; if every PARAM5 of a
                    // publication is empty the result is null. A non-empty, non-numeric PARAM5
                    // makes the cast, and so the whole query, fail.
                    sbCommandText.Append("			MAX(CAST(NULLIF(PARAM5, '') AS NUMERIC)) as \"MAX_JOB_KEY\"	");
                    sbCommandText.Append(" FROM IPUB_PUBLICATIONHISTORY ");
                    // The action code is a long, so it is appended as a plain number; the result
                    // table is named "PublicationHistoryInfo".
                    sbCommandText.Append(" WHERE ACTIONCODE = ").Append(actionCode);
                    sbCommandText.Append(" GROUP BY PUBLICATIONKEY ");
                    resultData.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetAllPublicationHistoryInfo", CommandType.Text, sbCommandText.ToString(), QueryTableDelegate, "PublicationHistoryInfo"));
                    return resultData;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllPublicationHistoryInfo threw exception: ", ex);
                    CustomErrorDetail errObj = new CustomErrorDetail("GetAllPublicationHistoryInfo threw exception", ex.Message);
                    throw new Exception(errObj.ErrorString);
                }
            }
        }
        #endregion

        #region Unsupported Methods
        /// <summary>
        /// Any call throws NotSupportedException; no lookup by history key is done here.
        /// </summary>
        public IpubPublicationhistory Find(long param)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Any call throws NotSupportedException, so history entries are never changed through this
        /// class.
        /// </summary>
        public long? Update(IpubPublicationhistory param)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
