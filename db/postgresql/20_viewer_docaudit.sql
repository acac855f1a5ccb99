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
