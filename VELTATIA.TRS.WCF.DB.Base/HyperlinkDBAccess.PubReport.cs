/*
 * Builds and runs the hyperlink report query for publications, choosing by database provider
 * between a stored procedure, a database function or hand-built Oracle SQL.
 * GetPubVirtualHyperLinkForReport normalises the filters so that "[ALL]" and null become empty
 * strings, formats the four date bounds for the provider and binds eight positional parameters.
 * For MSSQL and PGSQL it calls the server-side routine; otherwise it asks GetQueryPubHyperlinkSql
 * for SQL text. That helper fills the caller's parameter list in the same order as the ? markers
 * it leaves in the text, so the text and the list must change together.
 */
namespace VELTATIA.TRS.WCF.DB.Base
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Data.OleDb;
    using log4net;
    using VELTATIA.TRS.Common.Logging.Timer;
    using WCF.DB.Interface;
    using WCF.DB.Objects;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.Configuration.AppSetting;

    public partial class HyperlinkDBAccess:DBAccess, IHyperlinkDBAccess
    {
        /// <summary>
        /// Reads the configured page size on every access and casts it to uint; the class stores no
        /// value of its own.
        /// </summary>
        private uint PageSize { get { return (uint)AppSetting.LinkDBAccessPageSize; } }

        /// <summary>
        /// GetPubVirtualHyperLinkForReport - this procedure queries for all virtual hyperlink for a report
        /// </summary>
        /// <param name="publication">Name of Publication</param>
        /// <param name="volume">Name of Volume</param>
        /// <param name="title">Title of the node</param>
        /// <param name="file">File Name</param>
        /// <param name="sourceStartDate">Start Date for created date of source document</param>
        /// <param name="sourceEndDate">End Date for created date of source document</param>
        /// <param name="destStartDate">Start Date for created date of destination document</param>
        /// <param name="destEndDate">End Date for created date of destination document</param>
        /// <returns>DataTable of context</returns>
        public DataTable GetPubVirtualHyperLinkForReport(string publication, string volume, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetPubVirtualHyperLinkForReport");
            // The timer is disposed when the using block ends, so the logged run time covers the
            // whole call, including runs that end in the catch below.
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPubVirtualHyperLinkForReport"))
            {
                try
                {
                    // OLE DB binds ? markers by position, not by name, so these eight parameters
                    // must keep this order. It is publication, volume, link text, file name, then
                    // source start, source end, destination start and destination end.
                    List<DBParameter> paramList = new List<DBParameter>();
                    DbProvider dbTrsType = GetDbProvider();
                    // "[ALL]" is turned into an empty string, which the fallback SQL path reads as
                    // no filter. The comparison is ordinal and case-sensitive, so "[all]" is
                    // passed through as a real publication name.
                    paramList.Add(new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", String.Equals(publication, "[ALL]") ? string.Empty : publication));
                    paramList.Add(new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", String.Equals(volume, "[ALL]") ? string.Empty : volume));
                    // A null or empty title and file both reach the database as an empty string,
                    // never as DBNull.
                    paramList.Add(new DBParameter("LINKTEXT", OleDbType.VarWChar, 1024, "LINKTEXT", (title != null && title != string.Empty) ? title : string.Empty));
                    paramList.Add(new DBParameter("Name", OleDbType.VarWChar, 500, "Name", (file != null && file != string.Empty) ? file : string.Empty));

                    // The "G" pattern with invariant info gives month/day/year followed by a
                    // 24-hour time. Any provider that is neither PGSQL nor MSSQL keeps this form,
                    // but the fallback path below does not use these strings.
                    string sourceStartDateStr = sourceStartDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    string sourceEndDateStr = sourceEndDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    string destStartDateStr = destStartDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    string destEndDateStr = destEndDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    
                    // PostgreSQL gets a compact year-month-day form. "yyy" pads the year to at
                    // least three digits, so a four-digit year prints in full, exactly as "yyyy"
                    // would.
                    if (dbTrsType == DbProvider.PGSQL)
                    {
                        sourceStartDateStr = sourceStartDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        sourceEndDateStr = sourceEndDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destStartDateStr = destStartDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destEndDateStr = destEndDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }
                    else if (dbTrsType == DbProvider.MSSQL)
                    {
                        // SQL Server gets the unseparated yyyyMMdd date with a 24-hour time, a
                        // form it parses the same way under any language setting.
                        sourceStartDateStr = sourceStartDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        sourceEndDateStr = sourceEndDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destStartDateStr = destStartDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destEndDateStr = destEndDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }

                    // The dates are sent as text (VarWChar), not as date parameters, so the
                    // routine on the server converts them. ToString always yields a non-empty
                    // string here, so the fallback to empty is never taken.
                    paramList.Add(new DBParameter("CreationDateStart", OleDbType.VarWChar, 200, "CreationDate", (sourceStartDateStr != null && sourceStartDateStr != string.Empty) ? sourceStartDateStr : string.Empty)); 
                    paramList.Add(new DBParameter("CreationDateEnd", OleDbType.VarWChar, 200, "CreationDate", (sourceEndDateStr != null && sourceEndDateStr != string.Empty) ? sourceEndDateStr : string.Empty));
                    paramList.Add(new DBParameter("CreationDateStartD", OleDbType.VarWChar, 200, "CreationDate", (destStartDateStr != null && destStartDateStr != string.Empty) ? destStartDateStr : string.Empty));
                    paramList.Add(new DBParameter("CreationDateEndD", OleDbType.VarWChar, 200, "CreationDate", (destEndDateStr != null && destEndDateStr != string.Empty) ? destEndDateStr : string.Empty));

                    // The operation name is passed along with the list, and each
                    // TrsGenericConnectCommand1Param call below also receives it.
                    DBParameterObject dbParameterObject = new DBParameterObject(paramList, "GetPubVirtualHyperLinkForReport");
                    // SQL Server runs the stored procedure and maps rows through
                    // PubVirtualHyperLinkForReportDelegate. The other two paths use the generic
                    // QueryTableDelegateWithParamObject instead.
                    if (dbTrsType == DbProvider.MSSQL)
                    {
                        return TrsGenericConnectCommand1Param("GetPubVirtualHyperLinkForReport", CommandType.StoredProcedure, "prLMGetPubVirtualHyperlinkForReport", PubVirtualHyperLinkForReportDelegate, dbParameterObject);
                    }
                    else if (dbTrsType == DbProvider.PGSQL)
                    {
                        // The eight ? markers take the eight parameters above in list order, so
                        // the function's argument order must match that list.
                        string sql = "select * from lmGetPubVirtualHyperlinkForReport(?,?,?,?,?,?,?,?)";
                        return TrsGenericConnectCommand1Param("GetPubVirtualHyperLinkForReport", CommandType.Text, sql, QueryTableDelegateWithParamObject, dbParameterObject);
                    }
                    
                    // Every provider other than MSSQL and PGSQL ends up here. The list built above
                    // is dropped, because the built SQL needs a different set and order of
                    // parameters, which GetQueryPubHyperlinkSql appends to this fresh list.
                    paramList = new List<DBParameter>();
                    // The same "[ALL]" and null normalisation is repeated here. The raw DateTime
                    // values are passed on rather than the formatted strings, since the helper
                    // writes the dates into the SQL text itself.
                    var qry = GetQueryPubHyperlinkSql(String.Equals(publication, "[ALL]") ? string.Empty : publication, String.Equals(volume, "[ALL]") ? string.Empty : volume, (title != null && title != string.Empty) ? title : string.Empty, (file != null && file != string.Empty) ? file : string.Empty, sourceStartDate, sourceEndDate, destStartDate, destEndDate, paramList);
                    dbParameterObject = new DBParameterObject(paramList, "GetPubVirtualHyperLinkForReport");
                    return TrsGenericConnectCommand1Param("GetPubVirtualHyperLinkForReport", CommandType.Text, qry, QueryTableDelegateWithParamObject, dbParameterObject);
                }
                catch (Exception ex)
                {
                    // Callers receive a plain Exception whose message is built by
                    // CustomErrorDetail from ex.Message. No inner exception is attached, so the
                    // original type and stack trace are only in this log entry.
                    if (Log.IsErrorEnabled) Log.Error("GetPubVirtualHyperLinkForReport threw exception: ", ex);
                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetPubVirtualHyperLinkForReport threw exception", ex.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }
        /// <summary>
        /// Returns the Oracle report SQL and appends its bound parameters to paramList in the order
        /// of the ? markers in the returned text. For any provider other than ORACLE it adds
        /// nothing and returns the empty string.
        /// </summary>
        private string GetQueryPubHyperlinkSql(string publicationName, string volumeName, string linkText, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate, List<DBParameter> paramList)
        {
            string sql = "";
            DbProvider dbTrsType = GetDbProvider();
            if (dbTrsType == DbProvider.ORACLE)
            {
                // Finds distinct live hyperlinks whose source rendition belongs to a document, or
                // to a cover page on a node of type 1 or 8, placed in a live node, volume and
                // publication. The link's group must belong to that publication, or the link must
                // have no group relationship at all. The {0} {1} {4} slots are filled later with
                // the publication, volume and source-date filters.
                var innerSql = @"SELECT DISTINCT LM_HYPERLINK.HYPERLINK_KEY ""LinkKey"", LM_HYPERLINK.DESTDOC_KEY ""DestDocKey"", LM_HYPERLINK.DOCUMENT_KEY ""SourceDocKey"", LM_HYPERLINK.ACTION_TYPE ""ActionType"" from IPUB_PUBLICATION
							INNER JOIN IPUB_VOLUME ON IPUB_VOLUME.PublicationKey = IPUB_PUBLICATION.PublicationKey
							INNER JOIN IPUB_NODE ON IPUB_NODE.VolumeKey = IPUB_VOLUME.VolumeKey
							INNER JOIN 
							(
								SELECT 
									IPUB_DOCUMENT.DocumentKey ""DocumentKey"",
									VELVOVO_DMSVERSION.DmsVersionKey ""DmsVersionKey"" 
								FROM IPUB_DOCUMENT 
									INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_DOCUMENT.DmsRenditionKey 
									INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
									INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey AND  IPUB_DOCUMENT.IsDeleted = 0  
								UNION 
								SELECT 
									IPUB_COVERPAGE.CoverPageKey ""DocumentKey"",
									VELVOVO_DMSVERSION.DmsVersionKey ""DmsVersionKey"" 
								FROM IPUB_COVERPAGE 
									INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_COVERPAGE.DmsRenditionKey 
									INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
									INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey AND (CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 1 OR CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 8) AND CAST(IPUB_COVERPAGE.IsDeleted AS numeric(1,0)) = 0 
							) tb_Document ON IPUB_NODE.REFERENCEOBJECTKEY = tb_Document.""DocumentKey""
							INNER JOIN VELVOVO_DMSVERSION ON  tb_Document.""DmsVersionKey"" = VELVOVO_DMSVERSION.DmsVersionKey 
							INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
							INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
							INNER JOIN LM_HYPERLINK ON LM_HYPERLINK.DOCUMENT_KEY = VELVOVO_DMSRENDITION.DmsRenditionKey
                            INNER JOIN (
								 SELECT TO_NUMBER(SUBSTR(LM_LINKGROUP.LINKGROUP_NAME, 
                                 LENGTH(LM_LINKGROUP.LINKGROUP_NAME) - INSTR(REVERSE(LM_LINKGROUP.LINKGROUP_NAME), '\') + 2, 
                                 LENGTH(LM_LINKGROUP.LINKGROUP_NAME))) AS ""PublicationKey"", 
                                    LM_LINKGROUP.LINKGROUP_KEY AS ""GroupKey"" FROM LM_LINKGROUP) tempLinkGroup ON tempLinkGroup.""PublicationKey"" = IPUB_PUBLICATION.Publicationkey
							LEFT OUTER JOIN LM_LINKRELATIONSHIP ON LM_HYPERLINK.HYPERLINK_KEY = LM_LINKRELATIONSHIP.HYPERLINK_KEY
							where IPUB_PUBLICATION.IsDeleted = 0 
								AND IPUB_VOLUME.IsDeleted = 0 
								AND IPUB_NODE.IsDeleted = 0 
								AND LM_HYPERLINK.Deleted = 0
								AND (LM_LINKRELATIONSHIP.LINKGROUP_KEY = tempLinkGroup.""GroupKey"" OR LM_LINKRELATIONSHIP.HYPERLINK_KEY IS NULL)
                        {0} {1} {4} ";

                // Builds one row per source link with all report columns cast to VARCHAR2(2000),
                // so every field comes back as text. The left joins keep links that have no group,
                // leaving "Status" NULL. For action type 0 the destination path is the source
                // document's own path. innerSql is inlined here, so its {0} {1} {4} come before
                // this query's own set.
                var maintableSql = @"SELECT DISTINCT 
					CAST(IPUB_PUBLICATION.PublicationName AS VARCHAR2(2000)) ""Publication"",
                    CAST(IPUB_VOLUME.VolumeName AS VARCHAR2(2000)) ""Volume"",
					CAST(IPUB_NODE.NodeTitle AS VARCHAR2(2000)) ""Node"",
					CAST(LM_HYPERLINK.LINKTEXT AS VARCHAR2(2000)) ""Text of the link"",
					CAST(VELVOVO_DMSDOCUMENT.Name AS VARCHAR2(2000)) ""Source file name"",
					CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS VARCHAR2(2000)) ""Source file path"",
					CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Source File ID"",
					CAST(LM_HYPERLINK.SOURCE_PG AS VARCHAR2(2000)) ""Source page"",
					CAST(LM_HYPERLINK.Action_Type AS VARCHAR2(2000)) ""Action Type"",
					CAST((CASE WHEN LM_HYPERLINK.ACTION_TYPE = 0 THEN CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS NVARCHAR2(2000)) ELSE LM_HYPERLINK.DESTDOCNAME END) AS VARCHAR2(2000)) ""Destination file path"",
					CAST(LM_HYPERLINK.DEST_PG AS VARCHAR2(2000)) ""Destination page"",
                    CAST(LM_HYPERLINK.NAMEDDEST AS VARCHAR2(2000)) ""Named Destination"",
					CAST(IPUB_NODE.ReferenceObjectKey AS VARCHAR2(2000)) ""Source ReferenceObjectKey"",
					CAST(LM_HYPERLINK.Hyperlink_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
					CAST(LM_LINKGROUP.LinkGroup_Name AS VARCHAR2(2000)) ""Status""
                FROM IPUB_PUBLICATION
                    INNER JOIN IPUB_VOLUME ON IPUB_PUBLICATION.PublicationKey = IPUB_VOLUME.PublicationKey
                    INNER JOIN IPUB_NODE ON IPUB_VOLUME.VolumeKey = IPUB_NODE.VolumeKey
                    INNER JOIN
                    (
                        SELECT
                            IPUB_DOCUMENT.DocumentKey ""DocumentKey"",
							VELVOVO_DMSVERSION.DmsVersionKey ""DmsVersionKey""
                        FROM IPUB_DOCUMENT
                            INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_DOCUMENT.DmsRenditionKey
                            INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey
                            INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey AND  IPUB_DOCUMENT.IsDeleted = 0
                        UNION
                        SELECT
                            IPUB_COVERPAGE.CoverPageKey ""DocumentKey"",
							VELVOVO_DMSVERSION.DmsVersionKey ""DmsVersionKey""
                        FROM IPUB_COVERPAGE
                            INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_COVERPAGE.DmsRenditionKey
                            INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey
                            INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey AND (CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 1 OR CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 8) AND CAST(IPUB_COVERPAGE.IsDeleted AS numeric(1,0)) = 0
					) tb_Document ON IPUB_NODE.REFERENCEOBJECTKEY = tb_Document.""DocumentKey""
                    INNER JOIN VELVOVO_DMSVERSION ON tb_Document.""DmsVersionKey"" = VELVOVO_DMSVERSION.DmsVersionKey
                    INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey
                    INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey
                    INNER JOIN LM_HYPERLINK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_HYPERLINK.Document_Key
                    INNER JOIN (" + innerSql + @") temp1 on temp1.""LinkKey"" = LM_HYPERLINK.Hyperlink_key
                    LEFT OUTER JOIN LM_LINKRELATIONSHIP ON LM_HYPERLINK.Hyperlink_Key = LM_LINKRELATIONSHIP.Hyperlink_Key
                    LEFT OUTER JOIN LM_LINKGROUP ON LM_LINKRELATIONSHIP.LinkGroup_Key = LM_LINKGROUP.LinkGroup_Key
                    WHERE
                        IPUB_PUBLICATION.IsDeleted = 0
                        AND IPUB_VOLUME.IsDeleted = 0
                        AND IPUB_NODE.IsDeleted = 0
                        AND LM_HYPERLINK.Deleted = 0
                            {0} {1} {4} ";

                // Looks up the destination document of each link found by innerSql. For action
                // type 0 that is the source rendition, otherwise the DESTDOC_KEY rendition. The
                // {5} slot limits it by the destination document's creation date.
                var maintableSqlForDest = @"SELECT DISTINCT CAST(temp1.""LinkKey"" AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"", 
					CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS VARCHAR2(2000)) ""Destination Leaf Href"", 
					CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Destination File ID"",
					CAST(temp1.""DestDocKey"" AS VARCHAR2(2000)) ""Dest ReferenceObjectKey"" 
						FROM VELVOVO_DMSRENDITION 
						INNER JOIN (" + innerSql + @") temp1 ON (CASE WHEN temp1.""ActionType"" = 0 THEN temp1.""SourceDocKey"" ELSE temp1.""DestDocKey"" END) = VELVOVO_DMSRENDITION.DmsRenditionKey
						INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey
						INNER JOIN VELVOVO_DMSDOCUMENT On VELVOVO_DMSDOCUMENT.DmsDocumentKey = VELVOVO_DMSVERSION.DmsDocumentKey 
                                {5} ";

                // The left join keeps source rows whose destination is missing or falls outside
                // the destination date range, with empty destination columns. "where 1 = 1" lets
                // the optional link-text and file filters be appended, each starting with AND.
                sql = @"select tempSrc.""Publication"", tempSrc.""Volume"", tempSrc.""Node"", tempSrc.""Text of the link"", tempSrc.""Source file name"", 
                            tempSrc.""Source file path"", tempSrc.""Source File ID"", tempSrc.""Source page"", tempDest.""Destination Leaf Href"",
                            tempSrc.""Action Type"", tempSrc.""Destination file path"", 
                            tempDest.""Destination File ID"", tempSrc.""Destination page"", tempSrc.""Named Destination"", tempSrc.""Source ReferenceObjectKey"", 
                            tempDest.""Dest ReferenceObjectKey"", tempSrc.""Hyperlink/Bookmark Key"", 
                            tempSrc.""Status"" from (" + maintableSql + @") tempSrc left join (" + maintableSqlForDest + @") tempDest on tempSrc.""Hyperlink/Bookmark Key"" = tempDest.""Hyperlink/Bookmark Key""
                                 where 1 = 1 {2} {3} ";

                // Holds the texts for slots {0} to {5} of the final string.Format. Slots left null
                // format as empty, but every slot is set explicitly below.
                string[] strSql = new string[6];
                // Array positions follow the order in which ? markers appear in the finished text.
                // That order is publication and volume inside the source query's innerSql (0, 1),
                // then in the source query itself (2, 3), then inside the destination query's
                // innerSql (4, 5), then link text (6) and file name (7).
                DBParameter[] dbParams = new DBParameter[8];

                // When a filter is empty, both its ? marker and its parameters are left out, so
                // the marker count and parameter count stay equal.
                if (string.IsNullOrEmpty(publicationName))
                {
                    strSql[0] = string.Empty;
                }
                else
                {
                    // The {0} slot appears three times in the final text, once in each copy of the
                    // query that contains it. The same value therefore has to be bound three
                    // times, at positions 0, 2 and 4.
                    strSql[0] = " AND IPUB_PUBLICATION.PublicationName = ? ";
                    dbParams[0] = new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", publicationName);
                    dbParams[2] = new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", publicationName);
                    dbParams[4] = new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", publicationName);
                }

                // Like the publication filter, the volume filter takes three copies, at positions
                // 1, 3 and 5.
                if (string.IsNullOrEmpty(volumeName))
                {
                    strSql[1] = string.Empty;
                }
                else
                {
                    strSql[1] = " AND IPUB_VOLUME.VolumeName = ? ";
                    dbParams[1] = new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", volumeName);
                    dbParams[3] = new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", volumeName);
                    dbParams[5] = new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", volumeName);
                }

                if (string.IsNullOrEmpty(linkText))
                {
                    strSql[2] = string.Empty;
                }
                else
                {
                    // INSTR(...) > 0 is a substring match on the link text, and it is
                    // case-sensitive in Oracle. It is applied once, on the outer query, so it
                    // needs a single parameter.
                    strSql[2] = " AND INSTR(tempSrc.\"Text of the link\", ?) > 0 ";
                    dbParams[6] = new DBParameter("LINKTEXT", OleDbType.VarWChar, 1024, "LINKTEXT", linkText);
                }

                if (string.IsNullOrEmpty(file))
                {
                    strSql[3] = string.Empty;
                }
                else
                {
                    // The file name is likewise matched as a substring of the source file name,
                    // only on the outer query.
                    strSql[3] = " And INSTR(tempSrc.\"Source file name\", ?) > 0 ";
                    dbParams[7] = new DBParameter("Name", OleDbType.VarWChar, 200, "Name", file);
                }

                // The date bounds are written into the SQL text by CreateDateString instead of
                // being bound, so they add no ? markers and no parameters. Slot {4} filters on the
                // source document's creation date, both in innerSql and in the source query.
                strSql[4] = string.Format(" AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN {0} AND {1} ", CreateDateString(dbTrsType, sourceStartDate), CreateDateString(dbTrsType, sourceEndDate));
                // Slot {5} filters only the destination document's creation date in the
                // destination query, so destination rows outside this range drop out of the left
                // join.
                strSql[5] = string.Format(" AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN {0} AND {1} ", CreateDateString(dbTrsType, destStartDate), CreateDateString(dbTrsType, destEndDate));

                // Null entries belong to filters that were left out, so skipping them keeps the
                // list in step with the markers that remain.
                foreach (var dbParam in dbParams)
                    if (dbParam != null) paramList.Add(dbParam);

                // The string array is passed as the format's argument array. Any literal brace
                // added to the SQL texts above would therefore have to be doubled.
                return string.Format(sql, strSql);
            }
                
            // Only reached for providers other than ORACLE, and sql is still the empty string it
            // was initialised with.
            return sql;
        }
    }
}
