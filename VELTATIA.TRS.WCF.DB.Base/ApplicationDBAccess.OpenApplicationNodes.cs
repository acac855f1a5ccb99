/*
 * Loads one application record and its child tables into a single DataSet. Execute1DataSet and
 * Execute2DataSet find the application by key or by name. OpenApplicationbyKey then gathers the
 * submission keys and the primary submission keys named in the application's us-admin-primary
 * metadata. OpenApplicationbyAppKey starts one loader per child table and awaits them all. The
 * node group, metadata, folder node and primary node group loaders run on the thread pool and
 * split long key lists into groups of 100. Each of these four logs a failure and returns an empty
 * or null table instead of throwing.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Version.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public partial class  ApplicationDBAccess : DBAccess, IApplicationDBAccess
    {   
        /// <summary>
        /// param0 may be a string, taken as the application name, or any value convertible to a
        /// 64-bit key. A null param0 is not a string, so it converts to key 0. The first table in
        /// the result is the ectd_application rows, followed by the child tables from
        /// OpenApplicationbyKey.
        /// </summary>
        public override System.Data.DataSet Execute1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "Execute1DataSet"))
            {
                try
                {
                    string query = "";
                    System.Data.DataSet ds = new System.Data.DataSet();

                    long appKey = 0;
                    string appName = null;
                    if (param0 is string)
                        appName = Convert.ToString(param0);
                    else
                        appKey = Convert.ToInt64(param0);

                    System.Data.DataTable dt = new System.Data.DataTable();

                    if (appName == null)
                    {
                        query = string.Format("select * from ectd_application where applicationkey = {0}", appKey);
                        dt = this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("Query", System.Data.CommandType.Text, query, this.QueryTableDelegate, "ectd_application");
                    }
                    else
                    {
                        // The name is handed to QueryApplicationByNameDelegate rather than written
                        // into the query text. Only non-deleted applications match here, while the
                        // key branch above does not filter on IsDeleted.
                        query = "select * from ectd_application where applicationname = ? and IsDeleted = 0";
                        dt = this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("Query", System.Data.CommandType.Text, query, this.QueryApplicationByNameDelegate, appName);
                    }

                    if (appName != null)
                    {
                        int rowCount = dt.Rows.Count;
                        // If several non-deleted applications share the name, the key of the last
                        // returned row is used. If none match, the index is -1, the lookup throws,
                        // and the catch below reports it.
                        appKey = Convert.ToInt64(dt.Rows[rowCount - 1]["applicationkey"]);

                    }

                    ds.Tables.Add(dt);

                    // .Result blocks until every child loader has finished. An exception escaping
                    // the loaders arrives here wrapped in an AggregateException and is handled by
                    // the catch.
                    ds.Tables.AddRange(this.OpenApplicationbyKey(appKey).Result);
                    return ds;
                }
                catch (Exception e)
                {

                    if (Log.IsErrorEnabled)
                        Log.Error("Execute1DataSet threw exception", e);

                    // The new exception carries only the text built by CustomErrorDetail, not the
                    // original exception object. The full exception is written to the log just
                    // above.
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Execute1DataSet threw exception", e.Message);
                    throw new System.Exception(errorDetail.ErrorString);
                }
            }

        }

        /// <summary>
        /// Behaves like Execute1DataSet, except that param1 can restrict the submissions loaded. A
        /// long[] limits the child tables to those submission keys. Any other value, including
        /// null, gives a null list, so OpenApplicationbyKey loads every submission of the
        /// application.
        /// </summary>
        public override System.Data.DataSet Execute2DataSet(object param0, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "Execute2DataSet"))
            {
                try
                {
                    string query = "";
                    System.Data.DataSet ds = new System.Data.DataSet();

                    long appKey = 0;
                    string appName = null;
                    if (param0 is string)
                        appName = Convert.ToString(param0);
                    else
                        appKey = Convert.ToInt64(param0);

                    long[] submissionList = param1 as long[];

                    System.Data.DataTable dt = new System.Data.DataTable();

                    if (appName == null)
                    {
                        query = string.Format("select * from ectd_application where applicationkey = {0}", appKey);
                        dt = this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("Query", System.Data.CommandType.Text, query, this.QueryTableDelegate, "ectd_application");
                    }
                    else
                    {
                        query = "select * from ectd_application where applicationname = ? and IsDeleted = 0";
                        dt = this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("Query", System.Data.CommandType.Text, query, this.QueryApplicationByNameDelegate, appName);
                    }

                    if (appName != null)
                    {
                        int rowCount = dt.Rows.Count;
                        appKey = Convert.ToInt64(dt.Rows[rowCount - 1]["applicationkey"]);

                    }

                    ds.Tables.Add(dt);

                    ds.Tables.AddRange(this.OpenApplicationbyKey(appKey, submissionList).Result);
                    return ds;
                }
                catch (Exception e)
                {

                    if (Log.IsErrorEnabled)
                        Log.Error("Execute1DataSet threw exception", e);

                    CustomErrorDetail errorDetail = new CustomErrorDetail("Execute1DataSet threw exception", e.Message);
                    throw new System.Exception(errorDetail.ErrorString);
                }
            }

        }

        /// <summary>
        /// Fills the DataSet from OpenApplicationIncrementally instead of the full load. userkey is
        /// assigned to the UserKey member before the load starts. There is no catch here, so a
        /// failure surfaces to the caller through .Result as an AggregateException.
        /// </summary>
        public System.Data.DataSet GetApplicationIncrementallyByKey(bool includeParent, long applicationKey, string userkey = null)
        {
            using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "GetApplicationIncrementallyByKey"))
            {
                System.Data.DataSet ds = new System.Data.DataSet();
                UserKey = userkey;
                var result = this.OpenApplicationIncrementally(includeParent, applicationKey);
                ds.Tables.AddRange(result.Result);
                return ds;
            }
        }

        /// <summary>
        /// Decides which submissions the child queries cover. With no list, or an empty one, both
        /// the primary map and all submission keys of the application are fetched. With a list such
        /// as [5,7], only the primary map is fetched and [5,7] is used as is. Execute1DataSet and
        /// Execute2DataSet leave useOptimizedQuery false, so they reach OpenApplicationbyAppKey.
        /// </summary>
        private async Task<System.Data.DataTable[]> OpenApplicationbyKey(long applicationId, long[] submissionList = null, bool useOptimizedQuery = false)
        {
            IEnumerable<long> subList = new List<long>();
            var primarySubmissionList = new Dictionary<long,long>();

            /* If no submission list is provided then collect all the primary and non-primary submission key */
            if (submissionList == null || submissionList.Count() == 0)
            {
                /* Parallel call to retrieve the primary and the non-primary submission key */
                Task<Dictionary<long, long>> primaryTask = GetAllPrimarySubmissionKeybyApplicationId(applicationId);
                // Each of these two methods finishes its query before handing back its task. Each
                // returns an empty collection instead of throwing when its query fails.
                Task<IEnumerable<long>> submissionTask = GetAllSubmissionKeybyApplicationId(applicationId);

                /* Wait till both task is completed */
                await Task.WhenAll(new Task[] { primaryTask, submissionTask });

                primarySubmissionList = primaryTask.Result;
                subList = submissionTask.Result;
            }
            else
            {
                primarySubmissionList = await GetAllPrimarySubmissionKeybyApplicationId(applicationId);
                subList = submissionList;
            }

            if (useOptimizedQuery)
            {
                // The optimized path receives the whole map, while the plain path below receives
                // only its values.
                return await OpenOptimizedApplicationbyKey(applicationId, primarySubmissionList, subList.ToArray());
            }

            // Several submissions can name the same primary submission, so the values are
            // de-duplicated. For example, map values {3,3,8} become [3,8].
            return await OpenApplicationbyAppKey(applicationId, primarySubmissionList.Values.Distinct().ToArray(), subList.ToArray());
        }


        /// <summary>
        /// Runs 13 loaders at once, one per child table. Task.WhenAll returns results in the order
        /// of this list, so the tables that follow the application table always come in this order,
        /// whichever query finishes first.
        /// </summary>
        private async Task<System.Data.DataTable[]> OpenApplicationbyAppKey(long applicationId, long[] primarySubmissionList, long[] subList = null)
        {
            using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "OpenApplicationbyAppKey"))
            {
                // For example, [3,8] becomes "3,8". An empty array gives an empty string, which
                // makes the metadata and folder node loaders skip their primary-submission query.
                var primarySubmissionKeys = string.Join(",", primarySubmissionList);

                /* Retrieve all the app child tables */
                var tables = await Task.WhenAll(new List<Task<System.Data.DataTable>>
                {
                    this.OpenApplicationNodeGroup(applicationId,subList,primarySubmissionKeys),
                    this.OpenApplicationMetadata(applicationId,subList,primarySubmissionKeys),
                    this.OpenApplicationFolderNode(applicationId,subList,primarySubmissionKeys),
                    this.OpenApplicationPrimaryNodeGroup(applicationId,primarySubmissionKeys),
                    this.OpenApplicationDmDocument(applicationId,primarySubmissionKeys),
                    this.OpenApplicationDmsVersion(applicationId,primarySubmissionKeys),
                    this.OpenApplicationDmsRendition(applicationId,primarySubmissionKeys),
                    this.OpenApplicationComment(applicationId,primarySubmissionKeys),
                    this.OpenApplicationLeafNode(applicationId,primarySubmissionKeys),
                    this.OpenApplicationCommentStatus(applicationId),
                    this.OpenApplicationEditLock(subList),
                    this.QueryGetListProcessWithAppID(applicationId,subList),
                    this.QueryGetExtendedAccessFromAclBitmap(applicationId, subList)
                }.AsEnumerable());

                // Only returns the already gathered array; nothing further is awaited.
                return await Task.FromResult(tables);
            }
        }

        private async Task<IEnumerable<long>> GetAllSubmissionKeybyApplicationId(long applicationId)
        {
            using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "GetAllSubmissionKeybyApplicationId"))
            {
                // Starts empty, so a failed query yields no keys. OpenApplicationNodeGroup then
                // applies no submission filter, and the metadata and folder node loaders fetch
                // only primary rows.
                IEnumerable<long> result = Enumerable.Empty<long>();

                try
                {
                    // Selects the keys of every non-deleted submission of the application.
                    string query = string.Format("select submissionkey from ectd_submission where applicationkey = {0} and isdeleted = 0", applicationId);

                    result = this.TrsGenericConnectCommand<IEnumerable<long>>("Retrieve all submission key by application key", System.Data.CommandType.Text, query, this.GetAllSubmissionKeybyApplicationIdDelegate);
                }
                catch (Exception ex)
                {
                    Log.Error("GetAllSubmissionKeybyApplicationId throws exception", ex);
                }

                return await Task.FromResult(result);
            }
        }

        /* Retrieve all primary submission key including non included submission */
        private async Task<Dictionary<long,long>> GetAllPrimarySubmissionKeybyApplicationId(long applicationId)
        {
            using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "GetAllPrimarySubmissionKeybyApplicationId"))
            {
                var result = new Dictionary<long,long>();
                try
                {
                    // Finds each non-deleted submission of the application that has a non-deleted
                    // node group built from template us-admin-primary. For each such submission it
                    // returns the submission key paired with the value of its Primary Submission
                    // Key metadata, with repeated pairs removed.
                    // OptimziedGetAllSubmissionKeyDelegate turns these rows into the dictionary.
                    // On failure the empty dictionary created above is returned, so no primary
                    // rows are loaded downstream.
                    string query = string.Format(@"SELECT distinct nonPriS.SubmissionKey nonPrimaryKey, nonPriM.MetadataValue primaryKey 
									from ectd_nodegroup nonPriNG 
									INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
									INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
									INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
									WHERE ecT.TemplateName = 'us-admin-primary' AND nonPriS.ApplicationKey = {0} 
									AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
									AND nonPriM.MetadataName = 'Primary Submission Key'", applicationId);

                    result = this.TrsGenericConnectCommand<Dictionary<long,long>>("Retrieve all primary submission key by application key", System.Data.CommandType.Text, query, this.OptimziedGetAllSubmissionKeyDelegate);
                }
                catch (Exception ex)
                {
                    Log.Error("GetAllPrimarySubmissionKeybyApplicationId throws exception", ex);
                }

                return await Task.FromResult(result);
            }
        }

        /// <summary>
        /// Reads the first column of every row as an Int64. The exception is rethrown, so
        /// GetAllSubmissionKeybyApplicationId logs it a second time and returns an empty sequence.
        /// </summary>
        private IEnumerable<long> GetAllSubmissionKeybyApplicationIdDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "GetAllSubmissionKeybyApplicationIdDelegate"))
            {

                var result = new List<long>();

                try
                {
                    var reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        result.Add(Convert.ToInt64(reader[0]));
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionKeybyApplicationIdDelegate threw exception: ", ex);

                    throw;
                }

                return result;
            }
        }

        private Task<System.Data.DataTable> OpenApplicationNodeGroup(long applicationId, IEnumerable<long> submissionList, string primarySubmissionKeyList)
        {
            // Task.Run puts the query on the thread pool, so it overlaps with the other loaders
            // started by OpenApplicationbyAppKey.
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "OpenApplicationNodeGroup"))
                {
                    var dt = new System.Data.DataTable("ectd_nodegroup");

                    try
                    {
                        // Stays "1=1" when the key list is empty. The query then returns every
                        // non-deleted node group of the application's non-deleted submissions.
                        string submissionKeys = "1=1";

                        // This is a ceiling division into groups of 100. For 250 keys, 250/100 is
                        // 2, and since 200 < 250 it becomes 3 groups of 100, 100 and 50.
                        int submissionCounter = submissionList.Count() / 100;
                        if (submissionCounter * 100 < submissionList.Count()) submissionCounter++;

                        for (int index = 0; index < submissionCounter; index++)
                        {
                            var subList = submissionList.Skip(index * 100).Take(100);
                            string subListString = string.Join(",", subList);

                            if (index == 0)
                            {
                                submissionKeys = "ecNG.SubmissionKey in (" + subListString + ")";
                            }
                            else
                            {
                                // For three groups the result reads "ecNG.SubmissionKey in
                                // (k1..k100) OR ecNG.SubmissionKey in (k101..k200) OR
                                // ecNG.SubmissionKey in (k201..k250)".
                                submissionKeys = submissionKeys + " OR ecNG.SubmissionKey in (" + subListString + ")";
                            }

                        }

                        // The key filter is wrapped in parentheses so that its ORs do not escape
                        // the AND conditions on application and deletion. Each row gains
                        // TemplateCategory, the category of its own template. It also gains
                        // PrimarySubmissionKey, the Primary Submission Key metadata value from the
                        // us-admin-primary node group of the same submission.
                        string query = string.Format(@"SELECT ecNG.*,
		                    (SELECT eTe.Category
                              FROM ectd_nodegroup ecNG1 INNER Join ectd_submission s ON ecNG1.submissionkey = s.submissionkey 
                              INNER Join ectd_template eTe ON ecNG1.TemplateKey = eTe.TemplateKey
                              WHERE ecNG.NodeGroupKey = ecNG1.NodeGroupKey AND  ecNG1.IsDeleted = 0
		                    ) AS TemplateCategory,
                            (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
		                        INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
		                        INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
		                        INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
	                        WHERE t.TemplateName = 'us-admin-primary'
		                        AND md.MetadataName = 'Primary Submission Key'
		                        AND ng.SubmissionKey = ecNG.SubmissionKey) AS PrimarySubmissionKey
                    FROM ectd_nodegroup ecNG INNER Join ectd_submission ecS ON ecNG.submissionkey = ecS.submissionkey 
                    WHERE ecS.applicationkey = {0} AND ecNG.IsDeleted = 0 AND ecS.IsDeleted = 0 AND ({1})", applicationId, submissionKeys);

                        dt = this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("Retrieve all nodegroup belong to the application", System.Data.CommandType.Text, query, this.QueryTableDelegate, "ectd_nodegroup");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationNodeGroup throws exception", ex);
                    }

                    // After a failure this is still the empty table named ectd_nodegroup created
                    // above, not null.
                    return dt;
                }
            });
        }

        private Task<System.Data.DataTable> OpenApplicationMetadata(long applicationId, IEnumerable<long> submissionKeyList, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "OpenApplicationMetadata"))
                {
                    // Stays null if nothing is loaded or any step fails, so this loader can
                    // contribute a null table.
                    System.Data.DataTable returnTable = null;

                    try
                    {                                               
                        int submissionCounter = submissionKeyList.Count() / 100;
                        if (submissionCounter * 100 < submissionKeyList.Count()) submissionCounter++;
                        // Parallel.For iterations add tables from several threads, hence the
                        // concurrent bag. The bag keeps no insertion order, so merged rows are not
                        // grouped by chunk order.
                        var children = new ConcurrentBag<System.Data.DataTable>();

                        // Each group of up to 100 submission keys runs its own query concurrently.
                        // A group selects metadata of non-deleted node groups in those
                        // submissions. With an empty key list, no iteration runs.
                        Parallel.For(0, submissionCounter, index =>
                        {
                            var subList = submissionKeyList.Skip(index * 100).Take(100);                            
                            string subListString = string.Join(",", subList);

                            var query = @"SELECT ecMD.* FROM ectd_metadata ecMD 
													INNER JOIN ectd_nodegroup ecNG ON ecMD.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0 
													WHERE ecNG.submissionkey IN (" + subListString + ")";

                            children.Add(this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("query metadata", System.Data.CommandType.Text, query, this.QueryTableDelegate, string.Format("table{0}", index)));

                        });

                        if (!string.IsNullOrEmpty(primarySubmissionKeyList))
                        {
                            // Adds the metadata of the primary submissions, reached through
                            // non-deleted node groups of non-deleted submissions.
                            string priSubQuery = string.Format(@"SELECT ecPriMD.* FROM ECTD_METADATA ecPriMD 
														INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriMD.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
														INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriNG.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
													WHERE ecPriS.SubmissionKey in ({0})", primarySubmissionKeyList);
                            
                            children.Add(this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("query metadata", System.Data.CommandType.Text, priSubQuery, this.QueryTableDelegate, string.Format("table{0}", submissionCounter + 1)));
                        }

                        // Happens only when the key list is empty and there are no primary keys.
                        // The catch below logs it and the method returns null.
                        if (children.Count == 0)
                            throw new Exception("FolderNode is not found!");

                        foreach (var child in children)
                        {
                            if (returnTable == null)
                            {
                                // The first table is copied, so merging never changes a table
                                // taken from the bag. Every later table is merged into that copy.
                                returnTable = child.Copy();
                            }
                            else
                                returnTable.Merge(child);
                        }

                        // The chunk tables were named table0, table1 and so on, so the merged
                        // table is renamed for the DataSet.
                        returnTable.TableName = "ectd_metadata";
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationMetadata throws exception", ex);
                    }

                    return returnTable;
                }
            });
        }

        /// <summary>
        /// Loads folder nodes the same way as OpenApplicationMetadata: keys in groups of 100
        /// queried in parallel, an optional primary-submission query, then a merge. The failure
        /// cases also match, returning null when nothing is loaded or a step fails.
        /// </summary>
        private Task<System.Data.DataTable> OpenApplicationFolderNode(long applicationId, IEnumerable<long> submissionKeyList, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "OpenApplicationFolderNode"))
                {
                    System.Data.DataTable returnTable = null;

                    try
                    {                                             
                        int submissionCounter = submissionKeyList.Count() / 100;
                        if (submissionCounter * 100 < submissionKeyList.Count()) submissionCounter++;
                        var children = new ConcurrentBag<System.Data.DataTable>();

                        Parallel.For(0, submissionCounter, index =>
                        {
                            var subList = submissionKeyList.Skip(index * 100).Take(100);
                            string subListString = string.Join(",", subList);
                          
                            // IsPrimaryFolderNode is 0 for rows reached through the submission
                            // list and 1 for rows from the primary query below. This lets the
                            // merged table show where each row came from.
                            var query = string.Format(@"SELECT ecFN.*, 0 AS IsPrimaryFolderNode FROM ectd_foldernode ecFN 
														WHERE ecFN.SubmissionKey in ({0}) AND ecFN.IsDeleted = 0", subListString);

                            children.Add(this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("query folder node", System.Data.CommandType.Text, query, this.QueryTableDelegate, string.Format("table{0}", index)));
                        });

                        if (!string.IsNullOrEmpty(primarySubmissionKeyList))
                        {
                            // Primary folder nodes must be non-deleted themselves and sit under a
                            // non-deleted node group of a non-deleted submission.
                            string priSubQuery = @"SELECT ecPriFN.*, 1 AS IsPrimaryFolderNode FROM ECTD_FOLDERNODE ecPriFN 
												INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
												INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriNG.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
												WHERE ecPriFN.IsDeleted = 0 AND ecPriS.SubmissionKey in (" + primarySubmissionKeyList + ")";
                            children.Add(this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("query folder node", System.Data.CommandType.Text, priSubQuery, this.QueryTableDelegate, string.Format("table{0}", submissionCounter + 1)));
                        }

                        if (children.Count == 0)
                            throw new Exception("FolderNode is not found!");

                        foreach (var child in children)
                        {
                            if (returnTable == null)
                            {
                                returnTable = child.Copy();
                            }
                            else
                                returnTable.Merge(child);
                        }

                        // The chunk table names are replaced so the merged table appears as
                        // ectd_foldernode.
                        returnTable.TableName = "ectd_foldernode";
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationFolderNode throws exception", ex);
                    }

                    return returnTable;
                }
            });
        }

        private Task<System.Data.DataTable> OpenApplicationPrimaryNodeGroup(long applicationId, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer((log4net.ILog)Log, "OpenApplicationPrimaryNodeGroup"))
                {
                    // This empty named table is what the method returns if the query fails.
                    System.Data.DataTable dt = new System.Data.DataTable("ectd_primary_nodegroup");

                    try
                    {
                        string subkey = string.Empty;
                        string priSubParam = string.Empty;

                        /* Workaround Conversion function for postgres */
                        if (GetDbProvider() == DbProvider.PostgreSql)
                        {
                            // On PostgreSQL the submission key is cast to character varying so it
                            // can be compared with the MetadataValue list in the subquery. Other
                            // providers compare the column directly.
                            priSubParam = "Cast( priNG.SubmissionKey AS character varying)";
                        }
                        else
                        {
                            priSubParam = " priNG.SubmissionKey";
                        }

                        // Selects non-deleted node groups of non-deleted submissions whose
                        // submission key appears as Primary Submission Key metadata in any
                        // us-admin-primary node group of this application. The primary submission
                        // itself is not filtered by application key. Rows carry the same
                        // TemplateCategory and PrimarySubmissionKey columns as in
                        // OpenApplicationNodeGroup.
                        subkey = string.Format(@"SELECT priNG.*, 
										(SELECT eTe.Category
										  FROM ectd_nodegroup ecNG1 INNER Join ectd_submission s ON ecNG1.submissionkey = s.submissionkey 
										  INNER Join ectd_template eTe ON ecNG1.TemplateKey = eTe.TemplateKey
										  WHERE priNG.NodeGroupKey = ecNG1.NodeGroupKey AND  ecNG1.IsDeleted = 0
										) AS TemplateCategory,
										(SELECT md.MetadataValue FROM ECTD_NODEGROUP ng 
											INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey 
											INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey 
											INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey 
										WHERE t.TemplateName = 'us-admin-primary' 
											AND md.MetadataName = 'Primary Submission Key' 
											AND ng.SubmissionKey = priNG.SubmissionKey) AS PrimarySubmissionKey 
								 FROM ECTD_NODEGROUP priNG 
										INNER Join ectd_submission priS on priNG.SubmissionKey = priS.SubmissionKey 
										WHERE {0} in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG 
																INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
																INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
																INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
																	WHERE ecT.TemplateName = 'us-admin-primary' 
																		AND nonPriS.ApplicationKey = {1} 
																		AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
																		AND nonPriM.MetadataName = 'Primary Submission Key') 
											AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0", priSubParam, applicationId);
                        dt = this.TrsGenericConnectCommand1Param<System.Data.DataTable, string>("Retrieve all primary nodegroup belong to the application", System.Data.CommandType.Text, subkey, this.QueryTableDelegate, "ectd_primary_nodegroup");
                    }
                    catch (Exception ex)
                    {                        
                        Log.Error("OpenApplicationPrimaryNodeGroup throws exception", ex);
                    }

                    return dt;
                }
            });
        }
    }
}
