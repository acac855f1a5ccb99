/*
 * Builds one Oracle report query, with parameters, that pairs each hyperlink's location in its
 * source document with its location in its destination document across eCTD applications,
 * submissions, folders and leaves, and adds the matching OleDb parameters to a list the caller
 * passes in. The query is put together from three SQL texts: a subquery that selects the hyperlink
 * keys that qualify, a source-side select and a destination-side select. Each side is inner-joined
 * to the key subquery, and the two sides are then joined to each other on the hyperlink key.
 * Whether a source application name is given decides which side's filters drive the key subquery,
 * and that in turn decides where each "?" marker falls. Optional filters go into String.Format
 * placeholders, and the parameter slots are filled in the order the markers appear in the final
 * text, because OleDb binds "?" by position.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Version;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// DBAccess for the various methods surrounding Hyperlinks.
    /// </summary>
    public partial class HyperlinkDBAccess : DBAccess, IHyperlinkDBAccess
    {
        #region Query Managment (Hyperlinks)

        /// <summary>
        /// Returns the formatted Oracle SQL and appends its parameters to paramList; for any other
        /// provider it returns the empty string and adds nothing. Each string filter is optional,
        /// so null or empty drops that condition from every place it occurs. Both date ranges are
        /// always applied. Sequence numbers are passed through Convert.ToInt32, so a non-numeric
        /// value throws FormatException before anything is added to paramList. The caller has to
        /// bind the added parameters, in the order given, to the command that runs this exact text.
        /// </summary>
        private string GetQueryEctdHyperlinkSql(string sourceApplicationName, string sourceSequenceNumber, string destApplicationName,
                                                string destSequenceNumber, string linkText, string file, DateTime sourceStartDate, DateTime sourceEndDate,
                                                DateTime destStartDate, DateTime destEndDate, List<DBParameter> paramList)
        {
            string sql = "";
            var dbProvider = this.GetDbProvider();

            // Only this branch builds a query; any other provider falls through to return the
            // initial empty sql.
            if (dbProvider == DbProvider.Oracle)
            {

                // sqlSourceLinkKeys is concatenated into both sourceSQL and destSQL rather than
                // formatted separately, so its placeholders occur twice in the final text, once
                // inside each side. Each of those copies needs its own parameters.
                var sqlSourceLinkKeys = string.Empty;
                var destSQL = string.Empty;
                var sourceSQL = string.Empty;

                // With a source application name, keys are chosen from links whose Document_Key is
                // a source rendition that matches the source filters. Otherwise they are chosen
                // from links whose DESTDOC_KEY is a destination rendition that matches the
                // destination filters. This choice fixes the marker order, and so the slot layout
                // used below.
                if (!String.IsNullOrEmpty(sourceApplicationName))
                {
                    // Source-driven key subquery: selects distinct hyperlink keys on a live leaf
                    // that matches {0} {1} {6} and that have an LM_LEAFRELATION row from that leaf
                    // with PRODUCTKEY 1, TYPE 1 and the same link key. Testing that relation in
                    // WHERE drops any row where the outer join found no relation.
                    sqlSourceLinkKeys = @"SELECT distinct LM_HYPERLINK.Hyperlink_Key ""LinkKey"" FROM ECTD_APPLICATION
                                INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
                                INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey
                                INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey
                                INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
                                INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
                                INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
				                INNER JOIN LM_HYPERLINK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_HYPERLINK.Document_Key 
                                LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.SourceLeafKey 
				                LEFT OUTER JOIN LM_LINKRELATIONSHIP ON LM_HYPERLINK.Hyperlink_Key = LM_LINKRELATIONSHIP.Hyperlink_Key
                                LEFT OUTER JOIN LM_LINKGROUP ON LM_LINKRELATIONSHIP.LinkGroup_Key = LM_LINKGROUP.LinkGroup_Key 
				                WHERE ECTD_APPLICATION.IsDeleted = 0
						                AND ECTD_SUBMISSION.IsDeleted = 0
						                AND ECTD_LEAFNODE.IsDeleted = 0
						                AND ECTD_FOLDERNODE.IsDeleted = 0
						                AND LM_HYPERLINK.Deleted = 0 
						                AND (LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 1 AND LM_HYPERLINK.Hyperlink_key = LM_LEAFRELATION.LinkKey) 
                                        {0} {1} {6}";
                    // Source side: one row per hyperlink and source leaf, limited to the
                    // subquery's keys and filtered again by the same source criteria on its own
                    // joins. The subquery's markers come before this WHERE's markers in the text,
                    // because its join comes first.
                    sourceSQL =  @"SELECT DISTINCT CAST(LM_HYPERLINK.Hyperlink_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
			                    CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Source Application"",
			                    CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Source Sequence"",
			                    CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Source Module"",
			                    CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Source Application Key"",
			                    CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Source Submission Key"",
			                    CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Source ReferenceLeafNodeKey"",
			                    CAST(VELVOVO_DMSDOCUMENT.Name AS VARCHAR2(2000)) ""Source file name"",
			                    CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Source file path"",
			                    CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Source File ID""
			                    FROM ECTD_APPLICATION
						        INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
						        INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey
						        INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey
						        INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
						        INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
						        INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey
						        INNER JOIN LM_HYPERLINK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_HYPERLINK.Document_Key
						        INNER JOIN (" + sqlSourceLinkKeys + @") temp1 on temp1.""LinkKey"" = LM_HYPERLINK.Hyperlink_key
						        LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.SourceLeafKey
						        LEFT OUTER JOIN LM_LINKRELATIONSHIP ON LM_HYPERLINK.Hyperlink_Key = LM_LINKRELATIONSHIP.Hyperlink_Key
						        LEFT OUTER JOIN LM_LINKGROUP ON LM_LINKRELATIONSHIP.LinkGroup_Key = LM_LINKGROUP.LinkGroup_Key
						        WHERE ECTD_APPLICATION.IsDeleted = 0
								        AND ECTD_SUBMISSION.IsDeleted = 0
								        AND ECTD_LEAFNODE.IsDeleted = 0
								        AND ECTD_FOLDERNODE.IsDeleted = 0
								        AND LM_HYPERLINK.Deleted = 0 
                                        {0} {1} {6} ";
                    // Destination side, reached from the hyperlink through LM_LEAFRELATION. When
                    // TargetLeafKey is 0, the CASE uses the SourceLeafKey leaf instead, so the
                    // destination columns then describe the source leaf. A row passes if its
                    // relation has PRODUCTKEY 1 and TYPE 1, or if the link has no
                    // LM_LINKRELATIONSHIP row at all. Status is null when no link group joins.
                    destSQL = @"SELECT DISTINCT CAST(LM_HYPERLINK.Hyperlink_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
			                    CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Destination Application"",
			                    CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Destination Sequence"",
			                    CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Destination Module"",
			                    CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Destination Leaf Href"",
			                    CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Dest Application Key"",
			                    CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Dest Submission Key"",
			                    CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Dest ReferenceLeafNodeKey"",
			                    CAST(LM_HYPERLINK.LINKTEXT AS character varying(2000)) ""Text of the link"",
			                    CAST(LM_HYPERLINK.SOURCE_PG AS VARCHAR2(2000)) ""Source page"",
			                    CAST(LM_HYPERLINK.Action_Type AS VARCHAR2(2000)) ""Action Type"",
			                    CAST(LM_HYPERLINK.DESTDOCNAME AS VARCHAR2(2000)) ""Destination file path"",
			                    CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Destination File ID"",
			                    CAST(LM_HYPERLINK.Dest_PG AS VARCHAR2(2000)) ""Destination page"",
								CAST(LM_HYPERLINK.NAMEDDEST AS VARCHAR2(2000)) ""Named Destination"",
			                    CAST(LM_LINKGROUP.LinkGroup_Name AS VARCHAR2(2000)) ""Status""
			                    FROM LM_HYPERLINK 
			                    INNER JOIN (" + sqlSourceLinkKeys + @") temp1 on temp1.""LinkKey"" = LM_HYPERLINK.Hyperlink_key
			                    INNER JOIN LM_LEAFRELATION ON LM_LEAFRELATION.LinkKey = LM_HYPERLINK.HYPERLINK_KEY
			                    INNER JOIN ECTD_LEAFNODE ON
			                    (CASE WHEN LM_LEAFRELATION.TargetLeafKey = 0 THEN LM_LEAFRELATION.SourceLeafKey ELSE LM_LEAFRELATION.TargetLeafKey END) = ECTD_LEAFNODE.LeafNodeKey 
			                    INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey 
			                    INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
			                    INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
			                    INNER JOIN ECTD_FOLDERNODE ON ECTD_LEAFNODE.FolderNodeKey = ECTD_FOLDERNODE.FolderNodeKey
			                    INNER JOIN ECTD_SUBMISSION ON ECTD_LEAFNODE.SubmissionKey = ECTD_SUBMISSION.SubmissionKey
			                    INNER JOIN ECTD_APPLICATION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
			                    LEFT OUTER JOIN LM_LINKRELATIONSHIP ON LM_HYPERLINK.Hyperlink_Key = LM_LINKRELATIONSHIP.Hyperlink_Key
			                    LEFT OUTER JOIN LM_LINKGROUP ON LM_LINKRELATIONSHIP.LinkGroup_Key = LM_LINKGROUP.LinkGroup_Key
						            WHERE ECTD_APPLICATION.IsDeleted = 0
								    AND ECTD_SUBMISSION.IsDeleted = 0
								    AND ECTD_LEAFNODE.IsDeleted = 0
								    AND ECTD_FOLDERNODE.IsDeleted = 0
								    AND LM_HYPERLINK.Deleted = 0
								    AND ((LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 1 AND LM_HYPERLINK.Hyperlink_key = LM_LEAFRELATION.LinkKey)
										OR (LM_LINKRELATIONSHIP.Hyperlink_Key IS NULL)) 
                                         {2} {3} {7} ";
                }
                else
                {
                    // Destination-driven key subquery: selects distinct hyperlink keys whose
                    // DESTDOC_KEY is the rendition of a live leaf that matches {2} {3} {7}, and
                    // that have a PRODUCTKEY 1, TYPE 1 relation whose TargetLeafKey is that leaf.
                    sqlSourceLinkKeys = @"SELECT distinct LM_HYPERLINK.Hyperlink_Key ""LinkKey"" FROM ECTD_APPLICATION
                                INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
                                INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey
                                INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey
                                INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
                                INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
                                INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
				                INNER JOIN LM_HYPERLINK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_HYPERLINK.DESTDOC_KEY 
					            LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.TargetLeafKey 
				                LEFT OUTER JOIN LM_LINKRELATIONSHIP ON LM_HYPERLINK.Hyperlink_Key = LM_LINKRELATIONSHIP.Hyperlink_Key
                                LEFT OUTER JOIN LM_LINKGROUP ON LM_LINKRELATIONSHIP.LinkGroup_Key = LM_LINKGROUP.LinkGroup_Key 
				                WHERE ECTD_APPLICATION.IsDeleted = 0
						                AND ECTD_SUBMISSION.IsDeleted = 0
						                AND ECTD_LEAFNODE.IsDeleted = 0
						                AND ECTD_FOLDERNODE.IsDeleted = 0
						                AND LM_HYPERLINK.Deleted = 0 
						                AND (LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 1 AND LM_HYPERLINK.Hyperlink_key = LM_LEAFRELATION.LinkKey) 
                                        {2} {3} {7} ";

                    // Destination side for this case: starts from the application tree, joins
                    // hyperlinks by DESTDOC_KEY, narrows to the subquery's keys and applies the
                    // destination criteria a second time. Unlike the source-driven case, its WHERE
                    // has no leaf-relation condition.
                    destSQL = @"SELECT DISTINCT CAST(LM_HYPERLINK.Hyperlink_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
			                CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Destination Application"",
			                CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Destination Sequence"",
			                CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Destination Module"",
			                CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Destination Leaf Href"",
			                CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Dest Application Key"",
			                CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Dest Submission Key"",
			                CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Dest ReferenceLeafNodeKey"",
			                CAST(LM_HYPERLINK.LINKTEXT AS VARCHAR2(2000)) ""Text of the link"",
			                CAST(LM_HYPERLINK.SOURCE_PG AS VARCHAR2(2000)) ""Source page"",
			                CAST(LM_HYPERLINK.Action_Type AS VARCHAR2(2000)) ""Action Type"",
			                CAST(LM_HYPERLINK.DESTDOCNAME AS VARCHAR2(2000)) ""Destination file path"",
			                CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Destination File ID"",
			                CAST(LM_HYPERLINK.Dest_PG AS VARCHAR2(2000)) ""Destination page"",
							CAST(LM_HYPERLINK.NAMEDDEST AS VARCHAR2(2000)) ""Named Destination"",
			                CAST(LM_LINKGROUP.LinkGroup_Name AS VARCHAR2(2000)) ""Status""
			                FROM ECTD_APPLICATION
						        INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
						        INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey
						        INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey
						        INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
						        INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
						        INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey
						        INNER JOIN LM_HYPERLINK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_HYPERLINK.DESTDOC_KEY
						        INNER JOIN (" + sqlSourceLinkKeys + @") temp1 on temp1.""LinkKey"" = LM_HYPERLINK.Hyperlink_key
						        LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.TargetLeafKey
						        LEFT OUTER JOIN LM_LINKRELATIONSHIP ON LM_HYPERLINK.Hyperlink_Key = LM_LINKRELATIONSHIP.Hyperlink_Key
						        LEFT OUTER JOIN LM_LINKGROUP ON LM_LINKRELATIONSHIP.LinkGroup_Key = LM_LINKGROUP.LinkGroup_Key
						        WHERE ECTD_APPLICATION.IsDeleted = 0 
								    AND ECTD_SUBMISSION.IsDeleted = 0 
								    AND ECTD_LEAFNODE.IsDeleted = 0 
								    AND ECTD_FOLDERNODE.IsDeleted = 0 
								    AND LM_HYPERLINK.Deleted = 0 
								    {2} {3} {7} ";
                    
                    // Source side reached through LM_LEAFRELATION.SourceLeafKey. Here {0} is
                    // always empty because no source application name was given, but {1} and {6}
                    // still apply a source sequence number and the source date range.
                    sourceSQL = @"SELECT DISTINCT CAST(LM_HYPERLINK.Hyperlink_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
			                CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Source Application"",
			                CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Source Sequence"",
			                CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Source Module"",
			                CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Source Application Key"",
			                CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Source Submission Key"",
			                CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Source ReferenceLeafNodeKey"",
			                CAST(VELVOVO_DMSDOCUMENT.Name AS VARCHAR2(2000)) ""Source file name"",
			                CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Source file path"",
			                CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Source File ID""
			                FROM LM_HYPERLINK 
			                INNER JOIN (" + sqlSourceLinkKeys + @") temp1 on temp1.""LinkKey"" = LM_HYPERLINK.Hyperlink_key
			                INNER JOIN LM_LEAFRELATION ON LM_LEAFRELATION.LinkKey = LM_HYPERLINK.HYPERLINK_KEY
			                INNER JOIN ECTD_LEAFNODE ON ECTD_LEAFNODE.LeafNodeKey = LM_LEAFRELATION.SourceLeafKey
			                INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey 
			                INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
			                INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
			                INNER JOIN ECTD_FOLDERNODE ON ECTD_LEAFNODE.FolderNodeKey = ECTD_FOLDERNODE.FolderNodeKey
			                INNER JOIN ECTD_SUBMISSION ON ECTD_LEAFNODE.SubmissionKey = ECTD_SUBMISSION.SubmissionKey
			                INNER JOIN ECTD_APPLICATION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
			                LEFT OUTER JOIN LM_LINKRELATIONSHIP ON LM_HYPERLINK.Hyperlink_Key = LM_LINKRELATIONSHIP.Hyperlink_Key
			                LEFT OUTER JOIN LM_LINKGROUP ON LM_LINKRELATIONSHIP.LinkGroup_Key = LM_LINKGROUP.LinkGroup_Key
				                WHERE ECTD_APPLICATION.IsDeleted = 0
						            AND ECTD_SUBMISSION.IsDeleted = 0
						            AND ECTD_LEAFNODE.IsDeleted = 0
						            AND ECTD_FOLDERNODE.IsDeleted = 0
						            AND LM_HYPERLINK.Deleted = 0
						            AND ((LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 1 AND LM_HYPERLINK.Hyperlink_key = LM_LEAFRELATION.LinkKey)
								            OR (LM_LINKRELATIONSHIP.Hyperlink_Key IS NULL)) 
						            {0} {1} {6} ";
                }

                // Outer query: joins the two sides on the hyperlink key, takes the report columns
                // from each, and filters by link text ({4}) and source file path ({5}). Every
                // inner column is cast to VARCHAR2, so all values come back as strings. Because
                // sourceSQL comes before destSQL, the markers run in this order: source side's key
                // subquery, source WHERE, destination side's key subquery, destination WHERE, then
                // {4} and {5}.
                sql = @"select tempSrc.""Source Application"", tempSrc.""Source Sequence"", tempSrc.""Source Module"", tempDest.""Destination Application"", 
                            tempDest.""Destination Sequence"", tempDest.""Destination Module"", tempDest.""Text of the link"", tempSrc.""Source file name"", 
                            tempSrc.""Source file path"", tempSrc.""Source File ID"", tempDest.""Source page"", tempDest.""Destination Leaf Href"", 
                            tempDest.""Action Type"", tempDest.""Destination file path"", tempDest.""Destination File ID"", tempDest.""Destination page"", tempDest.""Named Destination"",
                            tempSrc.""Source Application Key"", tempSrc.""Source Submission Key"", tempSrc.""Source ReferenceLeafNodeKey"", 
                            tempDest.""Dest Application Key"", tempDest.""Dest Submission Key"", tempDest.""Dest ReferenceLeafNodeKey"", 
                            tempDest.""Hyperlink/Bookmark Key"", tempDest.""Status""
                                from (" + sourceSQL + @") tempSrc inner join (" + destSQL + @") tempDest 
                                 on tempSrc.""Hyperlink/Bookmark Key"" = tempDest.""Hyperlink/Bookmark Key"" 
                                 {4} {5} ";

                // Text for placeholders {0} to {7}: source application, source sequence,
                // destination application, destination sequence, link text, file path, source date
                // range and destination date range.
                String[] localParameter = new String[8];
                // One slot for each possible "?" in final-text order: two markers in each of the
                // four subquery or WHERE positions, then link text and file. Unused slots stay
                // null and are skipped later, so the filled slots keep their relative order.
                DBParameter[] originalParameters = new DBParameter[10];
                
                // An empty filter gives empty placeholder text and no parameter, so the condition
                // disappears from every copy of its placeholder at once.
                if (String.IsNullOrEmpty(sourceApplicationName))
                {
                    localParameter[0] = String.Empty;
                }
                else
                {
                    // In the source-driven layout, the source application marker sits in the key
                    // subquery inside the source side (slot 0), in the source WHERE (slot 2) and
                    // in the key subquery inside the destination side (slot 4).
                    localParameter[0] = " AND ECTD_APPLICATION.ApplicationName = ? ";
                    originalParameters[0] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", sourceApplicationName);
                    originalParameters[2] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", sourceApplicationName);
                    originalParameters[4] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", sourceApplicationName);
                }

                if (String.IsNullOrEmpty(sourceSequenceNumber))
                {
                    localParameter[1] = String.Empty;
                }
                else
                {
                    localParameter[1] = " AND ECTD_SUBMISSION.SequenceNumber = ? ";
                    // Slot 3 is the source WHERE's sequence marker in both branches. Example,
                    // source-driven with application "A" and sequence "3" and nothing else: slots
                    // 0 to 5 hold A,3,A,3,A,3, which matches the six markers of the two key
                    // subqueries and the source WHERE.
                    originalParameters[3] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(sourceSequenceNumber));
                    // Only in the source-driven case do the key subqueries carry source criteria.
                    // In the other case, slots 1 and 5 belong to the destination sequence.
                    if (!String.IsNullOrEmpty(sourceApplicationName))
                    {
                        originalParameters[1] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(sourceSequenceNumber));
                        originalParameters[5] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(sourceSequenceNumber));
                    }
                }

                // Destination criteria share placeholder {2}, which appears in the destination
                // WHERE in both branches and also in the key subqueries when no source application
                // name is given.
                if (String.IsNullOrEmpty(destApplicationName))
                {
                    localParameter[2] = String.Empty;
                }
                else
                {
                    localParameter[2] = " AND ECTD_APPLICATION.ApplicationName = ? ";
                    // Source-driven: the destination application marker appears only in the
                    // destination WHERE, slot 6.
                    if (!String.IsNullOrEmpty(sourceApplicationName))
                    {
                        originalParameters[6] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName);
                    }
                    else
                    {
                        // Destination-driven: {2} sits in the key subquery inside the source side
                        // (slot 0), in the key subquery inside the destination side (slot 4) and
                        // in the destination WHERE (slot 6). Example: destination "B" and source
                        // sequence "2" only fill slots 0, 3, 4 and 6 with B,2,B,B, which matches
                        // the marker order.
                        originalParameters[0] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName);
                        originalParameters[4] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName);
                        originalParameters[6] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName);
                    }
                }

                // The destination sequence follows the same slot pattern as the destination
                // application, one position later.
                if (String.IsNullOrEmpty(destSequenceNumber))
                {
                    localParameter[3] = String.Empty;
                }
                else
                {
                    // Source-driven: only the destination WHERE uses {3}, so only slot 7 is
                    // filled.
                    localParameter[3] = " AND ECTD_SUBMISSION.SequenceNumber = ? ";
                    if (!String.IsNullOrEmpty(sourceApplicationName))
                    {
                        originalParameters[7] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber));
                    }
                    else
                    {
                        // Destination-driven: the key subqueries (slots 1 and 5) and the
                        // destination WHERE (slot 7) all compare against the destination sequence,
                        // as an integer.
                        originalParameters[1] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber));
                        originalParameters[5] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber));
                        originalParameters[7] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber));
                    }
                }

                // The link text filter applies once, to the joined rows in the outer query, so it
                // needs exactly one parameter.
                if (String.IsNullOrEmpty(linkText))
                {
                    localParameter[4] = String.Empty;
                }
                else
                {
                    // INSTR returning more than 0 means the given text occurs somewhere within the
                    // link text, not that it equals it. Its parameter uses the last-but-one slot
                    // because {4} comes after both sides.
                    localParameter[4] = " AND INSTR(tempDest.\"Text of the link\", ?) > 0 ";
                    originalParameters[8] = new DBParameter("LINKTEXT", OleDbType.VarWChar, 1024, "LINKTEXT",linkText);
                }

                if (String.IsNullOrEmpty(file))
                {
                    localParameter[5] = String.Empty;
                }
                else
                {
                    // The same substring test against the source leaf's XlinkHref, exposed as
                    // "Source file path". It takes the last slot because {5} is the final marker.
                    localParameter[5] = " And INSTR(tempSrc.\"Source file path\", ?) > 0 ";
                    originalParameters[9] = new DBParameter("XlinkHref", OleDbType.VarWChar, 2000, "XlinkHref", file);
                }

                // Both date ranges are written into the SQL as literals from CreateDateString
                // rather than as "?" markers, so they take no parameter slot. BETWEEN includes
                // both ends. These filters apply even when the caller passes default DateTime
                // values.
                localParameter[6] = String.Format(" AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN {0} AND {1} ", CreateDateString(dbProvider,sourceStartDate), CreateDateString(dbProvider,sourceEndDate));
                // {6} and {7} both filter VELVOVO_DMSDOCUMENT.CreationDate. Which document that column
                // belongs to depends on the joins of the subquery it is placed in.
                localParameter[7] = String.Format(" AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN {0} AND {1} ", CreateDateString(dbProvider, destStartDate), CreateDateString(dbProvider, destEndDate));
                // Appends the filled slots in index order to the caller's list without clearing
                // it, so any entries already in the list stay ahead of these.
                foreach ( var paramea in originalParameters){
                    if (paramea != null)
                    {
                        paramList.Add(paramea);
                    }
                }
                // modify the sql 
                return String.Format(sql, localParameter);
            }
            // Reached only for non-Oracle providers: returns the empty string and leaves paramList
            // unchanged.
            return sql;
        }
        #endregion
    }
    // end of the class
}
