/*
 * Loads document renditions for sets of submission keys by splitting the keys into batches of 900,
 * querying each batch on its own task and merging the results into one table. The SQL inlines the
 * keys as a comma-joined IN list, and each query goes through TrsGenericConnectCommand1Param with
 * QueryTableDelegate. A separate delegate reads two numeric columns from a reader into a
 * dictionary. Another builds a one-row "Helper" table whose LoadOptimized column is set to true.
 * Errors are logged: the two table builders keep going and return what they have, while the
 * dictionary reader rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using log4net.Config;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
	   public partial class ApplicationDBAccess : DBAccess, IApplicationDBAccess
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public string UserKey { get; set; } = null;
		/// <summary>
		/// Loads the renditions linked to the given submission keys, plus those for the optional
		/// primary submission keys, into one table named velvovo_dmsrendition. Keys are queried in
		/// batches of 900 and the batches run concurrently. Failures are logged, not thrown, so the
		/// caller gets null or whatever table was built before the failure.
		/// </summary>
		private Task<DataTable> OpenOptimizedApplicationDmsRendition(long applicationId, IEnumerable<long> submissionKeyList, IEnumerable<long> priSubLists)
		{
			return Task.Run(async () =>
			{
				using (LogTimerFactory.DatabaseRunTimer(Log, nameof(OpenOptimizedApplicationDmsRendition)))
				{
					DataTable dt = null;
					try
					{
						int batchSize = 900;
						// Ceiling division of the key count by the batch size. For example, 1900
						// keys give 1900 / 900 = 2, and 2 * 900 = 1800 < 1900, so there are 3
						// blocks: 900, 900 and 100 keys. An empty list gives 0 blocks and no
						// query.
						int blocks = submissionKeyList.Count() / batchSize;
						if (blocks * batchSize < submissionKeyList.Count())
							blocks += 1;
						List<Task<DataTable>> tasks = new List<Task<DataTable>>();
						for (int i = 0; i < blocks; i++)
						{
							// The enumerable is re-enumerated with Skip and Take for each block,
							// so each block walks the sequence from its start.
							var items = submissionKeyList.Skip(i * batchSize).Take(batchSize);
							string submissionKeys = string.Join(",", items);

							var sql = $@"SELECT DISTINCT velvovoDR.* FROM velvovo_dmsrendition velvovoDR 
										INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0 
										INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.IsDeleted = 0 
										INNER JOIN ectd_foldernode ecFN	ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
										INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0
									WHERE ecS.SubmissionKey in ({submissionKeys})";
							// sql is declared inside the loop, so each lambda captures the query
							// for its own batch rather than the last one.
							tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param("query dms rendition", CommandType.Text, sql, QueryTableDelegate, $"table{tasks.Count() + 1}")));
						}

						// Primary keys are optional; null or empty adds no tasks. Otherwise they
						// are batched exactly like the submission keys.
						if (priSubLists != null && priSubLists.Any())
						{
							blocks = priSubLists.Count() / batchSize;
							if (blocks * batchSize < priSubLists.Count())
								blocks += 1;
							for (int i = 0; i < blocks; i++)
							{
								var items = priSubLists.Skip(i * batchSize).Take(batchSize);
								string submissionKeys = string.Join(",", items);

								var sqlPrimary = $@"SELECT DISTINCT velvovoPriDR.* FROM VELVOVO_DMSRENDITION velvovoPriDR 
															INNER JOIN ECTD_LEAFNODE ecPriLN ON ecPriLN.DmsRenditionKey = velvovoPriDR.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
															INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
															INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriFN.FolderNodeKey = ecPriLN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
															INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriNG.NodeGroupKey = ecPriFN.NodeGroupKey AND ecPriNG.IsDeleted = 0 
														WHERE ecPriS.SubmissionKey in ({submissionKeys})";
								tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param("query primary dms rendition", CommandType.Text, sqlPrimary, QueryTableDelegate, $"table{tasks.Count() + 1}")));
							}								
						}

						// WhenAll waits for every batch. If any batch throws, the await throws and
						// the catch below logs it, leaving dt null.
						var tables = await Task.WhenAll(tasks);
						foreach (var table in tables)
						{
							if (dt == null)
							{
								// The first result is copied and each later table is merged into
								// that copy, so the returned table is a separate object from the
								// first batch's table.
								dt = table.Copy();
							}
							else
								dt.Merge(table);
						}
						// If no tasks ran, dt is still null here. This line then throws, the catch
						// logs it, and the method returns null.
						dt.TableName = "velvovo_dmsrendition";
					}
					catch (Exception ex)
					{
						Log.Error($"{nameof(OpenOptimizedApplicationDmsRendition)} throws exception", ex);
					}
					return dt;
				}
			});
		}

		/// <summary>
		/// Builds a map from column 0 to column 1 of each row, both converted to Int64. When a key
		/// repeats, the later row's value replaces the earlier one. Any read or conversion error is
		/// logged and rethrown.
		/// </summary>
		private Dictionary<long, long> OptimziedGetAllSubmissionKeyDelegate(ITrsDbCommand cmd)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, nameof(GetAllSubmissionKeybyApplicationIdDelegate)))
			{
				Dictionary<long, long> eventlist = new Dictionary<long, long>();
				try
				{
					// run the command, and the results
					IDataReader rdr = cmd.ExecuteReader();
					//read the results
					while (rdr.Read())
					{
						if (!eventlist.ContainsKey(Convert.ToInt64(rdr[0])))
						{
							eventlist.Add(Convert.ToInt64(rdr[0]), Convert.ToInt64(rdr[1]));
						}
						else
						{
							eventlist[Convert.ToInt64(rdr[0])] = Convert.ToInt64(rdr[1]);
						}
					}
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error($"{nameof(GetAllSubmissionKeybyApplicationIdDelegate)} threw exception: ", ex);
					throw;
				}
				return eventlist;
			}
		}

		/// <summary>
		/// The result is always a table named Helper with one LoadOptimized column and a single row
		/// set to true.
		/// </summary>
		private Task<DataTable> CreateHelperDataTable()
		{
			return Task.Run(() =>
			{
				using (LogTimerFactory.DatabaseRunTimer(Log, nameof(CreateHelperDataTable)))
				{
					DataTable dt = new DataTable("Helper");
					try
					{
						dt.Columns.Add("LoadOptimized", typeof(bool));
						DataRow row = dt.NewRow();
						row["LoadOptimized"] = true;
						dt.Rows.Add(row);
					}
					catch (Exception ex)
					{
						Log.Error($"{nameof(CreateHelperDataTable)} throws exception", ex);
					}
					return dt;
				}
			});
		}
	}
}
