/*
 * Inserts, updates and deletes IpubToccontent rows through the stored procedures
 * spIPUBTOCContentInsert, spIPUBTOCContentUpdate and spIPUBTOCContentDelete. Each public method
 * passes its procedure name and a protected delegate to the base helper
 * TrsGenericConnectCommand1Param. The delegate adds the parameters to the command it is given and
 * executes it. TOCKey is always bound directly, while the optional fields go through AssignValue
 * with DBNull.Value as the alternative value. Delegates log and rethrow the original exception,
 * and public methods log it again and throw a plain Exception built from CustomErrorDetail.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
	public class TocContentDBAccess : DBAccess, ITocContentDBAccess
	{
		public override string Name => "TOCCONTENT";

		/// <summary>
		/// One logger is shared by all instances and named after this class.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Database methods

		#region IRepository methods
		#region AddNew(Object param)
		/// <summary>
		/// The new key is returned through the output parameter TOCContentKey, which is seeded with
		/// 0 and read after ExecuteNonQuery. TOCKey is assigned as-is, while every other field goes
		/// through AssignValue with DBNull.Value supplied as the fallback.
		/// </summary>
		protected long? AddNewDelegate(ITrsDbCommand insertCommand, IpubToccontent param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
			{
				try
				{
					IDbDataParameter returnID = insertCommand.Parameters.Add("TOCContentKey", OleDbType.BigInt, 0, "TOCContentKey");
					returnID.Direction = ParameterDirection.Output;
					returnID.Value = 0;
					AssignValue(insertCommand.Parameters.Add("TOCPdfObjectKey", OleDbType.BigInt, 0, "TOCPdfObjectKey"), param.TocPdfObjectKey, DBNull.Value);
					AssignValue(insertCommand.Parameters.Add("TOCWordObjectKey", OleDbType.BigInt, 100, "TOCWordObjectKey"), param.TocWordObjectKey, DBNull.Value);
					insertCommand.Parameters.Add("TOCKey", OleDbType.BigInt, 0, "TOCKey").Value = param.TocKey;
					AssignValue(insertCommand.Parameters.Add("BookmarkLevels", OleDbType.VarWChar, 50, "BookmarkLevels"), param.BookmarkLevels, DBNull.Value);
					AssignValue(insertCommand.Parameters.Add("ReferenceObjectKey", OleDbType.BigInt, 0, "ReferenceObjectKey"), param.ReferenceObjectKey, DBNull.Value);
					AssignValue(insertCommand.Parameters.Add("GoToLevel", OleDbType.SmallInt, 0, "GoToLevel"), param.Gotolevel, DBNull.Value);
					AssignValue(insertCommand.Parameters.Add("MatchRules", OleDbType.VarWChar, 2000, "MatchRules"), param.Matchrules, DBNull.Value);
					insertCommand.ExecuteNonQuery();
					// The direct unbox succeeds only when the procedure has written a boxed long
					// or null over the seeded value.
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
		/// Returns the key produced by spIPUBTOCContentInsert. Failures reach callers carrying only
		/// the message text, without the original exception attached.
		/// </summary>
		public long? AddNew(IpubToccontent param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
			{
				try
				{
					return TrsGenericConnectCommand1Param(nameof(AddNew), CommandType.StoredProcedure, "spIPUBTOCContentInsert", AddNewDelegate, param);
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
		#region Delete(Object param)
		/// <summary>
		/// Binds the single key the procedure deletes by, and returns whatever row count
		/// ExecuteNonQuery reports for the procedure call.
		/// </summary>
		protected long? DeleteDelegate(ITrsDbCommand deleteCommand, long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
			{
				try
				{
					deleteCommand.Parameters.Add("TOCContentKey", OleDbType.BigInt, 0, "TOCContentKey").Value = param;
					return deleteCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Runs spIPUBTOCContentDelete for one TOCContentKey through DeleteDelegate, wrapping
		/// failures like AddNew.
		/// </summary>
		public long? Delete(long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
			{
				try
				{
					return TrsGenericConnectCommand1Param(nameof(Delete), CommandType.StoredProcedure, "spIPUBTOCContentDelete", DeleteDelegate, param);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
					CustomErrorDetail errDetail = new CustomErrorDetail("Delete threw exception", ex.Message);
					throw new Exception(errDetail.ErrorString);
				}
			}
		}
		#endregion
		#region Find(Object param)
		public IpubToccontent Find(long param)
		{
			throw new NotImplementedException();
		}
		#endregion
		#region Update(Object param)
		/// <summary>
		/// TOCContentKey identifies the row. The remaining parameters mirror AddNewDelegate, so
		/// nullable fields are sent through AssignValue with DBNull.Value as the fallback.
		/// </summary>
		protected long? UpdateDelegate(ITrsDbCommand updateCommand, IpubToccontent param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
			{
				try
				{
					updateCommand.Parameters.Add("TOCContentKey", OleDbType.BigInt, 0, "TOCContentKey").Value = param.TocContentKey;
					AssignValue(updateCommand.Parameters.Add("TOCPdfObjectKey", OleDbType.BigInt, 0, "TOCPdfObjectKey"), param.TocPdfObjectKey, DBNull.Value);
					AssignValue(updateCommand.Parameters.Add("TOCWordObjectKey", OleDbType.BigInt, 100, "TOCWordObjectKey"), param.TocWordObjectKey, DBNull.Value);
					updateCommand.Parameters.Add("TOCKey", OleDbType.BigInt, 0, "TOCKey").Value = param.TocKey;
					AssignValue(updateCommand.Parameters.Add("BookmarkLevels", OleDbType.VarWChar, 50, "BookmarkLevels"), param.BookmarkLevels, DBNull.Value);
					AssignValue(updateCommand.Parameters.Add("ReferenceObjectKey", OleDbType.BigInt, 0, "ReferenceObjectKey"), param.ReferenceObjectKey, DBNull.Value);
					AssignValue(updateCommand.Parameters.Add("GoToLevel", OleDbType.SmallInt, 0, "GoToLevel"), param.Gotolevel, DBNull.Value);
					AssignValue(updateCommand.Parameters.Add("MatchRules", OleDbType.VarWChar, 2000, "MatchRules"), param.Matchrules, DBNull.Value);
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
		/// Runs spIPUBTOCContentUpdate through UpdateDelegate and returns its reported row count.
		/// </summary>
		public long? Update(IpubToccontent param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
			{
				try
				{
					return TrsGenericConnectCommand1Param(nameof(Update), CommandType.StoredProcedure, "spIPUBTOCContentUpdate", UpdateDelegate, param);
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
		#endregion
		#endregion
	}
}
