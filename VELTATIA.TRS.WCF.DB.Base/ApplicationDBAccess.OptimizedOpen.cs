/*
 * Loads, for a set of submission keys, an application's folder nodes, node groups, primary node
 * groups, DMS documents and DMS versions as DataTables, each on its own thread-pool task so that a
 * caller can start several loads at once and await them together. The folder node, document and
 * version loaders split the keys into fixed-size batches, build one IN-list query per batch, run
 * each batch as a separate task through TrsGenericConnectCommand1Param, and merge the batch tables
 * into one table named after its source table. When the primary submission list is non-empty,
 * those loaders also queue a second set of batches for it. The two node-group loaders instead send
 * a single statement, either with batched IN lists joined by OR or, for providers other than
 * NpgSql and Ora, joined to an inline VALUES list. Each loader catches and logs exceptions from
 * its query work, so a failure comes back as a null, empty or partly built table rather than as a
 * faulted task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.WCF.DB.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public partial class ApplicationDBAccess : DBAccess, IApplicationDBAccess
    {
        /// <summary>
        /// Retrieves all the folder nodes belonging to the entire submission history by the SubmissionKey
        /// on the all submissions. Utilizes a batching mechanism to execute queries on batches of 100,
        /// in parallel.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionKeyList"></param>
        /// <param name="priSubLists"></param>
        /// <returns></returns>
        private Task<DataTable> OpenOptimizedApplicationFolderNode(long applicationId, IEnumerable<long> submissionKeyList, IEnumerable<long> priSubLists)
        {
            // The async lambda lets the merge await all batch tasks without blocking; the returned
            // Task only completes after every batch has finished or the catch has run.
            return Task.Run(async () =>
            {
                // The timer's using block covers the whole body, including the merge and any error
                // logging, so its scope ends only when the result is ready.
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenOptimizedApplicationFolderNode"))
                {
                    // Stays null until the first batch result arrives; that first result is copied
                    // into it and later batches are merged into the copy.
                    DataTable dt = null;
                    try
                    {
                        // start with 100 - found to optimize this and allow a reasonable level of concurrency
                        int batchSize = 100;
                        // Ceiling division: with 250 keys, 250 / 100 gives 2, and because 2 * 100
                        // = 200 is less than 250 the next line raises it to 3, giving batches of
                        // 100, 100 and 50 keys; exactly 200 keys stays at 2.
                        int blocks = submissionKeyList.Count() / batchSize;
                        if (blocks * batchSize < submissionKeyList.Count()) blocks += 1;

                        var tasks = new List<Task<DataTable>>();
                        
                        //1st query to open foldernode belongs to submissions in SubmissionKeys
                        for (int i = 0; i < blocks; i++)
                        {
                            // submissionKeyList is enumerated again for each Count and each
                            // Skip/Take, so it must yield the same sequence every time it is read.
                            var items = submissionKeyList.Skip(i * batchSize).Take(batchSize);

                            // string.Join reads the lazy batch at once, so each task's sql string
                            // is fixed before the loop moves on to the next batch.
                            string submissionKeys = string.Join(",", items);

                            string sql = $@"SELECT 
												ecFN.foldernodekey, 
												ecFN.nodegroupkey, 
												ecFN.submissionkey, 
												ecFN.templatenodeid, 
												ecFN.foldernodestatus, 
												0 AS IsPrimaryFolderNode
											FROM ectd_foldernode ecFN 
											WHERE ecFN.SubmissionKey in ({submissionKeys}) AND ecFN.IsDeleted = 0";
                            // Every batch becomes its own task, so all batches for both key lists
                            // can be in flight together; each task gets a table{n} name of its
                            // own.
                            tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param("query folder node", CommandType.Text, sql, QueryTableDelegate, $"table{tasks.Count() + 1}")));
                        }
                        
                        //2nd Optional query to open folder node belongs to PrimarySubmissions in priSubLists
                        if (priSubLists != null && priSubLists.Any())
                        {
                            // Reuses the same ceiling division and batch size for the primary
                            // keys; these batches are appended to the same task list, so they are
                            // merged along with the first set.
                            blocks = priSubLists.Count() / batchSize;
                            if (blocks * batchSize < priSubLists.Count()) blocks += 1;

                            for (int i = 0; i < blocks; i++)
                            {
                                var items = priSubLists.Skip(i * batchSize).Take(batchSize);
                                // This query filters on the submission reached through the node
                                // group, not on the folder node's own submission key;
                                // IsPrimaryFolderNode is 1 here, so rows from this query can be
                                // told apart after the merge.
                                string sqlPrimary = $@"
												SELECT 
													ecPriFN.foldernodekey, 
													ecPriFN.nodegroupkey, 
													ecPriFN.submissionkey, 
													ecPriFN.templatenodeid, 
													ecPriFN.foldernodestatus, 
													1 AS IsPrimaryFolderNode 
												FROM ECTD_FOLDERNODE ecPriFN 
												INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
												INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriNG.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
												WHERE ecPriFN.IsDeleted = 0 AND ecPriS.SubmissionKey in ({String.Join(",", items)})";

                                // The IN list is built inside the interpolated string, so this
                                // batch's keys are fixed before the task is queued.
                                tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param("query primary folder node", CommandType.Text, sqlPrimary, QueryTableDelegate, $"table{tasks.Count() + 1}")));
                            }
                        }

                        // Merge all the DTs from each of the queries together
                        foreach (var child in await Task.WhenAll(tasks))
                        {
                            // Task.WhenAll yields results in the order the tasks were added, so
                            // the first batch's table sets the starting schema; Merge then adds
                            // each later table's rows, matching rows by primary key if the tables
                            // have one.
                            if (dt == null) { dt = child.Copy(); } else dt.Merge(child);
                        }

                        // The merged table takes this name whatever the batch tables were called.
                        // When neither list yields a batch, dt is still null here, the assignment
                        // throws, and the catch below logs it, so the method returns null.
                        dt.TableName = "ectd_foldernode";
                        
                    }
                    catch (Exception exp)
                    {
                        // Catches failures from any batch, since awaiting Task.WhenAll rethrows a
                        // batch's exception; dt is then null when the failure happened before the
                        // merge.
                        Log.Error("OpenOptimizedApplicationFolderNode throws exception", exp);
                    }
                    // Returns the merged table on success, and otherwise whatever dt held when the
                    // exception was caught.
                    return dt;
                }
            });
        }

        /// <summary>
        /// Retrieves all the nodegroups corresponding to the submissions, along with their primary submission key
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="primarySubmissionList">Dictionaries of PrimarySubmissionKey, keyed by SubmissionKey</param>
        /// <param name="submissionList"></param>
        /// <returns></returns>
        private Task<DataTable> OpenOptimizedApplicationNodeGroup(long applicationId, Dictionary<long, long> primarySubmissionList, IEnumerable<long> submissionList)
        {
            // Runs on the thread pool because the single query below is called synchronously.
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenOptimizedApplicationNodeGroup"))
                {
                    // Starts as an empty named table, so a failure before the query returns still
                    // yields a table rather than null.
                    DataTable dt = new DataTable("ectd_nodegroup");
                    try
                    {
                        // can do 100 at once
                        const int batchSize = 100;
                        
                        // build up a submission key WHERE clause
                        var subKeysWhereClause = "1=1";
                        // Materialised once, so the batching below reads a fixed list and Count
                        // does not re-enumerate the input.
                        var keyList = submissionList.ToList();
                        // Ceiling division as in the folder node loader: 250 keys give 3 blocks of
                        // at most 100 keys each.
                        int blocks = keyList.Count / batchSize;
                        if (blocks * batchSize < keyList.Count) blocks += 1;
                        
                        // Builds one predicate that ORs several IN lists together, so the database
                        // receives a single statement rather than one query per batch.
                        for (int i = 0; i < blocks; i++)
                        {
                          
                            // For i = 1 with 250 keys this joins keys 100 to 199 into a
                            // comma-separated list.
                            var ecNGSubKeys = string.Join(",", keyList.Skip(i * batchSize).Take(batchSize));
                            
                            // The first batch replaces the 1=1 placeholder, and each later batch
                            // is appended with OR; with an empty key list the loop never runs and
                            // 1=1 stays, so the query returns every non-deleted node group of the
                            // application.
                            if (i == 0)
                                subKeysWhereClause = $"ecNG.SubmissionKey in ({ecNGSubKeys})";
                            else
                                subKeysWhereClause += $" OR ecNG.SubmissionKey in ({ecNGSubKeys})";
                        }
                        
                        // The application filter and the deleted-row checks are always applied;
                        // the submission key predicate is wrapped in parentheses so that its ORs
                        // cannot bypass them.
                        var sql = $@"SELECT
											ecng.*,
											ete.category AS templatecategory
										FROM ectd_nodegroup ecng
										JOIN ectd_submission ecs
											ON ecng.submissionkey = ecs.submissionkey AND ecs.isdeleted = 0
										LEFT JOIN ectd_template ete
											ON ete.templatekey = ecng.templatekey
										WHERE ecs.applicationkey = {applicationId}
										  AND ecng.isdeleted = 0
										  AND ({subKeysWhereClause})";
 
                        // Replaces the empty table from above with the query result, which is
                        // named ectd_nodegroup.
                        dt = TrsGenericConnectCommand1Param(
                            "Retrieve all nodegroup belong to the application",
                            CommandType.Text,
                            sql, QueryTableDelegate, "ectd_nodegroup");

                        // add in the primary submission key based on the record submission key
                        if (!dt.Columns.Contains("primarysubmissionkey"))
                        {
                            // Added only when the query did not already return this column, so an
                            // existing column is reused and its values are overwritten by the loop
                            // below.
                            dt.Columns.Add("primarysubmissionkey", typeof(long));
                        }
                        foreach (DataRow row in dt.Rows)
                        {
                            // The row's own submission key is the lookup key into
                            // primarySubmissionList.
                            var submissionKey = Convert.ToInt64(row["submissionkey"]);
                            // With a map {12 → 5}, a row whose submissionkey is 12 gets 5 and a
                            // row whose submissionkey is 13 gets DBNull, so every row ends up with
                            // either a mapped key or an explicit null.
                            if (primarySubmissionList.ContainsKey(submissionKey))
                            {
                                row["primarysubmissionkey"] = primarySubmissionList[submissionKey];
                            }
                            else
                            {
                                row["primarysubmissionkey"] = DBNull.Value;
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failure during the query or the column fill leaves dt as the empty
                        // table, the query result or a partly filled result, depending on how far
                        // it got.
                        Log.Error("OpenOptimizedApplicationNodeGroup throws exception", exp);
                    }
                    return dt;
                }
            });
        }

        /// <summary>
        /// Retrieves the nodegroups belonging to the submissions in PrimarySubmissionKeyList
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="primarySubmissionKeyList"></param>
        /// <returns></returns>
        private Task<DataTable> OpenOptimizedApplicationPrimaryNodeGroup(long applicationId, string primarySubmissionKeyList)
        {
            // Wraps the synchronous query in a task, so it can run alongside the other loaders.
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenOptimizedApplicationPrimaryNodeGroup"))
                {
                    // Starts as an empty named table, which is also what is returned if the first
                    // steps throw.
                    DataTable dt = new DataTable("ectd_primary_nodegroup");
                    try
                    {
                        // A null or empty list skips the database: the caller gets a table with
                        // the listed column names and no rows, so code that reads these columns
                        // still finds them.
                        if (string.IsNullOrEmpty(primarySubmissionKeyList))
                        {
                            dt.TableName = "ectd_primary_nodegroup";
                            var cols = new[]
                            {
                                new DataColumn("nodegroupkey"), new DataColumn("submissionkey"),
                                new DataColumn("templatekey"), new DataColumn("parentkey"),
                                new DataColumn("parenttemplatenodeid"), new DataColumn("sortorder"),
                                new DataColumn("isdeleted"), new DataColumn("templatecategory"),
                                new DataColumn("primarysubmissionkey")
                            };
                            // Columns built from a name alone are string-typed.
                            dt.Columns.AddRange(cols);
                            // Returning here still runs the using block's disposal, so the timer
                            // scope ends on this path as well.
                            return dt;
                        }

                        var sql = string.Empty;
                        var submissionKeyWhereClause = "1=1";
                        // The provider decides which SQL form is built: batched IN lists for
                        // NpgSql and Ora, an inline VALUES table for any other provider.
                        var dbProvider = GetDbProvider();
                        var submissionKeysCommonTableExp = string.Empty;

                        // Keys are split and checked with long.TryParse: for example, "7,abc,9"
                        // becomes 7, NULL and 9, and a NULL in an IN list matches no row.
                        if (dbProvider == DbProvider.NpgSql || dbProvider == DbProvider.Ora)
                        {
                            // break the where clause on the submission keys into batches
                            var keyList = primarySubmissionKeyList.Split(',').Select(x => long.TryParse(x, out var key) ? key.ToString() : "NULL").ToArray();
                            // IN lists hold at most 900 keys each; with 2000 keys the blocks count
                            // is 3, with batches of 900, 900 and 200 joined by OR.
                            const int batchSize = 900;
                            var blocks = keyList.Count() / batchSize;
                            if (blocks * batchSize < keyList.Count()) blocks += 1;
                            for (int i = 0; i < blocks; i++)
                            {
                                // keyList is an array, so repeating Skip/Take per block reads the
                                // same parsed values each time.
                                var whereClause = keyList.Skip(i * batchSize).Take(batchSize);
                                var subList = string.Join(",", whereClause);
                                
                                
                                // The first batch replaces the 1=1 placeholder, and later batches
                                // are appended with OR, as in the node-group loader.
                                if (i == 0)
                                    submissionKeyWhereClause = $"ecNG.SubmissionKey in ({subList})";
                                else
                                    submissionKeyWhereClause += $" OR ecNG.SubmissionKey in ({subList})";
                            }

                            // Unlike the node-group loader, this statement has no application
                            // filter, so it selects node groups only by the given submission keys.
                            sql = $@"
									SELECT
										ecng.*,
										ete.category AS templatecategory
									FROM ectd_nodegroup ecng
									JOIN ectd_submission ecs
										ON ecng.submissionkey = ecs.submissionkey AND ecs.isdeleted = 0
									LEFT JOIN ectd_template ete
										ON ete.templatekey = ecng.templatekey
									WHERE ({submissionKeyWhereClause}) AND ecng.isdeleted = 0";
 
                        }
                        else
                        {
                            // build up the common table expression using a inline table statement
                            var subKeyValues = primarySubmissionKeyList.Split(',').Select(x => long.TryParse(x, out var key) ? key.ToString() : "NULL").Select(x => "(" + x + ")");
                            // For "7,8" this produces WITH submission_keys AS (SELECT
                            // v.SubmissionKey FROM (VALUES (7),(8) ) AS v(SubmissionKey)), one row
                            // per key, including repeated keys.
                            submissionKeysCommonTableExp = $"WITH submission_keys AS (SELECT v.SubmissionKey FROM (VALUES {string.Join(",", subKeyValues)} ) AS v(SubmissionKey))";

                            // The join to submission_keys filters the node groups; DISTINCT
                            // collapses the duplicate rows that a key listed more than once would
                            // produce.
                            sql = $@"
							{submissionKeysCommonTableExp}
								SELECT DISTINCT
									ecng.*,
									ete.category AS templatecategory
								FROM ectd_nodegroup ecng
								JOIN ectd_submission ecs
									ON ecng.submissionkey = ecs.submissionkey
								JOIN submission_keys sk
									ON sk.submissionkey = ecng.submissionkey
								LEFT JOIN ectd_template ete
									ON ete.templatekey = ecng.templatekey
								WHERE ecng.isdeleted = 0
								  AND ecs.isdeleted = 0";

                        }

                        // Both SQL forms are sent through the same call and produce a table named
                        // ectd_primary_nodegroup.
                        dt = TrsGenericConnectCommand1Param(
                            "Retrieve all primary nodegroup belong to the application",
                            CommandType.Text,
                            sql, QueryTableDelegate, "ectd_primary_nodegroup");

                        // Added as a string column with no values filled in; the empty-list path
                        // above also includes this column, so the result has it either way.
                        dt.Columns.Add("primarysubmissionkey");
                    }
                    catch (Exception exp)
                    {
                        // On failure, dt is either the empty starting table or the query result,
                        // depending on whether the query returned.
                        Log.Error("OpenOptimizedApplicationPrimaryNodeGroup throws exception", exp);
                    }
                    return dt;
                }
            });
        }

        /// <summary>
        /// Retrieves all the document belonging to the entire submission history by the SubmissionKey
        /// on the all submissions. Utilizes a batching mechanism to execute queries on batches of 1000,
        /// in parallel.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionKeyList"></param>
        /// <param name="priSubLists"></param>
        /// <returns></returns>
        private Task<DataTable> OpenOptimizedApplicationDmDocument(long applicationId, IEnumerable<long> submissionKeyList, IEnumerable<long> priSubLists)
        {
            // Same batch-and-merge structure as the folder node loader, but with 1000 keys per
            // batch, so fewer parallel queries are run for the same number of keys.
            return Task.Run(async () =>
            {
                // The timer scope covers all batch tasks and the merge.
                using (LogTimerFactory.DatabaseRunTimer(Log, $"OpenOptimizedApplicationDmDocument"))
                {
                    // Stays null until the first batch result is copied in.
                    DataTable dt = null;
                    try
                    {
                        // start with 1000 - found to optimize this and allow a reasonable level of concurrency
                        int batchSize = 1000;
                        // Ceiling division: 2500 keys give 2, then 2 * 1000 = 2000 is less than
                        // 2500, so blocks becomes 3.
                        int blocks = submissionKeyList.Count() / batchSize;
                        if (blocks * batchSize < submissionKeyList.Count()) blocks += 1;

                        var tasks = new List<Task<DataTable>>();
                        
                        // 1st query to retrieve documents for the submissions in SubmissionKeyList
                        for (int i = 0; i < blocks; i++)
                        {
                            // Each block re-reads submissionKeyList through Skip/Take, so the
                            // sequence has to be stable across enumerations.
                            var items = submissionKeyList.Skip(i * batchSize).Take(batchSize);

                            // Joining here fixes this batch's keys into the SQL text before the
                            // task is created.
                            string submissionKeys = string.Join(",", items);

                            // A document is returned only if at least one rendition of one of its
                            // versions sits in a non-deleted leaf node whose folder node, node
                            // group and submission are also not deleted; DISTINCT removes
                            // duplicates only within this batch.
                            string sql = $@"SELECT DISTINCT velvovoDD.* FROM velvovo_dmsdocument velvovoDD 
											INNER JOIN velvovo_dmsversion velvovoDV ON velvovoDD.dmsdocumentkey = velvovoDV.dmsdocumentkey 
											INNER JOIN velvovo_dmsrendition velvovoDR ON velvovoDV.dmsversionkey = velvovoDR.dmsversionkey 
											INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0 
											INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.IsDeleted = 0 
											INNER JOIN ectd_foldernode ecFN	ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
											INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0
										WHERE ecS.SubmissionKey in ({submissionKeys})";

                            // One task per batch; all of them run concurrently with the primary
                            // batches queued below.
                            tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param("query dms document", CommandType.Text, sql, QueryTableDelegate, $"table{tasks.Count() + 1}")));
                        }
                        
                        // 2nd optional query - to retrieve the document belongs to PrimarySubmission in IsPrimarySubmissionList
                        if (priSubLists != null && priSubLists.Any())
                        {
                            // The primary list reuses batchSize, so its batches also hold up to
                            // 1000 keys.
                            blocks = priSubLists.Count() / batchSize;
                            if (blocks * batchSize < priSubLists.Count()) blocks += 1;

                            for (int i = 0; i < blocks; i++)
                            {
                                var items = priSubLists.Skip(i * batchSize).Take(batchSize);
                                // Same join chain as the first query, applied to the primary
                                // submission keys; its rows go into the same merged table.
                                string sqlPrimary = $@"SELECT DISTINCT velvovoPriDD.* FROM VELVOVO_DMSDOCUMENT velvovoPriDD 
													INNER JOIN VELVOVO_DMSVERSION velvovoPriDV ON velvovoPriDD.DmsDocumentKey = velvovoPriDV.DmsDocumentKey 
													INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
													INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
													INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
													INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
													INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
													WHERE ecPriS.SubmissionKey in ({string.Join(",", items)})";

                                // These tasks are appended to the same list, so one Task.WhenAll
                                // waits for both sets.
                                tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param("query primary dms document", CommandType.Text, sqlPrimary, QueryTableDelegate, $"table{tasks.Count() + 1}")));
                            }
                        }

                        // Merge all the DTs from each of the queries together
                        foreach (var child in await Task.WhenAll(tasks))
                        {
                            // Results are merged in task order: the first table is copied and the
                            // rest are merged into it, matching rows by primary key only if the
                            // tables define one.
                            if (dt == null) { dt = child.Copy(); } else dt.Merge(child);
                        }

                        // Assigning the name on a null dt, which happens when no batch was queued,
                        // throws here and is logged by the catch, so the method returns null.
                        dt.TableName = "velvovo_dmsdocument";
                        
                    }
                    catch (Exception exp)
                    {
                        // Logs any batch or merge failure; the method then returns null or the
                        // partly merged table.
                        Log.Error("OpenOptimizedApplicationDmDocument throws exception", exp);
                    }
                    // The caller receives the merged table, or null if nothing was merged.
                    return dt;
                }
            });
        }

        /// <summary>
        /// Retrieves all the dms version belonging to the entire submission history by the SubmissionKey
        /// on the all submissions. Utilizes a batching mechanism to execute queries on batches of 900,
        /// in parallel.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="submissionKeyList"></param>
        /// <param name="priSubLists"></param>
        /// <returns></returns>
        private Task<DataTable> OpenOptimizedApplicationDmsVersion(long applicationId, IEnumerable<long> submissionKeyList, IEnumerable<long> priSubLists)
        {
            // Same batch-and-merge structure as the document loader, with 900 keys per batch.
            return Task.Run(async () =>
            {
                // The timer scope covers every batch task and the merge.
                using (LogTimerFactory.DatabaseRunTimer(Log, $"OpenOptimizedApplicationDmsVersion"))
                {
                    // Remains null until the first batch result is copied in.
                    DataTable dt = null;
                    try
                    {
                        // start with 900 - found to optimize this and allow a reasonable level of concurrency
                        int batchSize = 900;
                        // Ceiling division: 1000 keys give 1, then 900 is less than 1000, so
                        // blocks becomes 2, with batches of 900 and 100 keys.
                        int blocks = submissionKeyList.Count() / batchSize;
                        if (blocks * batchSize < submissionKeyList.Count()) blocks += 1;

                        // Collects both the submission and the primary batch tasks, so a single
                        // await covers all of them.
                        var tasks = new List<Task<DataTable>>();
                        
                        // 1st query to retrieve dms version possessed by submission in submissionKeyList
                        for (int i = 0; i < blocks; i++)
                        {
                            // Re-enumerates submissionKeyList for each block, so the input must
                            // yield the same keys every time.
                            var items = submissionKeyList.Skip(i * batchSize).Take(batchSize);

                            string submissionKeys = string.Join(",", items);

                            // A version is returned only if one of its renditions sits in a
                            // non-deleted leaf node whose folder node, node group and submission
                            // are also not deleted.
                            string sql = $@"SELECT DISTINCT velvovoDV.* FROM velvovo_dmsversion velvovoDV 
											INNER JOIN velvovo_dmsrendition velvovoDR ON velvovoDV.dmsversionkey = velvovoDR.dmsversionkey 
											INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0 
											INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.IsDeleted = 0 
											INNER JOIN ectd_foldernode ecFN ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
											INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0
										WHERE ecS.SubmissionKey in ({submissionKeys})";

                            // Each batch runs as its own task, with a table{n} name for its
                            // partial result.
                            tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param("query dms version", CommandType.Text, sql, QueryTableDelegate, $"table{tasks.Count() + 1}")));
                        }

                        // 2nd optional query to retrieve DmsVersion of the submissions listed in
                        // PrimarySubmissionKeys
                        if (priSubLists != null && priSubLists.Any())
                        {
                            // Batches the primary keys with the same size of 900.
                            blocks = priSubLists.Count() / batchSize;
                            if (blocks * batchSize < priSubLists.Count()) blocks += 1;

                            for (int i = 0; i < blocks; i++)
                            {
                                var items = priSubLists.Skip(i * batchSize).Take(batchSize);
                                // Same join chain applied to the primary keys; DISTINCT works only
                                // within this batch's result.
                                string sqlPrimary = $@"SELECT DISTINCT velvovoPriDV.* FROM VELVOVO_DMSVERSION velvovoPriDV 
													INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
													INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
													INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
													INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
													INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
													WHERE ecPriS.SubmissionKey in ({string.Join(",", items)})";

                                // Appended to the same task list, so these results merge into the
                                // same table.
                                tasks.Add(Task.Run(() => TrsGenericConnectCommand1Param("query primary dms version", CommandType.Text, sqlPrimary, QueryTableDelegate, $"table{tasks.Count() + 1}")));
                            }
                        }

                        // Merge all the DTs from each of the queries together
                        foreach (var child in await Task.WhenAll(tasks))
                        {
                            // Copies the first result and merges each later one into it in task
                            // order.
                            if (dt == null) { dt = child.Copy(); } else dt.Merge(child);
                        }

                        // Throws when no batch was queued, because dt is then null; the catch logs
                        // it and null is returned.
                        dt.TableName = "velvovo_dmsversion";
                    }
                    catch (Exception exp)
                    {
                        // A failure in any batch surfaces here through the awaited Task.WhenAll
                        // and is logged.
                        Log.Error("OpenOptimizedApplicationDmsVersion throws exception", exp);
                    }
                    // Returns the merged versions, or null when the failure came before the merge.
                    return dt;
                }
            });
        }
    }
}
