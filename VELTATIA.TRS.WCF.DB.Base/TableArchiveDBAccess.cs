using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using log4net;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Builds provider-specific SQL scripts as text and runs them through the DBAccess base. Values
    /// are interpolated into the script text rather than bound as parameters. Every string value
    /// must therefore go through EscapeSqlLiteral first, and keys are typed long so they render as
    /// plain digits.
    /// </summary>
    public class TableArchiveDBAccess : DBAccess, Interface.ITableArchiveDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "TableArchive"; }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit between '...' in a script; a'b becomes
        /// a''b. A null value comes back as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        #region Oracle

        private string InitTransactionOracleSql(string tempTable)
        {
            var sql = $@"
                DECLARE
                    ArchivedCount NUMBER := 0;
                BEGIN
                    EXECUTE IMMEDIATE 'CREATE GLOBAL TEMPORARY TABLE {tempTable} (HYPERLINK_KEY NUMBER, DOCUMENT_KEY NUMBER) ON COMMIT DELETE ROWS';

                    SAVEPOINT archive_start;
";
            return sql;
        }
        /// <summary>
        /// Creates a session-private key table whose rows survive commits (PRESERVE ROWS). If the
        /// CREATE fails for any reason, including the table already existing, the handler truncates
        /// the table instead, so a second call empties it rather than failing. An error from
        /// TRUNCATE itself is not caught.
        /// </summary>
        private void CreateTempTableOracle(string tempTable) 
        {
            string sql = $@"
                            BEGIN
                                EXECUTE IMMEDIATE 'CREATE GLOBAL TEMPORARY TABLE {tempTable} (
                                    hyperlink_key NUMBER,
                                    document_key  NUMBER
                                ) ON COMMIT PRESERVE ROWS';
                            EXCEPTION
                                WHEN OTHERS THEN
                                    EXECUTE IMMEDIATE 'TRUNCATE TABLE {tempTable}';
                            END;
                            ";
            TrsGenericConnectCommand<int>("Create temp table", CommandType.Text, sql, ExecuteNoneQueryDelegate);
        }

        /// <summary>
        /// Returns only the INSERT header with its 27 target columns. It must be followed by a
        /// SELECT that lists the same 27 columns in the same order, such as SelectHyperlinkSql. On
        /// SQL Server, an OUTPUT clause goes between the two.
        /// </summary>
        private string InsertSelectedHyperlinksToArchiveSql()
        {
            var sql = $@"
                
                -- Move records from LM_HYPERLINK to LM_HYPERLINKARCHIVE and capture the keys
                INSERT INTO LM_HYPERLINKARCHIVE (
                    HYPERLINK_KEY, DOCUMENT_KEY, SOURCE_PG, LINKRECT_L, LINKRECT_R,
                    LINKRECT_T, LINKRECT_B, WIDTH, HIGHLIGHT, STYLE,
                    COLOR, LINKTEXT, ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME,
                    DESTPAGETYPE, DEST_PG, BOOKMARKTITLE, NAMEDDEST,
                    MAGNIFICATION, OPENINWINDOW, ZOOM,
                    DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B, DELETED
                )
            ";
            return sql;
        }

        /// <summary>
        /// The fragment ends at FROM LM_HYPERLINK, so a WHERE or join fragment has to be appended.
        /// DISTINCT removes the repeated rows a join can produce for one hyperlink.
        /// </summary>
        private string SelectHyperlinkSql()
        {
            var sql = $@"
                SELECT DISTINCT
                    HYPERLINK_KEY, DOCUMENT_KEY, SOURCE_PG, LINKRECT_L, LINKRECT_R,
                    LINKRECT_T, LINKRECT_B, WIDTH, HIGHLIGHT, STYLE,
                    COLOR, LINKTEXT, ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME,
                    DESTPAGETYPE, DEST_PG, BOOKMARKTITLE, NAMEDDEST,
                    MAGNIFICATION, OPENINWINDOW, ZOOM,
                    DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B, DELETED
                FROM LM_HYPERLINK 
            ";
            return sql;
        }

        /// <summary>
        /// Only rows flagged Deleted = 1 are taken. It is meant to follow a FROM fragment directly.
        /// </summary>
        private string WhereClauseForDeletedItemSql()
        {
            var sql = $@"
                WHERE Deleted = 1
                ";
            return sql;
        }

        private string InsertToTempTableOracleSql(string tempTable) {
            var sql = $@"
                RETURNING HYPERLINK_KEY, DOCUMENT_KEY BULK COLLECT INTO :archivedKeys, :archivedDocs;

                -- Insert into temp table
                FOR i IN 1 .. :archivedKeys.COUNT LOOP
                    INSERT INTO {tempTable} (HYPERLINK_KEY, DOCUMENT_KEY) VALUES (:archivedKeys(i), :archivedDocs(i));
                END LOOP;

                ";
            return sql;
        }

        /// <summary>
        /// Copies attributes for every key in tempTable, so tempTable must already hold this run's
        /// keys. This copy has to run before the attribute rows are deleted.
        /// </summary>
        private string CopyLinkAttributesSql(string tempTable)
        {
            var sql = $@"

                -- Move associated records from LM_LINKATTRIBUTE to LM_LINKATTRIBUTEARCHIVE
                INSERT INTO LM_LINKATTRIBUTEARCHIVE (
                    LINKATTRIBUTE_KEY, HYPERLINK_KEY, AUTHOR, OWNER, APPCATEGORY, 
                    KEYWORD, STATUS, READONLY, SHARELINK, ISRECONCILED, ISMIGRATE
                )
                SELECT 
                    LINKATTRIBUTE_KEY, HYPERLINK_KEY, AUTHOR, OWNER, APPCATEGORY, 
                    KEYWORD, STATUS, READONLY, SHARELINK, ISRECONCILED, ISMIGRATE
                FROM LM_LINKATTRIBUTE
                WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {tempTable});
            ";
            return sql;
        }

        /// <summary>
        /// linkType selects the LM_LEAFRELATION rows: 1 for hyperlinks, 2 for bookmarks and 3 for
        /// annotations, as in the archive methods below.
        /// </summary>
        private string CopyLeafRelationSql(string tempTable, int linkType)
        {
            var sql = string.Format($@"

                -- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
                INSERT INTO LM_LEAFRELATIONARCHIVE (
                    LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                )
                SELECT 
                    LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                FROM LM_LEAFRELATION
                WHERE LinkKey IN (SELECT HYPERLINK_KEY FROM {tempTable})
                  AND Type = {linkType};
                ");
            return sql;
        }

        private string WriteAuditTrailForBLAOracleSql(string tempTable, string username, DateTime archiveDate) 
        {
            var sql = $@"
                
                -- Insert records into LM_HYPERLINK_AUDITTRAIL
                INSERT INTO LM_HYPERLINK_AUDITTRAIL (
                    HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
                    CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY
                )
                SELECT 
                    HYPERLINK_KEY, DOCUMENT_KEY, '{username}', 1012, '{archiveDate}', 
                    -1, 'Archive', 1, 'Administration'
                FROM {tempTable};

                ";
            return sql;
        }

        private string DeleteArchivedHyperlinkSql(string tempTable, int linkType)
        {
            var sql = $@"
                
                -- Delete the moved records from LM_LINKATTRIBUTE
                DELETE FROM LM_LINKATTRIBUTE
                WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {tempTable});

                -- Delete the moved records from LM_LEAFRELATION
                DELETE FROM LM_LEAFRELATION
                WHERE LinkKey IN (SELECT HYPERLINK_KEY FROM {tempTable})
                AND Type = 1;

                -- Delete the moved records from LM_Hyperlink
                DELETE FROM LM_Hyperlink
                WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {tempTable});

                ";
            return sql;
        }

        private string EndTransactionOracleSql(string tempTable) 
        {
            var sql = $@"

                SELECT COUNT(*) INTO ArchivedCount FROM {tempTable};

                EXECUTE IMMEDIATE 'DROP TABLE {tempTable}';

                RETURN ArchivedCount;
            EXCEPTION
                WHEN OTHERS THEN
                    ROLLBACK TO archive_start;
                    RAISE;
            END;
            ";
            return sql;
        }
        #endregion

        #region PostgreSQL
        /// <summary>
        /// Writes one ectd_submissionhistory row per call. The count is written as quoted text into
        /// param0. username and action are placed inside quotes, so both must already be escaped.
        /// The history key column is not listed, so the table must generate it.
        /// </summary>
        private string SubmissionAuditTrailPostgreSqlSql(long submissionKey, string tempTable, string username, string action, long count, DateTime archiveDate)
        {
            var sql = $@"
                -- Insert records into LM_HYPERLINK_AUDITTRAIL for submission
                INSERT INTO ectd_submissionhistory (
	                submissionkey, actioncode, username, actiondate, 
	                reasonforchange, stringresourceid, 
	                param0, param1, param2, param3, param4, param5) 
                VALUES (
                    {submissionKey},
                    1012, -- VCM_ARCHIVE
                    '{username}',
                    '{archiveDate}',  
                    NULL,  
                    '{action}',
                    '{count}',  -- The value for param0
                    NULL, NULL, NULL, NULL, NULL
                );                
                ";
            return sql;
        }

        private string InitTransactionPostgreSQLSql(string tempTable)
        {
            var sql = $@"
                        DO $$
                        DECLARE
                            archived_count INTEGER:= 0;
                        BEGIN
                            -- Temp table to hold keys of moved hyperlinks
                            -- Use DELETE ROWS so the table survives within the session(dropped at end anyway)
                            CREATE TEMP TABLE {tempTable} (
                                hyperlink_key BIGINT,
                                document_key BIGINT
                            ) ON COMMIT DELETE ROWS;

                        WITH moved AS (
                 ";

            return sql;
        }

        /// <summary>
        /// Writes one audit row per key in tempTable with CONTENTTYPE fixed at 1, so it fits
        /// hyperlinks only. username must already be escaped. archiveDate is written in DateTime's
        /// default text form for the current culture, inside quotes.
        /// </summary>
        private string WriteAuditTrailForBLAPostgreSqlSql(string tempTable, string username, DateTime archiveDate)
        {
            var sql = $@"
                -- Insert records into LM_HYPERLINK_AUDITTRAIL
                INSERT INTO LM_HYPERLINK_AUDITTRAIL (
                    HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
                    CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY
                )
                SELECT 
                    HYPERLINK_KEY, DOCUMENT_KEY, '{username}', 1012, '{archiveDate}', 
                    -1, 'Archive', 1, 'Administration'
                FROM {tempTable};

                ";
            return sql;
        }

        private string InsertToTempTablePostgreSQLSql(string tempTable)
        {
            var sql = $@"
                RETURNING HYPERLINK_KEY, DOCUMENT_KEY BULK COLLECT INTO :archivedKeys, :archivedDocs;

                -- Insert into temp table
                FOR i IN 1 .. :archivedKeys.COUNT LOOP
                    INSERT INTO {tempTable} (HYPERLINK_KEY, DOCUMENT_KEY) VALUES (:archivedKeys(i), :archivedDocs(i));
                END LOOP;

                ";
            return sql;
        }

        private string EndTransactionPostgreSQLSql(string tempTable)
        {
            var sql = $@"

                SELECT COUNT(*) INTO ArchivedCount FROM {tempTable};

                EXECUTE IMMEDIATE 'DROP TABLE {tempTable}';

                RETURN ArchivedCount;
            EXCEPTION
                WHEN OTHERS THEN
                    ROLLBACK TO archive_start;
                    RAISE;
            END;
            ";
            return sql;
        }

        #endregion

        #region SQLServer

        private string InitTransactionSqlServerSql(string tempTable)
        {
            var sql = $@"
                DECLARE @ArchivedCount INT = 0;
                DROP TABLE IF EXISTS #{tempTable};
                  CREATE TABLE {tempTable}
                        (
                            HYPERLINK_KEY bigint,
                            DOCUMENT_KEY bigint
                        );

                        BEGIN TRY
                            BEGIN TRANSACTION;

                ";
            return sql;
        }

        /// <summary>
        /// In SQL Server the OUTPUT clause must sit between the INSERT column list and the SELECT.
        /// It captures the keys of exactly the rows inserted.
        /// </summary>
        private string InsertToTempTableSqlServerSql(string tempTable) 
        {
            var sql = $@"
                OUTPUT INSERTED.HYPERLINK_KEY, INSERTED.DOCUMENT_KEY INTO {tempTable}
                ";
            return sql;
        }

        private string EndTransactionSqlServerSql(string tempTable)
        {
            var sql = $@"

                    -- Count the number of moved hyperlinks
                    SELECT @ArchivedCount = COUNT(*) FROM {tempTable};

                    COMMIT TRANSACTION;

                    SELECT @ArchivedCount AS ArchivedCount; -- Return the count of archived hyperlinks
                END TRY
                BEGIN CATCH
                    ROLLBACK TRANSACTION;
                    SELECT ERROR_NUMBER() AS ErrorNumber, ERROR_MESSAGE() AS ErrorMessage;
                END CATCH;

                DROP TABLE IF EXISTS {tempTable}; -- Drop the temporary table
            ";
            return sql;
        }

        /// <summary>
        /// Follows a FROM that exposes DOCUMENT_KEY. It matches leaf nodes by DmsRenditionKey =
        /// DOCUMENT_KEY and filters on the submission key. DOCUMENT_KEY and SubmissionKey are
        /// unqualified, so each must exist in only one of the joined tables.
        /// </summary>
        private string WhereClauseForSubmissionSql(long submissionKey)
        {
            var sql = $@"
                inner join ECTD_LEAFNODE LN on LN.DmsRenditionKey = DOCUMENT_KEY
                where SubmissionKey = {submissionKey}
                ";
            return sql;
        }

        /// <summary>
        /// Writes one audit row per key in tempTable with CONTENTTYPE 1. username must already be
        /// escaped, and archiveDate is written as current-culture text inside quotes.
        /// </summary>
        private string WriteAuditTrailForBLASqlServerSql(string tempTable, string username, DateTime archiveDate) 
        {
            var sql = $@"
                -- Insert records into LM_HYPERLINK_AUDITTRAIL for each moved hyperlink
                INSERT INTO LM_HYPERLINK_AUDITTRAIL 
                (HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
                    CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
                SELECT 
                    HYPERLINK_KEY, DOCUMENT_KEY, '{username}', 1012, '{archiveDate}', 
                    -1, 'Archive', 1, 'Administration'
                FROM {tempTable};
                
                ";
            return sql;
        }

        /// <summary>
        /// param0 is computed from tempTable when the row is inserted, so this must run while
        /// tempTable still holds this run's keys: before the table is dropped and within the
        /// transaction that filled it. actionString is placed inside quotes and must already be
        /// escaped.
        /// </summary>
        private string WriteAuditTrailForSubmissionSqlServerSql(long submissionKey, string tempTable, string username, string actionString, DateTime archiveDate)
        {
            var sql = $@"

            -- Insert records into ectd_submissionhistory for action
            INSERT INTO ectd_submissionhistory (
	            submissionkey, actioncode, username, actiondate, 
	            reasonforchange, stringresourceid, 
	            param0, param1, param2, param3, param4, param5) 
            VALUES (
                {submissionKey},
                1012, -- VCM_ARCHIVE
                '{username}',
                '{archiveDate}',  
                NULL,  
                '{actionString}', --'AuditTrail.Submission.HyperlinksArchived.1',
                (Select count(*) from {tempTable}),  -- The value for param0
                NULL, NULL, NULL, NULL, NULL
            );
                
                ";
            return sql;
        }

        #endregion

        #region Obsolete
        /// <summary>
        /// Moves every hyperlink flagged Deleted = 1, together with its link attributes and its
        /// Type 1 leaf relations, into the archive tables. It writes one audit row per hyperlink
        /// and returns the number moved. Because it is marked obsolete, every call site gets a
        /// compiler warning, but the method itself runs as written.
        /// </summary>
        [Obsolete]
        public long ArchiveDeletedHyperlinks(string username)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside ArchiveDeletedHyperlinks");
            // The using block keeps the timer scope over the whole method, including the path that
            // throws.
            using (LogTimerFactory.DatabaseRunTimer(Log, "ArchiveDeletedHyperlinks"))
            {
                try
                {
                    // Must happen before the name is placed into any script, because every branch
                    // writes it inside quoted literals.
                    username = EscapeSqlLiteral(username);
                    // The PostgreSQL branch keeps this name; the Oracle and SQL Server branches
                    // replace it.
                    var tableName = "ArchivedHyperlinks";
                    var dbProvider = GetDbProvider();
                    // Taken once, so every audit row written in this run carries the same
                    // timestamp.
                    var currentDate = GetCurrentDateTime();
                    var sqlScript = string.Empty;
                    object ret = null;
                    // Oracle runs as three separate commands: the archive block, the count and the
                    // cleanup. The count is read only after the block has committed.
                    if (dbProvider == DbProvider.ORACLE)
                    {
                        // The block inserts into this table but does not create it. It must
                        // already exist with hyperlink_key, document_key and identify columns, and
                        // its rows must still be visible after the block's COMMIT, from a later
                        // command, for the count to see them.
                        tableName = "Tmp_ArchiveHyperlinks";
                        // Tags this run's rows in the shared key table. The attribute and leaf
                        // relation copies, the deletes, the count and the cleanup all filter on
                        // it, so they only touch keys captured by this run.
                        var identifier = Guid.NewGuid().ToString();
                        // Builds an Oracle date literal. hh together with tt gives a 12-hour clock
                        // plus an AM/PM marker, matching the HH12 and AM parts of the mask, so
                        // 14:05:09 is written as 02:05:09 PM. The month abbreviation and the AM/PM
                        // text come from the invariant culture and must be text that the Oracle
                        // session accepts for MON and AM.
                        var date = "TO_DATE('" + currentDate.ToString("dd-MMM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH12:MI:SS AM')";
                        // ON (1=0) never matches, so every source row goes through WHEN NOT
                        // MATCHED and the MERGE acts as a plain INSERT ... SELECT. The keys are
                        // then read again from lm_hyperlink with the same Deleted = 1 filter, so
                        // the archived rows and the captured keys agree only while no row's
                        // Deleted flag changes between those two statements. All copies run before
                        // any delete, and the child tables are deleted before lm_hyperlink. The
                        // block ends with its own COMMIT, so the archive is committed before the
                        // count below is read.
                        var sql = $@"
                            BEGIN
                                -- 1) Move from LM_HYPERLINK to LM_HYPERLINKARCHIVE and capture keys

                                MERGE INTO lm_hyperlinkarchive a
                                USING (
                                    SELECT 
                                        hyperlink_key, document_key, source_pg, linkrect_l, linkrect_r,
                                        linkrect_t, linkrect_b, width, highlight, style,
                                        color, linktext, action_type, destdoc_key, destdocname,
                                        destpagetype, dest_pg, bookmarktitle, nameddest,
                                        magnification, openinwindow, zoom,
                                        destrect_l, destrect_r, destrect_t, destrect_b, deleted
                                    FROM lm_hyperlink
                                    WHERE deleted = 1
                                ) source
                                ON (1=0)
                                WHEN NOT MATCHED THEN
                                    INSERT (hyperlink_key, document_key, source_pg, linkrect_l, linkrect_r,
                                            linkrect_t, linkrect_b, width, highlight, style,
                                            color, linktext, action_type, destdoc_key, destdocname,
                                            destpagetype, dest_pg, bookmarktitle, nameddest,
                                            magnification, openinwindow, zoom,
                                            destrect_l, destrect_r, destrect_t, destrect_b, deleted)
                                    VALUES (source.hyperlink_key, source.document_key, source.source_pg, source.linkrect_l, source.linkrect_r,
                                            source.linkrect_t, source.linkrect_b, source.width, source.highlight, source.style,
                                            source.color, source.linktext, source.action_type, source.destdoc_key, source.destdocname,
                                            source.destpagetype, source.dest_pg, source.bookmarktitle, source.nameddest,
                                            source.magnification, source.openinwindow, source.zoom,
                                            source.destrect_l, source.destrect_r, source.destrect_t, source.destrect_b, source.deleted);

                                -- 2) Capture moved keys into the temporary table
                                INSERT INTO {tableName} (hyperlink_key, document_key, identify)                                        
                                SELECT hyperlink_key, document_key, '{identifier}' 
                                FROM lm_hyperlink
                                WHERE deleted = 1;

                                -- 3) Move associated LINKATTRIBUTE rows
                                INSERT INTO lm_linkattributearchive (
                                    linkattribute_key, hyperlink_key, author, owner, appcategory,
                                    keyword, status, readonly, sharelink, isreconciled, ismigrate
                                )
                                SELECT
                                    linkattribute_key, hyperlink_key, author, owner, appcategory,
                                    keyword, status, readonly, sharelink, isreconciled, ismigrate
                                FROM lm_linkattribute
                                WHERE hyperlink_key IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}');

                                -- 4) Move associated LEAFRELATION rows of Type=1
                                INSERT INTO lm_leafrelationarchive (
                                    leafrelationkey, productkey, type, linkkey, sourceleafkey, targetleafkey
                                )
                                SELECT
                                    leafrelationkey, productkey, type, linkkey, sourceleafkey, targetleafkey
                                FROM lm_leafrelation
                                WHERE linkkey IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}')
                                AND type = 1;

                                -- 5) Insert audit trail
                                INSERT INTO lm_hyperlink_audittrail (
                                    audittrail_key, hyperlink_key, document_key, user_id, action, actiondatetime,
                                    changed_item, description, contenttype, appcategory
                                )
                                SELECT
                                    hyperlink_audittrail_seq.nextval,
                                    ah.hyperlink_key,
                                    ah.document_key,
                                    '{username}',
                                    1012, 
                                    {date},
                                    -1, 
                                    'Archive', 
                                    1, 
                                    'Administration'
                                FROM {tableName} ah
                                WHERE identify = '{identifier}';

                                -- 6) Delete moved source rows
                                DELETE FROM lm_linkattribute
                                WHERE hyperlink_key IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}');

                                DELETE FROM lm_leafrelation
                                WHERE linkkey IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}')
                                AND type = 1;

                                DELETE FROM lm_hyperlink
                                WHERE hyperlink_key IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}');
                                COMMIT;
                            END;
                        ";
                        // Execute the insert and delete operation
                        TrsGenericConnectCommand("Archive Deleted Hyperlinks", CommandType.Text, sql, ExecuteScalarQueryDelegate);

                        // Capture the count of archived rows
                        ret = TrsGenericConnectCommand("Get count of archived Hyperlinks", CommandType.Text, $"SELECT COUNT(*) FROM {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);

                        // Remove this run's rows from the temporary table
                        TrsGenericConnectCommand("Clean up temp table", CommandType.Text, $"Delete from {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        // The string is interpolated first and formatted second: {{3}} survives
                        // interpolation as {3}, and string.Format then replaces it from the
                        // argument list, so it ends up as ArchivedHyperlinks. Arguments are
                        // positional. {5} is the escaped username, {6} is the timestamp, and every
                        // other index from {0} to {11} is the table name, which makes 12
                        // arguments. Adding a placeholder means renumbering every later index and
                        // the argument list together. A literal brace meant for the database would
                        // need four braces here.
                        sqlScript = string.Format($@"
                                DROP TABLE IF EXISTS {{0}};
                                -- Temp table to hold keys of moved hyperlinks
                            -- Use DELETE ROWS so the table survives within the session (dropped at end anyway)
                                CREATE TEMP TABLE {{1}} (
                                    hyperlink_key BIGINT,
                                    document_key  BIGINT
                            ) ON COMMIT DELETE ROWS;

                                -- 1) Move from LM_HYPERLINK to LM_HYPERLINKARCHIVE and capture keys
                                WITH moved AS (
                                    INSERT INTO lm_hyperlinkarchive (
                                        hyperlink_key, document_key, source_pg, linkrect_l, linkrect_r,
                                        linkrect_t, linkrect_b, width, highlight, style,
                                        color, linktext, action_type, destdoc_key, destdocname,
                                        destpagetype, dest_pg, bookmarktitle, nameddest,
                                        magnification, openinwindow, zoom,
                                        destrect_l, destrect_r, destrect_t, destrect_b, deleted
                                    )
                                    SELECT
                                        hyperlink_key, document_key, source_pg, linkrect_l, linkrect_r,
                                        linkrect_t, linkrect_b, width, highlight, style,
                                        color, linktext, action_type, destdoc_key, destdocname,
                                        destpagetype, dest_pg, bookmarktitle, nameddest,
                                        magnification, openinwindow, zoom,
                                        destrect_l, destrect_r, destrect_t, destrect_b, deleted
                                    FROM lm_hyperlink
                                    WHERE deleted = 1
                                    RETURNING hyperlink_key, document_key
                                )
                                INSERT INTO {{2}} (hyperlink_key, document_key)
                                SELECT hyperlink_key, document_key
                                FROM moved;

                                -- 2) Move associated LINKATTRIBUTE rows
                                INSERT INTO lm_linkattributearchive (
                                    linkattribute_key, hyperlink_key, author, owner, appcategory,
                                    keyword, status, readonly, sharelink, isreconciled, ismigrate
                                )
                                SELECT
                                    linkattribute_key, hyperlink_key, author, owner, appcategory,
                                    keyword, status, readonly, sharelink, isreconciled, ismigrate
                                FROM lm_linkattribute
                                WHERE hyperlink_key IN (SELECT hyperlink_key FROM {{3}});

                                -- 3) Move associated LEAFRELATION rows of Type=1
                                INSERT INTO lm_leafrelationarchive (
                                    leafrelationkey, productkey, type, linkkey, sourceleafkey, targetleafkey
                                )
                                SELECT
                                    leafrelationkey, productkey, type, linkkey, sourceleafkey, targetleafkey
                                FROM lm_leafrelation
                                WHERE linkkey IN (SELECT hyperlink_key FROM {{4}})
                                  AND type = 1;

                                -- 4) Insert audit trail
                                INSERT INTO lm_hyperlink_audittrail (
                                    hyperlink_key, document_key, user_id, action, actiondatetime,
                                    changed_item, description, contenttype, appcategory
                                )
                                SELECT
                                    ah.hyperlink_key,
                                    ah.document_key,
                                '{{5}}',  -- or replace with a specific username string
                                    1012, '{{6}}', -1, 'Archive', 1, 'Administration'
                                FROM {{7}} ah;

                                -- 5) Delete moved source rows
                                DELETE FROM lm_linkattribute
                                WHERE hyperlink_key IN (SELECT hyperlink_key FROM {{8}});

                                DELETE FROM lm_leafrelation
                                WHERE linkkey IN (SELECT hyperlink_key FROM {{9}})
                                  AND type = 1;

                                DELETE FROM lm_hyperlink
                                WHERE hyperlink_key IN (SELECT hyperlink_key FROM {{10}});

                            -- 6) Report count
                            SELECT COUNT(*) FROM {{11}};
                        ", tableName, tableName, tableName, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName);
                        // The closing SELECT COUNT(*) is the only statement in the script that
                        // returns rows, and long.Parse below reads its value. A row-returning
                        // statement added earlier in the script could be read in its place.
                        ret = TrsGenericConnectCommand($"Archive Deleted Hyperlinks objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    else
                    {
                        // The # prefix makes this a session-local temporary table, so concurrent
                        // runs on different connections do not share keys.
                        tableName = "#ArchivedHyperlinks";
                        // #ArchivedHyperlinks is a local temporary table, visible only to the
                        // connection that runs this script. OUTPUT ... INTO fills it from the very
                        // rows the INSERT wrote, so the key list matches the archive copy in a
                        // single statement. The moves, the deletes and the count all run in one
                        // transaction. On an error, CATCH rolls back and THROW re-raises, which
                        // ends the batch before the final DROP. A table left behind that way on
                        // the same connection is removed by the leading DROP TABLE IF EXISTS on
                        // the next run. Arguments: {5} is the username, {6} the timestamp, and the
                        // other 11 indexes are the table name.
                        sqlScript = string.Format($@"
                            DROP TABLE IF EXISTS {{0}};
                            DECLARE @ArchivedCount INT = 0;
                            CREATE TABLE {{1}}
                            (
                                HYPERLINK_KEY bigint,
                                DOCUMENT_KEY bigint
                            );

                            BEGIN TRY
                                BEGIN TRANSACTION;

                                -- Move records from LM_HYPERLINK to LM_HYPERLINKARCHIVE and capture the keys
                                INSERT INTO LM_HYPERLINKARCHIVE 
                                (HYPERLINK_KEY, DOCUMENT_KEY, SOURCE_PG, LINKRECT_L, LINKRECT_R,
                                 LINKRECT_T, LINKRECT_B, WIDTH, HIGHLIGHT, STYLE,
                                 COLOR, LINKTEXT, ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME,
                                 DESTPAGETYPE, DEST_PG, BOOKMARKTITLE, NAMEDDEST,
                                 MAGNIFICATION, OPENINWINDOW, ZOOM,
                                 DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B, DELETED)
                                OUTPUT INSERTED.HYPERLINK_KEY, INSERTED.DOCUMENT_KEY INTO {{2}}
                                SELECT 
                                 HYPERLINK_KEY, DOCUMENT_KEY, SOURCE_PG, LINKRECT_L, LINKRECT_R,
                                 LINKRECT_T, LINKRECT_B, WIDTH, HIGHLIGHT, STYLE,
                                 COLOR, LINKTEXT, ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME,
                                 DESTPAGETYPE, DEST_PG, BOOKMARKTITLE, NAMEDDEST,
                                 MAGNIFICATION, OPENINWINDOW, ZOOM,
                                 DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B, DELETED
                                FROM 
                                 LM_HYPERLINK
                                WHERE 
                                 Deleted = 1;

                                -- Move associated records from LM_LINKATTRIBUTE to LM_LINKATTRIBUTEARCHIVE
                                INSERT INTO LM_LINKATTRIBUTEARCHIVE 
                                (LINKATTRIBUTE_KEY, HYPERLINK_KEY, AUTHOR, OWNER, APPCATEGORY, 
                                 KEYWORD, STATUS, READONLY, SHARELINK, ISRECONCILED, ISMIGRATE)
                                SELECT 
                                 LINKATTRIBUTE_KEY, HYPERLINK_KEY, AUTHOR, OWNER, APPCATEGORY, 
                                 KEYWORD, STATUS, READONLY, SHARELINK, ISRECONCILED, ISMIGRATE
                                FROM 
                                 LM_LINKATTRIBUTE
                                WHERE 
                                 HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{3}});

                                -- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
                                INSERT INTO LM_LEAFRELATIONARCHIVE 
                                (LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
                                SELECT 
                                 LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                                FROM 
                                 LM_LEAFRELATION
                                WHERE 
                                 LinkKey IN (SELECT HYPERLINK_KEY FROM {{4}})
                                 AND Type = 1; -- Type = 1 => Type = Hyperlink

                                -- Insert records into LM_HYPERLINK_AUDITTRAIL for each moved hyperlink
                                INSERT INTO LM_HYPERLINK_AUDITTRAIL 
                                (HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
                                 CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
                                SELECT 
                                 HYPERLINK_KEY, DOCUMENT_KEY, '{{5}}', 1012, '{{6}}', 
                                 -1, 'Archive', 1, 'Administration'
                                FROM {{7}};

                                -- Delete the moved records from LM_LINKATTRIBUTE
                                DELETE FROM LM_LINKATTRIBUTE
                                WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{8}});

                                -- Delete the moved records from LM_LEAFRELATION
                                DELETE FROM LM_LEAFRELATION
                                WHERE LinkKey IN (SELECT HYPERLINK_KEY FROM {{9}})
                                AND Type = 1;

                                -- Delete the moved records from LM_HYPERLINK
                                DELETE FROM LM_HYPERLINK
                                WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{10}});

                                -- Count the number of moved hyperlinks
                                SELECT @ArchivedCount = COUNT(*) FROM {{11}};

                                COMMIT TRANSACTION;

                                SELECT @ArchivedCount AS ArchivedCount; -- Return the count of archived hyperlinks
                            END TRY
                            BEGIN CATCH
                                ROLLBACK TRANSACTION;
                                THROW;
                            END CATCH;

                            DROP TABLE IF EXISTS {{12}}; -- Drop the temporary table
                        ", tableName, tableName, tableName, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName, tableName);
                        // SELECT @ArchivedCount = COUNT(*) only assigns a variable and returns no
                        // rows, so the SELECT after COMMIT is the single result read here.
                        ret = TrsGenericConnectCommand($"Archive Deleted Hyperlinks objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    // The count's CLR type differs by provider, so it is read through its string
                    // form: a count of 5 becomes "5" and then 5. A null result makes ToString
                    // throw, and that exception reaches the catch below.
                    return long.Parse(ret.ToString());
                }
                catch (Exception ex)
                {
                    // The log keeps the full exception; the rethrow below carries only the message
                    // text.
                    if (Log.IsErrorEnabled) Log.Error($"ArchiveDeletedHyperlinks threw exception: ", ex);
                    var error = new CustomErrorDetail($"ArchiveDeletedHyperlinks threw exception", ex.Message);
                    // Callers get a plain Exception whose text comes from CustomErrorDetail and
                    // ex.Message. The original exception object, its type and its stack trace are
                    // kept only in the log entry written above.
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        /// <summary>
        /// Same flow as ArchiveDeletedHyperlinks for bookmarks flagged Deleted = 1. It moves their
        /// LM_BOOKMARKATTRIBUTE rows and their Type 2 leaf relations, and writes audit rows with
        /// CONTENTTYPE 2 into the shared hyperlink audit table.
        /// </summary>
        [Obsolete]
        public long ArchiveDeletedBookmarks(string username)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside ArchiveDeletedBookmarks");
            using (LogTimerFactory.DatabaseRunTimer(Log, "ArchiveDeletedBookmarks"))
            {
                try
                {
                    // Must run before any script is built; the name lands inside quoted literals.
                    username = EscapeSqlLiteral(username);
                    var dbProvider = GetDbProvider();
                    // Host local time, taken once, so all audit rows of the run share it.
                    var currentDate = DateTime.Now;
                    var sqlScript = string.Empty;
                    // Used as-is by PostgreSQL. Oracle and SQL Server replace it, and the SQL
                    // Server name carries a # prefix so that it is a session-local temporary
                    // table.
                    var tableName = "archivedbookmarks";
                    object ret = null;

                    if (dbProvider == DbProvider.ORACLE)
                    {
                        // The block fills this table but does not create it. It must already exist
                        // with BOOKMARK_KEY, document_key and identify columns, and its rows must
                        // still be visible after the block's COMMIT so the count below can read
                        // them.
                        tableName = "Tmp_ArchiveBookmarks";
                        // Tags this run's rows. Every statement below that reads or deletes from
                        // the key table, including the audit insert, filters on it.
                        var identifier = Guid.NewGuid().ToString();
                        // 12-hour time with an AM/PM marker to match HH12 and AM in the mask;
                        // 14:05:09 becomes 02:05:09 PM. The month and marker text follow the
                        // invariant culture.
                        var date = "TO_DATE('" + currentDate.ToString("dd-MMM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH12:MI:SS AM')";
                        // ON (1=0) never matches, so every deleted bookmark is inserted into the
                        // archive. The keys are then read again with the same Deleted = 1 filter,
                        // which matches the archived set only while no Deleted flag changes in
                        // between. The leaf relation filter is Type = 2 and the audit CONTENTTYPE
                        // is 2, and the two must stay paired. The bookmark key is stored in the
                        // hyperlink_key column of the shared audit table. Attributes and leaf
                        // relations are deleted before LM_BOOKMARK.
                        var sql = $@"
                            BEGIN
                                -- 1) Move from LM_BOOKMARK to LM_BOOKMARKARCHIVE and capture keys

                                MERGE INTO LM_BOOKMARKARCHIVE a
                                USING (
                                    SELECT 
                                        BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE,
                                        MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                        ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                        DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                        ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED
                                    FROM LM_BOOKMARK
                                    WHERE Deleted = 1
                                ) source
                                ON (1=0) -- Always insert
                                WHEN NOT MATCHED THEN
                                    INSERT (BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE,
                                            MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                            ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                            DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                            ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED)
                                    VALUES (source.BOOKMARK_KEY, source.DOCUMENT_KEY, source.TITLE, source.COLOR, source.STYLE,
                                            source.MAGNIFICATION, source.NAMEDDEST, source.OPENINWINDOW, source.PAGEJUSTIFICATION,
                                            source.ACTION_TYPE, source.DESTDOC_KEY, source.DESTDOCNAME, source.DEST_PG, source.ZOOM,
                                            source.DESTRECT_L, source.DESTRECT_R, source.DESTRECT_T, source.DESTRECT_B, 
                                            source.ISOPEN, source.INDENT, source.SORTORDER, source.PARENTKEY, source.DELETED);

                                -- 2) Capture moved bookmark keys into the temporary table
                                INSERT INTO {tableName} (BOOKMARK_KEY, document_key, identify)                                        
                                SELECT BOOKMARK_KEY, document_key, '{identifier}' 
                                FROM LM_BOOKMARK
                                WHERE Deleted = 1;

                                -- 3) Move associated records from LM_BOOKMARKATTRIBUTE
                                INSERT INTO LM_BOOKMARKATTRIBUTEARCHIVE (
                                    ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY,
                                    KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE
                                )
                                SELECT
                                    ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY,
                                    KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE
                                FROM LM_BOOKMARKATTRIBUTE
                                WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}');

                                -- 4) Move associated records from LM_LEAFRELATION
                                INSERT INTO LM_LEAFRELATIONARCHIVE (
                                    LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                                )
                                SELECT
                                    LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                                FROM LM_LEAFRELATION
                                WHERE LinkKey IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}')
                                AND Type = 2; -- Bookmark

                                -- 5) Insert audit trail
                                INSERT INTO lm_hyperlink_audittrail (
                                    audittrail_key, hyperlink_key, document_key, user_id, action, actiondatetime,
                                    changed_item, description, contenttype, appcategory
                                )
                                SELECT
                                    hyperlink_audittrail_seq.nextval,
                                    ah.bookmark_key,
                                    ah.document_key,
                                    '{username}',
                                    1012, 
                                    {date},
                                    -1, 
                                    'Archive', 
                                    2, 
                                    'Administration'
                                FROM {tableName} ah
                                WHERE identify = '{identifier}';

                                -- 6) Delete moved records from LM_BOOKMARKATTRIBUTE
                                DELETE FROM LM_BOOKMARKATTRIBUTE
                                WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}');

                                -- 7) Delete moved records from LM_LEAFRELATION
                                DELETE FROM LM_LEAFRELATION
                                WHERE LinkKey IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}')
                                AND Type = 2;

                                -- 8) Delete moved records from LM_BOOKMARK
                                DELETE FROM LM_BOOKMARK
                                WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}');

                                COMMIT;
                            END;
                        ";
                        // Execute the insert and delete operation
                        TrsGenericConnectCommand("Archive Deleted Bookmarks", CommandType.Text, sql, ExecuteScalarQueryDelegate);

                        // Capture the count of archived rows
                        ret = TrsGenericConnectCommand("Get Count Archived Bookmarks", CommandType.Text, $"SELECT COUNT(*) FROM {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);

                        // Remove this run's rows from the temporary table
                        TrsGenericConnectCommand("Clean up temp table", CommandType.Text, $"Delete from {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        // Interpolation turns {{n}} into {n} for string.Format. {5} is the
                        // username, {6} the timestamp, and the other ten indexes from {0} to {11}
                        // are the table name. The key table is emptied at each commit, so every
                        // statement that reads it, including the final count, must run in the same
                        // transaction as the insert that fills it. The WITH moved AS (INSERT ...
                        // RETURNING) form captures exactly the keys of the rows the INSERT wrote.
                        sqlScript = string.Format($@"
                                DROP TABLE IF EXISTS {{0}};
                                -- Temp table to hold keys of moved bookmarks
                            -- Use DELETE ROWS so the table survives within the session (dropped at end anyway)
                                CREATE TEMP TABLE {{1}} (
                                    BOOKMARK_KEY BIGINT,
                                    DOCUMENT_KEY BIGINT
                            ) ON COMMIT DELETE ROWS;

                                --Move records from LM_BOOKMARK to LM_BOOKMARKARCHIVE
                                WITH moved AS (
                                    INSERT INTO LM_BOOKMARKARCHIVE
                                    (BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE,
                                        MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                        ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                        DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                        ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED)
                                    SELECT
                                        BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE,
                                        MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                        ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                        DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                        ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED
                                    FROM
                                        LM_BOOKMARK
                                    WHERE
                                        Deleted = 1
                                    RETURNING BOOKMARK_KEY, DOCUMENT_KEY
                                )
                                INSERT INTO {{2}} (BOOKMARK_KEY, DOCUMENT_KEY)
                                SELECT BOOKMARK_KEY, DOCUMENT_KEY
                                FROM moved;

                                --Move associated records from LM_BOOKMARKATTRIBUTE
                                INSERT INTO LM_BOOKMARKATTRIBUTEARCHIVE
                                (ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY,
                                    KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE)
                                SELECT
                                    ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY,
                                    KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE
                                FROM
                                    LM_BOOKMARKATTRIBUTE
                                WHERE
                                    BOOKMARK_KEY IN(SELECT BOOKMARK_KEY FROM {{3}});

                                --Move associated records from LM_LEAFRELATION
                                INSERT INTO LM_LEAFRELATIONARCHIVE
                                (LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
                                SELECT
                                    LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                                FROM
                                    LM_LEAFRELATION
                                WHERE
                                    LinkKey IN(SELECT BOOKMARK_KEY FROM {{4}})
                                    AND Type = 2; --Bookmark

                                -- Insert records into LM_HYPERLINK_AUDITTRAIL
                                INSERT INTO LM_HYPERLINK_AUDITTRAIL
                                (HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME,
                                    CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
                                SELECT
                                    BOOKMARK_KEY, DOCUMENT_KEY, '{{5}}', 1012, '{{6}}', 
                                    -1, 'Archive', 2, 'Administration'
                                FROM {{7}};

                                --Delete moved records from LM_BOOKMARKATTRIBUTE
                                DELETE FROM LM_BOOKMARKATTRIBUTE
                                WHERE BOOKMARK_KEY IN(SELECT BOOKMARK_KEY FROM {{8}});

                                --Delete moved records from LM_LEAFRELATION
                                DELETE FROM LM_LEAFRELATION
                                WHERE LinkKey IN(SELECT BOOKMARK_KEY FROM {{9}})
                                AND Type = 2;

                                --Delete moved records from LM_BOOKMARK
                                DELETE FROM LM_BOOKMARK
                                WHERE BOOKMARK_KEY IN(SELECT BOOKMARK_KEY FROM {{10}});

                            --Count the number of moved bookmarks
                            SELECT COUNT(*) FROM {{11}};
                            ", tableName, tableName, tableName, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName);
                        // The trailing SELECT COUNT(*) is the only row-returning statement in the
                        // script, and it is what gets returned here.
                        ret = TrsGenericConnectCommand($"Archive Deleted Bookmarks objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    else
                    {
                        // Session-local temporary table, visible only to this connection.
                        tableName = "#ArchivedBookmarks";
                        // Unlike the hyperlink script, the DECLARE comes after CREATE TABLE; both
                        // run before BEGIN TRY, outside the transaction. {5} is the username, {6}
                        // the timestamp, and the other 11 indexes are the table name, giving 13
                        // arguments. THROW in CATCH ends the batch before the final DROP, and the
                        // leading DROP TABLE IF EXISTS clears anything a failed run left behind on
                        // the same connection.
                        sqlScript = string.Format($@"
                            DROP TABLE IF EXISTS {{0}};
                            CREATE TABLE {{1}}
                            (
                                BOOKMARK_KEY bigint,
                                DOCUMENT_KEY bigint
                            );
                            DECLARE @ArchivedCount INT = 0;
                            BEGIN TRY
                                BEGIN TRANSACTION;

                                -- Move records from LM_BOOKMARK to LM_BOOKMARKARCHIVE and capture the keys
                                INSERT INTO LM_BOOKMARKARCHIVE 
                                (BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE, 
                                 MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                 ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                 DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                 ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED)
                                OUTPUT INSERTED.BOOKMARK_KEY, INSERTED.DOCUMENT_KEY INTO {{2}}
                                SELECT 
                                 BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE,
                                 MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                 ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                 DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                 ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED
                                FROM 
                                 LM_BOOKMARK
                                WHERE 
                                 Deleted = 1;

                                -- Move associated records from LM_BOOKMARKATTRIBUTE to LM_BOOKMARKATTRIBUTEARCHIVE
                                -- Adjust columns accordingly
                                INSERT INTO LM_BOOKMARKATTRIBUTEARCHIVE 
                                (ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY, 
                                 KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE)
                                SELECT 
                                 ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY, 
                                 KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE
                                FROM 
                                 LM_BOOKMARKATTRIBUTE
                                WHERE 
                                 BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {{3}});

                                -- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
                                INSERT INTO LM_LEAFRELATIONARCHIVE 
                                (LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
                                SELECT 
                                 LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                                FROM 
                                 LM_LEAFRELATION
                                WHERE 
                                 LinkKey IN (SELECT BOOKMARK_KEY FROM {{4}})
                                 AND Type = 2; -- Bookmark

                                -- Insert records into LM_HYPERLINK_AUDITTRAIL for each moved bookmark
                                INSERT INTO LM_HYPERLINK_AUDITTRAIL 
                                (HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
                                 CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
                                SELECT 
                                 BOOKMARK_KEY, DOCUMENT_KEY, '{{5}}', 1012, '{{6}}', 
                                 -1, 'Archive', 2, 'Administration'
                                FROM {{7}};

                                -- Delete the moved records from LM_BOOKMARKATTRIBUTE
                                DELETE FROM LM_BOOKMARKATTRIBUTE
                                WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {{8}});
                                -- Delete the moved records from LM_LEAFRELATION
                                DELETE FROM LM_LEAFRELATION
                                WHERE LinkKey IN (SELECT BOOKMARK_KEY FROM {{9}})
                                AND Type = 2;

                                -- Delete the moved records from LM_BOOKMARK
                                DELETE FROM LM_BOOKMARK
                                WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {{10}});

                                -- Count the number of moved bookmarks
                                SELECT @ArchivedCount = COUNT(*) FROM {{11}};

                                COMMIT TRANSACTION;

                                SELECT @ArchivedCount AS ArchivedCount; -- Return the count of archived bookmarks
                            END TRY
                            BEGIN CATCH
                                ROLLBACK TRANSACTION;
                                THROW;
                            END CATCH;

                            DROP TABLE IF EXISTS {{12}};
                        ", tableName, tableName, tableName, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName, tableName);
                        // Only SELECT @ArchivedCount after COMMIT returns a row; the earlier
                        // assignment SELECT does not.
                        ret = TrsGenericConnectCommand($"Archive Deleted Bookmarks objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    // The scalar is read through its string form; a count of 3 arrives as "3" and
                    // parses to 3.
                    return long.Parse(ret.ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error($"ArchiveDeletedBookmarks threw exception: ", ex);
                    var error = new CustomErrorDetail($"ArchiveDeletedBookmarks threw exception", ex.Message);
                    // Only the message text reaches callers; the exception object itself is in the
                    // log.
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Moves annotations flagged Deleted = 1 and their Type 3 leaf relations into the archive
        /// tables, writes audit rows with CONTENTTYPE 3 and returns the count. Annotations have no
        /// attribute table, so there are only two source tables per provider.
        /// </summary>
        [Obsolete]
        public long ArchiveDeletedAnnotations(string username)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside ArchiveDeletedAnnotations");
            using (LogTimerFactory.DatabaseRunTimer(Log, "ArchiveDeletedAnnotations"))
            {
                try
                {
                    // Escaped before any script is built, since the name is written inside quoted
                    // literals.
                    username = EscapeSqlLiteral(username);
                    var dbProvider = GetDbProvider();
                    var currentDate = DateTime.Now;
                    var sqlScript = string.Empty;
                    // PostgreSQL uses this name as-is. Oracle swaps it for Tmp_ArchiveAnnotations,
                    // and SQL Server prefixes it to give #MovedAnnotations.
                    var tableName = "MovedAnnotations";
                    object ret = null;

                    if (dbProvider == DbProvider.ORACLE)
                    {
                        // Must already exist with annotation_key, document_key and identify
                        // columns, because the block writes to it without creating it.
                        tableName = "Tmp_ArchiveAnnotations";
                        // Every read and delete of the key table filters on this value, so only
                        // this run's keys are touched.
                        var identifier = Guid.NewGuid().ToString();
                        // 12-hour clock plus AM/PM to fit the HH12 and AM mask; the month and
                        // marker text come from the invariant culture.
                        var date = "TO_DATE('" + currentDate.ToString("dd-MMM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH12:MI:SS AM')";
                        // ON (1=0) turns the MERGE into an insert of every deleted annotation.
                        // Keys are captured afterwards with the same Deleted = 1 filter. Type = 3
                        // on the leaf relations and CONTENTTYPE 3 on the audit rows go together.
                        // Leaf relations are removed before LM_ANNOTATION, and the block commits
                        // itself before the count command runs.
                        var sql = $@"
                        BEGIN
                            -- 1) Move from LM_ANNOTATION to LM_ANNOTATIONARCHIVE and capture keys
                            MERGE INTO LM_ANNOTATIONARCHIVE a
                            USING (
                                SELECT ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED
                                FROM LM_ANNOTATION
                                WHERE Deleted = 1
                            ) source
                            ON (1=0) -- Always insert
                            WHEN NOT MATCHED THEN
                                INSERT (ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED)
                                VALUES (source.ANNOTATION_KEY, source.DOCUMENT_KEY, source.AUTHOR, source.OWNER, 
                                        source.ANNOTATION_DATA, source.ISMIGRATE, source.DELETED);

                            -- 2) Capture moved keys into the temporary table
                            INSERT INTO {tableName} (annotation_key, document_key, identify)
                            SELECT ANNOTATION_KEY, DOCUMENT_KEY, '{identifier}' 
                            FROM LM_ANNOTATION
                            WHERE Deleted = 1;

                            -- 3) Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
                            INSERT INTO LM_LEAFRELATIONARCHIVE (
                                LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                            )
                            SELECT LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                            FROM LM_LEAFRELATION
                            WHERE LinkKey IN (SELECT annotation_key FROM {tableName} WHERE identify = '{identifier}')
                                AND Type = 3; -- Annotation

                            -- 4) Insert records into LM_HYPERLINK_AUDITTRAIL
                            INSERT INTO LM_HYPERLINK_AUDITTRAIL (
                                AUDITTRAIL_KEY ,HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
                                CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY
                            )
                            SELECT 
                                hyperlink_audittrail_seq.nextval, 
                                ah.annotation_key, 
                                ah.document_key, 
                                '{username}', 
                                1012,  
                                {date},
                                -1, 'Archive', 3, 'Administration'
                            FROM {tableName} ah WHERE identify = '{identifier}';

                            -- 5) Delete the moved records from LM_LEAFRELATION
                            DELETE FROM LM_LEAFRELATION
                            WHERE LinkKey IN (SELECT annotation_key FROM {tableName} WHERE identify = '{identifier}')
                                AND Type = 3;

                            -- 6) Delete the moved records from LM_ANNOTATION
                            DELETE FROM LM_ANNOTATION
                            WHERE annotation_key IN (SELECT annotation_key FROM {tableName} WHERE identify = '{identifier}');
                            COMMIT;
                        END;
                        ";
                        // Execute the insert and delete operation
                        TrsGenericConnectCommand("Archive Deleted Annotations", CommandType.Text, sql, ExecuteScalarQueryDelegate);

                        // Capture the count of archived rows
                        ret = TrsGenericConnectCommand("Get Count Archived Annotations", CommandType.Text, $"SELECT COUNT(*) FROM {tableName} WHERE identify = '{identifier}'", ExecuteScalarQueryDelegate);

                        // Remove this run's rows from the temporary table
                        TrsGenericConnectCommand("Clean up temp table", CommandType.Text, $"Delete from {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);
                    }

                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        // {4} is the username, {5} the timestamp, and the other eight indexes from
                        // {0} to {9} are the table name. The key table loses its rows at commit,
                        // so the final count has to run in the same transaction as the CTE insert
                        // that fills it.
                        sqlScript = string.Format($@"
                                DROP TABLE IF EXISTS {{0}};
                            -- Temp table to hold keys of moved annotations
                            -- Use DELETE ROWS so the table survives within the session (dropped at end anyway)
                                CREATE TEMP TABLE {{1}} (
                                    annotation_key BIGINT,
                                    document_key  BIGINT
                            ) ON COMMIT DELETE ROWS;

                            -- Move records from LM_ANNOTATION to LM_ANNOTATIONARCHIVE and capture the keys
                                WITH moved AS (
                                INSERT INTO LM_ANNOTATIONARCHIVE 
                                (ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED)
                                SELECT ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED
                                FROM LM_ANNOTATION
                                WHERE Deleted = 1
                                RETURNING ANNOTATION_KEY, DOCUMENT_KEY
                                )
                                INSERT INTO {{2}} (annotation_key, document_key)
                                SELECT annotation_key, document_key
                                FROM moved;

                                -- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
                                INSERT INTO LM_LEAFRELATIONARCHIVE 
                                (LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
                                SELECT LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                                FROM LM_LEAFRELATION
                                WHERE LinkKey IN (SELECT annotation_key FROM {{3}})
                                  AND Type = 3; -- Annotation

                                -- Insert records into LM_HYPERLINK_AUDITTRAIL
                                INSERT INTO LM_HYPERLINK_AUDITTRAIL 
                                (HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
                                SELECT annotation_key, document_key, '{{4}}', 1012, '{{5}}', -1, 'Archive', 3, 'Administration'
                                FROM {{6}};

                                -- Delete the moved records from LM_LEAFRELATION
                                DELETE FROM LM_LEAFRELATION
                                WHERE LinkKey IN (SELECT annotation_key FROM {{7}})
                                  AND Type = 3;

                                -- Delete the moved records from LM_ANNOTATION
                                DELETE FROM LM_ANNOTATION
                                WHERE annotation_key IN (SELECT annotation_key FROM {{8}});

                                -- Count the number of moved annotations
                            SELECT COUNT(*) FROM {{9}};
                        ", tableName, tableName, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName);
                        // The closing SELECT COUNT(*) is the one row-returning statement, and its
                        // value is returned here.
                        ret = TrsGenericConnectCommand($"Archive Deleted Annotation objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    else
                    {
                        // Interpolation adds the # prefix, giving the session-local
                        // #MovedAnnotations.
                        tableName = $"#{tableName}";
                        // {4} is the username, {5} the timestamp, and the other nine indexes from
                        // {0} to {10} are the table name, giving 11 arguments. If an error occurs,
                        // THROW ends the batch before the final DROP, and the leading DROP TABLE
                        // IF EXISTS removes any leftover table on the next run.
                        sqlScript = string.Format($@"
                            DROP TABLE IF EXISTS {{0}};
							CREATE TABLE {{1}}
							(
								ANNOTATION_KEY bigint,
								DOCUMENT_KEY bigint
							);

							DECLARE @ArchivedCount INT = 0;
							BEGIN TRY
								BEGIN TRANSACTION;

								-- Move records from LM_ANNOTATION to LM_ANNOTATIONARCHIVE and capture the keys
								INSERT INTO LM_ANNOTATIONARCHIVE 
								(ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED)
								OUTPUT INSERTED.ANNOTATION_KEY, INSERTED.DOCUMENT_KEY INTO {{2}}
								SELECT 
									ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED
								FROM 
									LM_ANNOTATION
								WHERE 
									Deleted = 1;

								-- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
								INSERT INTO LM_LEAFRELATIONARCHIVE 
								(LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
								SELECT 
									LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
								FROM 
									LM_LEAFRELATION
								WHERE 
									LinkKey IN (SELECT ANNOTATION_KEY FROM {{3}})
									AND Type = 3;

								-- Insert records into LM_HYPERLINK_AUDITTRAIL for each moved annotation
								INSERT INTO LM_HYPERLINK_AUDITTRAIL 
								(HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
								 CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
								SELECT 
									ANNOTATION_KEY, DOCUMENT_KEY, '{{4}}', 1012, '{{5}}', 
									-1, 'Archive', 3, 'Administration'
								FROM {{6}};

								-- Delete the moved records from LM_LEAFRELATION
								DELETE FROM LM_LEAFRELATION
								WHERE LinkKey IN (SELECT ANNOTATION_KEY FROM {{7}})
								AND Type = 3;

								-- Delete the moved records from LM_ANNOTATION
								DELETE FROM LM_ANNOTATION
								WHERE ANNOTATION_KEY IN (SELECT ANNOTATION_KEY FROM {{8}});

								-- Count the number of moved annotations
								SELECT @ArchivedCount = COUNT(*) FROM {{9}};

								COMMIT TRANSACTION;

								SELECT @ArchivedCount AS ArchivedCount; -- Return the count of archived annotations
							END TRY
							BEGIN CATCH
								ROLLBACK TRANSACTION;
								THROW;
							END CATCH;

							DROP TABLE IF EXISTS {{10}};
						", tableName, tableName, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName);
                        // Only the SELECT after COMMIT returns a row.
                        ret = TrsGenericConnectCommand($"Archive Deleted Annotation objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    // A count of 7 comes back as "7" and parses to 7; a null result throws and is
                    // rethrown by the catch below.
                    return long.Parse(ret.ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error($"ArchiveDeletedAnnotations threw exception: ", ex);
                    var error = new CustomErrorDetail($"ArchiveDeletedAnnotations threw exception", ex.Message);
                    // Callers see only the message text; the original exception is in the log.
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Archives every hyperlink tied to the given submission through a Type 1 leaf relation
        /// whose source leaf node belongs to it, regardless of its Deleted flag. It also writes one
        /// ectd_submissionhistory row with the count as param0 and returns that count.
        /// </summary>
        [Obsolete]
        public long ArchiveSubmissionHyperlinks(string username, long submissionKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside ArchiveSubmissionHyperlinks");
            using (LogTimerFactory.DatabaseRunTimer(Log, "ArchiveSubmissionHyperlinks"))
            {
                try
                {
                    // The name is written into both the audit rows and the history row, so it must
                    // be escaped before either script is built.
                    username = EscapeSqlLiteral(username);
                    var dbProvider = GetDbProvider();
                    // One host local timestamp is shared by the audit rows and the history row.
                    var currentDate = DateTime.Now;
                    string sqlScript;
                    object ret = null;
                    if (dbProvider == DbProvider.ORACLE)
                    {
                        // Each branch declares its own name; only Oracle uses a shared,
                        // pre-existing table that needs the identify tag.
                        var tableName = "Tmp_ArchiveHyperlinks";
                        // Tags this run's keys. Every read, the history count, the deletes and the
                        // cleanup all filter on it.
                        var identifier = Guid.NewGuid().ToString();
                        // 14:05:09 is written as 02:05:09 PM to fit the HH12 and AM mask. Month
                        // and marker text follow the invariant culture.
                        var date = "TO_DATE('" + currentDate.ToString("dd-MMM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH12:MI:SS AM')";
                        // There is no Deleted filter here: every hyperlink tied by a Type 1 leaf
                        // relation to a leaf node of the given submission is archived. The join
                        // yields one row per matching leaf relation, so a hyperlink with two such
                        // relations comes back twice with identical columns, and DISTINCT
                        // collapses that to one archive row. Step 2 repeats the same join to
                        // capture the keys. Step 6 writes a single ectd_submissionhistory row
                        // whose param0 is the number of captured keys, so 5 archived hyperlinks
                        // give param0 = 5, and 0 keys still give a row with param0 = 0. The two
                        // sequences supply the key columns, which the other providers' scripts do
                        // not list.
                        var sql = $@"
							BEGIN
								-- 1) Move from LM_HYPERLINK to LM_HYPERLINKARCHIVE and capture keys

								MERGE INTO lm_hyperlinkarchive a
								USING (
									SELECT DISTINCT
										hyperlink_key, document_key, source_pg, linkrect_l, linkrect_r,
										linkrect_t, linkrect_b, width, highlight, style,
										color, linktext, action_type, destdoc_key, destdocname,
										destpagetype, dest_pg, bookmarktitle, nameddest,
										magnification, openinwindow, zoom,
										destrect_l, destrect_r, destrect_t, destrect_b, deleted
									FROM lm_hyperlink
									INNER JOIN lm_leafrelation LR ON LR.linkkey = hyperlink_key AND LR.type = 1
									INNER JOIN ECTD_LEAFNODE LN on LN.LeafNodeKey = LR.SourceLeafKey
									where SubmissionKey = {submissionKey}
								) source
								ON (1=0)
								WHEN NOT MATCHED THEN
									INSERT (hyperlink_key, document_key, source_pg, linkrect_l, linkrect_r,
											linkrect_t, linkrect_b, width, highlight, style,
											color, linktext, action_type, destdoc_key, destdocname,
											destpagetype, dest_pg, bookmarktitle, nameddest,
											magnification, openinwindow, zoom,
											destrect_l, destrect_r, destrect_t, destrect_b, deleted)
									VALUES (source.hyperlink_key, source.document_key, source.source_pg, source.linkrect_l, source.linkrect_r,
											source.linkrect_t, source.linkrect_b, source.width, source.highlight, source.style,
											source.color, source.linktext, source.action_type, source.destdoc_key, source.destdocname,
											source.destpagetype, source.dest_pg, source.bookmarktitle, source.nameddest,
											source.magnification, source.openinwindow, source.zoom,
											source.destrect_l, source.destrect_r, source.destrect_t, source.destrect_b, source.deleted);

								-- 2) Capture moved keys into the temporary table
								INSERT INTO {tableName} (hyperlink_key, document_key, identify)                                        
								SELECT DISTINCT hyperlink_key, document_key, '{identifier}' 
								FROM lm_hyperlink
								INNER JOIN lm_leafrelation LR ON LR.linkkey = hyperlink_key AND LR.type = 1
								INNER JOIN ECTD_LEAFNODE LN on LN.LeafNodeKey = LR.SourceLeafKey
								where SubmissionKey = {submissionKey};

								-- 3) Move associated LINKATTRIBUTE rows
								INSERT INTO lm_linkattributearchive (
									linkattribute_key, hyperlink_key, author, owner, appcategory,
									keyword, status, readonly, sharelink, isreconciled, ismigrate
								)
								SELECT
									linkattribute_key, hyperlink_key, author, owner, appcategory,
									keyword, status, readonly, sharelink, isreconciled, ismigrate
								FROM lm_linkattribute
								WHERE hyperlink_key IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}');

								-- 4) Move associated LEAFRELATION rows of Type=1
								INSERT INTO lm_leafrelationarchive (
									leafrelationkey, productkey, type, linkkey, sourceleafkey, targetleafkey
								)
								SELECT
									leafrelationkey, productkey, type, linkkey, sourceleafkey, targetleafkey
								FROM lm_leafrelation
								WHERE linkkey IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}')
								AND type = 1;

								-- 5) Insert audit trail
								INSERT INTO lm_hyperlink_audittrail (
									audittrail_key, hyperlink_key, document_key, user_id, action, actiondatetime,
									changed_item, description, contenttype, appcategory
								)
								SELECT
									hyperlink_audittrail_seq.nextval,
									ah.hyperlink_key,
									ah.document_key,
									'{username}',
									1012, 
									{date},
									-1, 
									'Archive', 
									1, 
									'Administration'
								FROM {tableName} ah
								WHERE identify = '{identifier}';

								-- 6) Insert records into ectd_submissionhistory for action
								INSERT INTO ectd_submissionhistory (
									historykey, submissionkey, actioncode, username, actiondate, 
									reasonforchange, stringresourceid, 
									param0, param1, param2, param3, param4, param5) 
								VALUES (
									SUBMISSIONHISTORY_SEQ.NEXTVAL,
									{submissionKey},
									1012, -- VCM_ARCHIVE
									'{username}',
									{date},  
									NULL,  
									'AuditTrail.Submission.HyperlinksArchived.1',
									(select count(*) from {tableName} WHERE identify = '{identifier}'),  -- The value for param0
									NULL, NULL, NULL, NULL, NULL
								);


								-- 7) Delete moved source rows
								DELETE FROM lm_linkattribute
								WHERE hyperlink_key IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}');

								DELETE FROM lm_leafrelation
								WHERE linkkey IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}')
								AND type = 1;

								DELETE FROM lm_hyperlink
								WHERE hyperlink_key IN (SELECT hyperlink_key FROM {tableName} WHERE identify = '{identifier}');
								COMMIT;
							END;
						";
                        // Execute the insert and delete operation
                        TrsGenericConnectCommand("Archive Deleted Hyperlinks", CommandType.Text, sql, ExecuteScalarQueryDelegate);

                        // Capture the count of archived rows
                        ret = TrsGenericConnectCommand("Get count of archived Hyperlinks", CommandType.Text, $"SELECT COUNT(*) FROM {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);

                        // Remove this run's rows from the temporary table
                        TrsGenericConnectCommand("Clean up temp table", CommandType.Text, $"Delete from {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        // Unprefixed name; CREATE TEMP TABLE makes it session-local.
                        var tableName = "ArchivedHyperlinks";
                        // Runs as one explicit transaction. The key table is ON COMMIT DROP, so it
                        // disappears at COMMIT. That is why the closing SELECT COUNT(*) sits
                        // before COMMIT; it is also the only row-returning statement. The
                        // submission key fills {2} and {9}, the username {6} and {10}, and the
                        // timestamp {7} and {11}. Every other index is the table name, giving 17
                        // arguments for {0} to {16}.
                        sqlScript = string.Format($@"
							BEGIN;
							DROP TABLE IF EXISTS {{0}};

							CREATE TEMP TABLE {{1}} (hyperlink_key BIGINT, document_key BIGINT) ON COMMIT DROP;

							-- Move records from LM_HYPERLINK to LM_HYPERLINKARCHIVE and capture the keys

							WITH moved AS (
							INSERT INTO LM_HYPERLINKARCHIVE (
								HYPERLINK_KEY, DOCUMENT_KEY, SOURCE_PG, LINKRECT_L, LINKRECT_R,
								LINKRECT_T, LINKRECT_B, WIDTH, HIGHLIGHT, STYLE,
								COLOR, LINKTEXT, ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME,
								DESTPAGETYPE, DEST_PG, BOOKMARKTITLE, NAMEDDEST,
								MAGNIFICATION, OPENINWINDOW, ZOOM,
								DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B, DELETED
							)
							SELECT DISTINCT
								HYPERLINK_KEY, DOCUMENT_KEY, SOURCE_PG, LINKRECT_L, LINKRECT_R,
								LINKRECT_T, LINKRECT_B, WIDTH, HIGHLIGHT, STYLE,
								COLOR, LINKTEXT, ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME,
								DESTPAGETYPE, DEST_PG, BOOKMARKTITLE, NAMEDDEST,
								MAGNIFICATION, OPENINWINDOW, ZOOM,
								DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B, DELETED
							FROM
								LM_HYPERLINK
							INNER JOIN LM_LEAFRELATION LR ON LR.LinkKey = HYPERLINK_KEY AND LR.Type = 1
							INNER JOIN ECTD_LEAFNODE LN on LN.LeafNodeKey = LR.SourceLeafKey
							where SubmissionKey = {{2}}
							RETURNING HYPERLINK_KEY, DOCUMENT_KEY
							)
							INSERT INTO {{3}} (hyperlink_key, DOCUMENT_KEY)
							SELECT hyperlink_key, DOCUMENT_KEY
							FROM moved;

							-- Move associated records from LM_LINKATTRIBUTE to LM_LINKATTRIBUTEARCHIVE
							INSERT INTO LM_LINKATTRIBUTEARCHIVE (
								LINKATTRIBUTE_KEY, HYPERLINK_KEY, AUTHOR, OWNER, APPCATEGORY, 
								KEYWORD, STATUS, READONLY, SHARELINK, ISRECONCILED, ISMIGRATE
							)
							SELECT 
								LINKATTRIBUTE_KEY, HYPERLINK_KEY, AUTHOR, OWNER, APPCATEGORY, 
								KEYWORD, STATUS, READONLY, SHARELINK, ISRECONCILED, ISMIGRATE
							FROM LM_LINKATTRIBUTE
							WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{4}});

							-- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
							INSERT INTO LM_LEAFRELATIONARCHIVE (
								LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
							)
							SELECT 
								LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
							FROM LM_LEAFRELATION
							WHERE LinkKey IN (SELECT HYPERLINK_KEY FROM {{5}})
								AND Type = 1;

							-- Insert records into LM_HYPERLINK_AUDITTRAIL
							INSERT INTO LM_HYPERLINK_AUDITTRAIL (
								HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
								CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY
							)
							SELECT 
								HYPERLINK_KEY, DOCUMENT_KEY, '{{6}}', 1012, '{{7}}', 
								-1, 'Archive', 1, 'Administration'
							FROM {{8}};

							-- Insert records into ectd_submissionhistory for action
							INSERT INTO ectd_submissionhistory (
								submissionkey, actioncode, username, actiondate, 
								reasonforchange, stringresourceid, 
								param0, param1, param2, param3, param4, param5) 
							VALUES (
								{{9}},
								1012, -- VCM_ARCHIVE
								'{{10}}',
								'{{11}}',  
								NULL,  
								'AuditTrail.Submission.HyperlinksArchived.1',
								(Select Count(*) from {{12}}),  -- The value for param0
								NULL, NULL, NULL, NULL, NULL
							);

							-- Delete moved records
							DELETE FROM LM_LINKATTRIBUTE WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{13}});
							DELETE FROM LM_LEAFRELATION WHERE LinkKey IN (SELECT HYPERLINK_KEY FROM {{14}}) AND Type = 1;
							DELETE FROM LM_HYPERLINK WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{15}});

						SELECT COUNT(*) FROM {{16}};
						COMMIT;
						", tableName, tableName, submissionKey, tableName, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, submissionKey, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName);

                        // Returns the count selected before COMMIT.
                        ret = TrsGenericConnectCommand($"Archive Submission Hyperlinks objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }
                    else
                    {

                        // Session-local temporary table for this connection.
                        var tableName = "#ArchivedHyperlinks";
                        // The DISTINCT runs before OUTPUT, so the key table gets one row per
                        // archived hyperlink even when the join repeats it. The submission key
                        // fills {3} and {9}, the username {6} and {10}, and the timestamp {7} and
                        // {11}; the other 12 indexes are the table name, giving 18 arguments. The
                        // history row's param0 counts the key table rather than the source, so it
                        // does not depend on where it sits relative to the deletes, as long as it
                        // stays inside the transaction.
                        sqlScript = string.Format($@"
                            DROP TABLE IF EXISTS {{0}};
                            DECLARE @ArchivedCount INT = 0;
                            CREATE TABLE {{1}}
                            (
                                HYPERLINK_KEY bigint,
                                DOCUMENT_KEY bigint
                            );

                            BEGIN TRY
                                BEGIN TRANSACTION;

                                -- Move records from LM_HYPERLINK to LM_HYPERLINKARCHIVE and capture the keys
                                INSERT INTO LM_HYPERLINKARCHIVE 
                                (HYPERLINK_KEY, DOCUMENT_KEY, SOURCE_PG, LINKRECT_L, LINKRECT_R,
                                 LINKRECT_T, LINKRECT_B, WIDTH, HIGHLIGHT, STYLE,
                                 COLOR, LINKTEXT, ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME,
                                 DESTPAGETYPE, DEST_PG, BOOKMARKTITLE, NAMEDDEST,
                                 MAGNIFICATION, OPENINWINDOW, ZOOM,
                                 DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B, DELETED)
                                OUTPUT INSERTED.HYPERLINK_KEY, INSERTED.DOCUMENT_KEY INTO {{2}}
                                SELECT DISTINCT
                                 HYPERLINK_KEY, DOCUMENT_KEY, SOURCE_PG, LINKRECT_L, LINKRECT_R,
                                 LINKRECT_T, LINKRECT_B, WIDTH, HIGHLIGHT, STYLE,
                                 COLOR, LINKTEXT, ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME,
                                 DESTPAGETYPE, DEST_PG, BOOKMARKTITLE, NAMEDDEST,
                                 MAGNIFICATION, OPENINWINDOW, ZOOM,
                                 DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B, DELETED
                                FROM 
                                 LM_HYPERLINK
                                INNER JOIN LM_LEAFRELATION LR on LR.LinkKey = HYPERLINK_KEY and LR.Type = 1
                                INNER JOIN ECTD_LEAFNODE LN ON LN.LeafNodeKey = LR.SourceLeafKey
                                WHERE SubmissionKey = {{3}};

                                -- Move associated records from LM_LINKATTRIBUTE to LM_LINKATTRIBUTEARCHIVE
                                INSERT INTO LM_LINKATTRIBUTEARCHIVE 
                                (LINKATTRIBUTE_KEY, HYPERLINK_KEY, AUTHOR, OWNER, APPCATEGORY, 
                                 KEYWORD, STATUS, READONLY, SHARELINK, ISRECONCILED, ISMIGRATE)
                                SELECT 
                                 LINKATTRIBUTE_KEY, HYPERLINK_KEY, AUTHOR, OWNER, APPCATEGORY, 
                                 KEYWORD, STATUS, READONLY, SHARELINK, ISRECONCILED, ISMIGRATE
                                FROM 
                                 LM_LINKATTRIBUTE
                                WHERE 
                                 HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{4}});

                                -- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
                                INSERT INTO LM_LEAFRELATIONARCHIVE 
                                (LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
                                SELECT 
                                 LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                                FROM 
                                 LM_LEAFRELATION
                                WHERE 
                                 LinkKey IN (SELECT HYPERLINK_KEY FROM {{5}})
                                    AND Type = 1; -- Type = 1 => Type = Hyperlink

                                -- Insert records into LM_HYPERLINK_AUDITTRAIL for each moved hyperlink
                                INSERT INTO LM_HYPERLINK_AUDITTRAIL 
                                (HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
                                 CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
                                SELECT 
                                 HYPERLINK_KEY, DOCUMENT_KEY, '{{6}}', 1012, '{{7}}', 
                                 -1, 'Archive', 1, 'Administration'
                                FROM {{8}};

                                -- Insert records into ectd_submissionhistory for action
                                INSERT INTO ectd_submissionhistory (
                                    submissionkey, actioncode, username, actiondate, 
                                    reasonforchange, stringresourceid, 
                                    param0, param1, param2, param3, param4, param5) 
                                VALUES (
                                    {{9}},
                                    1012, -- VCM_ARCHIVE
                                    '{{10}}',
                                    '{{11}}',  
                                    NULL,  
                                    'AuditTrail.Submission.HyperlinksArchived.1',
                                    (Select count(*) from {{12}}),  -- The value for param0
                                    NULL, NULL, NULL, NULL, NULL
                                );

                                -- Delete the moved records from LM_LINKATTRIBUTE
                                DELETE FROM LM_LINKATTRIBUTE
                                WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{13}});

                                -- Delete the moved records from LM_LEAFRELATION
                                DELETE FROM LM_LEAFRELATION
                                WHERE LinkKey IN (SELECT HYPERLINK_KEY FROM {{14}})
                                AND Type = 1;

                                -- Delete the moved records from LM_HYPERLINK
                                DELETE FROM LM_HYPERLINK
                                WHERE HYPERLINK_KEY IN (SELECT HYPERLINK_KEY FROM {{15}});

                                -- Count the number of moved hyperlinks
                                SELECT @ArchivedCount = COUNT(*) FROM {{16}};

                                COMMIT TRANSACTION;

                                SELECT @ArchivedCount AS ArchivedCount; -- Return the count of archived hyperlinks
                            END TRY
                            BEGIN CATCH
                                ROLLBACK TRANSACTION;
                                THROW;
                            END CATCH;

                            DROP TABLE IF EXISTS {{17}}; -- Drop the temporary table
                        ", tableName, tableName, tableName, submissionKey, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, submissionKey, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName, tableName);
                        // Only SELECT @ArchivedCount after COMMIT returns a row.
                        ret = TrsGenericConnectCommand($"Archive Submission Hyperlinks objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    // The count arrives as text and parses to a long; a null result throws into
                    // the catch below.
                    return long.Parse(ret.ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error($"ArchiveSubmissionHyperlinks threw exception: ", ex);
                    var error = new CustomErrorDetail($"ArchiveSubmissionHyperlinks threw exception", ex.Message);
                    // Only the message text is passed on; the exception object is in the log.
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Archives every bookmark tied to the submission through a Type 2 leaf relation on one of
        /// its leaf nodes, regardless of Deleted. It moves attributes and leaf relations, writes
        /// audit rows with CONTENTTYPE 2, writes one history row with the count, and returns the
        /// count.
        /// </summary>
        [Obsolete]
        public long ArchiveSubmissionBookmarks(string username, long submissionKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside ArchiveSubmissionBookmarks");
            using (LogTimerFactory.DatabaseRunTimer(Log, "ArchiveSubmissionBookmarks"))
            {
                try
                {
                    // Escaped once here for the audit and history literals in every branch.
                    username = EscapeSqlLiteral(username);
                    var dbProvider = GetDbProvider();
                    // Host local time, shared by the audit rows and the history row.
                    var currentDate = DateTime.Now;
                    string sqlScript;
                    object ret = null;
                    if (dbProvider == DbProvider.ORACLE)
                    {
                        // Must already exist with BOOKMARK_KEY, document_key and identify columns;
                        // its rows must still be visible after the block commits, for the count
                        // command.
                        var tableName = "Tmp_ArchiveBookmarks";
                        // Every statement that reads or deletes from the key table filters on this
                        // tag.
                        var identifier = Guid.NewGuid().ToString();
                        // 12-hour time with an AM/PM marker matches HH12 and AM; the month and
                        // marker text come from the invariant culture.
                        var date = "TO_DATE('" + currentDate.ToString("dd-MMM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH12:MI:SS AM')";
                        // The B. prefixes keep those column names from being ambiguous across the
                        // three joined tables. An unprefixed name that also exists in LR or LN
                        // makes the statement fail. DISTINCT collapses the repeated rows a
                        // bookmark gets when several of its Type 2 leaf relations point into the
                        // submission. The key capture repeats the same join, and the history row's
                        // param0 is the number of keys captured under this run's tag.
                        var sql = $@"
                        BEGIN
                            -- 1) Move from LM_BOOKMARK to LM_BOOKMARKARCHIVE and capture keys
                                
                            MERGE INTO LM_BOOKMARKARCHIVE a
                            USING (
                                SELECT DISTINCT
                                    BOOKMARK_KEY, DOCUMENT_KEY, B.TITLE, COLOR, STYLE,
                                    MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                    ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                    DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                    B.ISOPEN, B.INDENT, B.SORTORDER, B.PARENTKEY, B.DELETED
                                FROM LM_BOOKMARK B
                                INNER JOIN LM_LEAFRELATION LR on LR.LinkKey = B.BOOKMARK_KEY and LR.Type = 2
                                INNER JOIN ECTD_LEAFNODE LN ON LN.LeafNodeKey = LR.SourceLeafKey
                                where SubmissionKey = {submissionKey}
                            ) source
                            ON (1=0) -- Always insert
                            WHEN NOT MATCHED THEN
                                INSERT (BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE,
                                        MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                        ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                        DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                        ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED)
                                VALUES (source.BOOKMARK_KEY, source.DOCUMENT_KEY, source.TITLE, source.COLOR, source.STYLE,
                                        source.MAGNIFICATION, source.NAMEDDEST, source.OPENINWINDOW, source.PAGEJUSTIFICATION,
                                        source.ACTION_TYPE, source.DESTDOC_KEY, source.DESTDOCNAME, source.DEST_PG, source.ZOOM,
                                        source.DESTRECT_L, source.DESTRECT_R, source.DESTRECT_T, source.DESTRECT_B, 
                                        source.ISOPEN, source.INDENT, source.SORTORDER, source.PARENTKEY, source.DELETED);

                            -- 2) Capture moved bookmark keys into the temporary table
                            INSERT INTO {tableName} (BOOKMARK_KEY, document_key, identify)                                        
                            SELECT DISTINCT BOOKMARK_KEY, document_key, '{identifier}' 
                            FROM LM_BOOKMARK
                            INNER JOIN LM_LEAFRELATION LR on LR.LinkKey = BOOKMARK_KEY and LR.Type = 2
                            INNER JOIN ECTD_LEAFNODE LN ON LN.LeafNodeKey = LR.SourceLeafKey
                            where SubmissionKey = {submissionKey};

                            -- 3) Move associated records from LM_BOOKMARKATTRIBUTE
                            INSERT INTO LM_BOOKMARKATTRIBUTEARCHIVE (
                                ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY,
                                KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE
                            )
                            SELECT
                                ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY,
                                KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE
                            FROM LM_BOOKMARKATTRIBUTE
                            WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}');

                            -- 4) Move associated records from LM_LEAFRELATION
                            INSERT INTO LM_LEAFRELATIONARCHIVE (
                                LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                            )
                            SELECT
                                LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                            FROM LM_LEAFRELATION
                            WHERE LinkKey IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}')
                            AND Type = 2; -- Bookmark

                            -- 5) Insert audit trail
                            INSERT INTO lm_hyperlink_audittrail (
                                audittrail_key, hyperlink_key, document_key, user_id, action, actiondatetime,
                                changed_item, description, contenttype, appcategory
                            )
                            SELECT
                                hyperlink_audittrail_seq.nextval,
                                ah.bookmark_key,
                                ah.document_key,
                                '{username}',
                                1012, 
                                {date},
                                -1, 
                                'Archive', 
                                2, 
                                'Administration'
                            FROM {tableName} ah
                            WHERE identify = '{identifier}';

                            -- 6) Insert records into ectd_submissionhistory for action
                            INSERT INTO ectd_submissionhistory (
	                                historykey, submissionkey, actioncode, username, actiondate, 
	                                reasonforchange, stringresourceid, 
	                                param0, param1, param2, param3, param4, param5) 
                            VALUES (
                                SUBMISSIONHISTORY_SEQ.NEXTVAL,
                                {submissionKey},
                                1012, -- VCM_ARCHIVE
                                '{username}',
                                {date},  
                                NULL,  
                                'AuditTrail.Submission.BookmarksArchived.1',
                                (select count(*) from {tableName} WHERE identify = '{identifier}'),  -- The value for param0
                                NULL, NULL, NULL, NULL, NULL
                            );

                            -- 7) Delete moved records from LM_BOOKMARKATTRIBUTE
                            DELETE FROM LM_BOOKMARKATTRIBUTE
                            WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}');

                            -- 8) Delete moved records from LM_LEAFRELATION
                            DELETE FROM LM_LEAFRELATION
                            WHERE LinkKey IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}')
                            AND Type = 2;

                            -- 9) Delete moved records from LM_BOOKMARK
                            DELETE FROM LM_BOOKMARK
                            WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {tableName} WHERE identify = '{identifier}');

                            COMMIT;
                        END;
                    ";
                        // Execute the insert and delete operation
                        TrsGenericConnectCommand("Archive Deleted Bookmarks", CommandType.Text, sql, ExecuteScalarQueryDelegate);

                        // Capture the count of archived rows
                        ret = TrsGenericConnectCommand("Get Count Archived Bookmarks", CommandType.Text, $"SELECT COUNT(*) FROM {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);

                        // Remove this run's rows from the temporary table
                        TrsGenericConnectCommand("Clean up temp table", CommandType.Text, $"Delete from {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        // Unprefixed name; CREATE TEMP TABLE makes it session-local.
                        var tableName = "ArchivedBookmarks";
                        // ON COMMIT DELETE ROWS empties the key table at COMMIT, so the closing
                        // count sits before COMMIT and is the only row-returning statement. The
                        // submission key fills {2} and {9}, the username {6} and {10}, and the
                        // timestamp {7} and {11}; the other eleven indexes from {0} to {16} are
                        // the table name, giving 17 arguments.
                        sqlScript = string.Format($@"
                            BEGIN;
                            DROP TABLE IF EXISTS {{0}};
                            -- Temp table to hold keys of moved bookmarks
                            -- Use DELETE ROWS so the table survives within the session (dropped at end anyway)
                            CREATE TEMP TABLE {{1}} (
                                BOOKMARK_KEY BIGINT,
                                DOCUMENT_KEY BIGINT
                            ) ON COMMIT DELETE ROWS;

                            --Move records from LM_BOOKMARK to LM_BOOKMARKARCHIVE
                            WITH moved AS (
                                INSERT INTO LM_BOOKMARKARCHIVE
                                (BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE,
                                    MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                    ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                    DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                    ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED)
                                SELECT DISTINCT
                                    B.BOOKMARK_KEY, B.DOCUMENT_KEY, B.TITLE, B.COLOR, B.STYLE,
                                    MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
                                    ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
                                    DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
                                    ISOPEN, INDENT, B.SORTORDER, PARENTKEY, DELETED
                                FROM
                                    LM_BOOKMARK B
                                INNER JOIN LM_LEAFRELATION LR on LR.LinkKey = B.BOOKMARK_KEY and LR.Type = 2
                                INNER JOIN ECTD_LEAFNODE LN ON LN.LeafNodeKey = LR.SourceLeafKey
                                where SubmissionKey = {{2}}
                                RETURNING BOOKMARK_KEY, DOCUMENT_KEY
                            )
                            INSERT INTO {{3}} (BOOKMARK_KEY, document_key)
                            SELECT BOOKMARK_KEY, DOCUMENT_KEY
                            FROM moved;

                            --Move associated records from LM_BOOKMARKATTRIBUTE
                            INSERT INTO LM_BOOKMARKATTRIBUTEARCHIVE
                            (ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY,
                                KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE)
                            SELECT
                                ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY,
                                KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE
                            FROM
                                LM_BOOKMARKATTRIBUTE
                            WHERE
                                BOOKMARK_KEY IN(SELECT BOOKMARK_KEY FROM {{4}});

                            --Move associated records from LM_LEAFRELATION
                            INSERT INTO LM_LEAFRELATIONARCHIVE
                            (LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
                            SELECT
                                LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                            FROM
                                LM_LEAFRELATION
                            WHERE
                                LinkKey IN(SELECT BOOKMARK_KEY FROM {{5}})
                                AND Type = 2; --Bookmark

                            -- Insert records into LM_HYPERLINK_AUDITTRAIL
                            INSERT INTO LM_HYPERLINK_AUDITTRAIL
                            (HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME,
                                CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
                            SELECT
                                BOOKMARK_KEY, DOCUMENT_KEY, '{{6}}', 1012, '{{7}}', 
                                -1, 'Archive', 2, 'Administration'
                            FROM {{8}};

                            -- Insert records into ectd_submissionhistory for action
                            INSERT INTO ectd_submissionhistory (
	                            submissionkey, actioncode, username, actiondate, 
	                            reasonforchange, stringresourceid, 
	                            param0, param1, param2, param3, param4, param5) 
                            VALUES (
                                {{9}},
                                1012, -- VCM_ARCHIVE
                                '{{10}}',
                                '{{11}}',  
                                NULL,  
                                'AuditTrail.Submission.BookmarksArchived.1',
                                (select count(*) from {{12}}),  -- The value for param0
                                NULL, NULL, NULL, NULL, NULL
                            );

                            --Delete moved records from LM_BOOKMARKATTRIBUTE
                            DELETE FROM LM_BOOKMARKATTRIBUTE
                            WHERE BOOKMARK_KEY IN(SELECT BOOKMARK_KEY FROM {{13}});

                            --Delete moved records from LM_LEAFRELATION
                            DELETE FROM LM_LEAFRELATION
                            WHERE LinkKey IN(SELECT BOOKMARK_KEY FROM {{14}})
                            AND Type = 2;

                            --Delete moved records from LM_BOOKMARK
                            DELETE FROM LM_BOOKMARK
                            WHERE BOOKMARK_KEY IN(SELECT BOOKMARK_KEY FROM {{15}});

                            --Count the number of moved bookmarks
                            SELECT COUNT(*) FROM {{16}};
                            COMMIT;
                            ", tableName, tableName, submissionKey, tableName, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, submissionKey, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName);
                        // Returns the count selected before COMMIT.
                        ret = TrsGenericConnectCommand($"Archive Submission Bookmarks objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }
                    else
                    {
                        // Session-local temporary table for this connection.
                        var tableName = "#ArchivedBookmarks";
                        // The DISTINCT runs before OUTPUT, so each archived bookmark gets exactly
                        // one key row. The submission key fills {3} and {9}, the username {6} and
                        // {10}, and the timestamp {7} and {11}; the other 12 indexes are the table
                        // name, giving 18 arguments. THROW ends the batch before the final DROP,
                        // which is why the script starts with DROP TABLE IF EXISTS.
                        sqlScript = string.Format($@"
						    DROP TABLE IF EXISTS {{0}};
							CREATE TABLE {{1}}
							(
								BOOKMARK_KEY bigint,
								DOCUMENT_KEY bigint
							);
                            DECLARE @ArchivedCount INT = 0;
							BEGIN TRY
								BEGIN TRANSACTION;

								-- Move records from LM_BOOKMARK to LM_BOOKMARKARCHIVE and capture the keys
								INSERT INTO LM_BOOKMARKARCHIVE 
								(BOOKMARK_KEY, DOCUMENT_KEY, TITLE, COLOR, STYLE, 
								 MAGNIFICATION, NAMEDDEST, OPENINWINDOW, PAGEJUSTIFICATION,
								 ACTION_TYPE, DESTDOC_KEY, DESTDOCNAME, DEST_PG, ZOOM,
								 DESTRECT_L, DESTRECT_R, DESTRECT_T, DESTRECT_B,
								 ISOPEN, INDENT, SORTORDER, PARENTKEY, DELETED)
								OUTPUT INSERTED.BOOKMARK_KEY, INSERTED.DOCUMENT_KEY INTO {{2}}
								SELECT DISTINCT
									B.BOOKMARK_KEY, B.DOCUMENT_KEY, B.TITLE, B.COLOR, B.STYLE,
									B.MAGNIFICATION, B.NAMEDDEST, B.OPENINWINDOW, B.PAGEJUSTIFICATION,
									B.ACTION_TYPE, B.DESTDOC_KEY, B.DESTDOCNAME, B.DEST_PG, B.ZOOM,
									B.DESTRECT_L, B.DESTRECT_R, B.DESTRECT_T, B.DESTRECT_B,
									B.ISOPEN, B.INDENT, B.SORTORDER, B.PARENTKEY, B.DELETED
								FROM 
									LM_BOOKMARK B
								INNER JOIN LM_LEAFRELATION LR on LR.LinkKey = B.BOOKMARK_KEY and LR.Type = 2
                                INNER JOIN ECTD_LEAFNODE LN ON LN.LeafNodeKey = LR.SourceLeafKey
								WHERE LN.SubmissionKey = {{3}};

								-- Move associated records from LM_BOOKMARKATTRIBUTE to LM_BOOKMARKATTRIBUTEARCHIVE
								INSERT INTO LM_BOOKMARKATTRIBUTEARCHIVE 
								(ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY, 
								 KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE)
								SELECT 
									ATTRIBUTE_KEY, BOOKMARK_KEY, AUTHOR, OWNER, APPCATEGORY, 
									KEYWORD, STATUS, SHARED, ISRECONCILED, ISMIGRATE
								FROM 
									LM_BOOKMARKATTRIBUTE
								WHERE 
									BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {{4}});

								-- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
								INSERT INTO LM_LEAFRELATIONARCHIVE 
								(LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
								SELECT 
									LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
								FROM 
									LM_LEAFRELATION
								WHERE 
									LinkKey IN (SELECT BOOKMARK_KEY FROM {{5}})
									AND Type = 2; -- Bookmark

								-- Insert records into LM_HYPERLINK_AUDITTRAIL for each moved bookmark
								INSERT INTO LM_HYPERLINK_AUDITTRAIL 
								(HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
								 CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
								SELECT 
									BOOKMARK_KEY, DOCUMENT_KEY, '{{6}}', 1012, '{{7}}', 
									-1, 'Archive', 2, 'Administration'
								FROM {{8}};

								-- Insert records into ectd_submissionhistory for action
								INSERT INTO ectd_submissionhistory (
									submissionkey, actioncode, username, actiondate, 
									reasonforchange, stringresourceid, 
									param0, param1, param2, param3, param4, param5) 
								VALUES (
									{{9}},
									1012, -- VCM_ARCHIVE
									'{{10}}',
									'{{11}}',  
									NULL,  
									'AuditTrail.Submission.BookmarksArchived.1',
									(SELECT COUNT(*) FROM {{12}}),  -- The value for param0
									NULL, NULL, NULL, NULL, NULL
								);

								-- Delete the moved records from LM_BOOKMARKATTRIBUTE
								DELETE FROM LM_BOOKMARKATTRIBUTE
								WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {{13}});

								-- Delete the moved records from LM_LEAFRELATION
								DELETE FROM LM_LEAFRELATION
								WHERE LinkKey IN (SELECT BOOKMARK_KEY FROM {{14}})
								AND Type = 2;

								-- Delete the moved records from LM_BOOKMARK
								DELETE FROM LM_BOOKMARK
								WHERE BOOKMARK_KEY IN (SELECT BOOKMARK_KEY FROM {{15}});

								-- Count the number of moved bookmarks
								SELECT @ArchivedCount = COUNT(*) FROM {{16}};

								COMMIT TRANSACTION;

								SELECT @ArchivedCount AS ArchivedCount; -- Return the count of archived bookmarks
							END TRY
							BEGIN CATCH
								ROLLBACK TRANSACTION;
								THROW;
							END CATCH;

							DROP TABLE IF EXISTS {{17}};
						", tableName, tableName, tableName, submissionKey, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, submissionKey, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName, tableName);
                        // Only SELECT @ArchivedCount after COMMIT returns a row.
                        ret = TrsGenericConnectCommand($"Archive Submission Bookmarks objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    // A count of 4 arrives as "4" and parses to 4; a null result throws into the
                    // catch below.
                    return long.Parse(ret.ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error($"ArchiveSubmissionBookmarks threw exception: ", ex);
                    var error = new CustomErrorDetail($"ArchiveSubmissionBookmarks threw exception", ex.Message);
                    // Callers see only the message text.
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Archives every annotation tied to the submission through a Type 3 leaf relation on one
        /// of its leaf nodes, regardless of Deleted. It writes audit rows with CONTENTTYPE 3 and
        /// one history row with the count, then returns the count.
        /// </summary>
        [Obsolete]
        public long ArchiveSubmissionAnnotations(string username, long submissionKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside ArchiveSubmissionAnnotations");
            using (LogTimerFactory.DatabaseRunTimer(Log, "ArchiveSubmissionAnnotations"))
            {
                try
                {
                    // Escaped once for the audit and history literals.
                    username = EscapeSqlLiteral(username);
                    var dbProvider = GetDbProvider();
                    // Host local time, shared by every row this run writes.
                    var currentDate = DateTime.Now;
                    string sqlScript;
                    // PostgreSQL uses this name as-is. Oracle replaces it, and SQL Server prefixes
                    // it to give #ArchivedAnnotations.
                    var tableName = "ArchivedAnnotations";
                    object ret = null;
                    if (dbProvider == DbProvider.ORACLE)
                    {
                        // Must already exist with annotation_key, document_key and identify
                        // columns, because the block writes to it without creating it.
                        tableName = "Tmp_ArchiveAnnotations";
                        // Every statement that reads or deletes from the key table filters on this
                        // tag.
                        var identifier = Guid.NewGuid().ToString();
                        // 14:05:09 becomes 02:05:09 PM to fit HH12 and AM; the month and marker
                        // text come from the invariant culture.
                        var date = "TO_DATE('" + currentDate.ToString("dd-MMM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH12:MI:SS AM')";
                        // The DISTINCT runs only over the (ANNOTATION_KEY, DOCUMENT_KEY) pair
                        // inside the IN subquery. The outer select then reads each matching
                        // annotation row once, so ANNOTATION_DATA is never part of a DISTINCT
                        // comparison, even when an annotation has several Type 3 leaf relations in
                        // the submission. Step 2 captures the keys with a separate DISTINCT join,
                        // so the two sets agree only while the underlying rows do not change
                        // between the statements. There is no Deleted filter; every annotation
                        // linked to the submission is moved.
                        var sql = $@"
                        BEGIN
                            -- 1) Move from LM_HYPERLINK to LM_HYPERLINKARCHIVE and capture keys
                            MERGE INTO LM_ANNOTATIONARCHIVE a
                            USING (
                                SELECT A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ANNOTATION_DATA, A.ISMIGRATE, A.DELETED
                                FROM LM_ANNOTATION A
                                where (A.ANNOTATION_KEY, A.DOCUMENT_KEY) IN (
                                    SELECT DISTINCT A2.ANNOTATION_KEY, A2.DOCUMENT_KEY
                                    FROM LM_ANNOTATION A2
                                    INNER JOIN LM_LEAFRELATION LR on LR.LinkKey = A2.ANNOTATION_KEY and LR.Type = 3
                                    INNER JOIN ECTD_LEAFNODE LN2 ON LN2.LeafNodeKey = LR.SourceLeafKey
                                    WHERE LN2.SubmissionKey = {submissionKey}
                                    )
                            ) source
                            ON (1=0) -- Always insert
                            WHEN NOT MATCHED THEN
                                INSERT (ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED)
                                VALUES (source.ANNOTATION_KEY, source.DOCUMENT_KEY, source.AUTHOR, source.OWNER, 
                                        source.ANNOTATION_DATA, source.ISMIGRATE, source.DELETED);

                            -- 2) Capture moved keys into the temporary table
                            INSERT INTO {tableName} (annotation_key, document_key, identify)
                            SELECT DISTINCT ANNOTATION_KEY, DOCUMENT_KEY, '{identifier}' 
                            FROM LM_ANNOTATION
                            INNER JOIN LM_LEAFRELATION LR ON LR.LinkKey = ANNOTATION_KEY AND LR.Type = 3
                            INNER JOIN ECTD_LEAFNODE LN ON LN.LeafNodeKey = LR.SourceLeafKey
                            WHERE SubmissionKey = {submissionKey};

                            -- 3) Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
                            INSERT INTO LM_LEAFRELATIONARCHIVE (
                                LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                            )
                            SELECT LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                            FROM LM_LEAFRELATION
                            WHERE LinkKey IN (SELECT annotation_key FROM {tableName} WHERE identify = '{identifier}')
                                AND Type = 3; -- Annotation

                            -- 4) Insert records into LM_HYPERLINK_AUDITTRAIL
                            INSERT INTO LM_HYPERLINK_AUDITTRAIL (
                                AUDITTRAIL_KEY ,HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
                                CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY
                            )
                            SELECT 
                                hyperlink_audittrail_seq.nextval, 
                                ah.annotation_key, 
                                ah.document_key, 
                                '{username}', 
                                1012,  
                                {date},
                                -1, 'Archive', 3, 'Administration'
                            FROM {tableName} ah WHERE identify = '{identifier}';

                            -- 5) Insert records into ectd_submissionhistory for action
                            INSERT INTO ectd_submissionhistory (
	                                historykey, submissionkey, actioncode, username, actiondate, 
	                                reasonforchange, stringresourceid, 
	                                param0, param1, param2, param3, param4, param5) 
                            VALUES (
                                SUBMISSIONHISTORY_SEQ.NEXTVAL,
                                {submissionKey},
                                1012, -- VCM_ARCHIVE
                                '{username}',
                                {date},  
                                NULL,  
                                'AuditTrail.Submission.AnnotationsArchived.1',
                                (select count(*) from {tableName} WHERE identify = '{identifier}'),  -- The value for param0
                                NULL, NULL, NULL, NULL, NULL
                            );

                            -- 6) Delete the moved records from LM_LEAFRELATION
                            DELETE FROM LM_LEAFRELATION
                            WHERE LinkKey IN (SELECT annotation_key FROM {tableName} WHERE identify = '{identifier}')
                                AND Type = 3;

                            -- 7) Delete the moved records from LM_ANNOTATION
                            DELETE FROM LM_ANNOTATION
                            WHERE annotation_key IN (SELECT annotation_key FROM {tableName} WHERE identify = '{identifier}');
                            COMMIT;
                        END;
                    ";
                        // Execute the insert and delete operation
                        TrsGenericConnectCommand("Archive Deleted Annotations", CommandType.Text, sql, ExecuteScalarQueryDelegate);

                        // Capture the count of archived rows
                        ret = TrsGenericConnectCommand("Get Count Archived Annotations", CommandType.Text, $"SELECT COUNT(*) FROM {tableName} WHERE identify = '{identifier}'", ExecuteScalarQueryDelegate);

                        // Remove this run's rows from the temporary table
                        TrsGenericConnectCommand("Clean up temp table", CommandType.Text, $"Delete from {tableName} where identify='{identifier}'", ExecuteScalarQueryDelegate);
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        // ON COMMIT DELETE ROWS clears the key table at COMMIT, so the count runs
                        // just before it. The submission key fills {2} and {8}, the username {5}
                        // and {9}, and the timestamp {6} and {10}; the other nine indexes from {0}
                        // to {14} are the table name, giving 15 arguments.
                        sqlScript = string.Format($@"
                            BEGIN;
                            DROP TABLE IF EXISTS {{0}};
                            -- Temp table to hold keys of moved hyperlinks
                            -- Use DELETE ROWS so the table survives within the session (dropped at end anyway)
                            CREATE TEMP TABLE {{1}} (
                                annotation_key BIGINT,
                                document_key  BIGINT
                            ) ON COMMIT DELETE ROWS;

                            -- Move records from LM_ANNOTATION to LM_ANNOTATIONArchive and capture the keys
                            WITH moved AS (
                            INSERT INTO LM_ANNOTATIONARCHIVE 
                            (ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED)
                            SELECT DISTINCT
                                ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED
                            FROM LM_ANNOTATION
                            INNER JOIN LM_LEAFRELATION LR ON LR.LinkKey = ANNOTATION_KEY AND LR.Type = 3
                            INNER JOIN ECTD_LEAFNODE LN ON LN.LeafNodeKey = LR.SourceLeafKey
                            WHERE SubmissionKey = {{2}}
                            RETURNING ANNOTATION_KEY, DOCUMENT_KEY
                            )
                            INSERT INTO {{3}} (annotation_key, document_key)
                            SELECT annotation_key, document_key
                            FROM moved;

                            -- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
                            INSERT INTO LM_LEAFRELATIONARCHIVE 
                            (LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
                            SELECT LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
                            FROM LM_LEAFRELATION
                            WHERE LinkKey IN (SELECT annotation_key FROM {{4}})
                              AND Type = 3; -- Annotation

                            -- Insert records into LM_HYPERLINK_AUDITTRAIL
                            INSERT INTO LM_HYPERLINK_AUDITTRAIL 
                            (HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
                            SELECT annotation_key, document_key, '{{5}}', 1012, '{{6}}', -1, 'Archive', 3, 'Administration'
                            FROM {{7}};

                            -- Insert records into ectd_submissionhistory for action
                            INSERT INTO ectd_submissionhistory (
	                            submissionkey, actioncode, username, actiondate, 
	                            reasonforchange, stringresourceid, 
	                            param0, param1, param2, param3, param4, param5) 
                            VALUES (
                                {{8}},
                                1012, -- VCM_ARCHIVE
                                '{{9}}',
                                '{{10}}',  
                                NULL,  
                                'AuditTrail.Submission.AnnotationsArchived.1',
                                (select count(*) from {{11}}),  -- The value for param0
                                NULL, NULL, NULL, NULL, NULL
                            );

                            -- Delete the moved records from LM_LEAFRELATION
                            DELETE FROM LM_LEAFRELATION
                            WHERE LinkKey IN (SELECT annotation_key FROM {{12}})
                              AND Type = 3;

                            -- Delete the moved records from LM_ANNOTATION
                            DELETE FROM LM_ANNOTATION
                            WHERE annotation_key IN (SELECT annotation_key FROM {{13}});

                            -- Count the number of moved annotations
                            SELECT COUNT(*) FROM {{14}};
                            COMMIT;
                            ", tableName, tableName, submissionKey, tableName, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, submissionKey, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName);
                        // Returns the count selected before COMMIT.
                        ret = TrsGenericConnectCommand($"Archive Submission Annotation objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }
                    else
                    {
                        // Interpolation adds the # prefix, making the table session-local.
                        tableName = $"#{tableName}";
                        // The DISTINCT runs before OUTPUT, so each archived annotation gets one
                        // key row. The submission key fills {3} and {8}, the username {5} and {9},
                        // and the timestamp {6} and {10}; the other eleven indexes are the table
                        // name, giving 16 arguments. The history row's param0 counts the key table
                        // inside the transaction.
                        sqlScript = string.Format($@"
                            DROP TABLE IF EXISTS {{0}};
							CREATE TABLE {{1}}
							(
								ANNOTATION_KEY bigint,
								DOCUMENT_KEY bigint
							);
		                    DECLARE @ArchivedCount INT = 0
							BEGIN TRY
								BEGIN TRANSACTION;

								-- Move records from LM_ANNOTATION to LM_ANNOTATIONARCHIVE and capture the keys
								INSERT INTO LM_ANNOTATIONARCHIVE 
								(ANNOTATION_KEY, DOCUMENT_KEY, AUTHOR, OWNER, ANNOTATION_DATA, ISMIGRATE, DELETED)
								OUTPUT INSERTED.ANNOTATION_KEY, INSERTED.DOCUMENT_KEY INTO {{2}}
								SELECT DISTINCT
									A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ANNOTATION_DATA, A.ISMIGRATE, A.DELETED
								FROM 
									LM_ANNOTATION A
                                INNER JOIN LM_LEAFRELATION LR on LR.LinkKey = A.ANNOTATION_KEY and LR.Type = 3
								INNER JOIN ECTD_LEAFNODE LN ON LN.LeafNodeKey = LR.SourceLeafKey
								WHERE LN.SubmissionKey = {{3}};

								-- Move associated records from LM_LEAFRELATION to LM_LEAFRELATIONARCHIVE
								INSERT INTO LM_LEAFRELATIONARCHIVE 
								(LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey)
								SELECT 
									LeafRelationKey, ProductKey, Type, LinkKey, SourceLeafKey, TargetLeafKey
								FROM 
									LM_LEAFRELATION
								WHERE 
									LinkKey IN (SELECT ANNOTATION_KEY FROM {{4}})
									AND Type = 3; -- Annotation

								-- Insert records into LM_HYPERLINK_AUDITTRAIL for each moved annotation
								INSERT INTO LM_HYPERLINK_AUDITTRAIL 
								(HYPERLINK_KEY, DOCUMENT_KEY, USER_ID, ACTION, ACTIONDATETIME, 
								 CHANGED_ITEM, DESCRIPTION, CONTENTTYPE, APPCATEGORY)
								SELECT 
									ANNOTATION_KEY, DOCUMENT_KEY, '{{5}}', 1012, '{{6}}', 
									-1, 'Archive', 3, 'Administration'
								FROM {{7}};

								-- Insert records into ectd_submissionhistory for action
								INSERT INTO ectd_submissionhistory (
									submissionkey, actioncode, username, actiondate, 
									reasonforchange, stringresourceid, 
									param0, param1, param2, param3, param4, param5) 
								VALUES (
									{{8}},
									1012, -- VCM_ARCHIVE
									'{{9}}',
									'{{10}}',  
									NULL,  
									'AuditTrail.Submission.AnnotationsArchived.1',
									(SELECT COUNT(*) FROM {{11}}),  -- The value for param0
									NULL, NULL, NULL, NULL, NULL
								);

								-- Delete the moved records from LM_LEAFRELATION
								DELETE FROM LM_LEAFRELATION
								WHERE LinkKey IN (SELECT ANNOTATION_KEY FROM {{12}})
								AND Type = 3;

								-- Delete the moved records from LM_ANNOTATION
								DELETE FROM LM_ANNOTATION
								WHERE ANNOTATION_KEY IN (SELECT ANNOTATION_KEY FROM {{13}});

								-- Count the number of moved annotations
								SELECT @ArchivedCount = COUNT(*) FROM {{14}};

								COMMIT TRANSACTION;

								SELECT @ArchivedCount AS ArchivedCount; -- Return the count of archived annotations
							END TRY
							BEGIN CATCH
								ROLLBACK TRANSACTION;
								THROW;
							END CATCH;

							DROP TABLE IF EXISTS {{15}};
						", tableName, tableName, tableName, submissionKey, tableName, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, submissionKey, username, currentDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), tableName, tableName, tableName, tableName, tableName);
                        // Only SELECT @ArchivedCount after COMMIT returns a row.
                        ret = TrsGenericConnectCommand($"Archive Submission Annotation objects", CommandType.Text, sqlScript, ExecuteScalarQueryDelegate);
                    }

                    // The scalar is parsed from its string form; a null result throws into the
                    // catch below.
                    return long.Parse(ret.ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error($"ArchiveSubmissionAnnotations threw exception: ", ex);
                    var error = new CustomErrorDetail($"ArchiveSubmissionAnnotations threw exception", ex.Message);
                    // Only the message text reaches callers; the exception object is in the log.
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// There is no publication archive script: publications keep their hyperlinks, bookmarks
        /// and annotations, and these calls are refused.
        /// </summary>
        [Obsolete]
        public long ArchivePublicationHyperlinks(string username, long publicationKey)
        {
            throw new NotSupportedException("ArchivePublicationHyperlinks");
        }

        [Obsolete]
        public long ArchivePublicationBookmarks(string username, long publicationKey)
        {
            throw new NotSupportedException("ArchivePublicationBookmarks");
        }

        [Obsolete]
        public long ArchivePublicationAnnotations(string username, long publicationKey)
        {
            throw new NotSupportedException("ArchivePublicationAnnotations");
        }
    }
}
