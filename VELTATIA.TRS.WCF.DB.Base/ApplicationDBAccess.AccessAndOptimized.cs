/*
 * Reads application records, and the tables that make up an opened application, from the
 * relational database. Public lookups fetch the application row by name or key.
 * GetFullOptimizedApplicationByKey stores the caller's user key in UserKey, resolves the
 * application key and then appends the tables of OpenApplicationbyKey. The task-returning helpers
 * each build one query text, often splitting long key lists into batches, and
 * OpenOptimizedApplicationbyKey starts them together and waits for all of them. Public lookups log
 * and rethrow, while most helpers log and hand back an empty or null table.
 */
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using ObjectType = VELTATIA.TRS.DB.Interface.Tables.ObjectType;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.WCF.DB.Base
{
	public partial class ApplicationDBAccess : DBAccess, IApplicationDBAccess
	{
		/// <summary>
		/// Returns a DataSet holding one table with the non-deleted application rows whose name
		/// equals applicationName.
		/// </summary>
		public DataSet GetSimpleApplicationByName(string applicationName)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetSimpleApplicationByName"))
			{
				try
				{
					DataSet ds = new DataSet();
					// The name goes in as a "?" placeholder and is handed to
					// QueryApplicationByNameDelegate with the query, rather than being written
					// into the text as the key lookups do.
					string strSql = "select * from ectd_application where applicationname = ? and IsDeleted = 0";
					
					ds.Tables.Add(TrsGenericConnectCommand1Param(
						"Query", CommandType.Text, strSql
						, QueryApplicationByNameDelegate, applicationName));
					return ds;
				}
				catch (Exception exc)
				{
					if (Log.IsErrorEnabled) Log.Error("GetSimpleApplicationByName threw exception", exc);

					CustomErrorDetail err = new CustomErrorDetail("GetSimpleApplicationByName threw exception", exc.Message);
					// The thrown exception carries only the CustomErrorDetail string; the original
					// exception and its stack reach only the log above.
					throw new Exception(err.ErrorString);
				}
			}
		}

		/// <summary>
		/// Same lookup as by name but keyed on applicationkey; a deleted application yields an
		/// empty table, unlike GetSimpleApplicationIncludeDeletedAppByKey.
		/// </summary>
		public DataSet GetSimpleApplicationByKey(long appid)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetSimpleApplicationByKey"))
			{
				try
				{
					DataSet ds = new DataSet();
					// appid is a long, so the formatted text holds only digits and an optional
					// minus sign.
					string strSql = string.Format("select * from ectd_application where applicationkey = {0} and IsDeleted = 0", appid);
					
					ds.Tables.Add(TrsGenericConnectCommand1Param(
						"Query", CommandType.Text, strSql
						, QueryTableDelegate, "ectd_application"));
					return ds;
				}
				catch (Exception exc)
				{
					if (Log.IsErrorEnabled) Log.Error("GetSimpleApplicationByKey threw exception", exc);

					CustomErrorDetail err = new CustomErrorDetail("GetSimpleApplicationByKey threw exception", exc.Message);
					throw new Exception(err.ErrorString);
				}
			}
		}
		
		/// <summary>
		/// Gets a simple application by key, including deleted applications.
		/// </summary>
		/// <param name="appid">Application Id</param>
		/// <returns>A dataset with the application meta data.</returns>
		public DataSet GetSimpleApplicationIncludeDeletedAppByKey(long appid)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetSimpleApplicationByKey"))
			{
				try
				{
					DataSet ds = new DataSet();
					string strSql = string.Format("select * from ectd_application where applicationkey = {0}", appid);
					
					ds.Tables.Add(TrsGenericConnectCommand1Param(
						"Query", CommandType.Text, strSql
						, QueryTableDelegate, "ectd_application"));
					return ds;
				}
				catch (Exception exc)
				{
					if (Log.IsErrorEnabled) Log.Error("GetSimpleApplicationByKey threw exception", exc);

					CustomErrorDetail err = new CustomErrorDetail("GetSimpleApplicationByKey threw exception", exc.Message);
					throw new Exception(err.ErrorString);
				}
			}
		}

		/// <summary>
		/// Returns the folder node locks on the given submissions that are newer than the
		/// auto-release cutoff. There is no catch here, so a failing query faults the task, and the
		/// Task.WhenAll in OpenOptimizedApplicationbyKey rethrows it.
		/// </summary>
		private Task<DataTable> OpenApplicationEditLock(IEnumerable<long> submissionKeys)
		{
			return Task.Run(() =>
			{
				using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationEditLock"))
				{
					long autoReleaseHours = 0;
					// A missing or non-numeric setting leaves autoReleaseHours at 0, so the cutoff
					// is the current time and only locks dated later than now match.
					long.TryParse(System.Configuration.ConfigurationSettings.AppSettings["AutoReleaseLockSectionTime"], out autoReleaseHours);
					// With a setting of 8 the cutoff is eight hours before now; locks older than
					// that are treated as released and left out.
					System.DateTime expectedDate = System.DateTime.Now.AddHours(-autoReleaseHours);

					DataTable dt = new DataTable("ectd_editlock");

					DbProvider dbProvider = GetDbProvider();
					// This default is the provider's invariant yyyy-MM-dd HH:mm:ss literal (style 120
					// for SQL Server), read the same whatever the culture. Only Oracle replaces it.
					string strWhere = CreateDateString(dbProvider, expectedDate);
					switch(dbProvider)
					{
						// Oracle needs an explicit TO_DATE whose mask describes the same layout as
						// the .NET pattern yyyy-MM-dd HH:mm:ss, with HH24 matching the 24-hour HH.
						case DbProvider.OracleProvider: 
							string dbFormatDateTime = "YYYY-MM-DD HH24:MI:SS";
							strWhere = "TO_DATE( '" + expectedDate.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + dbFormatDateTime + "')";
							break;
						case DbProvider.MicrosoftSqlProvider:
						case DbProvider.HyperSqlProvider:
						case DbProvider.OdbcProvider:
							break;
						default:
							break;
					}

					// This is the general form with a single IN list. An empty key list gives "IN
					// (NULL)", which matches no lock, as "IN ()" is not valid SQL.
					string strSql = "SELECT FolderNodeLockKey, FolderNodekey, SubmissionKey, LockBy, LockDate " +
									"FROM ECTD_FOLDERNODELOCK WHERE SubmissionKey IN (" + (submissionKeys.Any() ? string.Join(",", submissionKeys.ToArray()) : "NULL") + ") " +
									"AND LockDate > "+ strWhere;

					// Oracle rejects an IN list with more than 1000 expressions, so for larger
					// sets the single list is replaced by several lists of up to 1000, joined with
					// OR inside one parenthesised group.
					if (dbProvider == DbProvider.OracleProvider && submissionKeys.Count() > 1000)
					{
						// Ceiling division: 2500 keys gives 2, then 2000 < 2500 raises it to 3,
						// for groups of 1000, 1000 and 500.
						int count = submissionKeys.Count()/1000;
						if (count * 1000 < submissionKeys.Count()) count++;
						strSql = "SELECT FolderNodeLockKey, FolderNodekey, SubmissionKey, LockBy, LockDate " +
						"FROM ECTD_FOLDERNODELOCK WHERE LockDate > "+ strWhere +" AND (";

						for (int i = 0; i < count; i++)
						{
							// submissionKeys is enumerated again for every Count, Skip and Take,
							// so a lazy sequence is re-evaluated each time and must yield the same
							// keys on every pass.
							var subKeys = submissionKeys.Skip(i*1000).Take(1000);
							if (subKeys.Count() > 0)
							{
								if (i > 0)
								{
									strSql += " OR ";
								}

								strSql += $"SubmissionKey IN ({string.Join( ",", string.Join(",",subKeys))})";
							}
						}

						strSql += ")";
					}
					
					dt = TrsGenericConnectCommand1Param(
						"Retrieve [OPEN] Edit Lock", CommandType.Text, strSql
						, QueryTableDelegate, "ectd_editlock");

					return dt;
				}
			});
		}

		/// <summary>
		/// Gets the list of process with appid.
		/// </summary>
		/// <param name="appID">The application key.</param>
		/// <param name="submissionList">The submission list.</param>
		/// <returns></returns>
		private Task<DataTable> QueryGetListProcessWithAppID(long appID, IEnumerable<long> submissionList)
		{
			// Returns the distinct leafid values of process log entries for this application, or
			// an empty tbProcessLog table if the query fails.
			return Task.Run(() =>
			{
				if (Log.IsDebugEnabled) Log.Debug("Inside QueryGetListProcessWithAppID");

				using (LogTimerFactory.DatabaseRunTimer(Log, "QueryGetListProcessWithAppID"))
				{
					DataTable table = new DataTable("tbProcessLog");

					try
					{
						// Oracle stores an empty string as NULL, so a comparison with '' is never
						// true there and would filter out every row; the other providers get the
						// empty-string test as well.
						string criteria = GetDbProvider() == DbProvider.OracleProvider? "AND leafid IS NOT NULL" : "AND leafid != '' AND leafid IS NOT NULL";
						// The first branch matches jobs whose item is the application itself, and
						// the second matches jobs whose sub-item is any of its non-deleted
						// submissions. UNION merges both and removes duplicate leafid values.
						string strSql = $@"
										SELECT 
											leafid
										FROM velvovo_processlog pl
										JOIN velvovo_jobqueue jq 
											ON pl.jobkey = jq.jobkey
										WHERE jq.itemkey = {appID}
										  {criteria}
										  AND errortype != 0
										  AND errortype != 4

										UNION

										SELECT 
											leafid
										FROM velvovo_processlog pl
										JOIN velvovo_jobqueue jq 
											ON pl.jobkey = jq.jobkey
										WHERE jq.subitemkey IN (
													SELECT submissionkey 
													FROM ectd_submission 
													WHERE applicationkey = {appID} 
														AND isdeleted = 0
												)
										  {criteria}
										  AND errortype != 0
										  AND errortype != 4
										";

						table = TrsGenericConnectCommand1Param(
							nameof(QueryGetListProcessWithAppID), CommandType.Text, strSql
							, QueryTableDelegate, "tbProcessLog");
					}
					catch (Exception exc)
					{
						Log.Error("QueryGetListProcessWithAppID throws exception", exc);
					}

					return table;
				}
			});
		}

		/// <summary>
		/// Returns ACL bitmap rows for folder and leaf nodes whose ObjectKey is in submissionList,
		/// limited to the keys in UserKey when it is set. UserKey is read when the task runs, so it
		/// must be set before the task starts.
		/// </summary>
		public Task<DataTable> QueryGetExtendedAccessFromAclBitmap(long appID, IEnumerable<long> submissionList)
		{
			return Task.Run(() =>
			{
				string methodName = nameof(QueryGetExtendedAccessFromAclBitmap);
				if (Log.IsDebugEnabled) Log.Debug($"Inside {methodName}");

				using (LogTimerFactory.DatabaseRunTimer(Log, methodName))
				{
					string csTableName = "tbExtendedAccess";
					DataTable returnTable = new DataTable(csTableName);

					try
					{
						// With an empty submissionList the loop does not run and "1=1" remains, so
						// the query is not limited by ObjectKey at all.
						string csCondition = "1=1";

						// Keys go in IN lists of 100 joined with OR: 250 keys gives 2, raised to
						// 3, for lists of 100, 100 and 50.
						int iTimes = submissionList.Count()/100;
						if (iTimes*100 < submissionList.Count()) iTimes++;

						for (int i = 0; i < iTimes; i++)
						{
							var items = submissionList.Skip(i*100).Take(100);
							string tmpStr = string.Join(",", items);
							if (i == 0)
							{
								csCondition = $"ObjectKey IN ({tmpStr})";
							}
							else
							{
								csCondition += $" OR ObjectKey IN ({tmpStr})";
							}
						}
						
						string strSql = "";
						// UserKey may hold several keys separated by commas; ToSafeKeyList keeps
						// only the parts that parse as a long.
						if (!string.IsNullOrEmpty(UserKey))
						{
							strSql = $@"SELECT *
										FROM VELVOVO_ACLBITMAP a
										WHERE a.userkey in ({ToSafeKeyList(UserKey)})
										AND ObjectType in ({(int) ObjectType.FolderNode}, {(int) ObjectType.LeafNode})
										AND	({csCondition})";
						}
						else
						{
							strSql = $@"SELECT *
										FROM VELVOVO_ACLBITMAP a
										WHERE ObjectType in ({(int) ObjectType.FolderNode}, {(int) ObjectType.LeafNode})
											AND ({csCondition})";
						}
						
						returnTable = TrsGenericConnectCommand1Param(methodName,
							CommandType.Text, strSql
							, QueryTableDelegate, csTableName);
					}
					catch (Exception exc)
					{
						Log.Error($"{methodName} throws exception", exc);
					}

					return returnTable;
				}
			});
		}

		/// <summary>
		/// Same as QueryGetExtendedAccessFromAclBitmap, including the "1=1" case for an empty list,
		/// but restricted to folder node rows and returning a table named tbFolderExtendedAccess.
		/// </summary>
		public Task<DataTable> QueryGetExtendedAccessFromAclBitmapForFolder(long appID, IEnumerable<long> submissionList)
		{
			return Task.Run(() =>
			{
				string methodName = nameof(QueryGetExtendedAccessFromAclBitmapForFolder);
				if (Log.IsDebugEnabled) Log.Debug($"Inside {methodName}");

				using (LogTimerFactory.DatabaseRunTimer(Log, methodName))
				{
					string csTableName = "tbFolderExtendedAccess";
					DataTable returnTable = new DataTable(csTableName);

					try
					{
						string csCondition = "1=1";

						int iTimes = submissionList.Count()/100;
						if (iTimes*100 < submissionList.Count()) iTimes++;

						for (int i = 0; i < iTimes; i++)
						{
							var items = submissionList.Skip(i*100).Take(100);
							string tmpStr = string.Join(",", items);
							if (i == 0)
							{
								csCondition = $"ObjectKey IN ({tmpStr})";
							}
							else
							{
								csCondition += $" OR ObjectKey IN ({tmpStr})";
							}
						}
						
						string strSql = string.Empty;
						if (!string.IsNullOrEmpty(UserKey))
						{
							strSql = $@"SELECT *
										FROM VELVOVO_ACLBITMAP a
										WHERE a.userkey in ({ToSafeKeyList(UserKey)})
										AND ObjectType = {(int) ObjectType.FolderNode}
										AND	({csCondition})";
						}
						else
						{
							strSql = $@"SELECT *
										FROM VELVOVO_ACLBITMAP a
										WHERE ObjectType = {(int) ObjectType.FolderNode}
											AND ({csCondition})";
						}
						
						returnTable = TrsGenericConnectCommand1Param(methodName,
							CommandType.Text, strSql
							, QueryTableDelegate, csTableName);
					}
					catch (Exception exc)
					{
						Log.Error($"{methodName} throws exception", exc);
					}

					return returnTable;
				}
			});
		}

		/// <summary>
		/// Same as QueryGetExtendedAccessFromAclBitmap, but restricted to leaf node rows and
		/// returning a table named tbLeafExtendedAccess.
		/// </summary>
		public Task<DataTable> QueryGetExtendedAccessFromAclBitmapForLeaf(long appID, IEnumerable<long> submissionList)
		{
			return Task.Run(() =>
			{
				string methodName = nameof(QueryGetExtendedAccessFromAclBitmapForLeaf);
				if (Log.IsDebugEnabled) Log.Debug($"Inside {methodName}");

				using (LogTimerFactory.DatabaseRunTimer(Log, methodName))
				{
					string csTableName = "tbLeafExtendedAccess";
					DataTable returnTable = new DataTable(csTableName);

					try
					{
						string csCondition = "1=1";

						int iTimes = submissionList.Count()/100;
						if (iTimes*100 < submissionList.Count()) iTimes++;

						for (int i = 0; i < iTimes; i++)
						{
							var items = submissionList.Skip(i*100).Take(100);
							string tmpStr = string.Join(",", items);
							if (i == 0)
							{
								csCondition = $"ObjectKey IN ({tmpStr})";
							}
							else
							{
								csCondition += $" OR ObjectKey IN ({tmpStr})";
							}
						}
						
						string strSql = string.Empty;
						if (!string.IsNullOrEmpty(UserKey))
						{
							strSql = $@"SELECT *
										FROM VELVOVO_ACLBITMAP a
										WHERE a.userkey in ({ToSafeKeyList(UserKey)})
										AND ObjectType = {(int) ObjectType.LeafNode}
										AND	({csCondition})";
						}
						else
						{
							strSql = $@"SELECT *
										FROM VELVOVO_ACLBITMAP a
										WHERE ObjectType = {(int) ObjectType.LeafNode}
											AND ({csCondition})";
						}
						
						returnTable = TrsGenericConnectCommand1Param(methodName,
							CommandType.Text, strSql
							, QueryTableDelegate, csTableName);
					}
					catch (Exception exc)
					{
						Log.Error($"{methodName} throws exception", exc);
					}

					return returnTable;
				}
			});
		}

		/// <summary>
		/// Splits on commas, trims each part and drops any part that does not parse as a long. "
		/// 12, x,34 " becomes "12,34", and input with no numeric parts becomes an empty string.
		/// </summary>
		private static string ToSafeKeyList(string keys)
		{
			return string.Join(",", keys.Split(',')
				.Select(k => k.Trim())
				.Where(k => long.TryParse(k, out long key)));
		}

		/// <summary>
		/// param0 is either an application name (a string) or a value convertible to a long key.
		/// The result holds the ectd_application table first, followed by the tables from
		/// OpenApplicationbyKey.
		/// </summary>
		public override DataSet GetFullOptimizedApplicationByKey(object param0, string userKey = null)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "GetFullOptimizedApplicationByKey"))
			{
				try
				{
					string strSql = "";
					DataSet ds = new DataSet();

					long param1 = 0;
					string param2 = null;

					// Set first, because the ACL bitmap queries started later read UserKey; a null
					// userKey leaves them unfiltered by user.
					UserKey = userKey;
					
					// The test is on the runtime type only: the string "42" is looked up as a
					// name, while the long 42 or the int 42 is used as a key.
					if (param0 is string)
						param2 = Convert.ToString(param0);
					else
						param1 = Convert.ToInt64(param0);

					DataTable table = new DataTable();
					if (param2 == null)
					{
						// The key lookup has no IsDeleted filter, so a deleted application is
						// still returned, whereas the name lookup below skips deleted ones.
						strSql = string.Format("select * from ectd_application where applicationkey = {0}", param1);
						table = TrsGenericConnectCommand1Param(
							"Query", CommandType.Text, strSql
							, QueryTableDelegate, "ectd_application");
					}
					else
					{
						strSql = "select * from ectd_application where applicationname = ? and IsDeleted = 0";
						table = TrsGenericConnectCommand1Param(
							"Query", CommandType.Text, strSql
							, QueryApplicationByNameDelegate, param2);
					}

					if (param2 != null)
					{
						int iRows = table.Rows.Count;
						// With several rows, the last row's key is used. With no rows, Rows[-1]
						// throws, and the catch below turns that into the rethrown exception.
						param1 = Convert.ToInt64(table.Rows[iRows - 1]["applicationkey"]);
					}
					ds.Tables.Add(table);

					// .Result blocks until all tables are ready; a fault there arrives as an
					// AggregateException and is handled by the same catch.
					ds.Tables.AddRange(OpenApplicationbyKey(param1, null, true).Result);
					return ds;

				}
				catch (Exception exc)
				{
					if (Log.IsErrorEnabled) Log.Error("GetFullOptimizedApplicationByKey threw exception", exc);

					CustomErrorDetail err = new CustomErrorDetail("GetFullOptimizedApplicationByKey threw exception", exc.Message);
					throw new Exception(err.ErrorString);
				}
				finally
				{
					// Runs on both success and failure: it forces a full collection, waits for
					// finalizers, then collects again what they released.
					GC.Collect();
					GC.WaitForPendingFinalizers();
					GC.Collect();
				}

			}
		}

		/// <summary>
		/// primarySubmissionList maps keys to primary submission keys. Only its values are used,
		/// de-duplicated, both as a sequence and as a comma-joined string.
		/// </summary>
		private async Task<DataTable[]> OpenOptimizedApplicationbyKey(long applicationId, Dictionary<long, long> primarySubmissionList,
			long[] submissionList = null)
		{

			using (LogTimerFactory.DatabaseRunTimer(Log, "OpenOptimizedApplicationbyKey"))
			{
				var priSubLists = primarySubmissionList.Values.Distinct();
				var primarySubmissionKeys = string.Join(",", priSubLists);

				// All thirteen queries run at once. The array keeps the order of this argument
				// list whatever order they finish in, and if any task faults, the await throws.
				var tables = await Task.WhenAll
				(
					OpenOptimizedApplicationNodeGroup(applicationId, primarySubmissionList, submissionList)
					, OpenOptimizedApplicationMetadata(applicationId, submissionList, priSubLists)
					, OpenOptimizedApplicationFolderNode(applicationId, submissionList, priSubLists)
					, OpenOptimizedApplicationPrimaryNodeGroup(applicationId, primarySubmissionKeys)
					, OpenApplicationDmDocument(applicationId, primarySubmissionKeys)
					, OpenOptimizedApplicationDmsVersion(applicationId, submissionList, priSubLists)
					, OpenOptimizedApplicationDmsRendition(applicationId, submissionList, priSubLists)
					, OpenApplicationComment(applicationId, primarySubmissionKeys)
					, OpenApplicationCommentStatus(applicationId)
					, OpenApplicationEditLock(submissionList)
					, OpenApplicationLeafNode(applicationId, primarySubmissionKeys)
					, QueryGetListProcessWithAppID(applicationId, submissionList)
					, QueryGetExtendedAccessFromAclBitmap(applicationId, submissionList)
				);

				return await Task.FromResult(tables);
			}
		}
		
		/// <summary>
		/// Returns ectd_metadata rows of non-deleted node groups, for the given submissions plus
		/// the primary submissions. It runs one query per batch of 100 keys in parallel and merges
		/// the results.
		/// </summary>
		private Task<DataTable> OpenOptimizedApplicationMetadata(long applicationId, IEnumerable<long> submissionKeyList, IEnumerable<long> priSubLists)
		{

			return Task.Run(async () =>
			{
				using (LogTimerFactory.DatabaseRunTimer(Log, "OpenOptimizedApplicationMetadata"))
				{
					DataTable dt = null;
					
					try
					{
						// For 230 submission keys, blocks is 2, raised to 3, giving queries over
						// 100, 100 and 30 keys.
						int batchSize = 100;
						int blocks = submissionKeyList.Count() / batchSize;
						if (blocks * batchSize < submissionKeyList.Count()) blocks += 1;
						List<Task<DataTable>> tasks = new List<Task<DataTable>>();

						for (int i = 0; i < blocks; i++)
						{
							var items = submissionKeyList.Skip(i * batchSize).Take(batchSize);
							string submissionKeys = string.Join(",", items);

							// sql is declared inside the loop body, so each lambda below captures
							// its own query text rather than the last one.
							var sql = $@"
										SELECT ecMD.metadatakey,
											   ecMD.nodegroupkey,
											   ecMD.metadataname,
											   ecMD.metadatavalue,
											   ecMD.sortorder,
											   ecMD.ishidden,
											   ecMD.lastupdate
										FROM ectd_metadata ecMD
										INNER JOIN ectd_nodegroup ecNG ON ecMD.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0
										WHERE ecNG.submissionkey IN ({submissionKeys})
									";

							// The table name reads tasks.Count() when the task runs; it is
							// overwritten with ectd_metadata after the merge.
							tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param(
								"query metadata", CommandType.Text, sql
								, QueryTableDelegate, $"table{tasks.Count() + 1}")
							));
						}

						// Primary submissions are queried with an extra join, so only those not
						// marked deleted contribute rows.
						if (priSubLists != null && priSubLists.Any())
						{
							blocks = priSubLists.Count() / batchSize;
							if (blocks * batchSize < priSubLists.Count()) blocks += 1;

							for (int i = 0; i < blocks; i++)
							{
								var items = priSubLists.Skip(i * batchSize).Take(batchSize);

								string sqlPrimary = $@"
													SELECT ecPriMD.metadatakey,
														   ecPriMD.nodegroupkey,
														   ecPriMD.metadataname,
														   ecPriMD.metadatavalue,
														   ecPriMD.sortorder,
														   ecPriMD.ishidden,
														   ecPriMD.lastupdate
													FROM ECTD_METADATA ecPriMD 
													INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriMD.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
													INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriNG.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
												WHERE ecPriS.SubmissionKey in ({string.Join(",", items)})";

								tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param(
									"query primary metadata", CommandType.Text, sqlPrimary
									, QueryTableDelegate, $"table{tasks.Count() + 1}")
								));
							}
						}

						// Task.WhenAll returns results in the order the tasks were added. The
						// first result is copied to seed dt, and each later one is merged into it.
						foreach (var child in await Task.WhenAll(tasks))
						{
							if (dt == null)
							{
								dt = child.Copy();
							}
							else
								dt.Merge(child);
						}
						
						// If both key lists are empty, no task runs, dt stays null and this line
						// throws; the catch logs it and the method returns null.
						dt.TableName = "ectd_metadata";
					}
					catch (Exception exc)
					{
						// Errors are only logged, so callers get null or a partly merged table
						// rather than an exception.
						Log.Error("OpenOptimizedApplicationMetadata throws exception", exc);
					}

					return dt;
				}
			});
		}
	}
}
