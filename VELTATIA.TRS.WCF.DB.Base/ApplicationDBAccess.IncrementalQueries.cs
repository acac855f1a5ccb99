/*
 * Reads submission trees from the ectd_* tables by building SQL text and running each statement
 * through TrsGenericConnectCommand1Param with QueryTableDelegate. The private helpers run inside
 * Task.Run. The metadata and folder-node helpers split submission keys into batches of 100, query
 * the batches in parallel, optionally query a comma-separated list of primary submission keys, and
 * merge every partial table into one. includeParent chooses node groups whose parentkey is or is
 * not -1. The public methods build DataSets for one application, one submission, or the
 * applications matching regional template types. Failures are logged and rethrown as a new
 * Exception holding only the CustomErrorDetail text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Version;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Version.Interface;
using VELTATIA.TRS.Common.Version.Logic;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using Npgsql;
using NpgsqlTypes;

using log4net;




namespace VELTATIA.TRS.WCF.DB.Base
{
   public partial class ApplicationDBAccess: DBAccess, IApplicationDBAccess
   {
      /// <summary>
      /// Rebuilds a comma-separated key string with each piece parsed as a long before it goes into
      /// an IN (...) list, so " 5, 7" becomes "5,7". long.Parse accepts surrounding white space but
      /// throws on an empty piece or on any non-numeric text, and the callers' catch blocks wrap
      /// that failure. Callers test for null or empty first, because keys.Split cannot run on null.
      /// </summary>
      private static string ToKeyList(string keys)
      {
         return string.Join(",", keys.Split(',').Select(k => long.Parse(k)));
      }

      /// <summary>
      /// Returns a task that yields the node groups of the given primary submissions, each with two
      /// extra columns. TemplateCategory is the category of the group's own template when the group
      /// is not deleted and passes the parentkey test chosen by includeParent. PrimarySubmissionKey
      /// is the 'Primary Submission Key' metadata value held by the us-admin-primary node group of
      /// the same submission. Both are scalar subqueries, so each gives NULL when no row matches
      /// and may match at most one row per outer row.
      /// </summary>
      private Task<DataTable> GetPrimaryNodeGroups(string primarySubmissionKeys, bool includeParent)
      {
         return Task.Run(() =>
         {

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPrimaryNodeGroups"))
            {
               // Only the TemplateCategory subquery uses this condition; the outer selection of
               // node groups is not filtered on parentkey.
               string includeParentSql = includeParent ? "ecNG1.parentkey <> -1" : "ecNG1.parentkey = -1";
               // Stays null and is returned as is when primarySubmissionKeys is null or empty, so
               // callers get a null table rather than an empty one.
               DataTable dtPrimaryNodeGroups = null;

               /* If no primary submission key then return null */
               if (string.IsNullOrEmpty(primarySubmissionKeys))
                  return dtPrimaryNodeGroups;

               try
               {
                  dtPrimaryNodeGroups = new DataTable("ectd_primary_nodegroup");


                  /* Retireve values from ectd_nodegroup table by using primarySubmissionKeys */
                  string sqlcmd = $@"SELECT priNG.*,
                                (SELECT eTe.Category
                                  FROM ectd_nodegroup ecNG1 INNER Join ectd_submission s ON ecNG1.submissionkey = s.submissionkey 
                                  INNER Join ectd_template eTe ON ecNG1.TemplateKey = eTe.TemplateKey
                                  WHERE priNG.NodeGroupKey = ecNG1.NodeGroupKey AND  ecNG1.IsDeleted = 0 and {includeParentSql}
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
		                        WHERE priNG.SubmissionKey in ({ToKeyList(primarySubmissionKeys)})
                                    AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0";

                  dtPrimaryNodeGroups = TrsGenericConnectCommand1Param<DataTable, string>("Get NodeGroup by Application", CommandType.Text
                     , sqlcmd, QueryTableDelegate, "ectd_primary_nodegroup");

               }
               catch (Exception ex)
               {
                  // The original exception is only logged. The thrown Exception keeps just the
                  // CustomErrorDetail text and no inner exception, and it reaches the caller when
                  // the returned task is awaited.
                  if (Log.IsErrorEnabled) { Log.Error("GetPrimaryNodeGroups threw exception: ", ex); }
                  CustomErrorDetail error = new CustomErrorDetail("GetPrimaryNodeGroups threw exception", ex.Message);
                  throw new Exception(error.ErrorString);
               }
               return dtPrimaryNodeGroups;
            }
         });
      }


      /// <summary>
      /// Returns a task that yields all ectd_metadata rows whose node group is not deleted, passes
      /// the includeParent parentkey test, and belongs to a key in submissionKeyList or, when
      /// given, to an undeleted submission in primarySubmissionKeys. The list keys are long values
      /// joined straight into the SQL, while the primary keys pass through ToKeyList.
      /// </summary>
      private Task<DataTable> GetMetadatasIncludePrimary(long applicationId, IEnumerable<long> submissionKeyList, string primarySubmissionKeys, bool includeParent)
      {
         return Task.Run(() =>
            {
               using (LogTimerFactory.DatabaseRunTimer(Log, "GetMetadatasIncludePrimary"))
               {
                  string includeParentSql = includeParent ? "ecNG.parentkey <> -1" : "ecNG.parentkey = -1";
                  DataTable dtMetadata = null;

                  try
                  {
                     int intLoop;

                     // Because dtMetadata already holds this empty table, each partial result
                     // below is merged into it. Merge adds the columns the table lacks, so the
                     // returned table keeps the name ectd_metadata.
                     dtMetadata = new DataTable("ectd_metadata");

                     /* compute out the max batch for our loop */
                     intLoop = (submissionKeyList.Count() / 100);
                     // Rounds the batch count up so a partial last batch is covered. For 250 keys,
                     // 250 / 100 = 2, and since 200 < 250 the count becomes 3, covering keys 0-99,
                     // 100-199 and 200-249; an empty list gives 0 batches. submissionKeyList is
                     // enumerated by each Count call and again by every batch, so it must yield
                     // the same sequence each time.
                     if ((intLoop * 100) < submissionKeyList.Count()) { intLoop++; }

                     /* create an array of tables - one per thread */
                     ConcurrentBag<DataTable> loDataTables = new ConcurrentBag<DataTable>();

                     /* Spin (in parallel) to get the data using many threads */
                     Parallel.For(0, intLoop, (index) =>
                     {
                        // Each parallel body takes its own slice of up to 100 keys, runs its own
                        // query and adds the result to the ConcurrentBag, which accepts concurrent
                        // Add calls. Parallel.For returns only after every batch has finished, and
                        // a failure in any batch surfaces as an AggregateException in the catch
                        // below. The order of tables in the bag does not follow the batch index.
                        IEnumerable<long> lstRange = submissionKeyList.Skip(index * 100).Take(100);

                        string submissionKeyListRangeStr = string.Join(",", lstRange);
                        // The parentkey condition sits in the ON clause of an INNER JOIN, where it
                        // filters rows the same way it would in WHERE.
                        string strSQL = @"SELECT ecMD.* FROM ectd_metadata ecMD 
													INNER JOIN ectd_nodegroup ecNG ON ecMD.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0  AND " + includeParentSql + $@"
													WHERE ecNG.submissionkey IN ({submissionKeyListRangeStr})";

                        loDataTables.Add(TrsGenericConnectCommand1Param<DataTable, string>("query metadata",
                                      CommandType.Text, strSQL, QueryTableDelegate, $"table{index}"));
                     });

                     /* Handle the primary submission cases */
                     if (!string.IsNullOrEmpty(primarySubmissionKeys))
                     {
                        // Primary submissions are read in one extra statement with no batching,
                        // and the submission itself must also be undeleted. Its name argument uses
                        // intLoop + 1, which differs from every batch name from table0 to
                        // table{intLoop - 1}.
                        string priSubMetadataSql = $@"SELECT ecPriMD.* FROM ECTD_METADATA ecPriMD 
														INNER JOIN ECTD_NODEGROUP ecNG ON ecPriMD.NodeGroupKey = ecNG.NodeGroupKey AND ecNG.IsDeleted = 0 AND {includeParentSql} 
														INNER JOIN ECTD_SUBMISSION ecPriS ON ecNG.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
													WHERE ecPriS.SubmissionKey in ({ToKeyList(primarySubmissionKeys)})";

                        loDataTables.Add(TrsGenericConnectCommand1Param<DataTable, string>("query metadata",
                                                            CommandType.Text, priSubMetadataSql, QueryTableDelegate, $"table{intLoop + 1}"));
                     }

                     /* Check whether the ConCurrent bag is empty or not */
                     if (loDataTables.Count == 0)
                        throw new Exception("FolderNode is not found!");

                     /* Build out the table sequentially */
                     foreach (DataTable filteredDataTable in loDataTables)
                     {
                        // The bag is empty only when submissionKeyList had no keys and
                        // primarySubmissionKeys was null or empty; that case throws the message
                        // above, which the catch block wraps. Merging runs on this single thread
                        // after all batches are done, so no table is written concurrently.
                        if (dtMetadata == null)
                        {
                           dtMetadata = filteredDataTable.Copy();
                        }
                        else
                           dtMetadata.Merge(filteredDataTable);
                     }
                  }
                  catch (Exception ex)
                  {
                     if (Log.IsErrorEnabled)
                     {
                        Log.Error("GetMetadatasIncludePrimary threw exception: ", ex);
                     }
                     CustomErrorDetail error = new CustomErrorDetail("GetMetadatasIncludePrimary threw exception", ex.Message);
                     throw new Exception(error.ErrorString);
                  }

                  return dtMetadata;
               }
            }
            );
      }




      /* This function uses the submission key list in an attempt to return folder node values in a way that allows it 
       * to set concurrency. Based on results, this should allow us the performance we require for the Regional Authority by Activity
       * Report */
      private Task<DataTable> GetFolderNodesIncludePrimary(long applicationId, IEnumerable<long> submissionKeyList, string primarySubmissionKeys, bool includeParent)
      {
         // Follows the same batching, parallel query and merge steps as
         // GetMetadatasIncludePrimary, but reads ectd_foldernode. It adds an IsPrimaryFolderNode
         // column that is 0 for rows from the submission batches and 1 for rows from the
         // primary-submission query, which marks the query that produced each row.
         return Task.Run(() =>
                  {
                     using (LogTimerFactory.DatabaseRunTimer(Log, "GetFolderNodesIncludePrimary"))
                     {
                        string includeParentSql = includeParent ? "ecNG.parentkey <> -1" : "ecNG.parentkey = -1";

                        DataTable dtFolderNodes = null;

                        try
                        {

                           dtFolderNodes = new DataTable("ectd_foldernode");

                           /* compute out the max batch for our loop */
                           int intLoop = (submissionKeyList.Count() / 100);
                           // Uses the same ceiling division as GetMetadatasIncludePrimary: 100
                           // keys give exactly 1 batch and 101 keys give 2.
                           if ((intLoop * 100) < submissionKeyList.Count()) { intLoop++; }

                           /* create an array of tables - one per thread */
                           ConcurrentBag<DataTable> loDataTables = new ConcurrentBag<DataTable>();

                           /* Spin (in parallel) to get the data using many threads */
                           Parallel.For(0, intLoop, (index) =>
                                {
                                   IEnumerable<long> lstRange = submissionKeyList.Skip(index * 100).Take(100);
               
                                   string submissionKeyListRangeStr = string.Join(",", lstRange);
                                   string strSQL = $@"SELECT ecFN.*, 0 AS IsPrimaryFolderNode FROM ectd_foldernode ecFN 
													INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0 and {includeParentSql} 
													WHERE ECNG.submissionkey IN ({submissionKeyListRangeStr})";

                                   loDataTables.Add(TrsGenericConnectCommand1Param<DataTable, string>("query folder node",
                                                      CommandType.Text, strSQL, QueryTableDelegate, $"table{index}"));
                                });

                           /* Handle the primary submission cases */
                           if (!string.IsNullOrEmpty(primarySubmissionKeys))
                           {
                              // Besides the node group tests, this query requires
                              // ecPriFN.IsDeleted = 0 and an undeleted submission whose key is in
                              // the list parsed by ToKeyList.
                              string primarySubmissionKeySQL = 
                                 $@"SELECT ecPriFN.*, 1 AS IsPrimaryFolderNode FROM ECTD_FOLDERNODE ecPriFN 
												INNER JOIN ECTD_NODEGROUP ecNG ON ecPriFN.NodeGroupKey = ecNG.NodeGroupKey AND ecNG.IsDeleted = 0 and {includeParentSql} 
												INNER JOIN ECTD_SUBMISSION ecPriS ON ecNG.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
												WHERE ecPriFN.IsDeleted = 0 AND ecPriS.SubmissionKey in ({ToKeyList(primarySubmissionKeys)})";

                              loDataTables.Add(TrsGenericConnectCommand1Param<DataTable, string>("query folder node",
                                                      CommandType.Text, primarySubmissionKeySQL, QueryTableDelegate, $"table{intLoop + 1}"));
                           }

                           // Thrown when there were neither submission keys nor primary keys; the
                           // catch below rewraps it.
                           if (loDataTables.Count == 0)
                              throw new Exception("FolderNode is not found!");

                           // Every partial table, the primary one included, is merged into the
                           // ectd_foldernode table created above. The first merge adds the missing
                           // columns, IsPrimaryFolderNode among them.
                           foreach (DataTable dtMerge in loDataTables)
                           {
                              if (dtFolderNodes == null)
                              {
                                 dtFolderNodes = dtMerge.Copy();
                              }
                              else
                                 dtFolderNodes.Merge(dtMerge);
                           }
                        }
                        catch (Exception ex)
                        {
                           if (Log.IsErrorEnabled)
                           {
                              Log.Error("GetFolderNodesIncludePrimary threw exception: ", ex);
                           }
                           CustomErrorDetail error = new CustomErrorDetail("GetFolderNodesIncludePrimary threw exception", ex.Message);
                           throw new Exception(error.ErrorString);
                        }

                        return dtFolderNodes;
                     }
                  }
         );
      }

      /// <summary>
      /// Returns a task that yields one row per folder node, holding foldernodekey and leafs, the
      /// count of leaf nodes under it. Unlike the other helpers, it selects the application's
      /// leaves by applicationId rather than by a submission key list. It adds primary-submission
      /// leaves only when primarySubmissionKeyList is non-empty.
      /// </summary>
      private Task<DataTable> GetLeafNodesIncludePrimary(
              long applicationId 
              , string primarySubmissionKeyList
          , bool includeParent)
      {
         return Task.Run(() =>
                  {
                     using (LogTimerFactory.DatabaseRunTimer(Log, "GetLeafNodesIncludePrimary"))
                     {
                        string includeParentSql = includeParent ? "ecNG.parentkey <> -1" : "ecNG.parentkey = -1";
                        // The primary half of the UNION uses its own alias ecPriNG, so the same
                        // parentkey test is written again against that alias.
                        string primaryParentSql = includeParent ? "ecPriNG.parentkey <> -1" : "ecPriNG.parentkey = -1";

                        DataTable dtLeafs = null;
                        try
                        {
                           dtLeafs = new DataTable("ectd_num_leaf");


                           // The query is built in pieces. This part opens a derived table with
                           // FROM( and selects undeleted leaves of the application's undeleted
                           // submissions, where the folder node and node group are also undeleted
                           // and the node group passes the parentkey test; IsPrimaryLeaf is 0
                           // here.
                           string strSQL = $@"SELECT foldernodekey, count(leafnodekey) leafs FROM(
											SELECT  ectd_leafnodeAll.*, 0 AS IsPrimaryLeaf FROM ectd_leafnode ectd_leafnodeAll
												INNER JOIN ectd_submission ecS ON ectd_leafnodeAll.submissionkey = ecS.submissionkey AND ecS.applicationkey = {applicationId} AND ecS.IsDeleted = 0
												INNER JOIN ectd_foldernode ecFN ON ectd_leafnodeAll.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 AND ectd_leafnodeAll.IsDeleted = 0
												INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0 and {includeParentSql}";

                           if (!string.IsNullOrEmpty(primarySubmissionKeyList))
                           {
                              // Appended before the closing parenthesis so that primary leaves
                              // join the same derived table. UNION needs the same columns on both
                              // sides, which holds because both halves select ectd_leafnode.* plus
                              // one integer flag. It drops only rows that are identical in every
                              // column, the flag included.
                              strSQL += $@" UNION
											SELECT ecPriLN.*, 1 AS IsPrimaryLeaf FROM ECTD_LEAFNODE ecPriLN
												INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
												INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 AND ecPriLN.IsDeleted = 0
												INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 and {primaryParentSql}
											WHERE ecPriS.SubmissionKey in ({ToKeyList(primarySubmissionKeyList)})";
                           }

                           // Closes the derived table as A, removes rows whose node group is
                           // marked IsDeleted = 1, and counts leaves per folder node. For example,
                           // three leaf rows left under folder node 7 give the row (7, 3).
                           strSQL += @") A WHERE A.Nodegroupkey NOT IN (SELECT NodeGroupKey FROM ectd_nodegroup B WHERE B.NodeGroupKey = A.Nodegroupkey AND B.IsDeleted = 1)
										GROUP BY foldernodekey";

                           dtLeafs = TrsGenericConnectCommand1Param<DataTable, string>("Get Leaf Node by Application Key", CommandType.Text
                                          , strSQL, QueryTableDelegate, "ectd_num_leaf");
                        }
                        catch (Exception ex)
                        {
                           if (Log.IsErrorEnabled) { Log.Error("GetLeafNodesIncludePrimary threw exception: ", ex); }
                           CustomErrorDetail error = new CustomErrorDetail("GetLeafNodesIncludePrimary threw exception", ex.Message);
                           throw new Exception(error.ErrorString);
                        }
                        return dtLeafs;
                     }
                  }
         );

      }

      /// <summary>
      /// Returns a DataSet with two tables. The first holds the application row; the second, named
      /// ectd_submission, holds the application's undeleted submissions with their regional, ICH
      /// and ELNEREN template versions. param0 is either an application name, looked up among
      /// undeleted applications, or a numeric application key.
      /// </summary>
      public DataSet GetApplicationInfo(object param0)
      {
         using (LogTimerFactory.DatabaseRunTimer(Log, "GetApplicationInfo"))
         {
            try
            {
               string strSQL = "";

               var ds = new DataSet();
               long applicationKey = 0;
               string strAppName = null;
               // A string is treated as a name. Any other value goes through Convert.ToInt32,
               // which throws OverflowException for a value outside the Int32 range.
               if (param0 is string)
                  strAppName = Convert.ToString(param0);
               else
                  applicationKey = Convert.ToInt32(param0);

               DataTable dt = new DataTable();
               if (strAppName == null)
               {
                  strSQL = string.Format("select * from ectd_application where applicationkey = {0}", applicationKey); 
                  dt = TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_application");
               }
               else
               { 
                  // The name is passed as the single '?' parameter through
                  // QueryApplicationByNameDelegate instead of being written into the SQL text.
                  strSQL = "select * from ectd_application where applicationname = ? and IsDeleted = 0"; 
                  dt = TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryApplicationByNameDelegate, strAppName);
               }
               ds.Tables.Add(dt);
               // For a name lookup, the key comes from the last row of the table found under the
               // name ectd_application, so if several undeleted applications share the name, the
               // last one returned wins. If no application has the name, count - 1 is -1 and the
               // row lookup throws, which the catch turns into the wrapped exception.
               if (strAppName != null)
               {
                  var dtblApplication = ds.Tables["ectd_application"].Rows;
                  int count = ds.Tables["ectd_application"].Rows.Count;
                  applicationKey = Convert.ToInt64(dtblApplication[count - 1]["applicationkey"]);
               }
               // The INNER joins keep only submissions that have both a REGIONAL and an ICH node
               // group; ELNEREN is optional. A submission with two matching regional or ICH node
               // groups appears once per combination. GROUP BY collapses repeated ELNEREN rows of the
               // same version.
               strSQL = string.Format(@"
                    SELECT MainSub.*, Regional.Type as RegionalType, Regional.Version as RegionalVersion, Ich.Version as IchVersion, Elneren.Version as ElnerenVersion
                    FROM
                        (SELECT esub.*
                            FROM ectd_submission esub
                            WHERE IsDeleted = 0 and applicationkey = {0}
                        )
                    MainSub
                    INNER JOIN
                        (SELECT ecNG.SubmissionKey, eTe.Type, eTe.Version
                        FROM ectd_nodegroup ecNG INNER Join ectd_submission ecS ON ecNG.submissionkey = ecS.submissionkey
                        INNER Join ectd_template eTe ON ecNG.TemplateKey = eTe.TemplateKey
                        WHERE ecS.applicationkey = {1} AND  ecNG.IsDeleted = 0 AND ecS.IsDeleted = 0 AND eTe.Category = 'REGIONAL')
                    Regional ON MainSub.SubmissionKey = Regional.SubmissionKey
                    INNER Join
                        (SELECT ecNG.SubmissionKey, eTe.Version
                        FROM ectd_nodegroup ecNG INNER Join ectd_submission ecS ON ecNG.submissionkey = ecS.submissionkey
                        INNER Join ectd_template eTe ON ecNG.TemplateKey = eTe.TemplateKey
                        WHERE ecS.applicationkey = {2} AND  ecNG.IsDeleted = 0 AND ecS.IsDeleted = 0 AND eTe.Category = 'ICH')
                    Ich ON MainSub.SubmissionKey = Ich.SubmissionKey
                    LEFT Join
                        (SELECT ecNG.SubmissionKey, eTe.Version
                        FROM ectd_nodegroup ecNG INNER Join ectd_submission ecS ON ecNG.submissionkey = ecS.submissionkey
                        INNER Join ectd_template eTe ON ecNG.TemplateKey = eTe.TemplateKey
                        WHERE ecS.applicationkey = {3} AND  ecNG.IsDeleted = 0 AND ecS.IsDeleted = 0 AND eTe.Category = 'ELNEREN'
	                    GROUP BY ecNG.SubmissionKey, eTe.Version)
                    Elneren ON MainSub.SubmissionKey = Elneren.SubmissionKey
                ", applicationKey, applicationKey, applicationKey, applicationKey);
               // Added as the second table after the application table. The four placeholders
               // above all take the same applicationKey, which for a name lookup is the key read
               // from the application row.
               ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_submission"));
               return ds;
            }
            catch (Exception e)
            {
               if (Log.IsErrorEnabled) { Log.Error("Query2DataSet threw exception", e); }
               CustomErrorDetail error = new CustomErrorDetail("Query2DataSet threw exception", e.Message);
               throw new Exception(error.ErrorString);
            }
         }
      }

      /// <summary>
      /// Loads the whole tree of one submission as seven tables added in a fixed order:
      /// ectd_application, ectd_submission, ectd_nodegroup, ectd_metadata, ectd_foldernode,
      /// ectd_leafnode and ectd_comment. Each lower level is filtered through nested IN subqueries
      /// back to the same undeleted submission, so every query repeats the application and
      /// submission key test. The statements run one after another on the calling thread.
      /// </summary>
      public override DataSet Query3DataSet (object param0, object param1, object param2)
      {
         using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
         {
            try
            {
               // param0 and param1 are unboxed straight to long, so each must hold a boxed long. A
               // boxed int throws InvalidCastException, which the catch block rewraps.
               long applicationKey = (long)param0;
               long submissionKey = (long)param1;

               var ds = new DataSet();
               // The application row is read by key alone, while every later query requires an
               // undeleted submission matching both keys.
               string strSQL = string.Format("select * from ectd_application where applicationkey = {0}", applicationKey);
               ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_application"));
               strSQL = string.Format("select * from ectd_submission where IsDeleted = 0 and applicationkey = {0} and submissionkey = {1}", applicationKey, submissionKey);
               ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_submission"));
               strSQL = string.Format("select * from ectd_nodegroup where IsDeleted = 0 and submissionkey in (select submissionkey from ectd_submission where applicationkey = {0} and IsDeleted = 0 and submissionkey = {1})", applicationKey, submissionKey);
               ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_nodegroup"));
               strSQL = string.Format("select * from ectd_metadata where nodegroupkey in (select nodegroupkey from ectd_nodegroup where IsDeleted = 0 and submissionkey in (select submissionkey from ectd_submission where applicationkey = {0} and IsDeleted = 0 and submissionkey = {1}))", applicationKey, submissionKey);
               ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_metadata"));
               strSQL = string.Format("select * from ectd_foldernode where IsDeleted = 0 and nodegroupkey in (select nodegroupkey from ectd_nodegroup where IsDeleted = 0 and submissionkey in (select submissionkey from ectd_submission where applicationkey = {0} and IsDeleted = 0 and submissionkey = {1}))", applicationKey, submissionKey);
               ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_foldernode"));
               strSQL = string.Format("select * from ectd_leafnode where IsDeleted = 0 and foldernodekey in (select foldernodekey from ectd_foldernode where IsDeleted = 0 and nodegroupkey in (select nodegroupkey from ectd_nodegroup where IsDeleted = 0 and submissionkey in (select submissionkey from ectd_submission where applicationkey = {0} and IsDeleted = 0 and submissionkey = {1})))", applicationKey, submissionKey);
               ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_leafnode"));
               // Comments are reached through four nested levels, leaf node, folder node, node
               // group and submission, each requiring IsDeleted = 0 at its own level.
               strSQL = string.Format("select * from ectd_comment where IsDeleted = 0 and leafnodekey in (select distinct leafnodekey from ectd_leafnode where IsDeleted = 0 and foldernodekey in (select foldernodekey from ectd_foldernode where IsDeleted = 0 and nodegroupkey in (select nodegroupkey from ectd_nodegroup where IsDeleted = 0 and submissionkey in (select submissionkey from ectd_submission where applicationkey = {0} and IsDeleted = 0 and submissionkey = {1}))))", applicationKey, submissionKey);
               ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, strSQL, QueryTableDelegate, "ectd_comment"));
               return ds;
            }
            catch (Exception e)
            {
               if (Log.IsErrorEnabled) { Log.Error("Query3DataSet threw exception", e); }
               CustomErrorDetail error = new CustomErrorDetail("Query3DataSet threw exception", e.Message);
               throw new Exception(error.ErrorString);
            }
         }
      }


      /// <summary>
      /// Returns a DataSet named apptable holding one table, tbApplication, with a row for each
      /// undeleted application, region and submission status that matches any requested regional
      /// template type and version. Each listRegion entry is a "TYPE;VERSION" pair. A null or empty
      /// list returns the same DataSet shape with an empty table and runs no query.
      /// </summary>
      public DataSet GetEctdApplicationTreeByRegional(bool haveCustomFields, List<string> listRegion)
      {
         if (Log.IsDebugEnabled) { Log.Debug("Inside GetEctdApplicationTreeByRegional"); }

         using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdApplicationTreeByRegional"))
         {
            try
            {
               if (listRegion == null || (listRegion != null && listRegion.Count == 0))
               {
                  DataSet ds = new DataSet("apptable");
                  ds.Tables.Add(new DataTable("tbApplication"));
                  return ds;
               }
               
               // Splits the entry on ';' and needs at least two parts. An entry without ';' makes
               // strRegion[1] throw IndexOutOfRangeException, which the catch rewraps, and any
               // parts after the second are ignored.
               var strRegion = listRegion[0].Split(';');
               // The type is upper-cased, and single quotes in both parts are doubled for the SQL
               // string literals; for example, "us;3.3" becomes c.Type = 'US' and c.Version =
               // '3.3'.
               string regionValue = $" c.Type = '{strRegion[0].ToUpper().Replace("'", "''")}' and c.Version = '{strRegion[1].Replace("'", "''")}'";
               for (int i = 1; i < listRegion.Count; i++)
               {
                  strRegion = listRegion[i].Split(';');
                  // Further pairs are joined with OR. Because AND binds tighter than OR, each type
                  // and version pair stays together, and the query wraps the whole list in
                  // parentheses so that the other WHERE conditions apply to every pair.
                  regionValue += $" \r\n or c.Type = '{strRegion[0].ToUpper().Replace("'", "''")}' and c.Version = '{strRegion[1].Replace("'", "''")}' ";
               }

               var pTypeofDB = GetDbProvider();

               // priv is a constant zero column. On Postgres it is cast to BIGINT so the column
               // comes back as a 64-bit integer, while other providers get the bare literal.
               string priv =  (pTypeofDB == DbProvider.Postgres) ? "CAST(0000000000000000 AS BIGINT) priv" : "0000000000000000 priv";

               // With custom fields, every ectd_application column is returned; otherwise only
               // applicationkey and applicationname are returned.
               var selectStatement = Convert.ToBoolean(haveCustomFields) ? "ectd_application.*" : "ectd_application.applicationkey, ectd_application.applicationname";

               // The inner query counts matching rows of the submission, node group and template
               // join for each application, regional type and submission status. The outer LEFT
               // JOIN with regional.Type IS NOT NULL keeps only applications that have at least
               // one match, so an application appears once per type and status pair, ordered by
               // application name.
               string strSQL = $@"  select regional.type region,{priv},submissions, status, {selectStatement} 
                                    from ectd_application
                                        left outer join (
                                            select distinct c.type, a.applicationkey, count(a.submissionkey) submissions, a.status
                                            from ectd_submission a, ectd_nodegroup b, ectd_template c
                                            where a.submissionkey = b.submissionkey and
                                                b.templatekey = c.templatekey and
                                                a.isdeleted = 0 and c.category = 'REGIONAL' and
                                                ({regionValue})
		                                    group by a.applicationkey, c.type, a.status ) regional
                                        on ectd_application.applicationkey = regional.applicationkey
                                    where ectd_application.isdeleted = 0  and regional.Type is not NULL
                                    order by ectd_application.applicationname";

               DataSet dataSet = new DataSet("apptable");
               DataTable dt = TrsGenericConnectCommand1Param<DataTable, string>("GetEctdApplicationTreeByRegional",
                                         CommandType.Text, strSQL, QueryTableDelegate, "tbApplication");

               dataSet.Tables.Add(dt);

               return dataSet;
            }
            catch (Exception ex)
            {
               if (Log.IsErrorEnabled) { Log.Error("GetEctdApplicationTreeByRegional threw exception: ", ex); }
               CustomErrorDetail error = new CustomErrorDetail("GetEctdApplicationTreeByRegional threw exception", ex.Message);
               throw new Exception(error.ErrorString);
            }
         }
      }
   }
}
