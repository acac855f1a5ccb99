-- The viewer's saved advanced searches (AdvancedSearchDBAccess): a search of a user (every user's when
-- ispublic = 1), its criteria, the users who keep it as a favorite, and the procedures that write them
-- (an insert returns its new id, an update or delete the number of rows it changed).
CREATE TABLE IF NOT EXISTS vwr_advancedsearch (
    id                       bigserial PRIMARY KEY,
    userkey                  bigint NOT NULL,
    searchname               varchar NOT NULL,
    ispublic                 integer NOT NULL DEFAULT 0,
    createddate              timestamp
);

CREATE TABLE IF NOT EXISTS vwr_advancedsearchcriteria (
    id                       bigserial PRIMARY KEY,
    searchkey                bigint NOT NULL,
    objecttype               smallint NOT NULL,
    attributename            varchar,
    filter                   smallint NOT NULL,
    attributevalue           varchar,
    searchoperator           varchar NOT NULL
);
CREATE INDEX IF NOT EXISTS ix_vwr_advancedsearchcriteria_search ON vwr_advancedsearchcriteria (searchkey);

CREATE TABLE IF NOT EXISTS vwr_favorite_advancedsearch (
    favoritekey              bigserial PRIMARY KEY,
    userkey                  bigint NOT NULL,
    advancedsearchkey        bigint NOT NULL
);

CREATE OR REPLACE FUNCTION spvwrinsertsearch(p_userkey bigint, p_searchname varchar, p_ispublic integer,
    p_createddate timestamp, OUT id bigint) AS $$
    INSERT INTO vwr_advancedsearch (userkey, searchname, ispublic, createddate)
    VALUES (p_userkey, p_searchname, p_ispublic, p_createddate)
    RETURNING id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvwrupdatesearch(p_id bigint, p_searchname varchar, p_ispublic integer)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE vwr_advancedsearch SET searchname = p_searchname, ispublic = p_ispublic WHERE id = p_id
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

