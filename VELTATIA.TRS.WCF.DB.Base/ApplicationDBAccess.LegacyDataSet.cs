/*
 * Loads one application and everything hanging off it into a single DataSet, for callers that pass
 * either the application's name or its numeric key. It first resolves the application key from the
 * argument. It then runs one SQL text query per table, each through TrsGenericConnectCommand1Param
 * with QueryTableDelegate and a table name, and adds the results in a fixed order. Many of these
 * queries also union in rows of "primary" submissions: submissions whose key is stored as the
 * 'Primary Submission Key' metadata value of a 'us-admin-primary' node group in one of this
 * application's submissions. Any failure is logged and rethrown as a new Exception, so the caller
 * gets either the full DataSet or nothing.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Data;
using System.Linq;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public partial class ApplicationDBAccess : DBAccess, IApplicationDBAccess

    {
        /// <summary>
        /// A string argument is treated as an application name; any other value is converted to a
        /// numeric key. A numeric string such as "42" therefore goes down the name path and is
        /// looked up as a name, not as key 42.
        /// </summary>
        public DataSet Execute1DataSet_old(object applicationIDOrName)
        {            
            // The object from DatabaseRunTimer is disposed when this block ends, whether by the
            // return or by the rethrown exception. Its label and the log messages below both use
            // "Execute1DataSet".
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute1DataSet"))
            {
                // One try block covers every query, so an error in any of the thirteen table loads
                // discards the whole DataSet rather than returning it half filled.
                try
                {
                    // commandText is reused for each query in turn; every query is built, run and
                    // added before the next one overwrites it.
                    string commandText = "";
                    DataSet dsApplication = new DataSet();

                    // applicationid stays 0 only on the numeric path when Convert.ToInt32 returns
                    // 0, which it does for a null argument, since null is not a string. The later
                    // queries then run against applicationkey 0.
                    long applicationid = 0;
                    string applicationname = null;
                    // The numeric path goes through Convert.ToInt32 before being widened to long.
                    // A value beyond the int range, such as 3000000000L, throws OverflowException
                    // here, and the catch block below turns it into the generic exception.
                    if (applicationIDOrName is string)
                        applicationname = Convert.ToString(applicationIDOrName);
                    else
                        applicationid = Convert.ToInt32(applicationIDOrName);


                    // The key query has no IsDeleted filter, but the name query does. On the name
                    // path, each single quote is doubled so the name stays inside its literal:
                    // O'Brien becomes 'O''Brien'.
                    if (applicationname == null)
                        commandText = string.Format("select * from ectd_application where applicationkey = {0}", applicationid);
                    else
                        commandText = "select * from ectd_application where applicationname = '" + applicationname.Replace("'", "''") + "' and IsDeleted = 0";

                    // Later code reads this table back as Tables["ectd_application"], so the table
                    // added here must carry that name.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_application"));

                    // Only the name path still needs the key. The key path already has it and
                    // never reads the application table back, so every following query keys on
                    // applicationid whether or not a row was found.
                    if (applicationname != null)
                    {
                        // drcApplication and lrows read the same Rows collection. If no undeleted
                        // application has the name, lrows is 0 and the index -1 below throws,
                        // ending in the catch block.
                        DataRowCollection drcApplication = dsApplication.Tables["ectd_application"].Rows;
                        int lrows = dsApplication.Tables["ectd_application"].Rows.Count;
                        // The key is taken from the last row. With two undeleted applications of
                        // the same name, whichever the database returns last wins, because the
                        // query has no ORDER BY.
                        applicationid = Convert.ToInt64(drcApplication[lrows - 1]["applicationkey"]);
                    }
                    
                    // Submissions of the application, each with the versions of its regional, ICH
                    // and ELNEREN templates. Regional and ICH use inner joins, so a submission without
                    // an active node group of both categories is left out of this table. ELNEREN is a
                    // left join and may be null; its GROUP BY collapses several ELNEREN node groups
                    // with the same version into one row, but a submission with ELNEREN node groups of
                    // two versions still appears twice.
                    commandText = string.Format(@"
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
                ", applicationid, applicationid, applicationid, applicationid);

                    // The same key is passed four times because the query uses four separate
                    // placeholders, {0} to {3}.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_submission"));

                    // Every node group of the application's undeleted submissions gets two extra
                    // columns from scalar subqueries. TemplateCategory is its own template's
                    // category. PrimarySubmissionKey is the 'Primary Submission Key' metadata
                    // value from a 'us-admin-primary' node group of the same submission. Each is
                    // null when no row matches, for example for a submission with no
                    // 'us-admin-primary' node group.
                    commandText = string.Format(@"SELECT ecNG.*,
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
                    WHERE ecS.applicationkey = {0} AND  ecNG.IsDeleted = 0 AND ecS.IsDeleted = 0", applicationid);

                    // Node groups are added before metadata and folder nodes, but nothing here
                    // links the tables; any relations between them are left to the consumer of the
                    // DataSet.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_nodegroup"));

                    // Add primary submission metadata in nonprimary metadata collection 
                    commandText = string.Format(@"SELECT ecMD.* FROM ectd_metadata ecMD 
	                            INNER JOIN ectd_nodegroup ecNG ON ecMD.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0
	                            INNER JOIN ectd_submission ecS ON ecNG.submissionkey = ecS.submissionkey AND ecS.applicationkey = {0} AND ecS.IsDeleted = 0
                            UNION
                            SELECT ecPriMD.* FROM ECTD_METADATA ecPriMD
	                            INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriMD.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0
	                            INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriNG.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
                            WHERE ecPriS.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
	                        					INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
	                        					INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
	                        					INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
							                            WHERE ecT.TemplateName = 'us-admin-primary' 
								                            AND nonPriS.ApplicationKey = {0}
								                            AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
								                            AND nonPriM.MetadataName = 'Primary Submission Key')", applicationid);

                    // The first half takes the metadata of the application's undeleted node
                    // groups; ecMD itself is not filtered on IsDeleted. The second half adds the
                    // metadata of the linked primary submissions. UNION drops exact duplicate
                    // rows, so metadata reached by both halves appears once.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_metadata"));

                    // Add primary submission foldernode in nonprimary foldernode collection 
                    commandText = string.Format(@"SELECT ecFN.*, 0 AS IsPrimaryFolderNode FROM ectd_foldernode ecFN 
	                        INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0 
	                        INNER JOIN ectd_submission ecS ON ECNG.submissionkey = ecS.submissionkey AND ecS.applicationkey = {0} AND 
                                            ecS.IsDeleted = 0 where ecFN.IsDeleted = 0
                            UNION
                            SELECT ecPriFN.*, 1 AS IsPrimaryFolderNode FROM ECTD_FOLDERNODE ecPriFN
	                            INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0
	                            INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriNG.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
                            WHERE ecPriFN.IsDeleted = 0
	                            AND ecPriS.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
						                        INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
						                        INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
						                        INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
							                    WHERE ecT.TemplateName = 'us-admin-primary' 
								                    AND nonPriS.ApplicationKey = {0} 
								                    AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
								                    AND nonPriM.MetadataName = 'Primary Submission Key')", applicationid);

                    // IsPrimaryFolderNode is 0 for the application's own folder nodes and 1 for
                    // those of linked primary submissions. UNION compares whole rows, including
                    // this flag. So a folder node reached by both halves, such as one in a primary
                    // submission that belongs to this same application, appears twice, once with
                    // each flag.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_foldernode"));

                    // Primary Submission Node Groups
                    commandText = string.Format(@"SELECT priNG.*,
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
		                        WHERE priNG.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
					                        INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
					                        INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
					                        INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
						                        WHERE ecT.TemplateName = 'us-admin-primary'
							                        AND nonPriS.ApplicationKey = {0} 
							                        AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
							                        AND nonPriM.MetadataName = 'Primary Submission Key')
                                    AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0", applicationid);

                    // The node groups of the linked primary submissions go into a separate table
                    // with the same two computed columns as ectd_nodegroup, so the two tables
                    // share a column layout but are kept apart by name.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_primary_nodegroup"));

                    // Add primary submission document in nonprimary document collection 
                    commandText = string.Format(@"SELECT DISTINCT velvovoDD.* FROM velvovo_dmsdocument velvovoDD		
	                            INNER JOIN velvovo_dmsversion velvovoDV ON velvovoDD.dmsdocumentkey = velvovoDV.dmsdocumentkey
	                            INNER JOIN velvovo_dmsrendition velvovoDR ON velvovoDV.dmsversionkey = velvovoDR.dmsversionkey
	                            INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0
	                            INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.applicationkey = {0} AND ecS.IsDeleted = 0	
	                            INNER JOIN ectd_foldernode ecFN	ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
	                            INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey	AND ecNG.IsDeleted = 0
                            UNION
                            SELECT DISTINCT velvovoPriDD.* FROM VELVOVO_DMSDOCUMENT velvovoPriDD
	                            INNER JOIN VELVOVO_DMSVERSION velvovoPriDV ON velvovoPriDD.DmsDocumentKey = velvovoPriDV.DmsDocumentKey
	                            INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey
	                            INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0
	                            INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
	                            INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0
	                            INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0
                            WHERE ecPriS.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
	                        					INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
	                        					INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
	                        					INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
							                            WHERE ecT.TemplateName = 'us-admin-primary' 
								                            AND nonPriS.ApplicationKey = {0} 
								                            AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
								                            AND nonPriM.MetadataName = 'Primary Submission Key')", applicationid);

                    // Documents are reached only through version, rendition and undeleted leaf
                    // node, so a document with no rendition used by a live leaf is not loaded.
                    // DISTINCT collapses the many paths from one document, since it has several
                    // versions, renditions and leaf nodes. The UNION of both halves then drops
                    // overlaps between the application and its primary submissions.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "velvovo_dmsdocument"));

                    // Add primary submission document verion in nonprimary document verion collection 
                    commandText = string.Format(@"SELECT DISTINCT velvovoDV.* FROM velvovo_dmsversion velvovoDV
	                            INNER JOIN velvovo_dmsrendition velvovoDR ON velvovoDV.dmsversionkey = velvovoDR.dmsversionkey
	                            INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0
	                            INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.applicationkey = {0} AND ecS.IsDeleted = 0
	                            INNER JOIN ectd_foldernode ecFN ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
	                            INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0
                            UNION
                            SELECT DISTINCT velvovoPriDV.* FROM VELVOVO_DMSVERSION velvovoPriDV
	                            INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey
	                            INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0
	                            INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
	                            INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0
	                            INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0
                            WHERE ecPriS.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
	                        					INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
	                        					INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
	                        					INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
							                            WHERE ecT.TemplateName = 'us-admin-primary' 
								                            AND nonPriS.ApplicationKey = {0} 
								                            AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
								                            AND nonPriM.MetadataName = 'Primary Submission Key') ", applicationid);

                    // Versions follow the same path as documents, minus the document join. This
                    // keeps the version table limited to versions whose renditions are used by
                    // live leaf nodes of the application or of its linked primary submissions.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "velvovo_dmsversion"));

                    // Add primary submission document rendition in nonprimary document rendition collection 
                    commandText = string.Format(@"SELECT DISTINCT velvovoDR.* FROM velvovo_dmsrendition velvovoDR
	                            INNER JOIN ectd_leafnode ecLN ON velvovoDR.dmsrenditionkey = ecLN.dmsrenditionkey AND ecLN.IsDeleted=0
	                            INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.applicationkey = {0} AND ecS.IsDeleted = 0
	                            INNER JOIN ectd_foldernode ecFN	ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
	                            INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0
                            UNION
                            SELECT DISTINCT velvovoPriDR.* FROM VELVOVO_DMSRENDITION velvovoPriDR
	                            INNER JOIN ECTD_LEAFNODE ecPriLN ON ecPriLN.DmsRenditionKey = velvovoPriDR.DmsRenditionKey AND ecPriLN.IsDeleted = 0
	                            INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
	                            INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriFN.FolderNodeKey = ecPriLN.FolderNodeKey AND ecPriFN.IsDeleted = 0
	                            INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriNG.NodeGroupKey = ecPriFN.NodeGroupKey AND ecPriNG.IsDeleted = 0
                            WHERE ecPriS.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
	                        					INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
	                        					INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
	                        					INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
							                            WHERE ecT.TemplateName = 'us-admin-primary' 
								                            AND nonPriS.ApplicationKey = {0} 
								                            AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
								                            AND nonPriM.MetadataName = 'Primary Submission Key')", applicationid);

                    // Renditions are limited the same way: only those referenced by an undeleted
                    // leaf node in an undeleted folder node and node group, either in this
                    // application or in a linked primary submission.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "velvovo_dmsrendition"));

                    // Add primary submission comments in nonprimary comments collection 
                    commandText = string.Format(@"SELECT DISTINCT ecC.* FROM ectd_comment ecC
	                        INNER JOIN ectd_leafnode ecLN ON ecC.leafnodekey = ecLN.leafnodekey  AND ecLN.IsDeleted=0 
	                        INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.applicationkey = {0} AND ecS.IsDeleted = 0
	                        INNER JOIN ectd_foldernode ecFN ON ecLN.foldernodekey = ecFN.foldernodekey	AND ecFN.IsDeleted = 0 
	                        INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey	AND ecNG.IsDeleted = 0
                            UNION
                            SELECT DISTINCT ecPriC.* from ECTD_COMMENT ecPriC
	                            INNER JOIN ECTD_LEAFNODE ecPriLN ON ecPriC.LeafNodeKey = ecPriLN.LeafNodeKey AND ecPriLN.IsDeleted = 0
	                            INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
	                            INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0
	                            INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0
                            WHERE ecPriS.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
	                        					INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
	                        					INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
	                        					INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
							                   WHERE ecT.TemplateName = 'us-admin-primary' 
								               AND nonPriS.ApplicationKey = {0} 
								               AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
								               AND nonPriM.MetadataName = 'Primary Submission Key')", applicationid);

                    // Comments are reached through their leaf node. A comment on a leaf in a
                    // deleted folder node or node group is left out, even though ecC itself is not
                    // checked for IsDeleted.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_comment"));

                    // Add primary submission leaf nodes in nonprimary leaf node collection 
                    commandText = string.Format(@"SELECT * FROM(
						SELECT  ectd_leafnodeAll.*, 0 AS IsPrimaryLeaf FROM ectd_leafnode ectd_leafnodeAll
	                    INNER JOIN ectd_submission ecS ON ectd_leafnodeAll.submissionkey = ecS.submissionkey AND ecS.applicationkey = {0} AND ecS.IsDeleted = 0
	                    INNER JOIN ectd_foldernode ecFN ON ectd_leafnodeAll.foldernodekey = ecFN.foldernodekey AND ecFN.IsDeleted = 0 
	                    INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0
                        UNION
                        SELECT ecPriLN.*, 1 AS IsPrimaryLeaf FROM ECTD_LEAFNODE ecPriLN
	                        INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0
	                        INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0
	                        INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0
                        WHERE ecPriS.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
	                        					INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
	                        					INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
	                        					INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
							                        WHERE ecT.TemplateName = 'us-admin-primary' 
								                        AND nonPriS.ApplicationKey = {0} 
								                        AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
								                        AND nonPriM.MetadataName = 'Primary Submission Key')
						) A WHERE A.Nodegroupkey NOT IN (SELECT NodeGroupKey FROM ectd_nodegroup B WHERE B.NodeGroupKey = A.Nodegroupkey AND B.IsDeleted = 1)", applicationid);

                    // IsPrimaryLeaf marks each leaf node as 0 for the application and 1 for a
                    // linked primary submission. As with folder nodes, UNION keeps a leaf reached
                    // by both halves twice, once per flag. The outer WHERE drops any row whose
                    // Nodegroupkey matches a node group flagged IsDeleted = 1. Consumers must look
                    // this table up as "ectd_leafnodeAll", not by the database table name.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_leafnodeAll"));


                    // Only the 'elneren' and 'node-extension' node groups of the linked primary
                    // submissions, kept in a table of their own.
                    commandText = string.Format(@"SELECT priNG.* FROM ECTD_NODEGROUP priNG
	                            INNER Join ectd_submission priS on priNG.SubmissionKey = priS.SubmissionKey AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0
	                            INNER Join ECTD_TEMPLATE ecT on priNG.TemplateKey = ecT.TemplateKey
	                        WHERE priNG.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
				                        INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
				                        INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
				                        INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
					                        WHERE ecT.TemplateName = 'us-admin-primary' 
						                        AND nonPriS.ApplicationKey = {0}
						                        AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
						                        AND nonPriM.MetadataName = 'Primary Submission Key')
			                            AND ecT.TemplateName in ('elneren','node-extension')", applicationid);

                    // Only node groups whose template is named 'elneren' or 'node-extension' are
                    // kept. That makes this a subset of ectd_primary_nodegroup, without its
                    // computed columns.
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_primary_specificnode"));

                    // This query does not depend on the application. It loads the custom status
                    // rows whose upper-cased name equals '[OPEN]' and whose type is 'Comment
                    // Status', so the consumer can match comment status values against them.
                    commandText = @"select * from velvovo_customstatus where Upper(statusname) = N'[OPEN]' and statustype = N'Comment Status'";

                    // The status table is added last, after all application data, under its own
                    // name "ectd_opencommentstatus".
                    dsApplication.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, commandText, QueryTableDelegate, "ectd_opencommentstatus"));
                    
                    // On success the DataSet holds thirteen tables in the order they were added,
                    // from ectd_application through ectd_opencommentstatus. Tables with no
                    // matching rows are still added, just empty.
                    return dsApplication;
                }
                catch (Exception e)
                {
                    // The original exception, with its stack trace, is written to the log only
                    // when error logging is enabled. Nowhere else keeps it.
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute1DataSet threw exception", e);

                    // CustomErrorDetail is built from a fixed message and the original exception's
                    // message.
                    CustomErrorDetail cusError = new CustomErrorDetail("Execute1DataSet threw exception", e.Message);
                    // The thrown Exception gets only cusError.ErrorString and has no inner
                    // exception, so callers see neither the original type nor its stack trace.
                    // Handlers that catch specific exception types, such as OverflowException from
                    // the key conversion, never see them.
                    throw new Exception(cusError.ErrorString);
                }
            }
        }
    }
}
