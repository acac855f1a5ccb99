-- The users editing an eCTD submission (SubmissionActivityDBAccess): one row a user and submission,
-- with the time of the user's last sign of activity; rows older than the business's window are deleted.
CREATE TABLE IF NOT EXISTS ectd_submissionactivity (
    submissionkey            bigint NOT NULL,
    username                 varchar NOT NULL,
    lastactivitydate         timestamp,
    PRIMARY KEY (submissionkey, username)
);

-- The viewer's review comments on the documents of a dossier (Viewer.Dossier DossierDBAccess).
CREATE TABLE IF NOT EXISTS vwr_ectd_comment (
    commentkey               bigserial PRIMARY KEY,
    dossierkey               bigint,
    leafid                   varchar,
    sectionpath              varchar,
    sequencenumber           varchar,
    subject                  varchar,
    note                     varchar,
    attachedfile             varchar,
    commentstatus            integer,
    commenttype              integer,
    userkey                  bigint,
    assigneduserkey          bigint,
    parentkey                bigint,
    accesstype               integer,
    isdeleted                integer DEFAULT 0,
    creationdate             timestamp,
    updateddate              timestamp
);

-- The viewer's My Review widget (MyReviewDbAccess.GetWidgetMyReview): the open comments assigned to
-- the user or to a group of the user, newest first, with the dossier they are on.
CREATE OR REPLACE FUNCTION fnvwrgetmyreviewwidgetdata(p_userid bigint)
RETURNS TABLE (commentkey bigint, subject varchar, documment varchar, assigneduserkey bigint, commentstatus integer,
               dossierkey bigint, dossiername varchar, archivetype varchar, sequencenumber varchar, creationdate timestamp) AS $$
    SELECT c.commentkey, c.subject,
           (coalesce(c.sectionpath, '') || ' (' || coalesce(d.dossiername, '') || '/' || coalesce(c.sequencenumber, '') || ')')::varchar,
           c.assigneduserkey, c.commentstatus, c.dossierkey, d.dossiername, r.archivetype, c.sequencenumber, c.creationdate
    FROM vwr_ectd_comment c
    JOIN vwr_archivedossier d ON d.dossierkey = c.dossierkey
    LEFT JOIN vwr_archiverepository r ON r.repositorykey = d.repositorykey
    WHERE (c.assigneduserkey = p_userid
           OR c.assigneduserkey IN (SELECT parentkey FROM velvovo_objecttree WHERE childkey = p_userid AND parenttype = 2 AND childtype = 1))
      AND coalesce(c.isdeleted, 0) <> 1
      AND coalesce(c.commentstatus, -1) NOT IN (SELECT customstatuskey FROM velvovo_customstatus
                                                WHERE lower(statusname) = lower('[Closed]') AND lower(statustype) = lower('Comment Status'))
    ORDER BY c.creationdate DESC NULLS FIRST;
$$ LANGUAGE sql STABLE;

-- Whether a viewer comment holds the custom status as its status or type (CustomStatusDBAccess.IsCustomStatusUsed):
-- 1 if one does, else 0.
CREATE OR REPLACE FUNCTION spvwriscustomstatusused(p_customstatuskey bigint, OUT iscustomstatusused integer)
AS $$
    SELECT CASE WHEN EXISTS (SELECT 1 FROM vwr_ectd_comment WHERE p_customstatuskey IN (commentstatus, commenttype))
                THEN 1 ELSE 0 END;
$$ LANGUAGE sql STABLE;

-- The product the submission locks are granted on (Submission.VerifyPrivilegesToLockSubmission looks it up by name).
INSERT INTO velvovo_products (productname)
SELECT 'REVIEW' WHERE NOT EXISTS (SELECT 1 FROM velvovo_products WHERE lower(productname) = 'review');
