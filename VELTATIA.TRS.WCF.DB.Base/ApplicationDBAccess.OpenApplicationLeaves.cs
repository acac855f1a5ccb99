/*
 * Builds SQL text queries that load one application's rows (documents, versions, renditions,
 * comments, leaf nodes, node groups and an open comment status) and runs each one through
 * TrsGenericConnectCommand1Param with QueryTableDelegate inside a Task.Run, timed by a database
 * run timer. Most queries take an application id and an optional comma-separated list of primary
 * submission keys. NormalizeSubmissionKeyList first reduces that list to integer entries, and when
 * the list is not empty a UNION adds rows reached through those submissions whatever application
 * they belong to. The OpenApplication* queries log failures and return an empty table named after
 * the query, while GetNodeGroupsIncludePrimarySubmission rethrows them.
 * OpenApplicationIncrementally awaits two key lookups and then runs six table queries
 * concurrently.
 */
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using log4net.Util;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public partial class ApplicationDBAccess : DBAccess, IApplicationDBAccess
    {
        /// <summary>
        /// Runs on a pool thread. Any query failure is logged and swallowed, so the caller receives
        /// an empty, schema-less table named velvovo_dmsdocument instead of an exception.
        /// </summary>
        Task<DataTable> OpenApplicationDmDocument(long applicationId, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationDmDocument"))
                {
                    DataTable dataTable = new DataTable("velvovo_dmsdocument");
                    try
                    {
                        // The list is normalized before it is spliced into the IN clause below.
                        // For example, " 12, abc,34" becomes "12,34". If no entry parses, the
                        // result is an empty string and the UNION branch is skipped.
                        primarySubmissionKeyList = NormalizeSubmissionKeyList(primarySubmissionKeyList);
                        // The inner joins keep a document only if some rendition of one of its
                        // versions is used by a non-deleted leaf node. That leaf node must belong
                        // to a non-deleted submission of applicationId and sit in a live folder
                        // node and node group. DISTINCT collapses a document that is reached
                        // through several leaves.
                        var qry = $@"SELECT DISTINCT velvovoDD.* FROM velvovo_dmsdocument velvovoDD 
										INNER JOIN velvovo_dmsversion velvovoDV ON velvovoDD.dmsdocumentkey = velvovoDV.dmsdocumentkey 
										INNER JOIN velvovo_dmsrendition velvovoDR ON velvovoDV.dmsversionkey = velvovoDR.dmsversionkey 
										INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0 
										INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.applicationkey = {applicationId} AND ecS.IsDeleted = 0 
										INNER JOIN ectd_foldernode ecFN	ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
										INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey	AND ecNG.IsDeleted = 0";

                        if (!string.IsNullOrEmpty(primarySubmissionKeyList))
                        {
                            // This branch reaches documents through leaf nodes of the listed
                            // submissions and puts no application filter on those submissions.
                            // UNION also drops rows that both branches return.
                            qry += $@" UNION 
										SELECT DISTINCT velvovoPriDD.* FROM VELVOVO_DMSDOCUMENT velvovoPriDD 
											INNER JOIN VELVOVO_DMSVERSION velvovoPriDV ON velvovoPriDD.DmsDocumentKey = velvovoPriDV.DmsDocumentKey 
											INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
											INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
											INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
											INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
											INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
										WHERE ecPriS.SubmissionKey in ({primarySubmissionKeyList})";
                        }

                        // A successful call replaces the empty table created above. If the call
                        // throws, the catch leaves that empty table in place as the result.
                        dataTable = TrsGenericConnectCommand1Param<DataTable, String>("Retrieve all dms documents belong to the application",
                        CommandType.Text,
                        qry,
                        QueryTableDelegate, "velvovo_dmsdocument");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationDmDocument throws exception", ex);
                    }
                    return dataTable;
                }
            });
        }

        /// <summary>
        /// Follows the same pattern one level below documents: it returns versions that have a
        /// rendition used by a live leaf node of the application, plus versions reached through the
        /// listed submissions when the key list is not empty. On failure it logs and returns an
        /// empty velvovo_dmsversion table.
        /// </summary>
        Task<DataTable> OpenApplicationDmsVersion(long applicationId, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationDmsVersion"))
                {
                    DataTable dataTable = new DataTable("velvovo_dmsversion");
                    try
                    {
                        // Normalizing again here lets each query method accept a raw list on its
                        // own. Entries that do not parse are dropped before they reach the SQL
                        // text.
                        primarySubmissionKeyList = NormalizeSubmissionKeyList(primarySubmissionKeyList);
                        var qry = $@"SELECT DISTINCT velvovoDV.* FROM velvovo_dmsversion velvovoDV 
										INNER JOIN velvovo_dmsrendition velvovoDR ON velvovoDV.dmsversionkey = velvovoDR.dmsversionkey 
										INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0 
										INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.applicationkey = {applicationId} AND ecS.IsDeleted = 0 
										INNER JOIN ectd_foldernode ecFN ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
										INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0";

                        if (!string.IsNullOrEmpty(primarySubmissionKeyList))
                        {
                            qry += $@" UNION 
										SELECT DISTINCT velvovoPriDV.* FROM VELVOVO_DMSVERSION velvovoPriDV 
											INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
											INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
											INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
											INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
											INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
										WHERE ecPriS.SubmissionKey in ({primarySubmissionKeyList}) ";
                        }

                        // On failure the empty velvovo_dmsversion table from above is returned as
                        // the result.
                        dataTable = TrsGenericConnectCommand1Param<DataTable, String>("Retrieve all dms versions belong to the application",
                        CommandType.Text,
                        qry,
                        QueryTableDelegate, "velvovo_dmsversion");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationDmsVersion throws exception", ex);
                    }
                    return dataTable;
                }
            });
        }

        /// <summary>
        /// Returns renditions that are referenced directly by a live leaf node of the application
        /// or, when keys are given, by a leaf node of a listed submission. Errors are logged and an
        /// empty velvovo_dmsrendition table is returned.
        /// </summary>
        Task<DataTable> OpenApplicationDmsRendition(long applicationId, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationDmsRendition"))
                {
                    DataTable dataTable = new DataTable("velvovo_dmsrendition");
                    try
                    {
                        primarySubmissionKeyList = NormalizeSubmissionKeyList(primarySubmissionKeyList);
                        // Renditions join straight to leaf nodes here, so no version or document
                        // table takes part in the filter.
                        var qry = $@"SELECT DISTINCT velvovoDR.* FROM velvovo_dmsrendition velvovoDR 
										INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0 
										INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.applicationkey = {applicationId} AND ecS.IsDeleted = 0 
										INNER JOIN ectd_foldernode ecFN	ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
										INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0";

                        if (!string.IsNullOrEmpty(primarySubmissionKeyList))
                        {
                            qry += $@" UNION 
										SELECT DISTINCT velvovoPriDR.* FROM VELVOVO_DMSRENDITION velvovoPriDR 
											INNER JOIN ECTD_LEAFNODE ecPriLN ON ecPriLN.DmsRenditionKey = velvovoPriDR.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
											INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
											INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriFN.FolderNodeKey = ecPriLN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
											INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriNG.NodeGroupKey = ecPriFN.NodeGroupKey AND ecPriNG.IsDeleted = 0 
										WHERE ecPriS.SubmissionKey in ({primarySubmissionKeyList})";
                        }


                        dataTable = TrsGenericConnectCommand1Param<DataTable, String>("Retrieve all dms renditions belong to the application",
                        CommandType.Text,
                        qry,
                        QueryTableDelegate, "velvovo_dmsrendition");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationDmsRendition throws exception", ex);
                    }
                    return dataTable;
                }
            });
        }

        /// <summary>
        /// Returns comments attached to live leaf nodes of the application and, with a non-empty
        /// key list, comments on leaf nodes of the listed submissions. Errors are logged and yield
        /// an empty ectd_comment table.
        /// </summary>
        Task<DataTable> OpenApplicationComment(long applicationId, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationComment"))
                {
                    DataTable dataTable = new DataTable("ectd_comment");
                    try
                    {
                        primarySubmissionKeyList = NormalizeSubmissionKeyList(primarySubmissionKeyList);
                        // A comment is tied to the application only through its leaf node. A
                        // comment whose leaf node is deleted, or sits under a deleted folder node
                        // or node group, is left out.
                        var qry = $@"SELECT DISTINCT ecC.* FROM ectd_comment ecC 
										INNER JOIN ectd_leafnode ecLN ON ecC.leafnodekey = ecLN.leafnodekey  AND ecLN.IsDeleted=0 
										INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.applicationkey = {applicationId} AND ecS.IsDeleted = 0 
										INNER JOIN ectd_foldernode ecFN ON ecLN.foldernodekey = ecFN.foldernodekey	AND ecFN.IsDeleted = 0 
										INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey	AND ecNG.IsDeleted = 0";

                        if (!string.IsNullOrEmpty(primarySubmissionKeyList))
                        {
                            qry += $@" UNION 
										SELECT DISTINCT ecPriC.* from ECTD_COMMENT ecPriC 
											INNER JOIN ECTD_LEAFNODE ecPriLN ON ecPriC.LeafNodeKey = ecPriLN.LeafNodeKey AND ecPriLN.IsDeleted = 0 
											INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
											INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
											INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
										WHERE ecPriS.SubmissionKey in ({primarySubmissionKeyList})";
                        }

                        dataTable = TrsGenericConnectCommand1Param<DataTable, String>("Retrieve all comments belong to the application",
                        CommandType.Text,
                        qry,
                        QueryTableDelegate, "ectd_comment");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationComment throws exception", ex);
                    }
                    return dataTable;
                }
            });
        }

        /// <summary>
        /// Returns leaf nodes together with computed columns: IsPrimaryLeaf, two property values
        /// and the submission's IsDetached flag. Errors are logged and an empty ectd_leafnodeAll
        /// table is returned.
        /// </summary>
        Task<DataTable> OpenApplicationLeafNode(long applicationId, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationLeafNode"))
                {
                    DataTable dataTable = new DataTable("ectd_leafnodeAll");
                    try
                    {
                        primarySubmissionKeyList = NormalizeSubmissionKeyList(primarySubmissionKeyList);

                        // The first branch returns every leaf node of the application's live
                        // submissions with IsPrimaryLeaf set to 0. The LEFT JOINs fetch the
                        // property values named 'ReplacedByALC' and 'ManuallyValidated' from
                        // velvovo_propertyvalue through the leaf's propertykey, and either column
                        // is null when no such property exists. The parenthesis opened by "SELECT
                        // * FROM(" is closed further down.
                        var qry = $@"SELECT * FROM( 
										SELECT  ectd_leafnodeAll.*, 0 AS IsPrimaryLeaf, velvovoPropertyValue.value as ReplacedByALC, velvovoPropertyValueManully.value as ManuallyValidated, ecS.IsDetached
										FROM ectd_leafnode ectd_leafnodeAll 
										LEFT JOIN velvovo_propertyvalue velvovoPropertyValue on ectd_leafnodeAll.propertykey = velvovoPropertyValue.propertykey and velvovoPropertyValue.name = 'ReplacedByALC' 
										LEFT JOIN velvovo_propertyvalue velvovoPropertyValueManully on ectd_leafnodeAll.propertykey = velvovoPropertyValueManully.propertykey and velvovoPropertyValueManully.name = 'ManuallyValidated' 
										INNER JOIN ectd_submission ecS ON ectd_leafnodeAll.submissionkey = ecS.submissionkey  
											AND ecS.applicationkey = {applicationId} AND ecS.IsDeleted = 0
										INNER JOIN ectd_foldernode ecFN ON ectd_leafnodeAll.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0  
										INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0";

                        if (!String.IsNullOrEmpty(primarySubmissionKeyList))
                        {
                            // Leaf nodes of the listed submissions come back with IsPrimaryLeaf
                            // set to 1. UNION removes only identical rows, so a leaf found by both
                            // branches appears twice: once with 0 and once with 1.
                            qry += $@" UNION 
										SELECT ecPriLN.*, 1 AS IsPrimaryLeaf, velvovoPropertyValue.value as ReplacedByALC, velvovoPropertyValueManully.value as ManuallyValidated, ecPriS.IsDetached
											FROM ECTD_LEAFNODE ecPriLN 
											LEFT JOIN velvovo_propertyvalue velvovoPropertyValue on ecPriLN.propertykey = velvovoPropertyValue.propertykey and velvovoPropertyValue.name = 'ReplacedByALC' 
											LEFT JOIN velvovo_propertyvalue velvovoPropertyValueManully on ecPriLN.propertykey = velvovoPropertyValueManully.propertykey and velvovoPropertyValueManully.name = 'ManuallyValidated' 
											INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
											INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
											INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
										WHERE ecPriS.SubmissionKey in (" + primarySubmissionKeyList + ")";
                        }

                        // This closes the derived table A and filters the combined rows by node
                        // group. It must be appended after the optional UNION so that both
                        // branches are wrapped. The outer SELECT * keeps the computed columns.
                        qry += @") A WHERE A.Nodegroupkey NOT IN (SELECT NodeGroupKey FROM ectd_nodegroup B WHERE B.NodeGroupKey = A.Nodegroupkey AND B.IsDeleted = 1)";

                        // On failure the empty ectd_leafnodeAll table from above is returned.
                        dataTable = TrsGenericConnectCommand1Param<DataTable, String>("Retrieve all leafnode belong to the application",
                        CommandType.Text,
                        qry,
                        QueryTableDelegate, "ectd_leafnodeAll");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationLeafNode throws exception", ex);
                    }
                    return dataTable;
                }
            });
        }

        /// <summary>
        /// Returns the node groups of submissions whose keys appear as metadata values on this
        /// application's primary node groups. Errors are logged and an empty
        /// ectd_primary_specificnode table is returned.
        /// </summary>
        Task<DataTable> OpenApplicationPrimaryLeafNode(long applicationId, string primarySubmissionKeyList)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationPrimaryLeafNode"))
                {
                    DataTable dataTable = new DataTable("ectd_primary_specificnode");                   
                    // The provider decides how priNG.SubmissionKey is written into the IN
                    // comparison against MetadataValue. On Postgres the key is cast to character
                    // varying; other providers use the column unchanged.
                    DbProvider dbprovider = GetDbProvider();
                    string datatype = string.Empty;
                    if(dbprovider == DbProvider.Postgres)
                    {
                        // This text fills placeholder {0} of the query below. Placeholder {1} is
                        // applicationId.
                        datatype = "CAST(priNG.SubmissionKey as character varying)";
                    }
                    else
                    {
                        datatype = "priNG.SubmissionKey";
                    }

                    try
                    {
                        // This selects node groups of submissions whose keys are stored as
                        // 'Primary Submission Key' metadata on this application's us-admin-primary
                        // node groups. Only elneren and node-extension templates are kept. Unlike the
                        // other methods, it does not use primarySubmissionKeyList.
                        var qry = string.Format(@"SELECT priNG.* FROM ECTD_NODEGROUP priNG
	                            INNER Join ectd_submission priS on priNG.SubmissionKey = priS.SubmissionKey AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0
	                            INNER Join ECTD_TEMPLATE ecT on priNG.TemplateKey = ecT.TemplateKey
		                            WHERE {0} in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
						                            INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
						                            INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
						                            INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
							                            WHERE ecT.TemplateName = 'us-admin-primary' 
								                            AND nonPriS.ApplicationKey = {1}
								                            AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
								                            AND nonPriM.MetadataName = 'Primary Submission Key')
			                            AND ecT.TemplateName in ('elneren','node-extension')", datatype, applicationId);

                        // A failed query leaves the empty ectd_primary_specificnode table as the
                        // result.
                        dataTable = TrsGenericConnectCommand1Param<DataTable, String>("Retrieve all primary leafnode belong to the application",
                        CommandType.Text,
                        qry,
                        QueryTableDelegate, "ectd_primary_specificnode");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationPrimaryLeafNode throws exception", ex);
                    }
                    return dataTable;
                }
            });
        }

        /// <summary>
        /// Looks up the CustomStatusKey of the comment status whose upper-cased name is '[OPEN]'
        /// and whose type is 'Comment Status'. applicationId is not used in the query. The table
        /// has no rows if no status matches and several rows if more than one does.
        /// </summary>
        Task<DataTable> OpenApplicationCommentStatus(long applicationId)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationCommentStatus"))
                {
                    DataTable dataTable = new DataTable("ectd_opencommentstatus");
                    try
                    {
                        // Upper on statusname lets names such as '[Open]' or '[open]' match.
                        // statustype is compared exactly as given.
                        var qry = @"select CustomStatusKey from velvovo_customstatus where Upper(statusname) = N'[OPEN]' and statustype = N'Comment Status'";

                        // On failure the empty ectd_opencommentstatus table is returned.
                        dataTable = TrsGenericConnectCommand1Param<DataTable, String>("Retrieve [OPEN] comment status",
                                                                                        CommandType.Text,
                                                                                        qry,
                                                                                        QueryTableDelegate,
                                                                                        "ectd_opencommentstatus");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("OpenApplicationCommentStatus throws exception", ex);
                    }
                    return dataTable;
                }
            });
        }

        /// <summary>
        /// Loads the application's node-group, metadata, folder-node, leaf-node and access tables
        /// for one includeParent setting. The results come back as an array in a fixed order.
        /// </summary>
        private async Task<DataTable[]> OpenApplicationIncrementally(bool includeParent, long applicationId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationIncrementally"))
            {
                // The two key lookups are awaited one after the other before any table query
                // starts, because four of the six queries below need their results.
                var submissionList = await GetAllSubmissionKeybyApplicationId(applicationId);                
                var primarySubmissionList = await GetAllPrimarySubmissionKeybyApplicationId(applicationId);
                // The distinct values are joined and then normalized. For example, values 12, 12
                // and 34 give "12,34". When no primary submissions exist, the result is an empty
                // string, which is passed on as is.
                var primarySubmissionKeys = NormalizeSubmissionKeyList(string.Join(",", primarySubmissionList.Values.Distinct()));

                // Each query starts as soon as its method is called in this argument list, so all
                // six run concurrently. The array follows argument order, not completion order:
                // index 0 holds node groups, 1 primary node groups, 2 metadata, 3 folder nodes, 4
                // leaf nodes and 5 extended access. If any task faults, the await rethrows and no
                // tables are returned.
                DataTable[] tables = await Task.WhenAll(
                    GetNodeGroupsIncludePrimarySubmission(applicationId, includeParent),
                    GetPrimaryNodeGroups(primarySubmissionKeys, includeParent),
                    GetMetadatasIncludePrimary(applicationId, submissionList, primarySubmissionKeys, includeParent),
                    GetFolderNodesIncludePrimary(applicationId, submissionList, primarySubmissionKeys, includeParent),
                    GetLeafNodesIncludePrimary(applicationId, primarySubmissionKeys, includeParent),                    
                    QueryGetExtendedAccessFromAclBitmap(applicationId, submissionList));

                // The tables are already complete here, and awaiting Task.FromResult returns the
                // same array unchanged.
                return await Task.FromResult(tables);
            }
        }

        /// <summary>
        /// Returns the application's live node groups, each with its template's Category and its
        /// submission's 'Primary Submission Key' metadata value. includeParent keeps rows whose
        /// parentkey is not -1 when true, and only rows with parentkey -1 when false.
        /// </summary>
        Task<DataTable> GetNodeGroupsIncludePrimarySubmission(long applicationId, bool includeParent)
        {
            return Task.Run(() =>
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "GetNodeGroupsIncludePrimarySubmission"))
                {
                    // The same parentkey test is built twice because two aliases need it: ecNG1 in
                    // the TemplateCategory subquery and ecNG in the outer WHERE.
                    string templatekey = includeParent ? "ecNG1.parentkey <> -1" : "ecNG1.parentkey = -1";
                    string notTemplatekey = includeParent ? "ecNG.parentkey <> -1" : "ecNG.parentkey = -1";

                    DataTable dataTable = null;
                    try
                    {
                        dataTable = new DataTable("ectd_nodegroup");

                        // Both columns come from scalar subqueries, so each must yield at most one
                        // row per node group. If a submission has two such metadata rows, the
                        // database raises an error, and the catch below turns that error into a
                        // thrown exception. When nothing matches, the column is null.
                        string qry = string.Format(@"SELECT ecNG.*,
		                    (SELECT eTe.Category
                              FROM ectd_nodegroup ecNG1 INNER Join ectd_submission s ON ecNG1.submissionkey = s.submissionkey 
                              INNER Join ectd_template eTe ON ecNG1.TemplateKey = eTe.TemplateKey
                              WHERE ecNG.NodeGroupKey = ecNG1.NodeGroupKey AND  ecNG1.IsDeleted = 0  and {0} 
		                    ) AS TemplateCategory,
                            (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
		                        INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
		                        INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
		                        INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
	                        WHERE t.TemplateName = 'us-admin-primary'
		                        AND md.MetadataName = 'Primary Submission Key'
		                        AND ng.SubmissionKey = ecNG.SubmissionKey) AS PrimarySubmissionKey
							FROM ectd_nodegroup ecNG INNER Join ectd_submission ecS ON ecNG.submissionkey = ecS.submissionkey 
							WHERE ecS.applicationkey = {1} AND  ecNG.IsDeleted = 0 AND ecS.IsDeleted = 0  and {2}", templatekey, applicationId, notTemplatekey);

                        dataTable = TrsGenericConnectCommand1Param<DataTable, String>("Get NodeGroup by Key",
                        CommandType.Text,
                        qry,
                        QueryTableDelegate, "ectd_nodegroup");
                    }
                    catch (Exception ex)
                    {
                        // Unlike the OpenApplication* queries, a failure here is logged and then
                        // rethrown. The new exception carries the ErrorString of a
                        // CustomErrorDetail built from ex.Message, so the task faults and the
                        // Task.WhenAll in OpenApplicationIncrementally fails.
                        if (Log.IsErrorEnabled)
                            Log.Error("GetNodeGroupsIncludePrimarySubmission threw exception: ", ex);

                        CustomErrorDetail eDetail = new CustomErrorDetail("GetNodeGroupsIncludePrimarySubmission threw exception", ex.Message);
                        throw new System.Exception(eDetail.ErrorString);
                    }
                    return dataTable;
                }
            });
        }

        /// <summary>
        /// A null or empty list is returned unchanged. Otherwise the list is split on commas and
        /// each entry is trimmed and parsed as a long with the invariant culture, keeping only the
        /// entries that parse. For example, " 7, x ,+8,9.5" becomes "7,8": the sign is dropped on
        /// output, while "x", decimals and values out of long range are discarded. Duplicates are
        /// kept, and the result can be empty.
        /// </summary>
        private static string NormalizeSubmissionKeyList(string keyList)
        {
            if (string.IsNullOrEmpty(keyList))
                return keyList;

            var keys = keyList.Split(',')
                .Select(k => long.TryParse(k.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long key) ? (long?)key : null)
                .Where(k => k.HasValue)
                .Select(k => k.Value.ToString(CultureInfo.InvariantCulture));
            // Parsed values are written back with the invariant culture, so the joined text
            // contains only digits, minus signs and commas.
            return string.Join(",", keys);
        }
    }
}
