-- The audit trail views the report queries read: each history table's rows with the subject type
-- numbers of Common.AuditTrail.Interface.Enums.SubjectType and the names the reports show.

-- Application (1) and submission (2) actions.
CREATE OR REPLACE VIEW ectd_v_audittrail AS
    SELECT h.historykey, h.applicationkey AS subjectkey, 1::bigint AS subjecttype, h.actioncode, h.username,
        h.actiondate, h.reasonforchange, h.stringresourceid, h.param0, h.param1, h.param2, h.param3, h.param4,
        h.param5, 'N/A'::varchar AS sequencenumber, a.applicationname
    FROM ectd_applicationhistory h JOIN ectd_application a ON a.applicationkey = h.applicationkey
    UNION ALL
    SELECT h.historykey, h.submissionkey, 2, h.actioncode, h.username, h.actiondate, h.reasonforchange,
        h.stringresourceid, h.param0, h.param1, h.param2, h.param3, h.param4, h.param5,
        CAST(s.sequencenumber AS varchar), a.applicationname
    FROM ectd_submissionhistory h JOIN ectd_submission s ON s.submissionkey = h.submissionkey
        JOIN ectd_application a ON a.applicationkey = s.applicationkey;

-- Folder (3) and leaf (4) actions, with the node's path.
CREATE OR REPLACE VIEW ectd_v_appnodehistory AS
    SELECT h.historykey, h.foldernodekey AS subjectkey, 3::bigint AS subjecttype, h.actioncode, h.username,
        h.actiondate, h.reasonforchange, h.stringresourceid, h.param0, h.param1, h.param2, h.param3, h.param4,
        h.param5, CAST(s.sequencenumber AS varchar) AS sequencenumber, a.applicationname, f.url AS xlinkhref
    FROM ectd_foldernodehistory h JOIN ectd_foldernode f ON f.foldernodekey = h.foldernodekey
        JOIN ectd_submission s ON s.submissionkey = f.submissionkey
        JOIN ectd_application a ON a.applicationkey = s.applicationkey
    UNION ALL
    SELECT h.historykey, h.leafnodekey, 4, h.actioncode, h.username, h.actiondate, h.reasonforchange,
        h.stringresourceid, h.param0, h.param1, h.param2, h.param3, h.param4, h.param5,
        CAST(s.sequencenumber AS varchar), a.applicationname, l.xlinkhref
    FROM ectd_leafnodehistory h JOIN ectd_leafnode l ON l.leafnodekey = h.leafnodekey
        JOIN ectd_submission s ON s.submissionkey = l.submissionkey
        JOIN ectd_application a ON a.applicationkey = s.applicationkey;

-- Publication (8) and tree node (10) actions; a node's history row holds its names itself.
CREATE OR REPLACE VIEW ipub_v_audittrail AS
    SELECT h.historykey, h.publicationkey AS subjectkey, 8::bigint AS subjecttype, h.actioncode, h.username,
        h.actiondate, h.reasonforchange, h.stringresourceid, h.param0, h.param1, h.param2, h.param3, h.param4,
        h.param5, p.publicationname, NULL::varchar AS volumename
    FROM ipub_publicationhistory h JOIN ipub_publication p ON p.publicationkey = h.publicationkey
    UNION ALL
    SELECT h.historykey, h.treenodekey, 10, h.actioncode, h.username, h.actiondate, h.reasonforchange,
        h.stringresourceid, h.param0, h.param1, h.param2, h.param3, h.param4, h.param5, h.publicationname,
        h.volumename
    FROM ipub_nodehistory h;
