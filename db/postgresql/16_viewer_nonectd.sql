-- The viewer's index of the submissions of its dossiers: the dossier read counts the submission
-- types of a dossier from here (a non-eCTD dossier has none). The same table as 17_viewer_metadata.sql,
-- 18_viewer_nodeattr.sql and 20_viewer_docaudit.sql create: whichever file loads first makes it.
CREATE TABLE IF NOT EXISTS vwr_indx_submission (
    submissionkey            serial PRIMARY KEY,
    dossierkey               bigint,
    ectdconnectionkey        integer,
    applicationname          varchar,
    sequencenumber           varchar,
    description              varchar,
    indexobjectid            varchar,
    regionalobjectid         varchar,
    lastmodifieddate         timestamp,
    lastcacheddate           timestamp,
    lastupdatetime           timestamp,
    inactive                 integer,
    dossiertype              varchar
);
CREATE INDEX IF NOT EXISTS ix_vwr_indx_submission_dossier ON vwr_indx_submission (dossierkey);
