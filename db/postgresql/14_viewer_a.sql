-- The viewer's own audit trail (VELTATIA.TRS.Viewer.AuditTrail: AuditTrailDBAccess writes and pages it).
CREATE TABLE IF NOT EXISTS vwr_audittrail (
    id bigserial PRIMARY KEY,
    username varchar(255),
    auditdatetime timestamp,
    actiontype integer,
    objecttype integer,
    description text,
    parameters text
);
