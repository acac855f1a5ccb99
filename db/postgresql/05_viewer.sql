-- The viewer's own tables that its data access reads and writes: the settings rows (VWR_Config)
-- and the review workflow of a dossier (VWR_INDX_WORKFLOW_STATUS, one row a level, and
-- VWR_INDX_WORKFLOW_HISTORY, one row a change), with the procedure that writes a status.

CREATE TABLE IF NOT EXISTS vwr_config (
    configkey                serial PRIMARY KEY,
    configentry              varchar NOT NULL UNIQUE,
    configvalue              text,
    configtype               integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS vwr_indx_workflow_status (
    id                       bigserial PRIMARY KEY,
    dossierkey               bigint NOT NULL,
    reviewsequence           varchar,
    sectionpath              varchar,
    type                     integer NOT NULL,
    status                   integer NOT NULL,
    manualstatus             varchar,
    sequencestatus           integer,
    modulestatus             integer,
    sectionstatus            integer,
    documentstatus           integer,
    isautotransition         integer NOT NULL DEFAULT 0,
    updatedby                bigint,
    updateddate              timestamp
);
CREATE INDEX IF NOT EXISTS ix_vwr_indx_workflow_status_dossier ON vwr_indx_workflow_status (dossierkey, type);

CREATE TABLE IF NOT EXISTS vwr_indx_workflow_history (
    id                       bigserial PRIMARY KEY,
    workflowstatusid         bigint NOT NULL,
    reviewsequence           varchar,
    status                   integer NOT NULL,
    comment                  varchar,
    userid                   bigint,
    updateddate              timestamp
);
CREATE INDEX IF NOT EXISTS ix_vwr_indx_workflow_history_status ON vwr_indx_workflow_history (workflowstatusid);

-- Writes the status of one level (the dossier: no review sequence and no section path; a
-- sequence: no section path) and records the change in the history. Returns 1.
CREATE OR REPLACE FUNCTION spvwrupsertworkflowstatus(
    p_dossierkey bigint, p_reviewsequence varchar, p_sectionpath varchar, p_type integer,
    p_status integer, p_manualstatus varchar, p_sequencestatus integer, p_modulestatus integer,
    p_sectionstatus integer, p_documentstatus integer, p_isautotransition integer,
    p_userid bigint, p_updateddate timestamp)
RETURNS integer AS $$
DECLARE
    v_id bigint;
BEGIN
    SELECT id INTO v_id FROM vwr_indx_workflow_status
    WHERE dossierkey = p_dossierkey AND type = p_type
      AND reviewsequence IS NOT DISTINCT FROM p_reviewsequence
      AND sectionpath IS NOT DISTINCT FROM p_sectionpath
    ORDER BY id DESC LIMIT 1;

    IF v_id IS NULL THEN
        INSERT INTO vwr_indx_workflow_status (dossierkey, reviewsequence, sectionpath, type, status, manualstatus,
            sequencestatus, modulestatus, sectionstatus, documentstatus, isautotransition, updatedby, updateddate)
        VALUES (p_dossierkey, p_reviewsequence, p_sectionpath, p_type, p_status, p_manualstatus,
            p_sequencestatus, p_modulestatus, p_sectionstatus, p_documentstatus, COALESCE(p_isautotransition, 0), p_userid, p_updateddate)
        RETURNING id INTO v_id;
    ELSE
        UPDATE vwr_indx_workflow_status
        SET status = p_status, manualstatus = p_manualstatus, sequencestatus = p_sequencestatus,
            modulestatus = p_modulestatus, sectionstatus = p_sectionstatus, documentstatus = p_documentstatus,
            isautotransition = COALESCE(p_isautotransition, 0), updatedby = p_userid, updateddate = p_updateddate
        WHERE id = v_id;
    END IF;

    INSERT INTO vwr_indx_workflow_history (workflowstatusid, reviewsequence, status, userid, updateddate)
    VALUES (v_id, p_reviewsequence, p_status, p_userid, p_updateddate);
    RETURN 1;
END;
$$ LANGUAGE plpgsql;

-- The archive repositories (folders in a DMS) the discovery agents search for dossiers; flags are 0/1.
CREATE TABLE IF NOT EXISTS vwr_archiverepository (
    repositorykey            serial PRIMARY KEY,
    archivename              varchar NOT NULL,
    archivetype              varchar,
    archivepath              varchar,
    imageurl                 varchar,
    searchinglevel           integer NOT NULL DEFAULT 1,
    nonhierarchystructure    integer,
    isdeleted                integer NOT NULL DEFAULT 0,
    status                   integer,
    isfortmf                 integer NOT NULL DEFAULT 0,
    autovalidation           integer NOT NULL DEFAULT 0,
    exportxmlreporttype      integer,
    validatefromdate         timestamp,
    issupported              integer NOT NULL DEFAULT 1,
    lastmodifydate           timestamp,
    updatingby               varchar
);

-- The eCTD publishing systems the viewer reads in-progress dossiers from.
CREATE TABLE IF NOT EXISTS vwr_ectd_connection (
    ectdconnectionkey        serial PRIMARY KEY,
    connectionname           varchar NOT NULL,
    datasource               varchar,
    dbtype                   varchar,
    dbuser                   varchar,
    dbpassword               varchar,
    sqlcatalog               varchar,
    ectduser                 varchar,
    ectdpassword             varchar,
    apiaddressurl            varchar,
    status                   integer,
    isdeleted                integer NOT NULL DEFAULT 0,
    updatingby               varchar
);

-- The dossiers the discovery found, in a repository or an eCTD connection.
CREATE TABLE IF NOT EXISTS vwr_archivedossier (
    dossierkey               bigserial PRIMARY KEY,
    dossiername              varchar NOT NULL,
    dossiertype              varchar,
    dossiersubtype           varchar,
    repositorykey            integer,
    ectdconnectionkey        integer,
    region                   varchar,
    product                  varchar,
    relativepath             varchar,
    sequencecount            integer,
    iscontainscorrespondence integer NOT NULL DEFAULT 0,
    ismanualclassify         integer NOT NULL DEFAULT 0,
    inactive                 integer NOT NULL DEFAULT 0,
    lastcachingdate          timestamp,
    lastopeneddate           timestamp,
    modifieddate             timestamp,
    updateddate              timestamp,
    updatingby               varchar,
    validateddate            timestamp,
    validatedby              varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_archivedossier_repository ON vwr_archivedossier (repositorykey);

-- The caching jobs of the agents and the steps each one logged.
CREATE TABLE IF NOT EXISTS vwr_cachingjob (
    id                       bigserial PRIMARY KEY,
    jobid                    bigint,
    startdatetime            timestamp,
    enddatetime              timestamp,
    statusflag               integer NOT NULL,
    jobtype                  integer NOT NULL,
    updatingby               varchar,
    foldername               varchar,
    dossiertype              integer,
    region                   varchar,
    repositorykey            integer,
    isarchivedrepository     boolean NOT NULL DEFAULT false,
    ismanual                 boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS vwr_cachinglog (
    id                       bigserial PRIMARY KEY,
    cachingjobid             bigint NOT NULL,
    startdatetime            timestamp,
    action                   varchar,
    objecttype               varchar,
    objectname               varchar,
    addtionalinfo            varchar,
    status                   integer NOT NULL,
    errormessage             varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_cachinglog_job ON vwr_cachinglog (cachingjobid);

-- The named settings each viewer user keeps (IUserManagementService user preferences).
CREATE TABLE IF NOT EXISTS vwr_userpreference (
    id                       bigserial PRIMARY KEY,
    userkey                  bigint NOT NULL,
    configname               varchar NOT NULL,
    configvalue              text,
    UNIQUE (userkey, configname)
);

-- The cross-dossier document references of a submission's leaves (eCTD 4 reuse of a document of
-- another dossier): one row a source leaf and referenced leaf.
CREATE TABLE IF NOT EXISTS vwr_documentreference (
    id                       bigserial PRIMARY KEY,
    sourceleafid             varchar,
    referenceleafid          varchar,
    sourcesubmissionid       bigint,
    coucode                  varchar,
    referencedossiername     varchar,
    referencesequencenumber  varchar,
    referencetitle           varchar,
    referencexlinkhref       varchar,
    referencecouleafid       varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_documentreference_source ON vwr_documentreference (sourcesubmissionid, sourceleafid);
