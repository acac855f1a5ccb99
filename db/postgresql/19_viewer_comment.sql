-- The viewer's review comments (CommentViewerBusiness through DossierDBAccess): the history of each
-- comment on a document of an archived dossier, and the insert of such a comment, which returns its key.
CREATE TABLE IF NOT EXISTS vwr_commenthistory (
    historykey               bigserial PRIMARY KEY,
    commentkey               bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_commenthistory_comment ON vwr_commenthistory (commentkey);

CREATE OR REPLACE FUNCTION vwrcommentinsert(
    p_dossierkey bigint, p_leafid varchar, p_sectionpath varchar, p_sequencenumber varchar,
    p_subject varchar, p_note varchar, p_attachedfile varchar, p_commentstatus bigint, p_commenttype bigint,
    p_userkey bigint, p_assigneduserkey bigint, p_parentkey bigint, p_accesstype bigint, p_isdeleted bigint,
    p_creationdate timestamp, p_updateddate timestamp, OUT commentkey bigint) AS $$
    INSERT INTO vwr_ectd_comment (dossierkey, leafid, sectionpath, sequencenumber, subject, note, attachedfile,
                                  commentstatus, commenttype, userkey, assigneduserkey, parentkey, accesstype,
                                  isdeleted, creationdate, updateddate)
    VALUES (p_dossierkey, p_leafid, p_sectionpath, p_sequencenumber, p_subject, p_note, p_attachedfile,
            p_commentstatus, p_commenttype, p_userkey, p_assigneduserkey, p_parentkey, p_accesstype,
            p_isdeleted, p_creationdate, p_updateddate)
    RETURNING commentkey;
$$ LANGUAGE sql;

-- A comment on a document of an in-progress dossier (eCTDXPress integration): its insert, which returns
-- its key, and its update, which returns the number of rows it changed.
CREATE OR REPLACE FUNCTION spvwrcommentinsertinprogress(
    p_leafnodekey bigint, p_submissionkey bigint, p_subject varchar, p_note varchar, p_attachedfile varchar,
    p_commentstatus bigint, p_commenttype bigint, p_userkey bigint, p_assigneduserkey bigint, p_parentkey bigint,
    p_accesstype bigint, p_creationdate timestamp, OUT commentkey bigint) AS $$
    INSERT INTO ectd_comment (leafnodekey, submissionkey, subject, note, attachedfile, commentstatus, commenttype,
                              userkey, assigneduserkey, parentkey, accesstype, creationdate)
    VALUES (p_leafnodekey, p_submissionkey, p_subject, p_note, p_attachedfile, p_commentstatus, p_commenttype,
            p_userkey, p_assigneduserkey, p_parentkey, p_accesstype, p_creationdate)
    RETURNING commentkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spcommentupdate(
    p_commentkey bigint, p_leafnodekey bigint, p_subject varchar, p_note varchar, p_attachedfile varchar,
    p_commentstatus integer, p_commenttype integer, p_userkey bigint, p_assigneduserkey bigint, p_parentkey bigint,
    p_accesstype integer, p_updateddate timestamp)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_comment SET leafnodekey = p_leafnodekey, subject = p_subject, note = p_note, attachedfile = p_attachedfile,
            commentstatus = p_commentstatus, commenttype = p_commenttype, userkey = p_userkey,
            assigneduserkey = p_assigneduserkey, parentkey = p_parentkey, accesstype = p_accesstype, updateddate = p_updateddate
        WHERE commentkey = p_commentkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;
