-- The viewer's index of the archived submissions (sequences) of a dossier, as the discovery records them:
-- the dossier view reads a dossier's sequences (and the dossier read counts their types) from here.
CREATE TABLE IF NOT EXISTS vwr_indx_submission (
    submissionkey            serial PRIMARY KEY,
    dossierkey               bigint NOT NULL,
    ectdconnectionkey        integer,
    applicationname          varchar,
    sequencenumber           varchar NOT NULL,
    description              varchar,
    dossiertype              varchar,
    indexobjectid            varchar,
    regionalobjectid         varchar,
    inactive                 integer,
    lastmodifieddate         timestamp,
    lastcacheddate           timestamp
);
CREATE INDEX IF NOT EXISTS ix_vwr_indx_submission_dossier ON vwr_indx_submission (dossierkey, sequencenumber);