-- A search goes with its criteria.
CREATE OR REPLACE FUNCTION spvwrdeletesearch(p_id bigint)
RETURNS integer AS $$
    WITH criteria AS (
        DELETE FROM vwr_advancedsearchcriteria WHERE searchkey = p_id),
    changed AS (
        DELETE FROM vwr_advancedsearch WHERE id = p_id
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvwrinsertsearchcriteria(p_searchkey bigint, p_objecttype smallint, p_attributename varchar,
    p_filter smallint, p_attributevalue varchar, p_searchoperator varchar, OUT id bigint) AS $$
    INSERT INTO vwr_advancedsearchcriteria (searchkey, objecttype, attributename, filter, attributevalue, searchoperator)
    VALUES (p_searchkey, p_objecttype, p_attributename, p_filter, p_attributevalue, p_searchoperator)
    RETURNING id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvwrupdatesearchcriteria(p_id bigint, p_objecttype smallint, p_attributename varchar,
    p_filter smallint, p_attributevalue varchar, p_searchoperator varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE vwr_advancedsearchcriteria SET objecttype = p_objecttype, attributename = p_attributename, filter = p_filter,
            attributevalue = p_attributevalue, searchoperator = p_searchoperator
        WHERE id = p_id
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvwrdeletesearchcriteria(p_id bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM vwr_advancedsearchcriteria WHERE id = p_id
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

-- The dossiers a user keeps as favorites (the dossier lists and searches mark them); a favorite of a
-- view has its view's key.
CREATE TABLE IF NOT EXISTS vwr_favoritedossier (
    favoritekey              bigserial PRIMARY KEY,
    userkey                  bigint NOT NULL,
    dossierkey               bigint NOT NULL,
    tmfviewkey               bigint
);
CREATE INDEX IF NOT EXISTS ix_vwr_favoritedossier_user ON vwr_favoritedossier (userkey);

-- The dossier a remote file manager path ('/' between names) lies in: the dossier of an undeleted
-- repository whose folder (the repository's path and the dossier's relative path) begins the path.
CREATE OR REPLACE FUNCTION fnvwrgetdossierbyrfmpath(p_documentpath varchar)
RETURNS SETOF vwr_archivedossier AS $$
    SELECT d.* FROM vwr_archivedossier d
    JOIN vwr_archiverepository r ON r.repositorykey = d.repositorykey AND r.isdeleted = 0
    WHERE starts_with(lower(rtrim(p_documentpath, '/') || '/'),
          lower(replace(rtrim(r.archivepath, '\/') || coalesce('/' || nullif(trim(d.relativepath, '\/'), ''), ''), '\', '/') || '/'))
    ORDER BY length(d.relativepath) DESC
    LIMIT 1;
$$ LANGUAGE sql;

-- The validations run on a dossier's submissions (the dossier lists count them, a submission shows
-- the status of its latest).
CREATE TABLE IF NOT EXISTS vwr_indx_validatesubmission (
    id                       bigserial PRIMARY KEY,
    dossierkey               bigint,
    submissionkey            bigint,
    validationkey            bigint,
    userkey                  bigint,
    isexportreport           integer NOT NULL DEFAULT 0,
    validationdate           timestamp,
    validationstatus         varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_indx_validatesubmission_submission ON vwr_indx_validatesubmission (submissionkey);

-- The review tasks on the submissions of a dossier (task management) and the module reviewers each
-- one is assigned to.
CREATE TABLE IF NOT EXISTS vwr_task (
    taskid                   bigserial PRIMARY KEY,
    dossierkey               bigint,
    submissionnumber         varchar,
    title                    varchar,
    description              text,
    duedate                  timestamp,
    createddate              timestamp,
    modifieddate             timestamp,
    creator                  bigint,
    leader                   bigint,
    delegator                bigint,
    priority                 integer,
    category                 integer,
    status                   varchar,
    rfilinkid                bigint,
    escalator                bigint,
    autoassign               boolean NOT NULL DEFAULT false
);
CREATE INDEX IF NOT EXISTS ix_vwr_task_dossier ON vwr_task (dossierkey, submissionnumber);

CREATE TABLE IF NOT EXISTS vwr_taskassignment (
    assignmentid             bigserial PRIMARY KEY,
    taskid                   bigint NOT NULL,
    description              text,
    duedate                  timestamp,
    createddate              timestamp,
    assignmodule             varchar,
    assignto                 bigint,
    attachmentid             bigint,
    priority                 integer,
    status                   varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_taskassignment_task ON vwr_taskassignment (taskid);

-- The files attached to a task or to one of its module assignments.
CREATE TABLE IF NOT EXISTS vwr_taskattachment (
    attachmentid             bigserial PRIMARY KEY,
    taskid                   bigint,
    assignmentid             bigint,
    filename                 varchar,
    filecontent              bytea,
    fileextension            varchar,
    filesize                 bigint,
    createdby                varchar,
    createddate              timestamp
);
CREATE INDEX IF NOT EXISTS ix_vwr_taskattachment_task ON vwr_taskattachment (taskid);

-- The submission list of a dossier: each submission with each of its tasks (a submission without a
-- task once, with no task), the names of the task's creator, leader and module reviewers (';' between
-- names, ',' between their keys), the submission's latest validation and its review status. A key or
-- number that is not set is -1.
CREATE OR REPLACE FUNCTION fnvwrgettasksubmissionbydossier(p_dossierkey bigint)
RETURNS TABLE (taskid bigint, dossierkey bigint, submissionnumber varchar, title varchar, description text,
               duedate timestamp, createddate timestamp, modifieddate timestamp, creator bigint, creatorname varchar,
               leader bigint, leadername varchar, delegator bigint, priority integer, status varchar,
               validationstatus varchar, validationkey bigint, rfilinkid bigint, escalator bigint, autoassign boolean,
               modulereviewers varchar, modulereviewerids varchar, isdelete integer, dossiertype_sb varchar,
               dossiertype_ad varchar, workflowstatus integer, workflowstatuskey bigint) AS $$
    SELECT coalesce(t.taskid, -1), s.dossierkey, s.sequencenumber, t.title, t.description,
           t.duedate, t.createddate, t.modifieddate, coalesce(t.creator, -1), uc.username,
           coalesce(t.leader, -1), ul.username, coalesce(t.delegator, -1), coalesce(t.priority, -1), t.status,
           v.validationstatus, coalesce(v.validationkey, -1), coalesce(t.rfilinkid, -1), coalesce(t.escalator, -1),
           coalesce(t.autoassign, false),
           (SELECT string_agg(u.username, ';' ORDER BY a.assignmentid) FROM vwr_taskassignment a
            JOIN velvovo_usergroup u ON u.userkey = a.assignto WHERE a.taskid = t.taskid)::varchar,
           (SELECT string_agg(a.assignto::varchar, ',' ORDER BY a.assignmentid) FROM vwr_taskassignment a
            WHERE a.taskid = t.taskid AND a.assignto IS NOT NULL)::varchar,
           coalesce(s.inactive, 0), s.dossiertype, d.dossiertype, coalesce(w.status, -1), coalesce(w.id, -1)
    FROM vwr_indx_submission s
    JOIN vwr_archivedossier d ON d.dossierkey = s.dossierkey
    LEFT JOIN vwr_task t ON t.dossierkey = s.dossierkey AND t.submissionnumber = s.sequencenumber
    LEFT JOIN velvovo_usergroup uc ON uc.userkey = t.creator
    LEFT JOIN velvovo_usergroup ul ON ul.userkey = t.leader
    LEFT JOIN LATERAL (SELECT x.validationkey, x.validationstatus FROM vwr_indx_validatesubmission x
                       WHERE x.submissionkey = s.submissionkey ORDER BY x.validationdate DESC NULLS LAST LIMIT 1) v ON true
    LEFT JOIN LATERAL (SELECT x.id, x.status FROM vwr_indx_workflow_status x
                       WHERE x.dossierkey = s.dossierkey AND x.type = 1 AND x.reviewsequence = s.sequencenumber
                         AND x.sectionpath IS NULL ORDER BY x.id DESC LIMIT 1) w ON true
    WHERE s.dossierkey = p_dossierkey
    ORDER BY s.sequencenumber, t.taskid;
$$ LANGUAGE sql;

-- The agent's removal of a submission whose folder is gone closes the tasks still open on it (not
-- Completed nor Closed) and gives their ids. vwr_task keeps no updater, so p_updatedby is not kept.
CREATE OR REPLACE FUNCTION fnvwr_close_open_tasks_by_submission(p_dossierkey bigint, p_sequencenumber varchar, p_updatedby varchar)
RETURNS TABLE (taskid bigint) AS $$
    UPDATE vwr_task t SET status = 'Closed', modifieddate = now()
    WHERE t.dossierkey = p_dossierkey AND t.submissionnumber = p_sequencenumber
      AND lower(coalesce(t.status, '')) NOT IN ('completed', 'closed')
    RETURNING t.taskid;
$$ LANGUAGE sql;

-- The task notices queued for their recipients (status 0 pending, 1 processing, 2 sent, 3 failed,
-- 4 canceled), one per dedup key (event, task and recipient).
CREATE TABLE IF NOT EXISTS ts_task_notification_queue (
    queue_id                 bigserial PRIMARY KEY,
    event_type               varchar,
    notification_type        varchar,
    task_id                  bigint,
    assignment_id            bigint,
    recipient_user_id        bigint,
    recipient_username       varchar,
    message                  text,
    execute_at               timestamp,
    status                   smallint NOT NULL DEFAULT 0,
    attempt_count            integer NOT NULL DEFAULT 0,
    last_error               text,
    locked_by                varchar,
    locked_at                timestamp,
    sent_at                  timestamp,
    dedup_key                varchar NOT NULL UNIQUE,
    created_date             timestamp,
    created_by               varchar,
    updated_date             timestamp,
    updated_by               varchar
);

-- Queues a notice pending, or renews the notice of the same dedup key (its status and creation
-- stay); gives its queue_id.
CREATE OR REPLACE FUNCTION fnvwr_upsert_task_notification_queue(p_event_type varchar, p_notification_type varchar,
    p_task_id bigint, p_assignment_id bigint, p_recipient_user_id bigint, p_recipient_username varchar, p_message text,
    p_execute_at timestamp, p_attempt_count integer, p_dedup_key varchar, p_created_date timestamp, p_created_by varchar,
    p_updated_date timestamp, p_updated_by varchar)
RETURNS bigint AS $$
    INSERT INTO ts_task_notification_queue (event_type, notification_type, task_id, assignment_id, recipient_user_id,
        recipient_username, message, execute_at, attempt_count, dedup_key, created_date, created_by, updated_date, updated_by)
    VALUES (p_event_type, p_notification_type, p_task_id, p_assignment_id, p_recipient_user_id, p_recipient_username,
        p_message, p_execute_at, p_attempt_count, p_dedup_key, p_created_date, p_created_by, p_updated_date, p_updated_by)
    ON CONFLICT (dedup_key) DO UPDATE SET event_type = excluded.event_type, notification_type = excluded.notification_type,
        task_id = excluded.task_id, assignment_id = excluded.assignment_id, recipient_user_id = excluded.recipient_user_id,
        recipient_username = excluded.recipient_username, message = excluded.message, execute_at = excluded.execute_at,
        updated_date = excluded.updated_date, updated_by = excluded.updated_by
    RETURNING queue_id;
$$ LANGUAGE sql;

-- The dossier a document path ('/' between names; a PDF link opened in the viewer) lies in: by the same
-- rule as a remote file manager path.
CREATE OR REPLACE FUNCTION fnvwrgetdossierbydocpath(p_documentpath varchar)
RETURNS SETOF vwr_archivedossier AS $$
    SELECT * FROM fnvwrgetdossierbyrfmpath(p_documentpath);
$$ LANGUAGE sql;
