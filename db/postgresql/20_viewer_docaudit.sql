-- The audit trail a DMS keeps of its stored documents, read by the viewer's document audit
-- (VELTATIA.TRS.Viewer.AuditTrail: AuditTrailDBAccess.GetDmsAuditTrail), one row an event on a
-- document (objectid: the DMS object id) of an archive repository. Events named "dm_..." are the
-- DMS's own (system generated); an event that sets newstatus is a change of the document's status.
CREATE TABLE IF NOT EXISTS vwr_dmsaudittrail (
    id bigserial PRIMARY KEY,
    repositorykey integer NOT NULL,
    objectid varchar NOT NULL,
    eventname varchar NOT NULL,
    username varchar,
    eventtime timestamp NOT NULL,
    oldstatus varchar,
    newstatus varchar,
    description text
);
CREATE INDEX IF NOT EXISTS ix_vwr_dmsaudittrail_object ON vwr_dmsaudittrail (repositorykey, objectid);

-- The viewer's index of the submissions of its dossiers, which the dossier read counts the
-- submission types of (the same table as 17_viewer_metadata.sql and 18_viewer_nodeattr.sql
-- create: whichever file loads first makes it).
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
